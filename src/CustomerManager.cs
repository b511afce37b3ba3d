/*
 * Plans a day's customers in advance and spawns them in waves at service spots.
 * PrepareCustomersForCurrentDay resets the per-day counters, removes spawned customers and calls
 * BuildDayPlan, which picks random customers for each wave, fixes each one's spot order and,
 * optionally, its order variant. When the shop opens, StartCustomerWavesForCurrentDay spawns wave
 * 1. Update then polls until every spawned customer is served or refused and, after nextWaveDelay,
 * spawns the next wave until totalWavesToday is reached. preparedDay keeps the plan from being
 * rebuilt twice for one day, and DayPlanChanged tells listeners when the plan list has been
 * replaced.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CustomerManager : MonoBehaviour
{
    [Header("Customer Pool")]
    [SerializeField] private List<CustomerData> availableCustomers = new List<CustomerData>();

    [Header("Service Spots")]
    [SerializeField] private List<CustomerServiceSpot> serviceSpots = new List<CustomerServiceSpot>();

    [Header("References")]
    [SerializeField] private DayManager dayManager;
    [SerializeField] private ServingManager servingManager;

    [Header("Fallback Prefab")]
    [Tooltip("Используется только если у CustomerData не назначен Customer Prefab.")]
    [SerializeField] private GameObject defaultCustomerPrefab;

    [Header("Wave Settings")]
    [SerializeField] private int startingActiveCustomerSlots = 2;
    [SerializeField] private bool startWavesWhenShopOpens = true;
    [SerializeField] private bool clearCustomersOutsideShopOpen = true;
    [SerializeField] private bool autoSpawnNextWave = true;
    [SerializeField] private float nextWaveDelay = 0.75f;

    [Header("Daily Planning")]
    [Tooltip("Если включено, все клиенты и их варианты заказов выбираются утром заранее. Это нужно для доски прогноза.")]
    [SerializeField] private bool prepareFullDayPlan = true;

    [Header("Debug")]
    [SerializeField] private bool logWaves = true;
    [SerializeField] private bool logDayPlan = true;

    /// <summary>
    /// Filled together with spawnedCustomerRoots in SpawnCustomer and cleared together; these
    /// components' runtime states decide when a wave is finished.
    /// </summary>
    private readonly List<CustomerInteractable> spawnedCustomers = new List<CustomerInteractable>();
    /// <summary>
    /// The instantiated prefab roots, which ClearSpawnedCustomers destroys; the interactable
    /// component may sit on a child of each root.
    /// </summary>
    private readonly List<GameObject> spawnedCustomerRoots = new List<GameObject>();
    /// <summary>
    /// One entry per customer per wave for the whole day, rebuilt only by BuildDayPlan.
    /// </summary>
    private readonly List<CustomerDayPlanEntry> dayPlan = new List<CustomerDayPlanEntry>();

    private int activeCustomerSlots;
    /// <summary>
    /// Counts waves already spawned today: 0 before the first spawn, then 1..totalWavesToday,
    /// matching the WaveIndex stored in plan entries.
    /// </summary>
    private int currentWaveIndex;
    private int totalWavesToday;
    /// <summary>
    /// -1 means no day is prepared; setting it back to -1 forces the next
    /// PrepareCustomersForCurrentDay to rebuild.
    /// </summary>
    private int preparedDay = -1;
    private bool wavesStartedToday;
    private bool allWavesFinishedToday;
    private bool hasActiveWave;
    /// <summary>
    /// Kept so that only one delayed spawn is pending at a time and so it can be stopped on disable
    /// or on a new day.
    /// </summary>
    private Coroutine nextWaveRoutine;

    public event System.Action DayPlanChanged;

    public IReadOnlyList<CustomerInteractable> SpawnedCustomers => spawnedCustomers;
    public IReadOnlyList<CustomerDayPlanEntry> DayPlan => dayPlan;
    public int ActiveCustomerSlots => activeCustomerSlots;
    public int CurrentWaveIndex => currentWaveIndex;
    public int TotalWavesToday => totalWavesToday;
    public bool HasActiveWave => hasActiveWave;
    public bool AllWavesFinishedToday => allWavesFinishedToday;
    public bool HasPreparedDayPlan => dayPlan.Count > 0;

    private void Awake()
    {
        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }

        if (servingManager == null)
        {
            servingManager = FindFirstObjectByType<ServingManager>();
        }

        // activeCustomerSlots is still zero on the first Awake, so it takes the inspector starting
        // value, at least 1.
        if (activeCustomerSlots <= 0)
        {
            activeCustomerSlots = Mathf.Max(1, startingActiveCustomerSlots);
        }
    }

    private void OnEnable()
    {
        if (dayManager != null)
        {
            // dayManager is resolved in Awake, which runs before OnEnable on the same object, so
            // the lookup result is available here; the handlers are removed again in OnDisable.
            dayManager.DayChanged += HandleDayChanged;
            dayManager.PhaseChanged += HandlePhaseChanged;
        }
    }

    private void Start()
    {
        PrepareCustomersForCurrentDay();

        // Waves start here only if the shop is already open at Start; otherwise HandlePhaseChanged
        // starts them when the phase becomes ShopOpen.
        if (dayManager != null && dayManager.IsShopOpen && startWavesWhenShopOpens)
        {
            StartCustomerWavesForCurrentDay();
        }
    }

    private void Update()
    {
        if (!hasActiveWave)
        {
            return;
        }

        // While the shop is closed the completion check is paused and hasActiveWave stays true, so
        // it resumes when the shop reopens.
        if (dayManager != null && !dayManager.IsShopOpen)
        {
            return;
        }

        if (!IsCurrentWaveFinished())
        {
            return;
        }

        // Cleared first so this branch runs once per finished wave.
        hasActiveWave = false;

        if (logWaves)
        {
            Debug.Log($"CustomerManager: волна {currentWaveIndex}/{totalWavesToday} завершена.", this);
        }

        // currentWaveIndex counts spawned waves, so with 3 waves per day, finishing wave 3 gives 3
        // < 3 = false and the day is marked finished. With autoSpawnNextWave off, the else branch
        // marks the day finished after any wave.
        if (autoSpawnNextWave && currentWaveIndex < totalWavesToday)
        {
            // The null check stops a second coroutine from starting while one is still waiting.
            if (nextWaveRoutine == null)
            {
                nextWaveRoutine = StartCoroutine(SpawnNextWaveAfterDelay());
            }
        }
        else
        {
            allWavesFinishedToday = true;

            if (logWaves)
            {
                Debug.Log("CustomerManager: все волны клиентов на сегодня закончились.", this);
            }
        }
    }

    private void OnDisable()
    {
        if (dayManager != null)
        {
            dayManager.DayChanged -= HandleDayChanged;
            dayManager.PhaseChanged -= HandlePhaseChanged;
        }

        if (nextWaveRoutine != null)
        {
            // The handle is nulled because Update treats null as meaning no delayed spawn is
            // running.
            StopCoroutine(nextWaveRoutine);
            nextWaveRoutine = null;
        }
    }

    private void HandleDayChanged(int dayNumber)
    {
        // Runs on each DayChanged; nothing happens if this day is already prepared.
        PrepareCustomersForCurrentDay();
    }

    private void HandlePhaseChanged(DayPhase phase)
    {
        if (phase == DayPhase.ShopOpen)
        {
            if (startWavesWhenShopOpens)
            {
                StartCustomerWavesForCurrentDay();
            }

            return;
        }

        // Only MorningPrep and DayWrapUp clear customers; the ShopOpen branch returns earlier, so
        // opening the shop never clears them here.
        if (clearCustomersOutsideShopOpen && (phase == DayPhase.MorningPrep || phase == DayPhase.DayWrapUp))
        {
            ClearSpawnedCustomers();
        }
    }

    [ContextMenu("Prepare Customers For Current Day")]
    public void PrepareCustomersForCurrentDay()
    {
        // Without a DayManager, day 1 and a single wave are assumed.
        int currentDay = dayManager != null ? dayManager.DayNumber : 1;

        // Repeated calls for the same day do nothing; RebuildCurrentDayPlanForDebug and
        // IncreaseActiveCustomerSlots set preparedDay to -1 to get past this check.
        if (preparedDay == currentDay)
        {
            return;
        }

        preparedDay = currentDay;
        currentWaveIndex = 0;
        // At least one wave per day, even if DayManager reports 0 or fewer.
        totalWavesToday = Mathf.Max(1, dayManager != null ? dayManager.CustomerWavesPerDay : 1);
        wavesStartedToday = false;
        allWavesFinishedToday = false;
        hasActiveWave = false;

        // A delayed spawn left over from the previous day must not fire into the new plan.
        if (nextWaveRoutine != null)
        {
            StopCoroutine(nextWaveRoutine);
            nextWaveRoutine = null;
        }

        // Customers from the previous plan are destroyed and every spot is freed before the new
        // plan is built.
        ClearSpawnedCustomers();
        BuildDayPlan();

        if (logWaves)
        {
            Debug.Log(
                $"CustomerManager: подготовлен день {currentDay}. " +
                $"Волн: {totalWavesToday}. " +
                $"Клиентов в волне: {GetCustomerCountForWave()}. " +
                $"Запланировано заказов: {dayPlan.Count}",
                this
            );
        }
    }

    [ContextMenu("Rebuild Day Plan")]
    public void RebuildCurrentDayPlanForDebug()
    {
        // Because of the -1 the guard fails, so the plan is rerolled with new random customers and
        // variants, and any customers on screen are removed.
        preparedDay = -1;
        PrepareCustomersForCurrentDay();
    }

    [ContextMenu("Start Customer Waves For Current Day")]
    public void StartCustomerWavesForCurrentDay()
    {
        // If the day changed since the last preparation, this also resets wavesStartedToday and
        // the wave counters.
        PrepareCustomersForCurrentDayIfNeeded();

        // Waves start once per prepared day, so another ShopOpen phase on the same day does not
        // restart them.
        if (wavesStartedToday)
        {
            return;
        }

        wavesStartedToday = true;
        allWavesFinishedToday = false;
        currentWaveIndex = 0;

        if (logWaves)
        {
            Debug.Log($"CustomerManager: старт волн клиентов. Всего волн: {totalWavesToday}", this);
        }

        SpawnNextWave();
    }

    [ContextMenu("Force Spawn Next Wave")]
    public void ForceSpawnNextWave()
    {
        PrepareCustomersForCurrentDayIfNeeded();

        // Forcing does not wait for the current wave to finish; SpawnNextWave removes its
        // customers and moves on to the next wave.
        if (currentWaveIndex >= totalWavesToday)
        {
            allWavesFinishedToday = true;
            hasActiveWave = false;
            Debug.Log("CustomerManager: больше нет волн на сегодня.", this);
            return;
        }

        SpawnNextWave();
    }

    public void IncreaseActiveCustomerSlots(int amount)
    {
        // Clamped to 1..serviceSpots.Count, and that count includes null entries. For example, 2
        // slots + 3 with 4 spots gives 4. The plan is then rerolled at once, which removes the
        // customers currently spawned.
        activeCustomerSlots = Mathf.Clamp(
            activeCustomerSlots + amount,
            1,
            Mathf.Max(1, serviceSpots.Count)
        );

        preparedDay = -1;
        PrepareCustomersForCurrentDay();
    }

    /// <summary>
    /// A customer is unserved when it is neither served today nor refused; destroyed customers and
    /// those without runtime state are skipped.
    /// </summary>
    public bool HasUnservedCustomers()
    {
        for (int i = 0; i < spawnedCustomers.Count; i++)
        {
            CustomerInteractable customer = spawnedCustomers[i];

            if (customer == null)
            {
                continue;
            }

            if (customer.RuntimeState == null)
            {
                continue;
            }

            if (!customer.RuntimeState.isServedToday && !customer.RuntimeState.wasRefused)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the same test as HasUnservedCustomers but counts every match.
    /// </summary>
    public int CountUnservedCustomers()
    {
        int count = 0;

        for (int i = 0; i < spawnedCustomers.Count; i++)
        {
            CustomerInteractable customer = spawnedCustomers[i];

            if (customer == null)
            {
                continue;
            }

            if (customer.RuntimeState == null)
            {
                continue;
            }

            if (!customer.RuntimeState.isServedToday && !customer.RuntimeState.wasRefused)
            {
                count++;
            }
        }

        return count;
    }

    public void RefuseAllUnservedCustomers()
    {
        for (int i = 0; i < spawnedCustomers.Count; i++)
        {
            CustomerInteractable customer = spawnedCustomers[i];

            if (customer == null)
            {
                continue;
            }

            if (customer.RuntimeState == null)
            {
                continue;
            }

            if (!customer.RuntimeState.isServedToday && !customer.RuntimeState.wasRefused)
            {
                // Customers that are already served or refused keep their state.
                customer.RuntimeState.MarkRefused();
            }
        }

        // Clearing the flag stops Update from checking this wave, so no next wave is scheduled
        // automatically after a mass refusal.
        hasActiveWave = false;
    }

    public List<CustomerDayPlanEntry> GetDayPlanCopy()
    {
        // Only the list is new; the entries are the same objects as in dayPlan.
        return new List<CustomerDayPlanEntry>(dayPlan);
    }

    private IEnumerator SpawnNextWaveAfterDelay()
    {
        yield return new WaitForSeconds(nextWaveDelay);

        // Cleared before anything else so that Update may schedule another delayed spawn later.
        nextWaveRoutine = null;

        // The wave index is not advanced. The finished wave is marked active again, so Update
        // schedules the next wave once the shop reopens.
        if (dayManager != null && !dayManager.IsShopOpen)
        {
            hasActiveWave = true;
            yield break;
        }

        SpawnNextWave();
    }

    private void SpawnNextWave()
    {
        // Runs even when no wave remains, so the last wave's customers are removed in that case
        // too.
        ClearSpawnedCustomers();
        // If the day has changed, preparation resets currentWaveIndex to 0 and builds a new plan
        // before the index check below.
        PrepareCustomersForCurrentDayIfNeeded();

        if (currentWaveIndex >= totalWavesToday)
        {
            allWavesFinishedToday = true;
            hasActiveWave = false;
            return;
        }

        // Incremented before the lookup, so the first call spawns the entries with WaveIndex 1.
        currentWaveIndex++;

        List<CustomerDayPlanEntry> waveEntries = GetEntriesForWave(currentWaveIndex);

        if (waveEntries.Count <= 0)
        {
            allWavesFinishedToday = true;
            hasActiveWave = false;
            Debug.LogWarning("CustomerManager: некого спавнить. Проверь Customer Pool, Service Spots и план дня.", this);
            return;
        }

        for (int i = 0; i < waveEntries.Count; i++)
        {
            // Each entry goes to its planned spot, counting only non-null spots. If that spot is
            // missing, the entry's position within this wave is tried, and if that is also missing
            // the customer is skipped.
            CustomerServiceSpot spot = GetValidSpotByOrder(waveEntries[i].SpotIndex);

            if (spot == null)
            {
                spot = GetValidSpotByOrder(i);
            }

            if (spot == null)
            {
                continue;
            }

            SpawnCustomer(waveEntries[i], spot);
        }

        // SpawnCustomer can skip a customer (no prefab, no CustomerInteractable), so the wave
        // counts as active only if at least one customer actually appeared.
        hasActiveWave = spawnedCustomers.Count > 0;

        if (!hasActiveWave)
        {
            allWavesFinishedToday = true;
            Debug.LogWarning("CustomerManager: волна не смогла заспавнить ни одного клиента.", this);
            return;
        }

        if (logWaves)
        {
            Debug.Log(
                $"CustomerManager: заспавнена волна {currentWaveIndex}/{totalWavesToday}. " +
                $"Клиентов: {spawnedCustomers.Count}",
                this
            );
        }
    }

    private void BuildDayPlan()
    {
        dayPlan.Clear();

        // One count for every wave, fixed at planning time. For example, 3 slots, 2 non-null spots
        // and 5 non-null customers give 2 customers per wave.
        int customerCount = GetCustomerCountForWave();

        if (customerCount <= 0)
        {
            // An empty plan still raises the event so listeners can clear what they show.
            DayPlanChanged?.Invoke();
            return;
        }

        for (int waveNumber = 1; waveNumber <= totalWavesToday; waveNumber++)
        {
            // No customer repeats within a wave, but the pool is refilled for each wave, so one
            // customer can appear in several waves.
            List<CustomerData> waveCustomers = PickCustomers(customerCount);

            // spotOrder is the position within the wave, from 0 to count-1; GetValidSpotByOrder
            // later maps it to a non-null spot.
            for (int spotOrder = 0; spotOrder < waveCustomers.Count; spotOrder++)
            {
                CustomerData customerData = waveCustomers[spotOrder];

                if (customerData == null)
                {
                    continue;
                }

                // With prepareFullDayPlan off, no variant is chosen here and the entry stores
                // null.
                CustomerOrderVariant orderVariant = prepareFullDayPlan
                    ? customerData.PickOrderVariant()
                    : null;

                CustomerDayPlanEntry planEntry = new CustomerDayPlanEntry(
                    waveNumber,
                    spotOrder,
                    customerData,
                    orderVariant
                );

                dayPlan.Add(planEntry);
            }
        }

        if (logDayPlan)
        {
            Debug.Log($"CustomerManager: собран прогнозный план дня. Заказов: {dayPlan.Count}", this);
        }

        DayPlanChanged?.Invoke();
    }

    /// <summary>
    /// Entries come back in plan order, which within a wave is spot order.
    /// </summary>
    private List<CustomerDayPlanEntry> GetEntriesForWave(int waveIndex)
    {
        List<CustomerDayPlanEntry> result = new List<CustomerDayPlanEntry>();

        for (int i = 0; i < dayPlan.Count; i++)
        {
            CustomerDayPlanEntry entry = dayPlan[i];

            if (entry == null)
            {
                continue;
            }

            if (entry.WaveIndex != waveIndex)
            {
                continue;
            }

            result.Add(entry);
        }

        return result;
    }

    private bool IsCurrentWaveFinished()
    {
        // A wave with no spawned customers counts as finished, including when none could be
        // spawned.
        if (spawnedCustomers.Count <= 0)
        {
            return true;
        }

        for (int i = 0; i < spawnedCustomers.Count; i++)
        {
            CustomerInteractable customer = spawnedCustomers[i];

            // Destroyed customers and those without runtime state count as done, so they cannot
            // hold up the wave.
            if (customer == null)
            {
                continue;
            }

            if (customer.RuntimeState == null)
            {
                continue;
            }

            if (!customer.RuntimeState.isServedToday && !customer.RuntimeState.wasRefused)
            {
                return false;
            }
        }

        return true;
    }

    private int GetCustomerCountForWave()
    {
        int validSpotsCount = CountValidSpots();
        int validCustomersCount = CountValidCustomers();

        // The smallest of slots, non-null spots and non-null customers. The outer Max only guards
        // against a negative result.
        int customerCount = Mathf.Min(
            Mathf.Min(activeCustomerSlots, validSpotsCount),
            validCustomersCount
        );

        return Mathf.Max(0, customerCount);
    }

    private int CountValidSpots()
    {
        int count = 0;

        for (int i = 0; i < serviceSpots.Count; i++)
        {
            if (serviceSpots[i] != null)
            {
                count++;
            }
        }

        return count;
    }

    private int CountValidCustomers()
    {
        int count = 0;

        for (int i = 0; i < availableCustomers.Count; i++)
        {
            if (availableCustomers[i] != null)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// validIndex counts only non-null entries. For [A, null, B], index 1 returns B; an index that
    /// is negative or past the end returns null.
    /// </summary>
    private CustomerServiceSpot GetValidSpotByOrder(int validIndex)
    {
        int foundCount = 0;

        for (int i = 0; i < serviceSpots.Count; i++)
        {
            CustomerServiceSpot spot = serviceSpots[i];

            if (spot == null)
            {
                continue;
            }

            if (foundCount == validIndex)
            {
                return spot;
            }

            foundCount++;
        }

        return null;
    }

    private List<CustomerData> PickCustomers(int count)
    {
        List<CustomerData> pool = new List<CustomerData>();

        for (int i = 0; i < availableCustomers.Count; i++)
        {
            if (availableCustomers[i] != null)
            {
                pool.Add(availableCustomers[i]);
            }
        }

        List<CustomerData> result = new List<CustomerData>();

        // Stops early when the pool runs out, so the result can be shorter than count.
        for (int i = 0; i < count && pool.Count > 0; i++)
        {
            // The int overload of Random.Range excludes its upper bound, so the index stays within
            // 0..pool.Count-1.
            int randomIndex = Random.Range(0, pool.Count);

            result.Add(pool[randomIndex]);
            pool.RemoveAt(randomIndex);
        }

        return result;
    }

    private void SpawnCustomer(CustomerDayPlanEntry planEntry, CustomerServiceSpot spot)
    {
        if (planEntry == null || planEntry.CustomerData == null || spot == null)
        {
            return;
        }

        CustomerData data = planEntry.CustomerData;

        // The data's own prefab wins; defaultCustomerPrefab is used only when that is unset.
        GameObject prefabToUse = data.CustomerPrefab != null
            ? data.CustomerPrefab
            : defaultCustomerPrefab;

        if (prefabToUse == null)
        {
            Debug.LogWarning("Нет prefab для клиента: " + data.CustomerName, this);
            return;
        }

        Transform spawnPoint = spot.CustomerSpawnPoint;

        // The customer is parented to the spawn point, and its local pose is reset below so it
        // sits exactly at that point's position and rotation.
        GameObject spawnedCustomerObject = Instantiate(
            prefabToUse,
            spawnPoint
        );

        spawnedCustomerObject.transform.localPosition = Vector3.zero;
        spawnedCustomerObject.transform.localRotation = Quaternion.identity;

        // The component may be on a child; the root object is what gets tracked and destroyed.
        CustomerInteractable customerInteractable =
            spawnedCustomerObject.GetComponentInChildren<CustomerInteractable>();

        if (customerInteractable == null)
        {
            Debug.LogWarning(
                "На prefab клиента нет CustomerInteractable: " + prefabToUse.name,
                this
            );

            // A prefab without the component is destroyed at once, so nothing untracked stays in
            // the scene.
            Destroy(spawnedCustomerObject);
            return;
        }

        // Each spawn gets a fresh runtime state from its plan entry; its served and refused flags
        // decide when the wave ends.
        CustomerRuntimeState runtimeState = planEntry.CreateRuntimeState();

        customerInteractable.Initialize(
            data,
            servingManager,
            dayManager,
            spot,
            runtimeState
        );

        // Tracked only after a successful Initialize, so the two lists stay the same length.
        spawnedCustomerRoots.Add(spawnedCustomerObject);
        spawnedCustomers.Add(customerInteractable);

        string orderName = runtimeState != null
            ? runtimeState.OrderTitle
            : "заказ";

        Debug.Log(
            "Клиент заспавнен: " +
            data.CustomerName +
            " / " +
            orderName +
            " → " +
            spot.name,
            this
        );
    }

    private void ClearSpawnedCustomers()
    {
        // Unity's Destroy takes effect at the end of the frame, but the lists are cleared at once,
        // so a wave spawned in the same call starts with empty tracking.
        for (int i = spawnedCustomerRoots.Count - 1; i >= 0; i--)
        {
            if (spawnedCustomerRoots[i] != null)
            {
                Destroy(spawnedCustomerRoots[i]);
            }
        }

        spawnedCustomerRoots.Clear();
        spawnedCustomers.Clear();

        // Every spot's current-customer reference is reset, whether or not a customer stood there.
        for (int i = 0; i < serviceSpots.Count; i++)
        {
            if (serviceSpots[i] != null)
            {
                serviceSpots[i].ClearCustomer();
            }
        }
    }

    /// <summary>
    /// Used before spawning so that a day change which arrives without a DayChanged call still gets
    /// a fresh plan.
    /// </summary>
    private void PrepareCustomersForCurrentDayIfNeeded()
    {
        int currentDay = dayManager != null ? dayManager.DayNumber : 1;

        if (preparedDay != currentDay)
        {
            PrepareCustomersForCurrentDay();
        }
    }
}

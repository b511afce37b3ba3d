/*
 * Serves a bottled potion to a customer: ServeBottleToCustomer grades the potion against the
 * customer's disliked, normal and perfect requirements, turns the grade into coins, writes history
 * onto the bottle's source cap, takes the bottle off the rail and plays a reaction sound. The
 * source cap comes back bent, either at once or, by default, through a queue that HandleDayChanged
 * drains when DayManager reports a new day. The preview methods reuse the same grading and payment
 * code but pay nothing and record nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

// Обслуживает клиента флаконом, считает результат и деньги.
public class ServingManager : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private CurrencyManager currencyManager;
    [SerializeField] private PotionRailManager railManager;
    [SerializeField] private DayManager dayManager;

    [Header("Returned Cap")]
    [SerializeField] private GameObject worldCapPickupPrefab;
    /// <summary>
    /// When off, the returned cap is spawned immediately at the return point instead of waiting for
    /// a later day.
    /// </summary>
    [SerializeField] private bool returnCapsNextMorning = true;
    [SerializeField] private bool logReturnedCaps = true;

    /// <summary>
    /// Holds what is needed to spawn a returned cap later; a returnOnDayNumber of zero or less is
    /// treated as due at the next check.
    /// </summary>
    [Serializable]
    private class PendingReturnedCap
    {
        public CapInstance cap;
        public Vector3 position;
        public Quaternion rotation;
        public int returnOnDayNumber;
    }

    [Header("Pending Returned Caps")]
    [SerializeField] private List<PendingReturnedCap> pendingReturnedCaps = new List<PendingReturnedCap>();


    private void Awake()
    {
        if (currencyManager == null)
        {
            currencyManager = FindFirstObjectByType<CurrencyManager>();
        }

        if (railManager == null)
        {
            railManager = FindFirstObjectByType<PotionRailManager>();
        }

        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }
    }

    private void OnEnable()
    {
        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }

        if (dayManager != null)
        {
            dayManager.DayChanged += HandleDayChanged;
        }
    }

    private void OnDisable()
    {
        if (dayManager != null)
        {
            dayManager.DayChanged -= HandleDayChanged;
        }
    }

    /// <summary>
    /// Returns false without changing anything for a missing bottle, missing customer data or a
    /// customer already served today; once past those checks it always finishes and returns true.
    /// </summary>
    public bool ServeBottleToCustomer(PotionBottleItem bottle, CustomerRuntimeState customer, Transform returnedCapPoint)
    {
        if (bottle == null)
        {
            Debug.LogWarning("Нельзя обслужить клиента: bottle == null.", this);
            return false;
        }

        if (customer == null || customer.data == null)
        {
            Debug.LogWarning("Нельзя обслужить клиента: customer == null.", this);
            return false;
        }

        if (customer.isServedToday)
        {
            Debug.LogWarning("Клиент уже обслужен сегодня: " + customer.data.CustomerName, this);
            return false;
        }

        ServingResult result = EvaluatePotion(bottle.potionState, customer);
        int payment = CalculatePayment(bottle, customer, result);

        // A Bad grade pays 0 and adds nothing; without a CurrencyManager the payment appears only
        // in the log.
        if (payment > 0 && currencyManager != null)
        {
            currencyManager.AddCoins(payment);
        }

        // Any grade except Bad counts as ending the customer's main chain.
        bool endsMainChain = result != ServingResult.Bad;
        customer.MarkServed(endsMainChain);

        // History is written to the cap before HandleCapReturn bends and queues it, so the record
        // is attached whichever way the cap returns.
        if (bottle.sourceCap != null)
        {
            bottle.sourceCap.RecordPotionStateMemory(bottle.potionState);

            string capHistoryLine = CapHistoryGenerator.Generate(customer, result);
            customer.generatedCapHistoryLine = capHistoryLine;
            bottle.sourceCap.AddServingHistory(capHistoryLine);

            if (result == ServingResult.Perfect)
            {
                bottle.sourceCap.AddPerfectServing(customer.data.CustomerName);
            }
        }

        HandleCapReturn(bottle.sourceCap, returnedCapPoint);

        bottle.wasServed = true;
        bottle.state = PotionBottleState.ServedToCustomer;

        if (railManager != null)
        {
            railManager.FinalizeBottleRemoval(bottle);
        }

        Debug.Log(
            "Клиент обслужен: " + customer.data.CustomerName +
            ". Заказ: " + customer.OrderTitle +
            ". Флакон: " + bottle.potionName + ". " +
            $"Результат: {result}. " +
            $"Оплата: {payment}.",
            this
        );

        PlayCustomerResultSfx(result);

        return true;
    }


    private void PlayCustomerResultSfx(ServingResult result)
    {
        switch (result)
        {
            case ServingResult.Perfect:
                GameAudioManager.PlaySfxWithFallback(
                    SfxId.Customer_Positive,
                    SfxId.Customer_Served
                );
                break;

            case ServingResult.Okay:
            case ServingResult.Good:
                GameAudioManager.PlaySfxWithFallback(
                    SfxId.Customer_Neutral,
                    SfxId.Customer_Served
                );
                break;

            case ServingResult.Bad:
            default:
                GameAudioManager.PlaySfxWithFallback(
                    SfxId.Customer_Negative,
                    SfxId.Customer_Refused
                );
                break;
        }
    }

    public ServingResult EvaluatePotion(PotionState state, CustomerData customer)
    {
        if (customer == null)
        {
            return ServingResult.Bad;
        }

        // Builds a fresh runtime state from the data, so the grade does not depend on any existing
        // runtime object for that customer.
        CustomerRuntimeState runtimeState = new CustomerRuntimeState(customer);
        return EvaluatePotion(state, runtimeState);
    }

    /// <summary>
    /// A matching disliked requirement gives Bad before anything else is checked. Perfect needs all
    /// normal and all perfect requirements, a non-empty perfect list and no overload; Good needs
    /// all normal ones and no overload; otherwise a single matching normal requirement is enough
    /// for Okay.
    /// </summary>
    public ServingResult EvaluatePotion(PotionState state, CustomerRuntimeState customer)
    {
        state.ClampValues();

        if (customer == null || customer.data == null)
        {
            return ServingResult.Bad;
        }

        if (HasAnyDislikedRequirement(state, customer))
        {
            return ServingResult.Bad;
        }

        bool normalMatches = AllRequirementsMatch(state, customer.NormalRequirements);
        bool perfectMatches = AllRequirementsMatch(state, customer.PerfectRequirements);

        if (normalMatches && perfectMatches && customer.PerfectRequirements.Count > 0 && !state.wasOverloaded)
        {
            return ServingResult.Perfect;
        }

        // An empty normal list counts as fully matched, so a potion that is not overloaded and
        // faces no normal requirements grades Good.
        if (normalMatches && !state.wasOverloaded)
        {
            return ServingResult.Good;
        }

        // Overloaded potions drop here even when every normal requirement matches: with three
        // normal requirements all met, the count is 3 and the grade is Okay; with no normal
        // requirements it is Bad.
        int matches = CountMatches(state, customer.NormalRequirements);

        if (matches > 0)
        {
            return ServingResult.Okay;
        }

        return ServingResult.Bad;
    }

    public int CalculatePaymentPreview(PotionBottleItem bottle, CustomerData customer)
    {
        if (bottle == null || customer == null)
        {
            return 0;
        }

        CustomerRuntimeState runtimeState = new CustomerRuntimeState(customer);
        return CalculatePaymentPreview(bottle, runtimeState);
    }

    /// <summary>
    /// Returns 0 for a null bottle or customer; otherwise grades and prices exactly as serving
    /// does, without paying or recording anything.
    /// </summary>
    public int CalculatePaymentPreview(PotionBottleItem bottle, CustomerRuntimeState customer)
    {
        if (bottle == null || customer == null)
        {
            return 0;
        }

        ServingResult result = EvaluatePotion(bottle.potionState, customer);
        return CalculatePayment(bottle, customer, result);
    }

    /// <summary>
    /// Example with BasePayment 10 and adjusted bottle value 4: Okay pays 5, Good pays 14, Perfect
    /// pays 10 + 8 + 3 = 21, and Bad pays 0.
    /// </summary>
    private int CalculatePayment(PotionBottleItem bottle, CustomerRuntimeState customer, ServingResult result)
    {
        if (bottle == null || customer == null || customer.data == null)
        {
            return 0;
        }

        int basePayment = customer.data.BasePayment;
        int adjustedBottleValue = GetCustomerAdjustedBottleValue(bottle, customer.data);

        switch (result)
        {
            case ServingResult.Bad:
                return 0;

            case ServingResult.Okay:
                // Integer division rounds down, and the floor of 1 keeps a BasePayment of 1 (1 / 2
                // = 0) paying one coin.
                return Mathf.Max(1, basePayment / 2);

            case ServingResult.Good:
                return Mathf.Max(1, basePayment + adjustedBottleValue);

            case ServingResult.Perfect:
                return Mathf.Max(1, basePayment + (adjustedBottleValue * 2) + 3);

            default:
                return 0;
        }
    }

    /// <summary>
    /// Starts from the bottle's base value; a necromancer-safe potion gains 3 for an undead or
    /// necromancer customer and loses 1 for anyone else, and then the bingo bonus is added.
    /// Example: base 2 for an ordinary customer gives 1 before the bonus.
    /// </summary>
    private int GetCustomerAdjustedBottleValue(PotionBottleItem bottle, CustomerData customer)
    {
        if (bottle == null)
        {
            return 0;
        }

        int value = bottle.baseValue;

        if (bottle.potionState.necromancerSafe)
        {
            if (customer != null && customer.IsUndeadOrNecromancer)
            {
                value += 3;
            }
            else
            {
                value -= 1;
            }
        }

        value += BingoBonusManager.GetCustomerBottleValueBonus(bottle, customer);

        // A negative bingo bonus can lower the value but never below 0.
        return Mathf.Max(0, value);
    }

    /// <summary>
    /// Bends the cap and marks it on the table at once, even when its spawn is deferred. Without a
    /// return point, the cap appears one unit above this manager, unrotated.
    /// </summary>
    private void HandleCapReturn(CapInstance cap, Transform returnedCapPoint)
    {
        if (cap == null)
        {
            return;
        }

        cap.MarkBent();
        cap.location = CapLocation.OnTable;

        Vector3 position = returnedCapPoint != null
            ? returnedCapPoint.position
            : transform.position + Vector3.up;

        Quaternion rotation = returnedCapPoint != null
            ? returnedCapPoint.rotation
            : Quaternion.identity;

        if (returnCapsNextMorning)
        {
            QueueReturnedCapForNextMorning(cap, position, rotation);
            return;
        }

        SpawnReturnedCap(cap, position, rotation);
    }

    private void QueueReturnedCapForNextMorning(CapInstance cap, Vector3 position, Quaternion rotation)
    {
        // Without a DayManager the day is -1, which SpawnDueReturnedCaps treats as due at its next
        // run.
        int returnDay = dayManager != null ? dayManager.DayNumber + 1 : -1;

        pendingReturnedCaps.Add(new PendingReturnedCap
        {
            cap = cap,
            position = position,
            rotation = rotation,
            returnOnDayNumber = returnDay
        });

        if (logReturnedCaps)
        {
            string dayText = returnDay > 0
                ? $"на утро дня {returnDay}"
                : "на следующее утро";

            Debug.Log($"Крышка ушла с клиентом и вернётся {dayText}: {cap}", this);
        }
    }

    private void HandleDayChanged(int newDayNumber)
    {
        SpawnDueReturnedCaps(newDayNumber);
    }

    /// <summary>
    /// Spawns every queued cap whose day has come and drops entries with no cap; the rest stay
    /// queued for a later day.
    /// </summary>
    private void SpawnDueReturnedCaps(int currentDayNumber)
    {
        if (pendingReturnedCaps == null || pendingReturnedCaps.Count <= 0)
        {
            return;
        }

        int spawned = 0;

        // Walks the list backwards so RemoveAt does not shift the entries still to be visited.
        for (int i = pendingReturnedCaps.Count - 1; i >= 0; i--)
        {
            PendingReturnedCap pending = pendingReturnedCaps[i];

            if (pending == null || pending.cap == null)
            {
                pendingReturnedCaps.RemoveAt(i);
                continue;
            }

            // Example: a cap queued on day 3 has return day 4 and spawns when day 4 or any later
            // day begins.
            bool isDue = pending.returnOnDayNumber <= 0 || pending.returnOnDayNumber <= currentDayNumber;

            if (!isDue)
            {
                continue;
            }

            SpawnReturnedCap(pending.cap, pending.position, pending.rotation);
            pendingReturnedCaps.RemoveAt(i);
            spawned++;
        }

        if (spawned > 0 && logReturnedCaps)
        {
            Debug.Log($"На утро вернулись крышки клиентов: {spawned}.", this);
        }
    }

    /// <summary>
    /// Applies the bend and location update again, so queued caps end in the same state as
    /// immediate returns. Without the prefab the cap stays bent and on the table but no object
    /// appears, and the caller still removes its queue entry.
    /// </summary>
    private void SpawnReturnedCap(CapInstance cap, Vector3 position, Quaternion rotation)
    {
        if (cap == null)
        {
            return;
        }

        cap.MarkBent();
        cap.location = CapLocation.OnTable;

        if (worldCapPickupPrefab == null)
        {
            Debug.LogWarning($"Крышка должна вернуться, но WorldCapPickupPrefab не назначен: {cap}", this);
            return;
        }

        GameObject capObject = Instantiate(worldCapPickupPrefab, position, rotation);
        // A prefab without PhysicalCapObject still spawns, but the object is not tied to the cap.
        PhysicalCapObject physicalCap = capObject.GetComponent<PhysicalCapObject>();

        if (physicalCap != null)
        {
            physicalCap.Initialize(cap);
        }

        if (logReturnedCaps)
        {
            Debug.Log($"Клиент вернул помятую крышку: {cap}", this);
        }
    }

    /// <summary>
    /// Passes int.MaxValue so every queued cap counts as due, whatever its return day.
    /// </summary>
    [ContextMenu("Spawn Pending Returned Caps Now")]
    private void SpawnPendingReturnedCapsNow()
    {
        SpawnDueReturnedCaps(int.MaxValue);
    }

    /// <summary>
    /// Null entries are skipped, and an empty or null list counts as matched; the first failing
    /// requirement stops the scan.
    /// </summary>
    private bool AllRequirementsMatch(PotionState state, IReadOnlyList<OrderRequirement> requirements)
    {
        if (requirements == null || requirements.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < requirements.Count; i++)
        {
            OrderRequirement requirement = requirements[i];

            if (requirement == null)
            {
                continue;
            }

            if (!requirement.Matches(state))
            {
                return false;
            }
        }

        return true;
    }

    private int CountMatches(PotionState state, IReadOnlyList<OrderRequirement> requirements)
    {
        if (requirements == null || requirements.Count == 0)
        {
            return 0;
        }

        int matches = 0;

        for (int i = 0; i < requirements.Count; i++)
        {
            OrderRequirement requirement = requirements[i];

            if (requirement == null)
            {
                continue;
            }

            if (requirement.Matches(state))
            {
                matches++;
            }
        }

        return matches;
    }

    /// <summary>
    /// Stops at the first disliked requirement that matches; null entries are skipped.
    /// </summary>
    private bool HasAnyDislikedRequirement(PotionState state, CustomerRuntimeState customer)
    {
        if (customer == null)
        {
            return false;
        }

        for (int i = 0; i < customer.DislikedRequirements.Count; i++)
        {
            OrderRequirement requirement = customer.DislikedRequirements[i];

            if (requirement == null)
            {
                continue;
            }

            if (requirement.Matches(state))
            {
                return true;
            }
        }

        return false;
    }
}

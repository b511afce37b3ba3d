/*
 * Drives one in-game day through a fixed loop of phases: MorningPrep, then MachineRunning via
 * BeginMachineRun, ReadyToOpen via FinishMachineRun, ShopOpen via TryOpenShop, DayWrapUp via
 * TryCloseShop, and back to MorningPrep via TryStartNextDay, which advances the day counter. Each
 * Try/Begin method first runs its matching Can check, which fills a player-facing reason string
 * when it refuses. All phase changes after Start go through SetPhase, which raises PhaseChanged
 * and switches music and customer ambience. The machine methods start and stop the hum loop
 * themselves. Daily caps go into CapInventoryManager at Start and on each new day, and
 * lastCapSupplyDayNumber limits each day to one supply.
 */
using System;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Центральный менеджер игрового дня.
///
/// Фазы:
/// - MorningPrep      — загрузка машины и подготовка;
/// - MachineRunning   — машина работает;
/// - ReadyToOpen      — машина закончила цикл, можно открыть мастерскую;
/// - ShopOpen         — мастерская открыта, приходят клиенты;
/// - DayWrapUp        — мастерская закрыта, можно улучшать и готовиться дальше.
/// </summary>
public class DayManager : MonoBehaviour
{
    /// <summary>
    /// Raised by SetPhase only when the phase really changes, and once by Start for the initial
    /// phase.
    /// </summary>
    public event Action<DayPhase> PhaseChanged;
    /// <summary>
    /// Raised at Start and in TryStartNextDay before the phase returns to MorningPrep, so listeners
    /// there still see CurrentPhase as DayWrapUp.
    /// </summary>
    public event Action<int> DayChanged;

    [Header("State")]
    [SerializeField] private DayPhase currentPhase = DayPhase.MorningPrep;
    /// <summary>
    /// Starts at 1 and changes only in TryStartNextDay.
    /// </summary>
    [SerializeField] private int dayNumber = 1;
    /// <summary>
    /// Set by FinishMachineRun and cleared by TryStartNextDay; while true, the machine cannot be
    /// started, loaded or edited again that day.
    /// </summary>
    [SerializeField] private bool hasMachineRunToday;
    /// <summary>
    /// True only between BeginMachineRun and FinishMachineRun.
    /// </summary>
    [SerializeField] private bool machineRunning;

    [Header("Daily Cap Supply")]
    [SerializeField] private bool grantCapsAtStartOfDay = true;
    /// <summary>
    /// Read only while dayNumber is 1 or less.
    /// </summary>
    [SerializeField] private bool grantCapsOnFirstDay = true;
    /// <summary>
    /// A value of 0 turns the daily grant off completely, because TryGrantDailyCapsForCurrentDay
    /// returns early.
    /// </summary>
    [SerializeField, Min(0)] private int capsPerDay = 6;

    [Header("Customer Waves")]
    [SerializeField, Min(1)] private int customerWavesPerDay = 1;

    [Header("References")]
    [SerializeField] private PlayerHand playerHand;
    [SerializeField] private BottlingQueue bottlingQueue;
    [SerializeField] private CustomerManager customerManager;
    [SerializeField] private CapInventoryManager capInventoryManager;

    [Header("Audio / Music")]
    [SerializeField] private bool controlMusicByDayPhase = true;

    [Tooltip("Музыка для закрытой мастерской: утро, подготовка, после закрытия.")]
    [SerializeField] private MusicId closedShopMusic = MusicId.MainTheme;

    [Tooltip("Музыка для фазы, когда мастерская открыта клиентам.")]
    [SerializeField] private MusicId openShopMusic = MusicId.ShopOpen;

    /// <summary>
    /// Used on every SetPhase change; Start applies audio with zero fade instead.
    /// </summary>
    [SerializeField, Min(0f)] private float phaseMusicFadeDuration = 2f;

    [Header("Audio / Ambience")]
    [SerializeField] private bool controlCustomerChatterByDayPhase = true;
    [SerializeField] private AmbienceId shopOpenAmbience = AmbienceId.CustomerChatter;
    [SerializeField, Min(0f)] private float ambienceFadeDuration = 1f;

    [Header("Audio / Machine Loop")]
    [SerializeField] private bool controlMachineHum = true;
    [SerializeField] private SfxId machineHumSfx = SfxId.Machine_Hum;
    [SerializeField] private SfxId machineStopSfx = SfxId.Machine_Stop;
    /// <summary>
    /// Used both to fade the hum in and to fade it out; TryStartNextDay stops it with no fade.
    /// </summary>
    [SerializeField, Min(0f)] private float machineHumFadeDuration = 0.25f;

    [Header("Debug")]
    [SerializeField] private bool logDailyCapSupply = true;
    /// <summary>
    /// Holds the last day that got caps or had its first-day grant skipped; 0 means no day yet.
    /// </summary>
    [SerializeField] private int lastCapSupplyDayNumber;
    [SerializeField] private bool logUpgrades = true;

    public DayPhase CurrentPhase => currentPhase;
    public int DayNumber => dayNumber;
    public bool HasMachineRunToday => hasMachineRunToday;
    public bool MachineRunning => machineRunning;

    public int CapsPerDay => capsPerDay;
    public int CustomerWavesPerDay => customerWavesPerDay;

    public bool IsMorningPrep => currentPhase == DayPhase.MorningPrep;
    public bool IsMachineRunning => currentPhase == DayPhase.MachineRunning;
    public bool IsReadyToOpen => currentPhase == DayPhase.ReadyToOpen;
    public bool IsShopOpen => currentPhase == DayPhase.ShopOpen;
    public bool IsDayWrapUp => currentPhase == DayPhase.DayWrapUp;

    private void Awake()
    {
        // References left empty in the inspector are looked up here. Any of them can still be
        // null, and the checks below skip a missing hand, queue or customer manager instead of
        // failing.
        if (playerHand == null)
            playerHand = FindFirstObjectByType<PlayerHand>();

        if (bottlingQueue == null)
            bottlingQueue = FindFirstObjectByType<BottlingQueue>();

        if (customerManager == null)
            customerManager = FindFirstObjectByType<CustomerManager>();

        if (capInventoryManager == null)
            capInventoryManager = FindFirstObjectByType<CapInventoryManager>();
    }

    private void Start()
    {
        // Caps are granted before the events fire, so day-1 listeners already see a stocked
        // inventory. Audio is applied instantly so the scene does not begin with a fade.
        TryGrantDailyCapsForCurrentDay();
        GameAudioManager.PlaySfx(SfxId.Day_Start);
        NotifyDayChanged();
        NotifyPhaseChanged();
        ApplyAudioForCurrentPhase(instant: true);
    }

    public bool CanEditMachine()
    {
        // Same condition as CanLoadCaps.
        return currentPhase == DayPhase.MorningPrep && !hasMachineRunToday && !machineRunning;
    }

    /// <summary>
    /// Загрузка крышек в машину разрешена до первого запуска машины этим днём.
    /// После перегрева (HasMachineRunToday=true) загрузка до завтра запрещена.
    /// </summary>
    public bool CanLoadCaps()
    {
        return currentPhase == DayPhase.MorningPrep && !hasMachineRunToday && !machineRunning;
    }

    public bool CanStartMachine(CapLoader loader, out string reason)
    {
        // The checks run in order and the first failure sets the reason. For example, an empty
        // loader in ShopOpen reports the phase, not the loader.
        reason = string.Empty;

        if (currentPhase != DayPhase.MorningPrep)
        {
            reason = "Машину можно запускать только утром.";
            return false;
        }

        if (hasMachineRunToday)
        {
            reason = "Машина уже перегрелась до завтра.";
            return false;
        }

        if (machineRunning)
        {
            reason = "Машина уже работает.";
            return false;
        }

        // A null loader is treated the same as an empty one.
        if (loader == null || !loader.HasCaps)
        {
            reason = "Загрузчик пуст.";
            return false;
        }

        // Needs an empty hand; a missing playerHand skips this check.
        if (playerHand != null && !playerHand.IsEmpty)
        {
            reason = "Сначала освободи руки.";
            return false;
        }

        return true;
    }

    public bool BeginMachineRun(CapLoader loader, out string reason)
    {
        if (!CanStartMachine(loader, out reason))
            return false;

        // Set before SetPhase so PhaseChanged listeners already see MachineRunning as true.
        machineRunning = true;
        GameAudioManager.PlaySfx(SfxId.Machine_Start);

        if (controlMachineHum && machineHumSfx != SfxId.None)
            GameAudioManager.PlayLoopingSfx(machineHumSfx, restartIfSame: true, machineHumFadeDuration);

        SetPhase(DayPhase.MachineRunning);
        return true;
    }

    public void FinishMachineRun()
    {
        // Marking the run as done locks loading and editing until TryStartNextDay.
        machineRunning = false;
        hasMachineRunToday = true;

        // Uses the same condition as the start of the hum in BeginMachineRun.
        if (controlMachineHum && machineHumSfx != SfxId.None)
            GameAudioManager.StopLoopingSfx(machineHumSfx, machineHumFadeDuration);

        // Depends only on the id, not on controlMachineHum.
        if (machineStopSfx != SfxId.None)
            GameAudioManager.PlaySfx(machineStopSfx);

        SetPhase(DayPhase.ReadyToOpen);
    }

    public bool CanOpenShop(out string reason)
    {
        reason = string.Empty;

        // Checked before the phase, so a running machine gives this message first.
        if (machineRunning)
        {
            reason = "Машина ещё работает.";
            return false;
        }

        if (currentPhase != DayPhase.ReadyToOpen)
        {
            // A machine that already ran but is in the wrong phase, such as ShopOpen or DayWrapUp,
            // gets the general message. Otherwise the player is told to run the machine first.
            reason = hasMachineRunToday
                ? "Сейчас нельзя открыть мастерскую."
                : "Сначала запусти машину.";
            return false;
        }

        if (playerHand != null && !playerHand.IsEmpty)
        {
            reason = "Сначала освободи руки.";
            return false;
        }

        return true;
    }

    public bool TryOpenShop(out string reason)
    {
        if (!CanOpenShop(out reason))
            return false;

        GameAudioManager.PlaySfx(SfxId.Shop_Open);
        // The phase is switched before the tutorial is notified, so the tutorial sees ShopOpen.
        SetPhase(DayPhase.ShopOpen);
        TutorialManager.NotifyShopOpened();
        return true;
    }

    /// <summary>
    /// Проверяет, можно ли закрыть мастерскую и перейти к подготовке следующего дня.
    ///
    /// При закрытии любой клиент, который не получил заказ, автоматически уходит с отказом.
    /// </summary>
    public bool CanCloseShop(out string reason)
    {
        reason = string.Empty;

        if (currentPhase != DayPhase.ShopOpen)
        {
            reason = "Мастерская сейчас не открыта.";
            return false;
        }

        return true;
    }

    public bool TryCloseShop(out string reason)
    {
        if (!CanCloseShop(out reason))
            return false;

        // The count is read and logged before RefuseAllUnservedCustomers runs, and both happen
        // before the phase moves to DayWrapUp.
        if (customerManager != null && customerManager.HasUnservedCustomers())
        {
            int unserved = customerManager.CountUnservedCustomers();
            Debug.Log($"Мастерская закрыта с необслуженными клиентами: {unserved}", this);
            customerManager.RefuseAllUnservedCustomers();
        }

        GameAudioManager.PlaySfx(SfxId.Shop_Close);
        SetPhase(DayPhase.DayWrapUp);
        return true;
    }

    public bool CanStartNextDay(out string reason)
    {
        reason = string.Empty;

        if (currentPhase != DayPhase.DayWrapUp)
        {
            reason = "День ещё не завершён.";
            return false;
        }

        if (machineRunning)
        {
            reason = "Машина ещё работает.";
            return false;
        }

        if (playerHand != null && !playerHand.IsEmpty)
        {
            reason = "Сначала освободи руки.";
            return false;
        }

        // Any bottle left on the bottling rail blocks the next day.
        if (bottlingQueue != null && bottlingQueue.Count > 0)
        {
            reason = "Бутылиратор забит. Освободи рельсу, чтобы оставшиеся флаконы выкатились.";
            return false;
        }

        return true;
    }

    public bool TryStartNextDay(out string reason)
    {
        if (!CanStartNextDay(out reason))
            return false;

        // The counter advances and both machine flags are cleared before the cap grant, so the
        // grant runs for the new day number.
        dayNumber++;
        hasMachineRunToday = false;
        machineRunning = false;

        if (controlMachineHum && machineHumSfx != SfxId.None)
            GameAudioManager.StopLoopingSfx(machineHumSfx, 0f);

        // Example: going from day 1 to 2 with lastCapSupplyDayNumber at 1, the guard passes,
        // capsPerDay caps are added and the value becomes 2.
        TryGrantDailyCapsForCurrentDay();
        GameAudioManager.PlaySfx(SfxId.Day_Start);
        NotifyDayChanged();
        SetPhase(DayPhase.MorningPrep);

        TutorialManager.NotifyNextDayStarted();
        return true;
    }

    public void SetPhase(DayPhase phase)
    {
        // If the phase is the same, nothing happens: no event, no audio change, no log.
        if (currentPhase == phase)
            return;

        currentPhase = phase;
        NotifyPhaseChanged();
        ApplyAudioForCurrentPhase();

        Debug.Log($"Day phase changed: {currentPhase}", this);
    }


    /// <summary>
    /// Увеличивает число крышек, которые попадают в рабочий ящик в начале дня.
    /// Пример: было 6, добавили +1 => станет 7.
    /// </summary>
    public void IncreaseCapsPerDay(int amount)
    {
        // Negative amounts become 0 and are ignored. For example, -3 leaves capsPerDay unchanged.
        amount = Mathf.Max(0, amount);
        if (amount <= 0)
            return;

        capsPerDay += amount;

        if (logUpgrades)
            Debug.Log($"Улучшение: крышек утром теперь {capsPerDay}.", this);
    }

    /// <summary>
    /// Увеличивает количество волн клиентов в дневном ритме.
    /// </summary>
    public void IncreaseCustomerWavesPerDay(int amount)
    {
        // Same clamping as IncreaseCapsPerDay.
        amount = Mathf.Max(0, amount);
        if (amount <= 0)
            return;

        customerWavesPerDay += amount;

        if (logUpgrades)
            Debug.Log($"Улучшение: волн клиентов в день теперь {customerWavesPerDay}.", this);
    }

    /// <summary>
    /// Debug/test-only: позволяет выдать крышки прямо во время игры.
    /// </summary>
    public void DebugGrantDailyCapsNow()
    {
        // Resetting the marker lets the current day pass the one-per-day guard again. The other
        // guards still apply.
        lastCapSupplyDayNumber = 0;
        TryGrantDailyCapsForCurrentDay();
    }

    private void TryGrantDailyCapsForCurrentDay()
    {
        if (!grantCapsAtStartOfDay)
            return;

        if (capsPerDay <= 0)
            return;

        // Blocks a second grant on the same day, for example after Start on day 1 has already
        // supplied it.
        if (lastCapSupplyDayNumber == dayNumber)
            return;

        if (dayNumber <= 1 && !grantCapsOnFirstDay)
        {
            // The skipped first day is recorded, so later calls that day do not grant caps either.
            lastCapSupplyDayNumber = dayNumber;

            if (logDailyCapSupply)
                Debug.Log("Ежедневная выдача крышек за первый день пропущена.", this);

            return;
        }

        if (capInventoryManager == null)
            capInventoryManager = FindFirstObjectByType<CapInventoryManager>();

        if (capInventoryManager == null)
        {
            Debug.LogWarning("DayManager: не найден CapInventoryManager, ежедневные крышки не выданы.", this);
            // lastCapSupplyDayNumber stays unchanged here, so a later call on the same day can try
            // again.
            return;
        }

        // The log shows the returned count, which this code does not assume equals capsPerDay. The
        // day is marked only after the call.
        int added = capInventoryManager.AddDefaultCaps(capsPerDay);
        lastCapSupplyDayNumber = dayNumber;

        if (logDailyCapSupply)
        {
            Debug.Log(
                $"Начало дня {dayNumber}: в рабочий ящик добавлены крышки: +{added}. " +
                $"Теперь в ящике: {capInventoryManager.Count}",
                this);
        }
    }

    private void ApplyAudioForCurrentPhase(bool instant = false)
    {
        // With instant set, both fades are zero; otherwise each uses its own configured duration.
        float musicFade = instant ? 0f : phaseMusicFadeDuration;
        float ambienceFade = instant ? 0f : ambienceFadeDuration;

        if (controlMusicByDayPhase)
        {
            // Only ShopOpen uses openShopMusic; the other four phases share closedShopMusic, and a
            // target of None stops the music.
            MusicId targetMusic = currentPhase == DayPhase.ShopOpen ? openShopMusic : closedShopMusic;

            if (targetMusic == MusicId.None)
                GameAudioManager.StopMusic(musicFade);
            else
                GameAudioManager.PlayMusic(targetMusic, restartIfSame: false, fadeDuration: musicFade);
        }

        if (controlCustomerChatterByDayPhase)
        {
            // Chatter plays only in ShopOpen with a set ambience; every other case stops the
            // ambience.
            if (currentPhase == DayPhase.ShopOpen && shopOpenAmbience != AmbienceId.None)
                GameAudioManager.PlayAmbience(shopOpenAmbience, restartIfSame: false, fadeDuration: ambienceFade);
            else
                GameAudioManager.StopAmbience(ambienceFade);
        }
    }

    private void NotifyPhaseChanged()
    {
        // Does nothing when there are no subscribers.
        PhaseChanged?.Invoke(currentPhase);
    }

    private void NotifyDayChanged()
    {
        DayChanged?.Invoke(dayNumber);
    }
}

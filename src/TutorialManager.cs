/*
 * Runs a linear, step-by-step tutorial. It walks an ordered list of step definitions, shows each
 * step's text in a panel and points a marker at a scene object tied to that step. Gameplay code
 * reports progress through the static Notify methods, which advance only when the reported step is
 * the current one. Each frame, Update can also complete a step once the player has looked at its
 * target long enough, or when hand, loader or day state already shows the action was done.
 * Completing or skipping hides the UI and can record completion in PlayerPrefs, which Start reads
 * to skip the tutorial later.
 */
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// When tutorialEnabled is false, Start only hides the UI. BeginTutorial itself does not check
    /// this flag, so it can still be started from the context menu or by other code.
    /// </summary>
    [Header("State")]
    [SerializeField] private bool tutorialEnabled = true;
    [SerializeField] private bool startTutorialOnStart = true;
    /// <summary>
    /// When set, an empty steps list is filled with the built-in sequence in Awake, and again in
    /// BeginTutorial if the list is still empty then.
    /// </summary>
    [SerializeField] private bool createDefaultStepsIfEmpty = true;
    [SerializeField] private bool logTutorialEvents = true;

    [Header("Saving")]
    [SerializeField] private bool usePlayerPrefs;
    /// <summary>
    /// Takes effect only when usePlayerPrefs is also true, and only if the stored value under the
    /// key is exactly 1.
    /// </summary>
    [SerializeField] private bool skipIfAlreadyCompleted;
    [SerializeField] private string completedPlayerPrefsKey = "HexCaps_TutorialCompleted";

    [Header("References")]
    [SerializeField] private TutorialPanelUI panelUI;
    [SerializeField] private TutorialTargetMarker targetMarker;
    [SerializeField] private PlayerInteractor playerInteractor;
    [SerializeField] private PlayerHand playerHand;
    [SerializeField] private CapLoader capLoader;
    [SerializeField] private DayManager dayManager;

    [Header("Tutorial Targets")]
    [SerializeField] private Transform demandForecastTarget;
    [SerializeField] private Transform moduleAreaTarget;
    [SerializeField] private Transform moduleShopTarget;
    [SerializeField] private Transform capInventoryBoxTarget;
    [SerializeField] private Transform capLoaderTarget;
    [SerializeField] private Transform machineLeverTarget;
    [SerializeField] private Transform potionRailTarget;
    [SerializeField] private Transform openShopLeverTarget;
    [SerializeField] private Transform customerAreaTarget;
    [SerializeField] private Transform wholesalerTarget;
    [SerializeField] private Transform nextDayLeverTarget;
    [SerializeField] private Transform returnedCapsTarget;
    [SerializeField] private Transform collectionBoardTarget;

    [Header("Look Completion")]
    [SerializeField] private bool allowLookCompletion = true;
    /// <summary>
    /// Seconds of unbroken gaze needed for look completion. At 60 fps (about 0.0167 s per frame),
    /// 0.45 takes roughly 27 consecutive frames of looking.
    /// </summary>
    [SerializeField, Min(0.05f)] private float lookAtTargetSeconds = 0.45f;

    [Header("Fallback Auto Checks")]
    [SerializeField] private bool autoCompleteFromPlayerHand = true;
    [SerializeField] private bool autoCompleteFromDayState = true;

    [Header("Steps")]
    [SerializeField] private List<TutorialStepDefinition> steps = new List<TutorialStepDefinition>();

    /// <summary>
    /// Holds -1 while not running. Otherwise it indexes steps, and it briefly equals steps.Count
    /// just before CompleteTutorial resets it.
    /// </summary>
    private int currentStepIndex = -1;
    private bool isRunning;
    /// <summary>
    /// Accumulated unscaled seconds of looking at the current step's target. It is reset on every
    /// step change, every frame the gaze breaks, and when the step has no look completion.
    /// </summary>
    private float lookTimer;
    /// <summary>
    /// Day number captured when the tutorial begins. The StartNextDay fallback compares against it,
    /// and it stays -1 when no DayManager was found.
    /// </summary>
    private int dayNumberAtStart = -1;

    /// <summary>
    /// Set by the first instance to run Awake. The static Notify helpers do nothing while it is
    /// null.
    /// </summary>
    public static TutorialManager Instance { get; private set; }

    public bool IsRunning => isRunning;

    /// <summary>
    /// Returns None when stopped or when the index is out of range, so comparisons against real
    /// step ids are false outside a run.
    /// </summary>
    public TutorialStepId CurrentStepId
    {
        get
        {
            if (!isRunning || !IsValidStepIndex(currentStepIndex))
            {
                return TutorialStepId.None;
            }

            return steps[currentStepIndex].id;
        }
    }

    /// <summary>
    /// Enforces one manager. A second instance destroys its own GameObject and returns before
    /// resolving references or building steps. The surviving instance then fills missing references
    /// and default steps, so it is ready before any Start runs.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (panelUI == null)
        {
            panelUI = FindFirstObjectByType<TutorialPanelUI>();
        }

        if (targetMarker == null)
        {
            targetMarker = FindFirstObjectByType<TutorialTargetMarker>();
        }

        if (playerInteractor == null)
        {
            playerInteractor = FindFirstObjectByType<PlayerInteractor>();
        }

        if (playerHand == null)
        {
            playerHand = FindFirstObjectByType<PlayerHand>();
        }

        if (capLoader == null)
        {
            capLoader = FindFirstObjectByType<CapLoader>();
        }

        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }

        EnsureDefaultSteps();
    }

    /// <summary>
    /// Checked in order: disabled, already completed, then auto-start. Every path that does not
    /// begin the tutorial hides the panel and marker, so leftover scene UI does not stay visible.
    /// </summary>
    private void Start()
    {
        if (!tutorialEnabled)
        {
            HideAll();
            return;
        }

        if (skipIfAlreadyCompleted && usePlayerPrefs && PlayerPrefs.GetInt(completedPlayerPrefsKey, 0) == 1)
        {
            HideAll();
            return;
        }

        if (startTutorialOnStart)
        {
            BeginTutorial();
        }
        else
        {
            HideAll();
        }
    }

    /// <summary>
    /// Look completion runs before the fallback checks, so both can advance one step each in the
    /// same frame.
    /// </summary>
    private void Update()
    {
        if (!isRunning)
        {
            return;
        }

        HandleLookCompletion();
        HandleFallbackAutoChecks();
    }

    /// <summary>
    /// Always restarts from index 0, even while a run is in progress. It returns without starting
    /// if no steps exist even after trying the defaults.
    /// </summary>
    [ContextMenu("Begin Tutorial")]
    public void BeginTutorial()
    {
        if (steps == null || steps.Count == 0)
        {
            EnsureDefaultSteps();

            if (steps.Count == 0)
            {
                return;
            }
        }

        isRunning = true;
        currentStepIndex = 0;
        lookTimer = 0f;
        // Captured here rather than in Awake, so "next day" means a day later than the one on
        // which this run began.
        dayNumberAtStart = dayManager != null ? dayManager.DayNumber : -1;

        ShowCurrentStep();

        if (logTutorialEvents)
        {
            Debug.Log("Tutorial started.", this);
        }
    }

    /// <summary>
    /// Clears the stored completion flag before starting, so that a later Start does not skip the
    /// tutorial.
    /// </summary>
    [ContextMenu("Restart Tutorial")]
    public void RestartTutorial()
    {
        if (usePlayerPrefs)
        {
            PlayerPrefs.DeleteKey(completedPlayerPrefsKey);
            PlayerPrefs.Save();
        }

        BeginTutorial();
    }

    /// <summary>
    /// Also used when the last step is passed and when a step cannot be shown. Skipping therefore
    /// stores the same completion flag as finishing.
    /// </summary>
    [ContextMenu("Complete Tutorial")]
    public void CompleteTutorial()
    {
        isRunning = false;
        currentStepIndex = -1;
        lookTimer = 0f;

        HideAll();

        if (usePlayerPrefs)
        {
            PlayerPrefs.SetInt(completedPlayerPrefsKey, 1);
            PlayerPrefs.Save();
        }

        if (logTutorialEvents)
        {
            Debug.Log("Tutorial completed.", this);
        }
    }

    /// <summary>
    /// The manual path, which is allowed only if the current step permits it. On the Finished step
    /// this moves past the end, which then completes the tutorial.
    /// </summary>
    public void AdvanceManually()
    {
        if (!isRunning)
        {
            return;
        }

        TutorialStepDefinition currentStep = GetCurrentStep();

        if (currentStep == null)
        {
            return;
        }

        if (!currentStep.allowManualAdvance)
        {
            return;
        }

        CompleteCurrentStep("manual");
    }

    public void SkipTutorial()
    {
        CompleteTutorial();
    }

    public bool IsCurrentStep(TutorialStepId stepId)
    {
        return isRunning && CurrentStepId == stepId;
    }

    /// <summary>
    /// Completes the current step only when stepId matches it. Reports for earlier or later steps
    /// are dropped, not queued, so an action done ahead of time does not count later.
    /// </summary>
    public void Notify(TutorialStepId stepId)
    {
        if (!isRunning)
        {
            return;
        }

        if (CurrentStepId != stepId)
        {
            return;
        }

        CompleteCurrentStep(stepId.ToString());
    }

    /// <summary>
    /// Static entry point for gameplay code. It is safe to call when no manager exists or when the
    /// tutorial is not running.
    /// </summary>
    public static void NotifyCheckpoint(TutorialStepId stepId)
    {
        if (Instance != null)
        {
            Instance.Notify(stepId);
        }
    }

    public static void NotifyDemandForecastChecked()
    {
        NotifyCheckpoint(TutorialStepId.CheckDemandForecast);
    }

    /// <summary>
    /// Only logs while on PrepareModules. That step is never completed here, so it needs manual
    /// advance.
    /// </summary>
    public static void NotifyModulePickedUp()
    {
        if (Instance == null)
        {
            return;
        }

        if (Instance.logTutorialEvents && Instance.IsCurrentStep(TutorialStepId.PrepareModules))
        {
            Debug.Log("Tutorial: насадка взята. Шаг установки насадок остаётся ручным.", Instance);
        }
    }

    public static void NotifyShopUsed()
    {
        NotifyCheckpoint(TutorialStepId.UseShop);
    }

    /// <summary>
    /// A bent cap first tries CollectReturnedCap. The TakeCap notify still runs afterwards, so if
    /// the first call advanced onto a TakeCap step, that step completes at once. In the default
    /// order CollectReturnedCap is followed by PlaceCapOnCollectionBoard, so this chaining does not
    /// occur there.
    /// </summary>
    public static void NotifyCapPickedUp(CapInstance cap = null)
    {
        if (Instance == null)
        {
            return;
        }

        if (cap != null && cap.isBent)
        {
            Instance.Notify(TutorialStepId.CollectReturnedCap);
        }

        Instance.Notify(TutorialStepId.TakeCap);
    }

    public static void NotifyCapLoaded()
    {
        NotifyCheckpoint(TutorialStepId.LoadCap);
    }

    public static void NotifyMachineStarted()
    {
        NotifyCheckpoint(TutorialStepId.StartMachine);
    }

    public static void NotifyBottleCreated()
    {
    }

    public static void NotifyBottlePickedUp()
    {
        NotifyCheckpoint(TutorialStepId.TakeBottle);
    }

    public static void NotifyShopOpened()
    {
        NotifyCheckpoint(TutorialStepId.OpenShop);
    }

    public static void NotifyCustomerDialogueOpened()
    {
        NotifyCheckpoint(TutorialStepId.TalkToCustomer);
    }

    public static void NotifyCustomerServed()
    {
        NotifyCheckpoint(TutorialStepId.ServeCustomer);
    }

    public static void NotifyWholesalerSold()
    {
        NotifyCheckpoint(TutorialStepId.SellToWholesaler);
    }

    public static void NotifyNextDayStarted()
    {
        NotifyCheckpoint(TutorialStepId.StartNextDay);
    }

    /// <summary>
    /// Advances CollectReturnedCap regardless of the cap argument, unlike NotifyCapPickedUp, which
    /// requires a bent cap.
    /// </summary>
    public static void NotifyReturnedCapPickedUp(CapInstance cap = null)
    {
        NotifyCheckpoint(TutorialStepId.CollectReturnedCap);
    }

    public static void NotifyCapPlacedOnCollectionBoard()
    {
        NotifyCheckpoint(TutorialStepId.PlaceCapOnCollectionBoard);
    }

    /// <summary>
    /// The single place where the index moves forward. The reason string is only used in the log
    /// message.
    /// </summary>
    private void CompleteCurrentStep(string reason)
    {
        if (!isRunning)
        {
            return;
        }

        TutorialStepDefinition currentStep = GetCurrentStep();

        if (logTutorialEvents && currentStep != null)
        {
            Debug.Log($"Tutorial step completed: {currentStep.id}. Reason: {reason}", this);
        }

        // Steps past the end trigger completion instead of showing anything. For example, with 16
        // steps, finishing index 15 yields 16, which is invalid, so CompleteTutorial runs.
        currentStepIndex++;
        lookTimer = 0f;

        if (!IsValidStepIndex(currentStepIndex))
        {
            CompleteTutorial();
            return;
        }

        ShowCurrentStep();
    }

    /// <summary>
    /// Shows the panel with a 1-based position (index 0 is shown as 1 of steps.Count) and the
    /// manager itself, then updates the marker. A null step ends the tutorial.
    /// </summary>
    private void ShowCurrentStep()
    {
        TutorialStepDefinition step = GetCurrentStep();

        if (step == null)
        {
            CompleteTutorial();
            return;
        }

        // The Finished step always passes a completion label and clears the marker, whatever its
        // showTargetMarker setting is.
        if (step.id == TutorialStepId.Finished)
        {
            if (panelUI != null)
            {
                panelUI.Show(
                    this,
                    step.title,
                    step.body,
                    currentStepIndex + 1,
                    steps.Count,
                    "завершить",
                    "скрыть обучение",
                    step.allowManualAdvance
                );
            }

            SetMarkerTarget(null);
            return;
        }

        if (panelUI != null)
        {
            // Steps without manual advance get an empty label, so they can only move on through
            // Notify, look completion or the fallback checks.
            string completeButtonLabel = step.allowManualAdvance ? "далее" : string.Empty;

            panelUI.Show(
                this,
                step.title,
                step.body,
                currentStepIndex + 1,
                steps.Count,
                completeButtonLabel,
                "скрыть обучение",
                step.allowManualAdvance
            );
        }

        // The marker is cleared, not left on the previous target, when the step hides it or has no
        // mapped target.
        Transform target = step.showTargetMarker ? GetTargetForStep(step.id) : null;
        SetMarkerTarget(target);
    }

    private void SetMarkerTarget(Transform target)
    {
        if (targetMarker == null)
        {
            return;
        }

        targetMarker.SetTarget(target);
    }

    private void HideAll()
    {
        if (panelUI != null)
        {
            panelUI.Hide();
        }

        SetMarkerTarget(null);
    }

    private TutorialStepDefinition GetCurrentStep()
    {
        if (!IsValidStepIndex(currentStepIndex))
        {
            return null;
        }

        return steps[currentStepIndex];
    }

    /// <summary>
    /// Also guards against a null list, so callers can index steps directly after it returns true.
    /// </summary>
    private bool IsValidStepIndex(int index)
    {
        return steps != null && index >= 0 && index < steps.Count;
    }

    /// <summary>
    /// Completes the current step after lookAtTargetSeconds of continuous gaze. Any frame without a
    /// valid step, target or hit resets the timer, so glances do not add up across breaks.
    /// </summary>
    private void HandleLookCompletion()
    {
        if (!allowLookCompletion)
        {
            return;
        }

        TutorialStepDefinition step = GetCurrentStep();

        if (step == null || !step.completeWhenLookingAtTarget)
        {
            lookTimer = 0f;
            return;
        }

        Transform target = GetTargetForStep(step.id);

        if (target == null)
        {
            lookTimer = 0f;
            return;
        }

        if (IsPlayerLookingAtTarget(target))
        {
            // Unscaled time keeps the countdown running even if Time.timeScale is 0 or slowed.
            lookTimer += Time.unscaledDeltaTime;

            if (lookTimer >= lookAtTargetSeconds)
            {
                CompleteCurrentStep("looked-at-target");
            }
        }
        else
        {
            lookTimer = 0f;
        }
    }

    /// <summary>
    /// Polls state for actions whose Notify call may not have happened. It returns after the first
    /// match, so at most one step advances per frame from here. Each branch is also gated on
    /// CurrentStepId, so a stale state cannot skip ahead.
    /// </summary>
    private void HandleFallbackAutoChecks()
    {
        if (autoCompleteFromPlayerHand && playerHand != null)
        {
            if (CurrentStepId == TutorialStepId.TakeCap && playerHand.HasCaps)
            {
                Notify(TutorialStepId.TakeCap);
                return;
            }

            if (CurrentStepId == TutorialStepId.TakeBottle && playerHand.HasBottle)
            {
                Notify(TutorialStepId.TakeBottle);
                return;
            }

            // Only a bent active cap counts, so holding an ordinary cap on this step does not
            // complete it.
            if (CurrentStepId == TutorialStepId.CollectReturnedCap && playerHand.HasCaps)
            {
                CapInstance activeCap = playerHand.GetActiveCap();

                if (activeCap != null && activeCap.isBent)
                {
                    Notify(TutorialStepId.CollectReturnedCap);
                    return;
                }
            }
        }

        // Any cap in the loader counts, including caps loaded before this step became current.
        if (capLoader != null && CurrentStepId == TutorialStepId.LoadCap && capLoader.Count > 0)
        {
            Notify(TutorialStepId.LoadCap);
            return;
        }

        if (autoCompleteFromDayState && dayManager != null)
        {
            if (CurrentStepId == TutorialStepId.StartMachine)
            {
                // Also accepts a run that already happened today, so a machine run finished before
                // this step was shown still completes it.
                if (dayManager.MachineRunning || dayManager.HasMachineRunToday)
                {
                    Notify(TutorialStepId.StartMachine);
                    return;
                }
            }

            if (CurrentStepId == TutorialStepId.OpenShop && dayManager.IsShopOpen)
            {
                Notify(TutorialStepId.OpenShop);
                return;
            }

            // Needs a captured day number above 0 and a later current day. For example, start on
            // day 1, then DayNumber becomes 2, so the step completes. With no DayManager at begin,
            // -1 blocks this check.
            if (CurrentStepId == TutorialStepId.StartNextDay && dayNumberAtStart > 0 && dayManager.DayNumber > dayNumberAtStart)
            {
                Notify(TutorialStepId.StartNextDay);
                return;
            }
        }
    }

    /// <summary>
    /// Uses the interactor's current hit rather than a raycast of its own, so gaze only counts at
    /// whatever range and layers that hit uses.
    /// </summary>
    private bool IsPlayerLookingAtTarget(Transform target)
    {
        if (target == null || playerInteractor == null || !playerInteractor.HasHit)
        {
            return false;
        }

        Transform hitTransform = playerInteractor.CurrentHit.transform;

        if (hitTransform == null)
        {
            return false;
        }

        if (hitTransform == target)
        {
            return true;
        }

        if (hitTransform.IsChildOf(target))
        {
            return true;
        }

        // Also accepts hitting a parent of the target, so a marker placed on a child object still
        // registers when the collider sits higher in the hierarchy.
        return target.IsChildOf(hitTransform);
    }

    /// <summary>
    /// Intro, Finished and any unlisted id map to null, which disables both the marker and look
    /// completion for them.
    /// </summary>
    private Transform GetTargetForStep(TutorialStepId stepId)
    {
        switch (stepId)
        {
            case TutorialStepId.CheckDemandForecast:
                return demandForecastTarget;

            case TutorialStepId.PrepareModules:
                return moduleAreaTarget;

            case TutorialStepId.UseShop:
                return moduleShopTarget;

            case TutorialStepId.TakeCap:
                return capInventoryBoxTarget;

            case TutorialStepId.LoadCap:
                return capLoaderTarget;

            case TutorialStepId.StartMachine:
                return machineLeverTarget;

            case TutorialStepId.TakeBottle:
                return potionRailTarget;

            case TutorialStepId.OpenShop:
                return openShopLeverTarget;

            // Both customer steps point at the same area, so the marker stays put when moving from
            // talking to serving.
            case TutorialStepId.TalkToCustomer:
            case TutorialStepId.ServeCustomer:
                return customerAreaTarget;

            case TutorialStepId.SellToWholesaler:
                return wholesalerTarget;

            case TutorialStepId.StartNextDay:
                return nextDayLeverTarget;

            case TutorialStepId.CollectReturnedCap:
                return returnedCapsTarget;

            case TutorialStepId.PlaceCapOnCollectionBoard:
                return collectionBoardTarget;

            default:
                return null;
        }
    }

    /// <summary>
    /// Fills the list only when it is empty and the option is on. An Inspector-authored list of any
    /// length is left untouched. The built-in sequence has 16 steps, from Intro to Finished.
    /// </summary>
    private void EnsureDefaultSteps()
    {
        if (!createDefaultStepsIfEmpty)
        {
            return;
        }

        if (steps == null)
        {
            steps = new List<TutorialStepDefinition>();
        }

        if (steps.Count > 0)
        {
            return;
        }

        // The trailing booleans follow the constructor order: allowManualAdvance,
        // completeWhenLookingAtTarget, showTargetMarker.
        steps.Add(new TutorialStepDefinition(
            TutorialStepId.Intro,
            "Добро пожаловать в Hex & Caps",
            "Ты работаешь в мастерской мехаведьмы. Сегодня нужно подготовить hex-машину, сварить флаконы, открыть мастерскую и продать зелья.\n\nОбучение не блокирует игру жёстко: если шаг завис или ты уже понял механику, нажми Enter.",
            true,
            false,
            true
        ));

        // The only built-in step with look completion turned on. Looking at the demand forecast
        // target advances it.
        steps.Add(new TutorialStepDefinition(
            TutorialStepId.CheckDemandForecast,
            "1. Посмотри спрос дня",
            "Сначала взгляни на доску прогноза. Она показывает, какие свойства сегодня чаще будут нужны клиентам: яд, редкость, святость, сонливость, некромантская безопасность и так далее.\n\nНаведи взгляд на доску или нажми Enter, когда понял.",
            true,
            true,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.PrepareModules,
            "2. Подготовь насадки",
            "Теперь настрой hex-машину. Возьми бесплатные насадки рядом с машиной или используй уже установленные.\n\nНасадки меняют свойства крышек и иногда направляют их по разным выходам. Поставь 1–2 насадки так, чтобы они помогали под сегодняшний спрос.\n\nЭтот шаг завершается вручную: нажми Enter, когда насадки стоят как надо.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.UseShop,
            "3. Загляни в магазин насадок",
            "В магазине можно купить дополнительную насадку или обновить предложения. Это необязательный, но важный способ подготовиться к заказам.\n\nКупи насадку, если хватает монет, или просто запомни магазин и нажми Enter.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.TakeCap,
            "4. Возьми крышку",
            "Теперь возьми крышку из рабочего ящика. Крышка пройдёт через hex-машину, станет частью флакона, а после продажи вернётся с историей.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.LoadCap,
            "5. Загрузи крышку",
            "Загрузи крышку в загрузчик hex-машины. После этого она будет готова к запуску.\n\nВажно: мы сначала настраивали насадки, и только потом загружаем крышки, чтобы случайно не запустить пустую или неподготовленную схему.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.StartMachine,
            "6. Запусти hex-машину",
            "Освободи руки и дёрни рычаг машины. Крышки поедут по маршруту, получат свойства от насадок и превратятся во флаконы.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.TakeBottle,
            "7. Возьми готовый флакон",
            "После прогона флаконы появляются на рельсе. Возьми один флакон в руку и посмотри его свойства в правой инфо-панели.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.OpenShop,
            "8. Открой мастерскую",
            "Когда есть готовые флаконы, открой мастерскую для клиентов. После открытия начнут приходить посетители с заказами.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.TalkToCustomer,
            "9. Поговори с клиентом",
            "Подойди к клиенту и открой диалог. В заказе видно, подходит ли флакон и сколько монет ты получишь за продажу.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.ServeCustomer,
            "10. Продай флакон",
            "Отдай клиенту подходящий флакон. Хороший заказ платит нормально, идеальный — больше. Плохой заказ или отказ почти ничего не дают.\n\nПосле продажи крышка не возвращается сразу: она придёт на следующее утро уже с историей.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.SellToWholesaler,
            "11. Оптовик для лишних флаконов",
            "Если на рельсе остались ненужные флаконы, их можно продать оптовику. Это обычно менее выгодно, чем клиентам, зато быстро очищает рельсу.\n\nПродай партию оптовику или нажми Enter, если флаконов нет или ты не хочешь продавать.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.StartNextDay,
            "12. Заверши день",
            "Когда клиенты обслужены и дела закончены, закрой мастерскую и начни следующий день. Утром вернутся крышки от проданных клиентам флаконов.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.CollectReturnedCap,
            "13. Забери вернувшуюся крышку",
            "Крышки, которые ушли с клиентами, возвращаются утром помятыми и с новой историей.\n\nЗабери такую крышку. Если она появилась не в ящике, а в точке возврата — подойди к ней и возьми.",
            true,
            false,
            true
        ));

        steps.Add(new TutorialStepDefinition(
            TutorialStepId.PlaceCapOnCollectionBoard,
            "14. Бинго-стена крышек",
            "Помятые крышки можно ставить на бинго-стену. Каждая ячейка требует свойства своих ряда, колонки и иногда диагонали.\n\nЕсли первая крышка не подходит ни в одну ячейку — это нормально. Просто нажми Enter и вернись к стене позже. Собранные линии дают монеты и постоянные бонусы.",
            true,
            false,
            true
        ));

        // Kept as the last entry. ShowCurrentStep treats this id specially, and advancing past it
        // completes the tutorial.
        steps.Add(new TutorialStepDefinition(
            TutorialStepId.Finished,
            "Обучение завершено",
            "Теперь ты знаешь основной цикл:\n\n• смотри спрос дня\n• ставь насадки\n• загружай крышки\n• запускай hex-машину\n• продавай флаконы клиентам или оптовику\n• возвращай исторические крышки на бинго-стену\n\nДальше мастерская твоя.",
            true,
            false,
            true
        ));
    }

    /// <summary>
    /// Serializable so that steps can be authored in the Inspector. The constructor's argument
    /// order differs from the field declaration order, so positional booleans must follow the
    /// constructor.
    /// </summary>
    [System.Serializable]
    private class TutorialStepDefinition
    {
        public TutorialStepId id;
        public string title;

        [TextArea(3, 8)]
        public string body;

        public bool completeWhenLookingAtTarget;
        public bool allowManualAdvance = true;
        public bool showTargetMarker = true;

        public TutorialStepDefinition(
            TutorialStepId id,
            string title,
            string body,
            bool allowManualAdvance = true,
            bool completeWhenLookingAtTarget = false,
            bool showTargetMarker = true)
        {
            this.id = id;
            this.title = title;
            this.body = body;
            this.allowManualAdvance = allowManualAdvance;
            this.completeWhenLookingAtTarget = completeWhenLookingAtTarget;
            this.showTargetMarker = showTargetMarker;
        }
    }
}

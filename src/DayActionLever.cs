/*
 * Makes a scene object act as a lever for the DayManager's shop day: depending on the configured
 * action it opens, closes or toggles the shop, or starts the next day. Prompts and availability
 * come from the manager's Can* checks, while Interact calls the matching Try* method. While
 * enabled, the lever listens to PhaseChanged and switches between a closed and an open visual to
 * match IsShopOpen.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class DayActionLever : MonoBehaviour, IInteractable
{
    [Header("References")]
    [SerializeField] private DayManager dayManager;

    [Header("Action")]
    [SerializeField] private DayActionType actionType;

    /// <summary>
    /// When false, RefreshVisuals returns at once and the lever visuals stay as the scene set them.
    /// </summary>
    [SerializeField] private bool updateVisualsFromShopState = true;
    [Header("Lever Visuals")]
    [SerializeField] private GameObject closedLeverVisual;
    [SerializeField] private GameObject openLeverVisual;

    private void Awake()
    {
        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }
    }

    private void OnEnable()
    {
        // Looks up the manager again in case it was still missing at Awake, because the
        // subscription below needs it.
        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }

        if (dayManager != null)
        {
            // Added here and removed in OnDisable, so a disabled lever stops reacting to phase
            // changes and re-enabling adds only one handler.
            dayManager.PhaseChanged += HandlePhaseChanged;
        }

        RefreshVisuals();
    }

    private void Start()
    {
        // Start runs after every Awake and OnEnable of the first frame, so this pass reads the
        // manager after its own setup.
        RefreshVisuals();
    }

    private void OnDisable()
    {
        if (dayManager != null)
        {
            dayManager.PhaseChanged -= HandlePhaseChanged;
        }
    }

    /// <summary>
    /// Returns the action's prompt when the manager allows it. Otherwise it returns the block
    /// reason from the matching Can* check, so the player sees why the lever will not work.
    /// </summary>
    public string GetPrompt(PlayerInteractor interactor)
    {
        if (dayManager == null)
            return "Не назначен DayManager";

        switch (actionType)
        {
            case DayActionType.ToggleShopOpenClose:
                // Toggle mode chooses the check from the current state: an open shop offers
                // closing and a closed shop offers opening.
                if (dayManager.IsShopOpen)
                {
                    if (dayManager.CanCloseShop(out string closeBlockReason))
                        return "E — закрыть мастерскую";

                    return closeBlockReason;
                }

                if (dayManager.CanOpenShop(out string openBlockReason))
                    return "E — открыть мастерскую";

                return openBlockReason;

            case DayActionType.OpenShop:
                if (dayManager.CanOpenShop(out string onlyOpenReason))
                    return "E — открыть мастерскую";

                return onlyOpenReason;

            case DayActionType.CloseShop:
                if (dayManager.CanCloseShop(out string onlyCloseReason))
                    return "E — закрыть мастерскую";

                return onlyCloseReason;

            case DayActionType.StartNextDay:
                if (dayManager.CanStartNextDay(out string nextDayReason))
                    return "E — начать следующий день";

                return nextDayReason;

            default:
                return "Неизвестное действие дня";
        }
    }

    /// <summary>
    /// Uses the same checks as GetPrompt but discards the reasons; keep the two in step so the
    /// prompt and availability agree.
    /// </summary>
    public bool CanInteract(PlayerInteractor interactor)
    {
        if (dayManager == null)
            return false;

        switch (actionType)
        {
            case DayActionType.ToggleShopOpenClose:
                return dayManager.IsShopOpen
                    ? dayManager.CanCloseShop(out _)
                    : dayManager.CanOpenShop(out _);

            case DayActionType.OpenShop:
                return dayManager.CanOpenShop(out _);

            case DayActionType.CloseShop:
                return dayManager.CanCloseShop(out _);

            case DayActionType.StartNextDay:
                return dayManager.CanStartNextDay(out _);

            default:
                return false;
        }
    }

    /// <summary>
    /// Calls the Try* counterpart of each check without calling CanInteract first, so the manager's
    /// Try* methods decide whether anything changes.
    /// </summary>
    public void Interact(PlayerInteractor interactor)
    {
        if (dayManager == null)
            return;

        // An action type outside the listed cases leaves success false and message empty, so
        // nothing is logged.
        bool success = false;
        string message = string.Empty;

        switch (actionType)
        {
            case DayActionType.ToggleShopOpenClose:
                if (dayManager.IsShopOpen)
                {
                    success = dayManager.TryCloseShop(out message);
                }
                else
                {
                    success = dayManager.TryOpenShop(out message);
                }
                break;

            case DayActionType.OpenShop:
                success = dayManager.TryOpenShop(out message);
                break;

            case DayActionType.CloseShop:
                success = dayManager.TryCloseShop(out message);
                break;

            case DayActionType.StartNextDay:
                success = dayManager.TryStartNextDay(out message);
                break;
        }

        // Refreshed directly, as well as through PhaseChanged, so the lever matches IsShopOpen
        // after any attempt, including a failed one.
        RefreshVisuals();

        // A failure is only written to the console, and only when the manager gave a non-blank
        // reason.
        if (!success && !string.IsNullOrWhiteSpace(message))
        {
            Debug.Log(message, this);
        }
    }

    /// <summary>
    /// The phase argument is ignored; RefreshVisuals reads IsShopOpen itself.
    /// </summary>
    private void HandlePhaseChanged(DayPhase phase)
    {
        RefreshVisuals();
    }

    /// <summary>
    /// Shows exactly one of the two visuals: the closed one when the shop is shut and the open one
    /// when it is open. A missing visual is skipped.
    /// </summary>
    public void RefreshVisuals()
    {
        if (!updateVisualsFromShopState)
            return;

        if (dayManager == null)
            return;

        bool isOpen = dayManager.IsShopOpen;

        if (closedLeverVisual != null)
            closedLeverVisual.SetActive(!isOpen);

        if (openLeverVisual != null)
            openLeverVisual.SetActive(isOpen);
    }
}

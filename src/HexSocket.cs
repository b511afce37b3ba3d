/*
 * Manages one socket on a hex cell that holds at most one ModuleInstance and trades it with the
 * player's hand. The primary interaction pulls the placed module into the hand, and the secondary
 * one inserts the hand's active module. Both are refused while a DayManager is present and reports
 * that the machine cannot be edited. Every place or take rebuilds a single child visual under the
 * snap point, and PlayHitFeedback bobs that visual with a coroutine.
 */
using System.Collections;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class HexSocket : MonoBehaviour, IInteractable, ISecondaryInteractable
{
    [Header("Identity")]
    [SerializeField] private HexCell parentCell;
    [SerializeField] private SocketIndex index;

    [Header("Snap")]
    [SerializeField] private Transform snapPoint;
    [SerializeField] private Transform hitPoint;

    [Header("Visuals")]
    [SerializeField] private GameObject moduleVisualPrefab;

    [Header("Feedback")]
    [SerializeField] private float hitFeedbackOffset = 0.04f;
    [SerializeField] private float hitFeedbackDuration = 0.08f;

    [Header("Phase")]
    [SerializeField] private DayManager dayManager;

    /// <summary>
    /// The coroutine handle is non-null only while a bob is running, and the rest position is
    /// captured when a bob starts from idle.
    /// </summary>
    private Coroutine hitFeedbackRoutine;
    private Vector3 hitFeedbackRestPosition;

    private ModuleInstance placedModule;
    private GameObject spawnedModuleVisual;

    public HexCell ParentCell => parentCell;
    public SocketIndex Index => index;
    /// <summary>
    /// The getters fall back to the socket's own transform, which covers reads that happen before
    /// Awake has filled the fields in.
    /// </summary>
    public Transform SnapPoint => snapPoint != null ? snapPoint : transform;
    public Transform HitPoint => hitPoint != null ? hitPoint : transform;

    public ModuleInstance PlacedModule => placedModule;
    public bool IsOccupied => placedModule != null;

    private void Awake()
    {
        // This runs from both Awake and OnValidate so the editor also shows the cell. It
        // overwrites the field only when an ancestor or this object has a HexCell, so a
        // hand-assigned cell survives otherwise.
        RefreshParentCellReference();

        if (snapPoint == null)
            snapPoint = transform;

        if (hitPoint == null)
            hitPoint = transform;

        if (dayManager == null)
            dayManager = FindFirstObjectByType<DayManager>();
    }

    private void OnValidate()
    {
        RefreshParentCellReference();
    }

    private void RefreshParentCellReference()
    {
        HexCell foundCell = GetComponentInParent<HexCell>();

        if (foundCell != null)
        {
            parentCell = foundCell;
        }
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        // The locked-phase text is checked first, so it wins over every other prompt.
        if (dayManager != null && !dayManager.CanEditMachine())
        {
            if (IsOccupied)
                return $"Гнездо занято: {placedModule.displayName}\nМашину нельзя менять после запуска";

            return $"Пустое гнездо: {index}\nМашину нельзя менять после запуска";
        }

        if (IsOccupied)
        {
            // This mirrors the capacity check in CanInteract and tells the player why taking the
            // module is refused.
            if (interactor != null &&
                interactor.Hand != null &&
                !interactor.Hand.CanTakeMoreModules())
            {
                return $"Гнездо занято: {placedModule.displayName}\nОсвободи место в руке, чтобы вытащить";
            }

            return $"E — вытащить насадку\n{placedModule.displayName}";
        }

        return $"Пустое гнездо: {index}";
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        if (dayManager != null && !dayManager.CanEditMachine())
            return false;

        if (!IsOccupied)
            return false;

        if (interactor == null || interactor.Hand == null)
            return false;

        return interactor.Hand.CanTakeMoreModules();
    }

    /// <summary>
    /// TakeModuleToHand repeats the occupancy and capacity checks, but not the day-phase check.
    /// </summary>
    public void Interact(PlayerInteractor interactor)
    {
        TakeModuleToHand(interactor.Hand);
    }

    public string GetSecondaryPrompt(PlayerInteractor interactor)
    {
        if (dayManager != null && !dayManager.CanEditMachine())
            return string.Empty;

        if (interactor == null || interactor.Hand == null)
            return string.Empty;

        PlayerHand hand = interactor.Hand;

        if (!hand.HasModule)
            return string.Empty;

        if (IsOccupied)
            return "Гнездо уже занято";

        // The hand can report a module while returning none as active, so the prompt falls back to
        // a generic noun.
        ModuleInstance heldModule = hand.GetActiveModule();
        string moduleName = heldModule != null ? heldModule.displayName : "насадку";

        return $"RMB — вставить {moduleName}";
    }

    public bool CanSecondaryInteract(PlayerInteractor interactor)
    {
        if (dayManager != null && !dayManager.CanEditMachine())
            return false;

        if (IsOccupied)
            return false;

        if (interactor == null || interactor.Hand == null)
            return false;

        return interactor.Hand.HasModule;
    }

    public void SecondaryInteract(PlayerInteractor interactor)
    {
        PlaceModuleFromHand(interactor.Hand);
    }

    private void PlaceModuleFromHand(PlayerHand hand)
    {
        if (hand == null)
            return;

        if (!hand.HasModule)
            return;

        if (IsOccupied)
            return;

        // The module leaves the hand here; if null comes back, the socket stays empty.
        ModuleInstance handModule = hand.RemoveActiveModule();

        if (handModule == null)
            return;

        placedModule = handModule;
        SpawnModuleVisual();

        Debug.Log($"Насадка вставлена в гнездо {index}: {placedModule.displayName}", this);
    }

    private void TakeModuleToHand(PlayerHand hand)
    {
        if (hand == null)
            return;

        if (!IsOccupied)
            return;

        if (!hand.CanTakeMoreModules())
            return;

        ModuleInstance moduleToTake = placedModule;

        // The socket is emptied before the hand is offered the module. If TryAddModule refuses it,
        // the module is put back and its visual respawned, so the module stays in exactly one
        // place.
        placedModule = null;
        ClearModuleVisual();

        bool added = hand.TryAddModule(moduleToTake);

        if (!added)
        {
            placedModule = moduleToTake;
            SpawnModuleVisual();
            return;
        }

        Debug.Log($"Насадка вынута из гнезда {index}: {moduleToTake.displayName}", this);
    }

    private void SpawnModuleVisual()
    {
        // Clearing first keeps at most one visual per socket. With no prefab, the module counts as
        // placed but has no visual, and PlayHitFeedback then does nothing.
        ClearModuleVisual();

        if (placedModule == null)
            return;

        if (moduleVisualPrefab == null)
            return;

        Transform parent = SnapPoint;

        spawnedModuleVisual = Instantiate(
            moduleVisualPrefab,
            parent
        );

        // The prefab's own offset is discarded so the visual sits exactly on the snap point.
        spawnedModuleVisual.transform.localPosition = Vector3.zero;
        spawnedModuleVisual.transform.localRotation = Quaternion.identity;

        ModuleVisualObject visual =
            spawnedModuleVisual.GetComponent<ModuleVisualObject>();

        if (visual != null)
        {
            visual.Initialize(placedModule);
        }
    }

    private void ClearModuleVisual()
    {
        if (spawnedModuleVisual != null)
        {
            // Destroy takes effect at the end of the frame, so the reference is nulled right away
            // for the null checks that follow.
            Destroy(spawnedModuleVisual);
        }

        spawnedModuleVisual = null;
    }

    public void PlayHitFeedback()
    {
        if (spawnedModuleVisual == null)
            return;

        // A new hit restarts the bob instead of running two routines on the same transform; the
        // rest position is read only when no bob is running.
        if (hitFeedbackRoutine != null)
        {
            StopCoroutine(hitFeedbackRoutine);
        }
        else
        {
            hitFeedbackRestPosition = spawnedModuleVisual.transform.localPosition;
        }

        hitFeedbackRoutine =
            StartCoroutine(HitFeedbackRoutine(spawnedModuleVisual.transform));
    }

    private IEnumerator HitFeedbackRoutine(Transform target)
    {
        if (target == null)
            yield break;

        // Starting from the stored rest position rather than the current one keeps a restarted bob
        // from drifting upward. With offset 0.04 and duration 0.08, the visual rises 0.04 over
        // 0.04 s and then returns over 0.04 s.
        Vector3 startPosition = hitFeedbackRestPosition;
        Vector3 raisedPosition = startPosition + Vector3.up * hitFeedbackOffset;

        float halfDuration = hitFeedbackDuration * 0.5f;
        float timer = 0f;

        while (timer < halfDuration)
        {
            timer += Time.deltaTime;

            // Clamp01 caps overshoot from a long frame, for example timer 0.05 over half 0.04
            // gives t = 1.
            float t = Mathf.Clamp01(timer / halfDuration);
            target.localPosition = Vector3.Lerp(startPosition, raisedPosition, t);

            yield return null;
        }

        timer = 0f;

        while (timer < halfDuration)
        {
            timer += Time.deltaTime;

            float t = Mathf.Clamp01(timer / halfDuration);
            target.localPosition = Vector3.Lerp(raisedPosition, startPosition, t);

            yield return null;
        }

        // Landing exactly on the rest position removes the residue of the last lerp step. Clearing
        // the handle lets the next hit read a fresh rest position.
        target.localPosition = startPosition;

        hitFeedbackRoutine = null;
    }
}

/*
 * Routes caps through one track node and lets the player insert or remove a module on Trigger
 * nodes, with a short bounce when the node is hit. Routing looks for a rule in incomingRouteRules
 * that matches the edge the cap arrived on and otherwise uses fallbackRoute; the chosen
 * CapTrackRouteRule then maps the steering action to an outgoing edge. Placing and taking a module
 * moves one ModuleInstance between the player's hand and placedModule, and spawnedModuleVisual is
 * rebuilt or destroyed to match. Several setters at the end copy edges out of fallbackRoute when
 * they are called, so the fallback must be set before those incoming rules are added or updated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CapTrackNode : MonoBehaviour, IInteractable, ISecondaryInteractable
{
    [Header("Node")]
    [SerializeField] private CapTrackNodeType nodeType = CapTrackNodeType.Trigger;
    /// <summary>
    /// Read here only for the Exit prompt text and the ExitIndex property.
    /// </summary>
    [SerializeField] private int exitIndex;
    /// <summary>
    /// Takes effect only through ConsumesDurabilityOnHit, which reports false on Entry and Exit
    /// nodes whatever this is set to.
    /// </summary>
    [SerializeField] private bool consumeDurabilityOnHit = true;

    [Header("Points")]
    [SerializeField] private Transform hitPoint;
    /// <summary>
    /// Parent for the spawned module visual, and the second choice of popup anchor after
    /// popupPoint.
    /// </summary>
    [SerializeField] private Transform moduleSnapPoint;
    /// <summary>
    /// Bounced by PlayHitFeedback only while no module visual is spawned.
    /// </summary>
    [SerializeField] private Transform feedbackTarget;

    [Header("Routes")]
    [Tooltip("Fallback правило, если не найдено правило для конкретного incoming edge.")]
    [SerializeField] private CapTrackRouteRule fallbackRoute = new CapTrackRouteRule();

    [Tooltip("Опциональные правила для разных входящих дорожек. Нужны, если в один узел можно прийти с разных сторон.")]
    [SerializeField] private List<CapTrackRouteRule> incomingRouteRules = new List<CapTrackRouteRule>();

    [Header("Module")]
    [SerializeField] private GameObject moduleVisualPrefab;

    [Header("Feedback")]
    [SerializeField] private float hitFeedbackOffset = 0.04f;
    /// <summary>
    /// Total time of the bounce, split evenly between rising and falling; 0.08 gives 0.04 seconds
    /// each way.
    /// </summary>
    [SerializeField] private float hitFeedbackDuration = 0.08f;
    [SerializeField] private Vector3 popupOffset = new Vector3(0f, 0.16f, 0f);
    /// <summary>
    /// Distance the popup is pushed further away from the camera along the camera-to-popup line.
    /// </summary>
    [SerializeField] private float popupCameraForwardOffset = 0.08f;

    [Header("Phase")]
    [SerializeField] private DayManager dayManager;
    [SerializeField] private Transform popupPoint;

    /// <summary>
    /// Null means the node is empty; IsOccupied and every placement check read this field.
    /// </summary>
    private ModuleInstance placedModule;
    private GameObject spawnedModuleVisual;
    /// <summary>
    /// Non-null while a bounce is running; PlayHitFeedback uses it to decide whether to stop a
    /// bounce and whether to capture a new rest position.
    /// </summary>
    private Coroutine hitFeedbackRoutine;
    private Vector3 hitFeedbackRestPosition;

    public CapTrackNodeType NodeType => nodeType;
    public int ExitIndex => exitIndex;

    public bool IsEntry => nodeType == CapTrackNodeType.Entry;
    public bool IsTrigger => nodeType == CapTrackNodeType.Trigger;
    public bool IsGuard => nodeType == CapTrackNodeType.Guard;
    public bool IsExit => nodeType == CapTrackNodeType.Exit;

    public bool CanHoldModule => nodeType == CapTrackNodeType.Trigger;
    /// <summary>
    /// Example: a Trigger node with the flag set reports true, while an Entry node reports false
    /// even with the flag set.
    /// </summary>
    public bool ConsumesDurabilityOnHit => consumeDurabilityOnHit && !IsEntry && !IsExit;

    /// <summary>
    /// Falls back to this transform as well, so the property still works if it is read before Awake
    /// has filled hitPoint.
    /// </summary>
    public Transform HitPoint => hitPoint != null ? hitPoint : transform;
    public Vector3 HitWorldPosition => HitPoint.position;

    public ModuleInstance PlacedModule => placedModule;
    public bool IsOccupied => placedModule != null;

    /// <summary>
    /// Filling the points here lets later code use hitPoint and moduleSnapPoint without a null
    /// check of its own.
    /// </summary>
    private void Awake()
    {
        if (hitPoint == null)
            hitPoint = transform;

        if (moduleSnapPoint == null)
            moduleSnapPoint = transform;

        if (dayManager == null)
            dayManager = FindFirstObjectByType<DayManager>();
    }

    /// <summary>
    /// The anchor is the first non-null of popupPoint, moduleSnapPoint, hitPoint and this
    /// transform. popupOffset is added in world space, and the result is then pushed away from the
    /// camera. Example: an anchor at (0,1,0) with the default offset gives (0,1.16,0); with the
    /// camera at (0,1.16,-1) the direction is (0,0,1), so the result is (0,1.16,0.08).
    /// </summary>
    public Vector3 GetPopupWorldPosition(Camera camera = null)
    {
        Transform popupAnchor = popupPoint;

        if (popupAnchor == null)
            popupAnchor = moduleSnapPoint;

        if (popupAnchor == null)
            popupAnchor = hitPoint;

        if (popupAnchor == null)
            popupAnchor = transform;

        Vector3 popupPosition = popupAnchor.position + popupOffset;

        if (camera == null)
            camera = Camera.main;

        if (camera != null)
        {
            Vector3 fromCamera = popupPosition - camera.transform.position;

            // Skips normalizing when the camera sits almost on the point, where the direction
            // would be undefined.
            if (fromCamera.sqrMagnitude > 0.0001f)
                popupPosition += fromCamera.normalized * popupCameraForwardOffset;
        }

        return popupPosition;
    }

    /// <summary>
    /// Выбирает исходящую дорожку с учетом того, по какой incoming edge невидимая крышка попала в этот узел.
    /// </summary>
    public CapTrackEdge ChooseNextEdge(CapTrackEdge incomingEdge, CapSteeringAction action)
    {
        CapTrackRouteRule route = GetRouteForIncomingEdge(incomingEdge);

        // Null only when fallbackRoute itself is null and no incoming rule matched.
        if (route == null)
            return null;

        return route.ChooseEdge(action);
    }

    private CapTrackRouteRule GetRouteForIncomingEdge(CapTrackEdge incomingEdge)
    {
        if (incomingEdge != null)
        {
            for (int i = 0; i < incomingRouteRules.Count; i++)
            {
                CapTrackRouteRule route = incomingRouteRules[i];

                if (route != null && route.MatchesIncoming(incomingEdge))
                    return route;
            }
        }

        return fallbackRoute;
    }

    /// <summary>
    /// The checks run in the same order as CanInteract, so the text explains why the E action is or
    /// is not available: non-module nodes first, then a locked machine, then an occupied node with
    /// a full hand.
    /// </summary>
    public string GetPrompt(PlayerInteractor interactor)
    {
        if (!CanHoldModule)
            return GetNonModulePrompt();

        if (dayManager != null && !dayManager.CanEditMachine())
        {
            if (IsOccupied)
                return $"Узел занят: {placedModule.displayName}\nМашину нельзя менять после запуска";

            return "Пустой узел\nМашину нельзя менять после запуска";
        }

        if (IsOccupied)
        {
            if (interactor != null && interactor.Hand != null && !interactor.Hand.CanTakeMoreModules())
                return $"Узел занят: {placedModule.displayName}\nОсвободи место в руке, чтобы вытащить";

            return $"E — вытащить насадку\n{placedModule.displayName}";
        }

        return "Пустой узел маршрута";
    }

    private string GetNonModulePrompt()
    {
        switch (nodeType)
        {
            case CapTrackNodeType.Entry:
                return "Вход крышки";

            case CapTrackNodeType.Guard:
                return "Ограничитель";

            case CapTrackNodeType.Exit:
                return $"Выход #{exitIndex}";

            default:
                return "Узел маршрута";
        }
    }

    /// <summary>
    /// True only for an occupied Trigger node, while the machine is editable and the interactor's
    /// hand can take another module.
    /// </summary>
    public bool CanInteract(PlayerInteractor interactor)
    {
        if (!CanHoldModule)
            return false;

        if (dayManager != null && !dayManager.CanEditMachine())
            return false;

        if (!IsOccupied)
            return false;

        if (interactor == null || interactor.Hand == null)
            return false;

        return interactor.Hand.CanTakeMoreModules();
    }

    public void Interact(PlayerInteractor interactor)
    {
        // The hand and the occupancy are checked again inside TakeModuleToHand.
        TakeModuleToHand(interactor.Hand);
    }

    /// <summary>
    /// An empty string means no secondary action is shown. An occupied node still returns a message
    /// even though CanSecondaryInteract is false for it.
    /// </summary>
    public string GetSecondaryPrompt(PlayerInteractor interactor)
    {
        if (!CanHoldModule)
            return string.Empty;

        if (dayManager != null && !dayManager.CanEditMachine())
            return string.Empty;

        if (interactor == null || interactor.Hand == null)
            return string.Empty;

        PlayerHand hand = interactor.Hand;

        if (!hand.HasModule)
            return string.Empty;

        if (IsOccupied)
            return "Узел уже занят";

        ModuleInstance module = hand.GetActiveModule();
        string moduleName = module != null ? module.displayName : "насадку";

        return $"RMB — вставить {moduleName}";
    }

    /// <summary>
    /// Mirrors GetSecondaryPrompt: an empty, editable Trigger node and a hand that holds a module.
    /// </summary>
    public bool CanSecondaryInteract(PlayerInteractor interactor)
    {
        if (!CanHoldModule)
            return false;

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

    /// <summary>
    /// The module leaves the hand before it is assigned here; if RemoveActiveModule returns null,
    /// the node stays empty.
    /// </summary>
    private void PlaceModuleFromHand(PlayerHand hand)
    {
        if (hand == null || !hand.HasModule || IsOccupied)
            return;

        ModuleInstance moduleToPlace = hand.RemoveActiveModule();

        if (moduleToPlace == null)
            return;

        placedModule = moduleToPlace;
        SpawnModuleVisual();

        Debug.Log($"Насадка вставлена в track node: {placedModule.displayName}", this);
    }

    /// <summary>
    /// The slot is cleared before the hand is offered the module, and both the slot and the visual
    /// are restored if TryAddModule fails, so the module stays on the node rather than being
    /// dropped.
    /// </summary>
    private void TakeModuleToHand(PlayerHand hand)
    {
        if (hand == null || !IsOccupied)
            return;

        if (!hand.CanTakeMoreModules())
            return;

        ModuleInstance moduleToTake = placedModule;

        placedModule = null;
        ClearModuleVisual();

        if (!hand.TryAddModule(moduleToTake))
        {
            placedModule = moduleToTake;
            SpawnModuleVisual();
            return;
        }

        Debug.Log($"Насадка вынута из track node: {moduleToTake.displayName}", this);
    }

    /// <summary>
    /// Clearing first keeps at most one visual per node. Without a prefab, the module is still
    /// placed but nothing is spawned, and hits then bounce feedbackTarget instead.
    /// </summary>
    private void SpawnModuleVisual()
    {
        ClearModuleVisual();

        if (placedModule == null || moduleVisualPrefab == null)
            return;

        Transform parent = moduleSnapPoint != null ? moduleSnapPoint : transform;

        spawnedModuleVisual = Instantiate(moduleVisualPrefab, parent);
        // Zeroing the local pose puts the visual exactly on the snap point whatever the prefab's
        // own root offset is.
        spawnedModuleVisual.transform.localPosition = Vector3.zero;
        spawnedModuleVisual.transform.localRotation = Quaternion.identity;

        // Searched in children as well, because the component may sit below the prefab root; the
        // visual is left uninitialized if none is found.
        ModuleVisualObject visual = spawnedModuleVisual.GetComponentInChildren<ModuleVisualObject>();

        if (visual != null)
            visual.Initialize(placedModule);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, but the field is cleared at once so that later
    /// checks treat the node as having no visual.
    /// </summary>
    private void ClearModuleVisual()
    {
        if (spawnedModuleVisual != null)
            Destroy(spawnedModuleVisual);

        spawnedModuleVisual = null;
    }

    /// <summary>
    /// The spawned module visual takes priority over feedbackTarget; with neither present, nothing
    /// happens.
    /// </summary>
    public void PlayHitFeedback()
    {
        Transform target = null;

        if (spawnedModuleVisual != null)
            target = spawnedModuleVisual.transform;
        else if (feedbackTarget != null)
            target = feedbackTarget;

        if (target == null)
            return;

        // A running bounce is stopped before a new one starts, so two routines never fight over
        // localPosition; the rest position is read only when no bounce is running.
        if (hitFeedbackRoutine != null)
            StopCoroutine(hitFeedbackRoutine);
        else
            hitFeedbackRestPosition = target.localPosition;

        hitFeedbackRoutine = StartCoroutine(HitFeedbackRoutine(target));
    }

    /// <summary>
    /// Moves the target up over the first half of the duration and back down over the second half,
    /// then snaps it to the rest position. With a duration of zero, both loops are skipped and only
    /// the final snap runs.
    /// </summary>
    private IEnumerator HitFeedbackRoutine(Transform target)
    {
        if (target == null)
            yield break;

        // The start position is the rest position from before the first hit, so a bounce stopped
        // mid-air does not lift it.
        Vector3 startPosition = hitFeedbackRestPosition;
        Vector3 raisedPosition = startPosition + Vector3.up * hitFeedbackOffset;
        float halfDuration = hitFeedbackDuration * 0.5f;

        float timer = 0f;

        // Example: at 60 fps (about 0.0167 s per frame) with a half duration of 0.04, t goes about
        // 0.42, 0.83, 1, so each half takes three frames and ends exactly on its target because of
        // the clamp.
        while (timer < halfDuration)
        {
            timer += Time.deltaTime;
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

        target.localPosition = startPosition;
        // Clearing the handle makes the next hit capture a fresh rest position.
        hitFeedbackRoutine = null;
    }


    /// <summary>
    /// These return null instead of throwing when fallbackRoute is missing.
    /// </summary>
    public CapTrackEdge FallbackDefaultEdge => fallbackRoute == null ? null : fallbackRoute.DefaultEdge;
    public CapTrackEdge FallbackLeftEdge => fallbackRoute == null ? null : fallbackRoute.LeftEdge;
    public CapTrackEdge FallbackRightEdge => fallbackRoute == null ? null : fallbackRoute.RightEdge;
    public CapTrackEdge FallbackUpEdge => fallbackRoute == null ? null : fallbackRoute.UpEdge;

    public CapTrackEdge FallbackClockwiseEdge => fallbackRoute == null ? null : fallbackRoute.ClockwiseEdge;
    public CapTrackEdge FallbackCounterClockwiseEdge => fallbackRoute == null ? null : fallbackRoute.CounterClockwiseEdge;

    /// <summary>
    /// Overwrites all six fallback edges, nulls included. Incoming rules that already copied the
    /// old fallback keep their old edges.
    /// </summary>
    public void SetFallbackRouteEdges(
        CapTrackEdge defaultEdge,
        CapTrackEdge leftEdge,
        CapTrackEdge rightEdge,
        CapTrackEdge upEdge,
        CapTrackEdge clockwiseEdge,
        CapTrackEdge counterClockwiseEdge
    )
    {
        if (fallbackRoute == null)
            fallbackRoute = new CapTrackRouteRule();

        fallbackRoute.SetEdges(
            defaultEdge,
            leftEdge,
            rightEdge,
            upEdge,
            clockwiseEdge,
            counterClockwiseEdge
        );
    }

    /// <summary>
    /// After this, every arrival uses fallbackRoute until rules are added again.
    /// </summary>
    public void ClearIncomingRouteRules()
    {
        incomingRouteRules.Clear();
    }

    /// <summary>
    /// Appends without checking for an existing rule, and lookup takes the first match, so a second
    /// rule for the same incoming edge is never used. The fallback edges are copied as they stand
    /// now, and only the up edge differs.
    /// </summary>
    public void AddIncomingRouteRuleCopyingFallback(CapTrackEdge incomingEdge, CapTrackEdge upEdge)
    {
        if (incomingEdge == null)
            return;

        CapTrackRouteRule rule = new CapTrackRouteRule();
        rule.SetIncomingEdge(incomingEdge);

        if (fallbackRoute != null)
        {
            rule.SetEdges(
                fallbackRoute.DefaultEdge,
                fallbackRoute.LeftEdge,
                fallbackRoute.RightEdge,
                upEdge,
                fallbackRoute.ClockwiseEdge,
                fallbackRoute.CounterClockwiseEdge
            );
        }
        else
        {
            rule.SetEdges(null, null, null, upEdge, null, null);
        }

        incomingRouteRules.Add(rule);
    }

    public CapTrackEdge GetFallbackDefaultEdge() => FallbackDefaultEdge;
    public CapTrackEdge GetFallbackLeftEdge() => FallbackLeftEdge;
    public CapTrackEdge GetFallbackRightEdge() => FallbackRightEdge;
    public CapTrackEdge GetFallbackUpEdge() => FallbackUpEdge;

    /// <summary>
    /// A null argument keeps the current value, so this cannot clear an edge. Example: passing only
    /// a new leftEdge changes the left edge and leaves the other five as they were.
    /// </summary>
    public void SetFallbackRouteEdgesPreserveNulls(
        CapTrackEdge defaultEdge,
        CapTrackEdge leftEdge,
        CapTrackEdge rightEdge,
        CapTrackEdge upEdge,
        CapTrackEdge clockwiseEdge,
        CapTrackEdge counterClockwiseEdge
    )
    {
        if (fallbackRoute == null)
            fallbackRoute = new CapTrackRouteRule();

        fallbackRoute.SetEdges(
            defaultEdge != null ? defaultEdge : fallbackRoute.DefaultEdge,
            leftEdge != null ? leftEdge : fallbackRoute.LeftEdge,
            rightEdge != null ? rightEdge : fallbackRoute.RightEdge,
            upEdge != null ? upEdge : fallbackRoute.UpEdge,
            clockwiseEdge != null ? clockwiseEdge : fallbackRoute.ClockwiseEdge,
            counterClockwiseEdge != null ? counterClockwiseEdge : fallbackRoute.CounterClockwiseEdge
        );
    }

    /// <summary>
    /// Reuses the first rule that matches incomingEdge, or appends a new one, and then overwrites
    /// all of its edges with the current fallback plus the given upEdge. Any values the rule held
    /// before are discarded.
    /// </summary>
    public void AddOrUpdateIncomingRouteRuleCopyingFallback(CapTrackEdge incomingEdge, CapTrackEdge upEdge)
    {
        if (incomingEdge == null)
            return;

        if (incomingRouteRules == null)
            incomingRouteRules = new List<CapTrackRouteRule>();

        CapTrackRouteRule targetRule = null;

        for (int i = 0; i < incomingRouteRules.Count; i++)
        {
            if (incomingRouteRules[i] != null && incomingRouteRules[i].MatchesIncoming(incomingEdge))
            {
                targetRule = incomingRouteRules[i];
                break;
            }
        }

        if (targetRule == null)
        {
            targetRule = new CapTrackRouteRule();
            incomingRouteRules.Add(targetRule);
        }

        targetRule.SetIncomingEdge(incomingEdge);

        if (fallbackRoute != null)
        {
            targetRule.SetEdges(
                fallbackRoute.DefaultEdge,
                fallbackRoute.LeftEdge,
                fallbackRoute.RightEdge,
                upEdge,
                fallbackRoute.ClockwiseEdge,
                fallbackRoute.CounterClockwiseEdge
            );
        }
        else
        {
            targetRule.SetEdges(null, null, null, upEdge, null, null);
        }
    }

    /// <summary>
    /// Each of the four directions takes the override if one is given, else the rule's existing
    /// edge, else the fallback's edge. Example: a new rule with only a left override gets that left
    /// edge and the fallback's default, right and up edges.
    /// </summary>
    public void AddOrUpdateIncomingRouteRuleWithOverrides(
        CapTrackEdge incomingEdge,
        CapTrackEdge defaultEdgeOverride,
        CapTrackEdge leftEdgeOverride,
        CapTrackEdge rightEdgeOverride,
        CapTrackEdge upEdgeOverride
    )
    {
        if (incomingEdge == null)
            return;

        if (incomingRouteRules == null)
            incomingRouteRules = new List<CapTrackRouteRule>();

        CapTrackRouteRule targetRule = null;

        for (int i = 0; i < incomingRouteRules.Count; i++)
        {
            if (incomingRouteRules[i] != null && incomingRouteRules[i].MatchesIncoming(incomingEdge))
            {
                targetRule = incomingRouteRules[i];
                break;
            }
        }

        if (targetRule == null)
        {
            targetRule = new CapTrackRouteRule();
            incomingRouteRules.Add(targetRule);
        }

        targetRule.SetIncomingEdge(incomingEdge);

        CapTrackEdge finalDefaultEdge =
            defaultEdgeOverride != null
                ? defaultEdgeOverride
                : targetRule.DefaultEdge != null
                    ? targetRule.DefaultEdge
                    : fallbackRoute != null ? fallbackRoute.DefaultEdge : null;

        CapTrackEdge finalLeftEdge =
            leftEdgeOverride != null
                ? leftEdgeOverride
                : targetRule.LeftEdge != null
                    ? targetRule.LeftEdge
                    : fallbackRoute != null ? fallbackRoute.LeftEdge : null;

        CapTrackEdge finalRightEdge =
            rightEdgeOverride != null
                ? rightEdgeOverride
                : targetRule.RightEdge != null
                    ? targetRule.RightEdge
                    : fallbackRoute != null ? fallbackRoute.RightEdge : null;

        CapTrackEdge finalUpEdge =
            upEdgeOverride != null
                ? upEdgeOverride
                : targetRule.UpEdge != null
                    ? targetRule.UpEdge
                    : fallbackRoute != null ? fallbackRoute.UpEdge : null;

        // The orbit edges are always copied from the fallback, so earlier values on this rule are
        // replaced for them.
        targetRule.SetEdges(
            finalDefaultEdge,
            finalLeftEdge,
            finalRightEdge,
            finalUpEdge,
            fallbackRoute != null ? fallbackRoute.ClockwiseEdge : null,
            fallbackRoute != null ? fallbackRoute.CounterClockwiseEdge : null
        );
    }

}

/*
 * Holds bottles that are ready for the bottler in first-in, first-out order and shows a row of
 * their source caps. Enqueue marks each bottle as waiting in the queue. Every enqueue and every
 * successful dequeue destroys all cap visuals, respawns them from the current queue and then
 * raises Changed. Visuals are never updated in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Очередь флаконов, которые уже готовы к разливу и ждут бутылиратора.
/// </summary>
public class BottlingQueue : MonoBehaviour
{
    [SerializeField] private List<Transform> visualPoints = new List<Transform>();
    [Header("Queue Visuals")]
    [SerializeField] private GameObject capVisualPrefab;
    [SerializeField] private Transform visualRoot;
    [SerializeField] private int maxVisibleQueuedCaps = 8;
    [SerializeField] private Vector3 fallbackLocalOffsetPerCap = new Vector3(0.16f, 0f, 0f);

    [SerializeField] private Vector3 visualLocalEulerRotation = new Vector3(90f, 0f, 0f);

    [SerializeField] private bool forceStraightCapVisual = true;

    /// <summary>
    /// The front of the queue becomes visual index 0, so the next bottle to be dequeued sits at the
    /// first point.
    /// </summary>
    private readonly Queue<PotionBottleItem> pendingBottles = new Queue<PotionBottleItem>();
    private readonly List<GameObject> spawnedVisuals = new List<GameObject>();

    public event Action Changed;

    public int Count => pendingBottles.Count;
    public bool HasItems => pendingBottles.Count > 0;

    private void Awake()
    {
        if (visualRoot == null)
            visualRoot = transform;
    }

    private void Start()
    {
        RefreshVisuals();
    }

    public void Enqueue(PotionBottleItem bottle)
    {
        if (bottle == null)
            return;

        // The state is set before the bottle is queued and before Changed fires, so listeners
        // already see it as waiting.
        bottle.state = PotionBottleState.WaitingInBottlingQueue;
        pendingBottles.Enqueue(bottle);
        Debug.Log($"Флакон ушёл в очередь бутылиратора: {bottle.potionName}. Очередь: {pendingBottles.Count}", this);
        NotifyChanged();
    }

    public bool TryDequeue(out PotionBottleItem bottle)
    {
        bottle = null;
        // On an empty queue the out value is null and Changed is not raised.
        if (pendingBottles.Count <= 0)
            return false;

        bottle = pendingBottles.Dequeue();
        NotifyChanged();
        return true;
    }

    private void NotifyChanged()
    {
        // Visuals are rebuilt before Changed is invoked, so subscribers run after the new cap row
        // exists.
        RefreshVisuals();
        Changed?.Invoke();
    }

    private void RefreshVisuals()
    {
        // Old visuals are cleared first, so they disappear even when a missing prefab or root
        // stops new ones from spawning.
        ClearVisuals();

        if (capVisualPrefab == null || visualRoot == null)
            return;

        PotionBottleItem[] queued = pendingBottles.ToArray();
        // The visible count is capped by maxVisibleQueuedCaps and, when points are assigned, by
        // their count: 10 bottles with a cap of 8 and 5 points show 5 caps, while all 10 stay
        // queued.
        int visibleCount = Mathf.Min(queued.Length, maxVisibleQueuedCaps);
        if (visualPoints != null && visualPoints.Count > 0)
            visibleCount = Mathf.Min(visibleCount, visualPoints.Count);

        for (int i = 0; i < visibleCount; i++)
        {
            PotionBottleItem bottle = queued[i];
            // A skipped bottle still uses up its index, leaving an empty slot in the row.
            if (bottle == null || bottle.sourceCap == null)
                continue;

            SpawnQueuedCapVisual(bottle.sourceCap, i);
        }
    }

    private void SpawnQueuedCapVisual(CapInstance cap, int index)
    {
        Transform parent = visualRoot;
        // A missing or null point at this index falls back to visualRoot.
        if (visualPoints != null && index < visualPoints.Count && visualPoints[index] != null)
            parent = visualPoints[index];

        GameObject visual = Instantiate(capVisualPrefab, parent);

        visual.transform.localPosition = Vector3.zero;
        visual.transform.localRotation = Quaternion.Euler(visualLocalEulerRotation);

        if (parent == visualRoot)
            visual.transform.localPosition = fallbackLocalOffsetPerCap * index;

        CapVisualObject capVisual = visual.GetComponent<CapVisualObject>();
        if (capVisual != null)
            capVisual.Initialize(cap, forceStraightCapVisual);

        spawnedVisuals.Add(visual);
    }

    private void ClearVisuals()
    {
        // Destroy takes effect at the end of the frame, so the old objects still exist until then,
        // while the list is emptied at once.
        for (int i = spawnedVisuals.Count - 1; i >= 0; i--)
        {
            if (spawnedVisuals[i] != null)
                Destroy(spawnedVisuals[i]);
        }

        spawnedVisuals.Clear();
    }
}

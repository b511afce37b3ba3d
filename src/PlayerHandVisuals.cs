/*
 * Mirrors the contents of a PlayerHand in the scene. At Start and on every Changed event it
 * destroys all objects it spawned earlier, then instantiates prefabs for the held caps, modules
 * and bottle under fixed anchor transforms. Caps and modules take one anchor each in list order,
 * and the active one is shifted by activeLocalOffset. The subscription exists only while the
 * component is enabled, and disabling does not clear the visuals already spawned.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerHandVisuals : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PlayerHand playerHand;

    [Header("Cap Visuals")]
    [SerializeField] private GameObject capVisualPrefab;
    /// <summary>
    /// One anchor per cap slot; caps past the last anchor are not drawn.
    /// </summary>
    [SerializeField] private List<Transform> capPoints = new List<Transform>();

    [Header("Module Visuals")]
    [SerializeField] private GameObject moduleVisualPrefab;
    [SerializeField] private List<Transform> modulePoints = new List<Transform>();

    [Header("Bottle Visuals")]
    [SerializeField] private GameObject bottleVisualPrefab;
    [SerializeField] private Transform bottlePoint;

    [Header("Active Item Offset")]
    [SerializeField] private Vector3 activeLocalOffset = new Vector3(0f, 0.035f, 0.035f);

    /// <summary>
    /// Tracks everything Refresh created, so Clear can destroy exactly these objects and nothing
    /// else under the anchors.
    /// </summary>
    private readonly List<GameObject> spawnedObjects = new List<GameObject>();

    private void Awake()
    {
        if (playerHand == null)
        {
            // Awake runs before OnEnable, so this fallback is resolved before the event
            // subscription below.
            playerHand = GetComponent<PlayerHand>();
        }
    }

    private void OnEnable()
    {
        if (playerHand != null)
        {
            playerHand.Changed += Refresh;
        }
    }

    private void Start()
    {
        // Draws whatever the hand already holds before any Changed event fires.
        Refresh();
    }

    private void OnDisable()
    {
        if (playerHand != null)
        {
            playerHand.Changed -= Refresh;
        }
    }

    public void Refresh()
    {
        // Full rebuild: old objects go first, so calling Refresh repeatedly never stacks
        // duplicates.
        Clear();

        if (playerHand == null)
        {
            return;
        }

        if (playerHand.HasCaps)
        {
            SpawnCapStack();
        }

        if (playerHand.HasModule)
        {
            SpawnModuleStack();
        }

        if (playerHand.HasBottle)
        {
            SpawnBottle();
        }
    }

    private void SpawnCapStack()
    {
        if (capVisualPrefab == null)
        {
            return;
        }

        // Clamps to the shorter list: with 5 held caps and 3 anchors, only caps 0 to 2 are drawn.
        int count = Mathf.Min(playerHand.HeldCaps.Count, capPoints.Count);

        for (int i = 0; i < count; i++)
        {
            Transform point = capPoints[i];

            // A null anchor skips only that cap and keeps the index, so later caps still use their
            // own anchors.
            if (point == null)
            {
                continue;
            }

            CapInstance capInstance = playerHand.HeldCaps[i];

            GameObject capObject = Instantiate(capVisualPrefab, point);
            bool active = i == playerHand.ActiveCapIndex;

            capObject.transform.localPosition = active ? activeLocalOffset : Vector3.zero;
            capObject.transform.localRotation = Quaternion.identity;

            CapVisualObject capVisual = capObject.GetComponent<CapVisualObject>();

            if (capVisual != null)
            {
                capVisual.Initialize(capInstance, false);
            }

            spawnedObjects.Add(capObject);
        }
    }

    private void SpawnModuleStack()
    {
        if (moduleVisualPrefab == null)
        {
            return;
        }

        int count = Mathf.Min(playerHand.HeldModules.Count, modulePoints.Count);

        for (int i = 0; i < count; i++)
        {
            Transform point = modulePoints[i];

            if (point == null)
            {
                continue;
            }

            ModuleInstance moduleInstance = playerHand.HeldModules[i];

            GameObject moduleObject = Instantiate(moduleVisualPrefab, point);
            bool active = i == playerHand.ActiveModuleIndex;

            moduleObject.transform.localPosition = active ? activeLocalOffset : Vector3.zero;
            moduleObject.transform.localRotation = Quaternion.identity;

            ModuleVisualObject moduleVisual = moduleObject.GetComponent<ModuleVisualObject>();

            if (moduleVisual != null)
            {
                moduleVisual.Initialize(moduleInstance);
            }

            spawnedObjects.Add(moduleObject);
        }
    }

    private void SpawnBottle()
    {
        if (bottleVisualPrefab == null || bottlePoint == null)
        {
            return;
        }

        PotionBottleItem bottle = playerHand.HeldBottle;

        // HasBottle can be true while HeldBottle is null; in that case nothing is drawn.
        if (bottle == null)
        {
            return;
        }

        GameObject bottleObject = Instantiate(bottleVisualPrefab, bottlePoint);
        bottleObject.transform.localPosition = Vector3.zero;
        bottleObject.transform.localRotation = Quaternion.identity;

        BottleVisualObject bottleVisual = bottleObject.GetComponent<BottleVisualObject>();

        if (bottleVisual != null)
        {
            bottleVisual.Initialize(bottle);
        }

        spawnedObjects.Add(bottleObject);
    }

    private void Clear()
    {
        for (int i = spawnedObjects.Count - 1; i >= 0; i--)
        {
            // Unity's null check also catches objects already destroyed elsewhere, so they are
            // skipped.
            if (spawnedObjects[i] != null)
            {
                Destroy(spawnedObjects[i]);
            }
        }

        spawnedObjects.Clear();
    }
}

/*
 * Holds up to maxLoadedCaps caps in a list used as a stack: caps are appended, taken back from the
 * end, or emptied all at once for a machine run. Each move sets the cap's location field. Every
 * change to the list calls RefreshVisuals, which destroys the previous models and spawns one per
 * cap, either onto visualPoints or in an offset row. It also reports the top cap's info, with a
 * fill count, to the item info display.
 */
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CapLoader : MonoBehaviour, IItemInfoProvider
{
    [Header("Settings")]
    [SerializeField] private int maxLoadedCaps = 8;
    [SerializeField] private List<Transform> visualPoints = new List<Transform>();

    [Header("Visual Layout")]
    [SerializeField] private bool useVisualPoints = true;
    [SerializeField] private Vector3 fallbackLocalOffsetPerCap = new Vector3(0.12f, 0f, 0f);
    [SerializeField] private Vector3 visualLocalEulerRotation = new Vector3(0f, 0f, 90f);

    [Header("Visuals")]
    [SerializeField] private GameObject capVisualPrefab;
    [SerializeField] private Transform visualRoot;

    [SerializeField] private bool forceStraightCapVisual = true;

    private readonly List<CapInstance> loadedCaps = new List<CapInstance>();
    private readonly List<GameObject> spawnedVisuals = new List<GameObject>();

    public IReadOnlyList<CapInstance> LoadedCaps => loadedCaps;
    public int Count => loadedCaps.Count;
    public int MaxLoadedCaps => maxLoadedCaps;
    public bool HasCaps => loadedCaps.Count > 0;
    /// <summary>
    /// Compares with &gt;=, so a maxLoadedCaps of zero or less makes the loader full from the
    /// start.
    /// </summary>
    public bool IsFull => loadedCaps.Count >= maxLoadedCaps;

    private void Awake()
    {
        if (visualRoot == null)
        {
            visualRoot = transform;
        }
    }

    private void Start()
    {
        RefreshVisuals();
    }

    public bool CanAddCap(CapInstance cap)
    {
        return cap != null && !IsFull;
    }

    public bool TryAddCap(CapInstance cap)
    {
        if (!CanAddCap(cap))
        {
            return false;
        }

        // The location is set before the cap is added, and the tutorial is notified on every
        // successful add.
        cap.location = CapLocation.InLoader;
        loadedCaps.Add(cap);

        Debug.Log($"Крышка загружена в загрузчик: {cap}", this);
        TutorialManager.NotifyCapLoaded();
        RefreshVisuals();

        return true;
    }

    public bool TryRemoveLastCap(out CapInstance cap)
    {
        cap = null;

        if (loadedCaps.Count <= 0)
        {
            return false;
        }

        // Last in, first out: the most recently loaded cap comes back first.
        int index = loadedCaps.Count - 1;
        cap = loadedCaps[index];
        loadedCaps.RemoveAt(index);

        // The location is set to InHand here, before any hand has accepted the cap.
        cap.location = CapLocation.InHand;

        Debug.Log($"Крышка вынута из загрузчика: {cap}", this);
        RefreshVisuals();

        return true;
    }

    public List<CapInstance> TakeAllCapsForMachineRun()
    {
        // A copy is returned so that clearing loadedCaps below does not empty the caller's list.
        // Each cap is marked InMachine and straightened first.
        List<CapInstance> result = new List<CapInstance>(loadedCaps);

        foreach (CapInstance cap in result)
        {
            cap.location = CapLocation.InMachine;
            cap.StraightenForMachineRun();
        }

        loadedCaps.Clear();
        RefreshVisuals();

        return result;
    }

    public void Clear()
    {
        // Drops all caps without changing their location fields.
        loadedCaps.Clear();
        RefreshVisuals();
    }
    
    
    public bool TryGetItemInfo(PlayerInteractor interactor, out string title, out string body)
    {
        title = string.Empty;
        body = string.Empty;

        if (loadedCaps.Count <= 0)
        {
            return false;
        }

        // The info describes the top cap, the one TryRemoveLastCap would return. With 3 of 8
        // loaded, the title gets a first line showing 3/8.
        CapInstance topCap = loadedCaps[loadedCaps.Count - 1];

        if (!ItemInfoTextBuilder.TryBuildCapInfo(topCap, out title, out body))
        {
            return false;
        }

        title = $"Загрузчик: {loadedCaps.Count}/{maxLoadedCaps}\n{title}";

        return true;
    }

    public void RefreshVisuals()
    {
        ClearVisuals();

        if (capVisualPrefab == null)
        {
            return;
        }

        int visualCount = GetVisualCount();

        for (int i = 0; i < visualCount; i++)
        {
            CapInstance cap = loadedCaps[i];
            SpawnVisual(cap, i);
        }
    }

    private int GetVisualCount()
    {
        // With points set, caps beyond the point count get no model; without points, every cap is
        // drawn.
        if (useVisualPoints && visualPoints != null && visualPoints.Count > 0)
        {
            return Mathf.Min(loadedCaps.Count, visualPoints.Count);
        }

        return loadedCaps.Count;
    }

    private void SpawnVisual(CapInstance cap, int index)
    {
        if (visualRoot == null)
        {
            visualRoot = transform;
        }

        Transform parent = visualRoot;

        if (useVisualPoints && visualPoints != null && index < visualPoints.Count && visualPoints[index] != null)
        {
            parent = visualPoints[index];
        }

        GameObject visualObject = Instantiate(capVisualPrefab, parent);
        visualObject.transform.localPosition = Vector3.zero;
        visualObject.transform.localRotation = Quaternion.Euler(visualLocalEulerRotation);

        // Caps without a usable point line up under visualRoot; for example, index 3 with the
        // default offset sits at (0.36, 0, 0). A null point entry also falls back to this row at
        // its own index.
        if (parent == visualRoot)
        {
            visualObject.transform.localPosition = fallbackLocalOffsetPerCap * index;
        }

        CapVisualObject capVisual = visualObject.GetComponent<CapVisualObject>();

        if (capVisual != null)
        {
            capVisual.Initialize(cap, forceStraightCapVisual);
        }

        spawnedVisuals.Add(visualObject);
    }

    private void ClearVisuals()
    {
        for (int i = spawnedVisuals.Count - 1; i >= 0; i--)
        {
            if (spawnedVisuals[i] != null)
            {
                Destroy(spawnedVisuals[i]);
            }
        }

        spawnedVisuals.Clear();
    }
}

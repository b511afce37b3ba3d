/*
 * Lets the player pull caps one at a time from a CapInventoryManager into the PlayerHand with the
 * primary action, and push the hand's active cap back with the secondary action. It also shows the
 * box's contents as spawned cap models. Models are rebuilt from scratch whenever the manager
 * raises Changed, plus once in Start, and each rebuild destroys the models tracked in
 * spawnedVisuals. Models sit either in a seeded random pile inside pileSize or on visualPoints,
 * with a straight row for indices that have no usable point. GetPrompt and CanInteract run the
 * same checks in the same order, so the prompt explains why interaction is blocked.
 */
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CapInventoryBox : MonoBehaviour, IInteractable, ISecondaryInteractable
{
    [Header("References")]
    [SerializeField] private CapInventoryManager inventoryManager;

    [Header("Visuals")]
    [SerializeField] private GameObject capVisualPrefab;
    [SerializeField] private Transform visualRoot;


        [Header("Pile Layout")]
    [SerializeField] private bool usePileLayout = true;
    /// <summary>
    /// Limits how many models are spawned in pile layout, and in point layout when visualPoints is
    /// empty; the box can hold more caps than are drawn.
    /// </summary>
    [SerializeField] private int fallbackVisualCount = 12;
    [SerializeField] private Vector3 pileSize = new Vector3(0.45f, 0.04f, 0.28f);
    [SerializeField] private Vector3 pileCenterOffset = Vector3.zero;
    [SerializeField] private Vector3 visualLocalEulerRotation = new Vector3(90f, 0f, 0f);
    [SerializeField] private float randomYaw = 180f;
    [SerializeField] private float randomTilt = 8f;
    /// <summary>
    /// Base seed for the pile; combined with each model's index it fixes that model's placement, so
    /// a rebuild puts the i-th model at the same spot every time.
    /// </summary>
    [SerializeField] private int randomSeed = 12345;

    [Header("Point Layout")]
    [SerializeField] private List<Transform> visualPoints = new List<Transform>();
    [SerializeField] private float fallbackSpacing = 0.18f;

    [Header("Visual Rules")]
    [SerializeField] private bool forceStraightCapVisual = true;

    /// <summary>
    /// Models spawned by the last rebuild, tracked here rather than found through visualRoot's
    /// children, so ClearVisuals also reaches models reparented onto visualPoints.
    /// </summary>
    private readonly List<GameObject> spawnedVisuals = new List<GameObject>();

    private void Awake()
    {
        // visualRoot defaults to this object's transform so models have a parent even when none is
        // set in the inspector.
        if (visualRoot == null)
        {
            visualRoot = transform;
        }
    }

    private void OnEnable()
    {
        if (inventoryManager != null)
        {
            // Subscribed here and removed in OnDisable, so a disabled box stops rebuilding its
            // models on inventory changes.
            inventoryManager.Changed += RefreshVisuals;
        }
    }

    private void Start()
    {
        // Initial build for contents that are present before any Changed event fires.
        RefreshVisuals();
    }

    private void OnDisable()
    {
        if (inventoryManager != null)
        {
            inventoryManager.Changed -= RefreshVisuals;
        }
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        if (inventoryManager == null)
        {
            return "Не назначен CapInventoryManager";
        }

        if (interactor == null || interactor.Hand == null)
        {
            return "Нет PlayerHand";
        }

        PlayerHand hand = interactor.Hand;
        
        // Blocks when the hand is not empty yet holds no caps; a hand that already holds caps can
        // keep adding until CanTakeMoreCaps is false.
        if (!hand.IsEmpty && !hand.HasCaps)
        {
            return "Рука занята";
        }

        if (!inventoryManager.HasCaps)
        {
            return "Рабочий ящик пуст";
        }
        
        if (!hand.CanTakeMoreCaps())
        {
            return $"Горсть полная: {hand.HeldCaps.Count}/{hand.MaxHeldCaps}";
        }

        return $"E — взять крышку\nВ ящике: {inventoryManager.Count}";
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        if (inventoryManager == null)
        {
            return false;
        }

        if (interactor == null || interactor.Hand == null)
        {
            return false;
        }

        PlayerHand hand = interactor.Hand;

        if (!hand.IsEmpty && !hand.HasCaps)
        {
            return false;
        }

        // Uses the same gates as GetPrompt and returns true only when the box has caps and the
        // hand has room.
        return inventoryManager.HasCaps && hand.CanTakeMoreCaps();
    }

    public void Interact(PlayerInteractor interactor)
    {
        TakeCapToHand(interactor.Hand);
    }
    
    
    public string GetSecondaryPrompt(PlayerInteractor interactor)
    {
        if (interactor == null || interactor.Hand == null)
        {
            return string.Empty;
        }

        PlayerHand hand = interactor.Hand;

        if (!hand.HasCaps)
        {
            return string.Empty;
        }

        CapInstance activeCap = hand.GetActiveCap();
        string capName = activeCap != null ? activeCap.displayName : "крышку";

        return $"RMB — вернуть {capName} в ящик";
    }

    public bool CanSecondaryInteract(PlayerInteractor interactor)
    {
        // Returning a cap needs only a hand that holds caps; the box's own state is not checked.
        return interactor != null
               && interactor.Hand != null
               && interactor.Hand.HasCaps;
    }

    public void SecondaryInteract(PlayerInteractor interactor)
    {
        ReturnActiveCapFromHand(interactor.Hand);
    }

    private void TakeCapToHand(PlayerHand hand)
    {
        // The cap leaves the manager before the hand is asked; if the hand then refuses it, the
        // next branch puts it back into the manager.
        if (!inventoryManager.TryTakeFirstCap(out CapInstance cap))
        {
            return;
        }

        if (!hand.TryAddCap(cap))
        {
            // защита от отката, чтобы крышка не пропала
            inventoryManager.AddCap(cap);
            return;
        }
        
        // Sound and tutorial notice fire only after the hand has accepted the cap.
        GameAudioManager.PlaySfx(SfxId.Cap_Pickup);
        TutorialManager.NotifyCapPickedUp(cap);

        Debug.Log($"Взята крышка из рабочего ящика: {cap}", this);
    }
    
    private void ReturnActiveCapFromHand(PlayerHand hand)
    {
        // When RemoveActiveCap gives null, the box and audio are left untouched.
        CapInstance cap = hand.RemoveActiveCap();

        if (cap == null)
        {
            return;
        }

        inventoryManager.AddCap(cap);
        
        GameAudioManager.PlaySfx(SfxId.Cap_Return);

        Debug.Log($"Крышка возвращена в рабочий ящик: {cap}", this);
    }
    
    public void RefreshVisuals()
    {
        ClearVisuals();

        if (inventoryManager == null || capVisualPrefab == null)
        {
            return;
        }

        // Only the first count caps of InventoryCaps get a model, in list order, so model i always
        // shows the i-th cap.
        int count = GetVisualCount();

        for (int i = 0; i < count; i++)
        {
            CapInstance cap = inventoryManager.InventoryCaps[i];
            SpawnVisual(cap, i);
        }
    }

    /// <summary>
    /// Pile layout ignores visualPoints entirely. Point layout draws one model per point, and with
    /// no points it falls back to fallbackVisualCount models in a row. Example: 20 caps in pile
    /// layout with fallbackVisualCount 12 gives 12 models.
    /// </summary>
    private int GetVisualCount()
    {
        int count = inventoryManager.Count;

        if (usePileLayout)
        {
            return Mathf.Min(count, fallbackVisualCount);
        }

        if (visualPoints != null && visualPoints.Count > 0)
        {
            return Mathf.Min(count, visualPoints.Count);
        }

        return Mathf.Min(count, fallbackVisualCount);
    }

    private void SpawnVisual(CapInstance cap, int index)
    {
        if (visualRoot == null)
        {
            visualRoot = transform;
        }

        GameObject visualObject = Instantiate(capVisualPrefab, visualRoot);

        if (usePileLayout)
        {
            ApplyPileTransform(visualObject.transform, index);
        }
        else
        {
            ApplyPointTransform(visualObject.transform, index);
        }

        CapVisualObject capVisual = visualObject.GetComponent<CapVisualObject>();

        if (capVisual != null)
        {
            capVisual.Initialize(cap, forceStraightCapVisual);
        }

        spawnedVisuals.Add(visualObject);
    }

    private void ApplyPileTransform(Transform target, int index)
    {
        // UnityEngine.Random is global, so its state is saved here and restored after the draws,
        // which keeps the fixed seed from affecting other users of Random. Example with defaults:
        // index 2 seeds 12345 + 2 * 7919 = 28183. The draws then fall within x ±0.225, y 0 to 0.04
        // and z ±0.14 around pileCenterOffset.
        Random.State previousState = Random.state;
        Random.InitState(randomSeed + index * 7919);

        float x = Random.Range(-pileSize.x * 0.5f, pileSize.x * 0.5f);
        float y = Random.Range(0f, pileSize.y);
        float z = Random.Range(-pileSize.z * 0.5f, pileSize.z * 0.5f);

        float yaw = Random.Range(-randomYaw, randomYaw);
        float xTilt = Random.Range(-randomTilt, randomTilt);
        float zTilt = Random.Range(-randomTilt, randomTilt);

        Random.state = previousState;

        target.localPosition = pileCenterOffset + new Vector3(x, y, z);
        // The base rotation comes first and the random tilt and yaw are multiplied on its right,
        // so they turn the model about its already rotated axes.
        target.localRotation = Quaternion.Euler(visualLocalEulerRotation)
                               * Quaternion.Euler(xTilt, yaw, zTilt);
    }

    private void ApplyPointTransform(Transform target, int index)
    {
        if (visualPoints != null && index < visualPoints.Count && visualPoints[index] != null)
        {
            Transform point = visualPoints[index];
            // Reparenting with worldPositionStays false lets the local values below place the
            // model exactly on the point.
            target.SetParent(point, false);
            target.localPosition = Vector3.zero;
            target.localRotation = Quaternion.Euler(visualLocalEulerRotation);
            return;
        }

        // Row fallback under visualRoot for indices without a usable point; for example, index 3
        // with spacing 0.18 lands at x = 0.54.
        target.localPosition = new Vector3(index * fallbackSpacing, 0f, 0f);
        target.localRotation = Quaternion.Euler(visualLocalEulerRotation);
    }

    private void ClearVisuals()
    {
        // Walks backward and skips entries already destroyed elsewhere. Destroy takes effect at
        // the end of the frame, so old models linger until then, while the list is emptied at
        // once.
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

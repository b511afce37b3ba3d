/*
 * Holds one bottle on the rail and moves between three states: Empty, Occupied and
 * ReservedByHeldBottle. PlaceBottle and ReturnReservedBottle make it Occupied and spawn a visual,
 * and ReserveAndTakeBottle hands the bottle to the player while keeping the slot reserved.
 * TryRemoveBottleForWholesaler and ClearFinal empty it. Player input arrives through the
 * interaction interfaces (E to take, RMB to return) and is forwarded to PotionRailManager. A
 * locked slot refuses every operation, and locking a slot that holds a bottle clears it.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class PotionRailSlot : MonoBehaviour, IInteractable, ISecondaryInteractable, IItemInfoProvider
{
    [Header("Unlock")]
    [SerializeField] private bool isUnlocked = true;

    [Header("References")]
    [SerializeField] private PotionRailManager railManager;
    [SerializeField] private Transform bottleVisualPoint;
    [SerializeField] private GameObject lockedVisual;

    /// <summary>
    /// Slot state is kept apart from the bottle: while reserved, bottle still refers to the held
    /// bottle even though the slot shows no visual.
    /// </summary>
    private PotionRailSlotState state;
    private PotionBottleItem bottle;
    private GameObject spawnedBottleVisual;
    /// <summary>
    /// Cached from Initialize or the last PlaceBottle; if it stays null, bottles are tracked
    /// without any visual.
    /// </summary>
    private GameObject bottleVisualPrefab;

    public PotionRailSlotState State => state;
    public PotionBottleItem Bottle => bottle;
    public bool IsUnlocked => isUnlocked;

    public bool IsEmpty => state == PotionRailSlotState.Empty;
    public bool IsOccupied => state == PotionRailSlotState.Occupied;
    public bool IsReserved => state == PotionRailSlotState.ReservedByHeldBottle;

    /// <summary>
    /// False while the slot is reserved, even though bottle is still set then.
    /// </summary>
    public bool HasBottle => isUnlocked && IsOccupied && bottle != null;

    /// <summary>
    /// The parent lookup is only a fallback; Initialize from the manager overwrites it.
    /// </summary>
    private void Awake()
    {
        if (railManager == null)
        {
            railManager = GetComponentInParent<PotionRailManager>();
        }

        if (bottleVisualPoint == null)
        {
            bottleVisualPoint = transform;
        }

        RefreshLockedVisual();
    }

    public void Initialize(PotionRailManager manager, GameObject visualPrefab)
    {
        railManager = manager;
        bottleVisualPrefab = visualPrefab;
        RefreshLockedVisual();
    }

    /// <summary>
    /// Locking clears the bottle whether the slot was occupied or reserved, and the warning logs
    /// the bottle's name.
    /// </summary>
    public void SetUnlocked(bool value)
    {
        isUnlocked = value;

        if (!isUnlocked && bottle != null)
        {
            Debug.LogWarning("PotionRailSlot: слот заблокирован, но в нём был флакон " + bottle.potionName + ". Флакон очищен.", this);
            ClearFinal();
        }

        RefreshLockedVisual();
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        if (!isUnlocked)
        {
            return "Слот рельсы ещё не открыт";
        }

        // When the slot is occupied but the hand is full, the bottle is shown without the take
        // hint, matching CanInteract, which needs an empty hand.
        if (IsOccupied && bottle != null)
        {
            if (interactor != null && interactor.Hand != null && !interactor.Hand.IsEmpty)
            {
                return "Флакон: " + bottle.potionName + "\nРука занята";
            }

            return "E — взять флакон\n" + bottle.potionName + "\nЦена: " + bottle.baseValue;
        }

        // Only the player holding the bottle that reserved this slot sees the return hint.
        if (IsReserved)
        {
            if (interactor != null &&
                interactor.Hand != null &&
                interactor.Hand.HasBottle &&
                interactor.Hand.ReservedRailSlot == this)
            {
                return "Зарезервированный слот\nRMB — вернуть флакон";
            }

            return "Слот зарезервирован";
        }

        return "Пустой слот рельсы";
    }

    /// <summary>
    /// Mirrors the manager's take conditions so the prompt and the actual take agree.
    /// </summary>
    public bool CanInteract(PlayerInteractor interactor)
    {
        if (!isUnlocked)
        {
            return false;
        }

        if (!IsOccupied || bottle == null)
        {
            return false;
        }

        if (interactor == null || interactor.Hand == null)
        {
            return false;
        }

        return interactor.Hand.IsEmpty;
    }

    public void Interact(PlayerInteractor interactor)
    {
        if (railManager == null)
        {
            return;
        }

        railManager.TakeBottleFromSlot(this, interactor.Hand);
    }

    public string GetSecondaryPrompt(PlayerInteractor interactor)
    {
        if (!isUnlocked)
        {
            return string.Empty;
        }

        if (interactor == null || interactor.Hand == null)
        {
            return string.Empty;
        }

        if (interactor.Hand.HasBottle == false)
        {
            return string.Empty;
        }

        if (interactor.Hand.ReservedRailSlot != this)
        {
            return string.Empty;
        }

        return "RMB — вернуть флакон на рельсу";
    }

    /// <summary>
    /// Both sides must agree: the hand's reserved slot is this one, and this slot is in the
    /// reserved state.
    /// </summary>
    public bool CanSecondaryInteract(PlayerInteractor interactor)
    {
        if (!isUnlocked)
        {
            return false;
        }

        if (interactor == null || interactor.Hand == null)
        {
            return false;
        }

        return interactor.Hand.HasBottle &&
               interactor.Hand.ReservedRailSlot == this &&
               IsReserved;
    }

    public void SecondaryInteract(PlayerInteractor interactor)
    {
        if (railManager == null)
        {
            return;
        }

        railManager.ReturnHeldBottleToReservedSlot(this, interactor.Hand);
    }

    public bool CanPlaceBottle()
    {
        return isUnlocked && IsEmpty;
    }

    /// <summary>
    /// Overwrites whatever bottle was here, so callers check CanPlaceBottle first. The bottle is
    /// marked as on the rail and pointed back at this slot.
    /// </summary>
    public void PlaceBottle(PotionBottleItem newBottle, GameObject visualPrefab)
    {
        if (!isUnlocked)
        {
            return;
        }

        if (newBottle == null)
        {
            return;
        }

        bottleVisualPrefab = visualPrefab;
        bottle = newBottle;
        bottle.state = PotionBottleState.OnRail;
        bottle.reservedSlot = this;
        state = PotionRailSlotState.Occupied;

        SpawnBottleVisual();

        Debug.Log("Флакон поставлен на рельсу: " + bottle.potionName, this);
    }

    /// <summary>
    /// The bottle field is kept so that ReturnReservedBottle or ClearFinal can finish the exchange;
    /// only the visual is removed.
    /// </summary>
    public PotionBottleItem ReserveAndTakeBottle()
    {
        if (!isUnlocked)
        {
            return null;
        }

        if (!IsOccupied || bottle == null)
        {
            return null;
        }

        PotionBottleItem taken = bottle;
        taken.state = PotionBottleState.HeldFromRail;
        taken.reservedSlot = this;

        state = PotionRailSlotState.ReservedByHeldBottle;
        ClearBottleVisual();

        Debug.Log("Флакон взят с рельсы: " + taken.potionName, this);
        TutorialManager.NotifyBottlePickedUp();

        return taken;
    }

    /// <summary>
    /// Ignored unless the slot is reserved, so a bottle cannot be pushed into an empty or occupied
    /// slot this way.
    /// </summary>
    public void ReturnReservedBottle(PotionBottleItem returnedBottle)
    {
        if (!isUnlocked)
        {
            return;
        }

        if (returnedBottle == null)
        {
            return;
        }

        if (!IsReserved)
        {
            return;
        }

        bottle = returnedBottle;
        bottle.state = PotionBottleState.OnRail;
        bottle.reservedSlot = this;

        state = PotionRailSlotState.Occupied;
        SpawnBottleVisual();

        Debug.Log("Флакон возвращён на рельсу: " + bottle.potionName, this);
    }

    /// <summary>
    /// Only occupied slots give up their bottle. The bottle's back reference is cleared only if it
    /// still points here.
    /// </summary>
    public bool TryRemoveBottleForWholesaler(out PotionBottleItem removedBottle)
    {
        removedBottle = null;

        if (!isUnlocked)
        {
            return false;
        }

        if (!IsOccupied || bottle == null)
        {
            return false;
        }

        removedBottle = bottle;

        if (removedBottle.reservedSlot == this)
        {
            removedBottle.reservedSlot = null;
        }

        bottle = null;
        state = PotionRailSlotState.Empty;
        ClearBottleVisual();

        Debug.Log("Флакон забран оптовиком: " + removedBottle.potionName, this);
        return true;
    }

    /// <summary>
    /// Empties the slot from any state without touching the bottle's own fields.
    /// </summary>
    public void ClearFinal()
    {
        bottle = null;
        state = PotionRailSlotState.Empty;
        ClearBottleVisual();
    }

    /// <summary>
    /// Because this checks bottle rather than state, info is also shown for a reserved slot whose
    /// bottle is in the hand.
    /// </summary>
    public bool TryGetItemInfo(PlayerInteractor interactor, out string title, out string body)
    {
        if (!isUnlocked || bottle == null)
        {
            title = string.Empty;
            body = string.Empty;
            return false;
        }

        return ItemInfoTextBuilder.TryBuildBottleInfo(bottle, out title, out body);
    }

    /// <summary>
    /// Always removes the old visual first, so a slot has at most one spawned visual. The new one
    /// sits at the anchor with zero local offset and rotation.
    /// </summary>
    private void SpawnBottleVisual()
    {
        ClearBottleVisual();

        if (bottle == null)
        {
            return;
        }

        if (bottleVisualPrefab == null)
        {
            return;
        }

        Transform parent = bottleVisualPoint != null ? bottleVisualPoint : transform;

        spawnedBottleVisual = Instantiate(bottleVisualPrefab, parent);
        spawnedBottleVisual.transform.localPosition = Vector3.zero;
        spawnedBottleVisual.transform.localRotation = Quaternion.identity;

        BottleVisualObject visual = spawnedBottleVisual.GetComponent<BottleVisualObject>();

        if (visual != null)
        {
            visual.Initialize(bottle);
        }
    }

    /// <summary>
    /// Unity delays Destroy until after the current update, but the reference is dropped at once so
    /// a later spawn never reuses it.
    /// </summary>
    private void ClearBottleVisual()
    {
        if (spawnedBottleVisual != null)
        {
            Destroy(spawnedBottleVisual);
        }

        spawnedBottleVisual = null;
    }

    private void RefreshLockedVisual()
    {
        if (lockedVisual != null)
        {
            lockedVisual.SetActive(!isUnlocked);
        }
    }
}

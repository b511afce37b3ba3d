/*
 * Holds at most one PotionBottleItem while the slot is unlocked and shows it as a prefab instance
 * under bottleVisualPoint. The primary action stores the bottle from the hand when the slot is
 * empty and gives the stored bottle to an empty hand when the slot is full; the secondary action
 * only gives it back. Storing a bottle that still has a reservedSlot releases that reservation
 * through PotionRailManager, or directly when no rail manager is found. The lock state comes from
 * BottleStorageManager through SetUnlocked, and locking a slot that holds a bottle discards the
 * bottle.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Простая ячейка хранения флакона.
/// Логика намеренно ручная:
/// - здесь сохраняется внешний PotionBottleItem;
/// - баланс simple-инвентаря не меняется;
/// - PotionRailManager используется только для очистки reservedSlot;
/// - визуальный флакон является дочерним объектом слота.
/// </summary>
public class BottleStorageSlot : MonoBehaviour, IInteractable, ISecondaryInteractable, IItemInfoProvider
{
    [Header("References")]
    [SerializeField] private BottleStorageManager storageManager;
    [SerializeField] private PotionRailManager railManager;
    [SerializeField] private Transform bottleVisualPoint;
    [SerializeField] private GameObject lockedVisual;

    [Header("Unlock")]
    [SerializeField] private bool isUnlocked = true;

    [Header("State")]
    [SerializeField] private PotionBottleItem bottle;

    private GameObject spawnedBottleVisual;

    public bool IsUnlocked => isUnlocked;
    /// <summary>
    /// HasBottle and IsEmpty are both false for a locked slot, so callers see a locked slot as
    /// neither full nor free.
    /// </summary>
    public bool HasBottle => isUnlocked && bottle != null;
    public bool IsEmpty => isUnlocked && bottle == null;

    private void Awake()
    {
        if (storageManager == null)
            storageManager = GetComponentInParent<BottleStorageManager>();

        if (railManager == null)
            railManager = FindFirstObjectByType<PotionRailManager>();

        if (bottleVisualPoint == null)
            bottleVisualPoint = transform;

        RefreshLockedVisual();
    }

    public void Initialize(BottleStorageManager manager)
    {
        storageManager = manager;

        if (bottleVisualPoint == null)
            bottleVisualPoint = transform;

        RefreshLockedVisual();
    }

    public void SetUnlocked(bool value)
    {
        isUnlocked = value;

        // Locking drops the stored bottle: the reference and its visual are cleared, and the
        // bottle is not returned to the player.
        if (!isUnlocked && bottle != null)
        {
            Debug.LogWarning(
                $"BottleStorageSlot: слот хранения был заблокирован с флаконом {bottle.potionName}. " +
                "Флакон очищен.",
                this
            );

            bottle = null;
            ClearBottleVisual();
        }

        RefreshLockedVisual();
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        if (!isUnlocked)
            return "Место хранения ещё не открыто";

        if (bottle != null)
        {
            // The prompt follows CanInteract: a full slot needs an empty hand, and an empty slot
            // needs a bottle in hand.
            if (interactor != null && interactor.Hand != null && interactor.Hand.IsEmpty)
                return $"E — взять флакон из хранения\n{bottle.potionName}";

            return $"Хранится флакон\n{bottle.potionName}\nРука занята";
        }

        if (interactor == null || interactor.Hand == null)
            return "Пустое место хранения";

        if (!interactor.Hand.HasBottle)
            return "Пустое место хранения\nВозьми флакон, чтобы сохранить его";

        return $"E — поставить флакон на хранение\n{interactor.Hand.HeldBottle}";
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        if (!isUnlocked) return false;

        if (interactor == null || interactor.Hand == null)
            return false;

        // An empty slot accepts only a held bottle, and a full slot gives its bottle only to an
        // empty hand.
        if (bottle == null)
            return interactor.Hand.HasBottle;

        return interactor.Hand.IsEmpty;
    }

    public void Interact(PlayerInteractor interactor)
    {
        // Interact repeats the lock and null checks of CanInteract, and the Try methods check the
        // hand again, so a call that CanInteract would refuse changes nothing.
        if (!isUnlocked) return;

        if (interactor == null || interactor.Hand == null)
            return;

        if (bottle == null)
        {
            TryStoreBottleFromHand(interactor.Hand);
            return;
        }

        TryTakeBottleToHand(interactor.Hand);
    }

    /// <summary>
    /// ПКМ по занятой ячейке хранения берёт флакон в руку.
    /// Если слот пуст или в руке уже что-то есть, ничего не происходит.
    /// </summary>
    public string GetSecondaryPrompt(PlayerInteractor interactor)
    {
        if (!isUnlocked)
            return string.Empty;

        if (bottle == null)
            return string.Empty;

        if (interactor == null || interactor.Hand == null)
            return string.Empty;

        if (!interactor.Hand.IsEmpty)
            return string.Empty;

        return "RMB — взять флакон из хранения";
    }

    public bool CanSecondaryInteract(PlayerInteractor interactor)
    {
        if (!isUnlocked)
            return false;

        if (bottle == null)
            return false;

        if (interactor == null || interactor.Hand == null)
            return false;

        return interactor.Hand.IsEmpty;
    }

    public void SecondaryInteract(PlayerInteractor interactor)
    {
        if (interactor == null || interactor.Hand == null)
            return;

        TryTakeBottleToHand(interactor.Hand);
    }

    /// <summary>
    /// Возвращает информацию только о флаконе, который уже находится в этой ячейке.
    /// Пустая ячейка и заблокированный слот автоматически пропускаются.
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

    private bool TryStoreBottleFromHand(PlayerHand hand)
    {
        if (hand == null || !hand.HasBottle)
            return false;

        // The bottle leaves the hand before anything else. If the hand yields null, nothing is
        // stored and the slot stays empty.
        PotionBottleItem storedBottle = hand.ClearBottle();
        if (storedBottle == null)
            return false;

        // Бутылка больше не удерживает слот на полке. Simple-инвентарь не трогается.
        if (storedBottle.reservedSlot != null)
        {
            // The rail manager is searched again in case it was missing at Awake. Without one, the
            // reserved rail slot is cleared through its own ClearFinal.
            if (railManager == null)
                railManager = FindFirstObjectByType<PotionRailManager>();

            if (railManager != null)
            {
                railManager.FinalizeBottleRemoval(storedBottle);
            }
            else
            {
                storedBottle.reservedSlot.ClearFinal();
            }

            // Clearing the reference afterwards keeps the stored bottle from pointing at a rail
            // slot it no longer holds.
            storedBottle.reservedSlot = null;
        }

        bottle = storedBottle;
        SpawnBottleVisual();

        Debug.Log($"Флакон сохранён в хранилище: {bottle.potionName}", this);
        return true;
    }

    private bool TryTakeBottleToHand(PlayerHand hand)
    {
        if (hand == null)
            return false;

        if (!hand.IsEmpty)
            return false;

        if (bottle == null)
            return false;

        PotionBottleItem bottleToTake = bottle;

        // The slot is emptied only after the hand accepts the bottle, so a refused hand leaves the
        // bottle and its visual in storage.
        if (!hand.TrySetBottle(bottleToTake, null))
            return false;

        bottle = null;
        ClearBottleVisual();

        Debug.Log($"Флакон взят из хранилища: {bottleToTake.potionName}", this);
        return true;
    }

    private void SpawnBottleVisual()
    {
        // Removing the old instance first keeps a single visual per slot, even when this method is
        // called twice.
        ClearBottleVisual();

        if (bottle == null)
            return;

        GameObject prefabToUse = storageManager != null
            ? storageManager.BottleVisualPrefab
            : null;

        // Without a manager or a prefab, the bottle is still stored but has no visual.
        if (prefabToUse == null)
        {
            Debug.LogWarning("BottleStorageSlot: не назначен BottleVisualPrefab.", this);
            return;
        }

        Transform visualParent = bottleVisualPoint != null
            ? bottleVisualPoint
            : transform;

        spawnedBottleVisual = Instantiate(
            prefabToUse,
            visualParent
        );

        // The prefab's own root offset is replaced so that the bottle sits exactly on the anchor.
        spawnedBottleVisual.transform.localPosition = Vector3.zero;
        spawnedBottleVisual.transform.localRotation = Quaternion.identity;

        BottleVisualObject visual =
            spawnedBottleVisual.GetComponent<BottleVisualObject>();

        if (visual != null)
            visual.Initialize(bottle);
    }

    private void ClearBottleVisual()
    {
        if (spawnedBottleVisual != null)
            Destroy(spawnedBottleVisual);

        spawnedBottleVisual = null;
    }

    private void RefreshLockedVisual()
    {
        // The locked marker is shown exactly while the slot is locked.
        if (lockedVisual != null)
            lockedVisual.SetActive(!isUnlocked);
    }
}

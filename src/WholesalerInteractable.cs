/*
 * Buys every bottle standing on the potion rail. The player is sent into a dialogue, and
 * SellAllFromRail performs the sale. The rail slots are gathered into a cache, rebuilt on every
 * query, from the rail manager, then from a configured root, and otherwise from a scene-wide
 * search. A sale first takes the price and the bottles' source caps from the current rail, then
 * removes the bottles and pays coins. When the bingo bonus is active, it may also return one of
 * those caps bent to the player's inventory.
 */
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class WholesalerInteractable : MonoBehaviour, IInteractable
{
    [Header("References")]
    [SerializeField] private SimpleDialogueManager dialogueManager;
    [SerializeField] private PotionRailManager railManager;
    [SerializeField] private CurrencyManager currencyManager;
    [SerializeField] private CapInventoryManager capInventoryManager;

    [Header("Optional Slot Search")]
    [Tooltip("Если PotionRailManager не назначен, оптовик ищет PotionRailSlot внутри этого объекта.")]
    [SerializeField] private Transform railSlotsRoot;

    [Header("Payment")]
    [Tooltip("Минимальная плата за флакон у оптовика. Если baseValue флакона выше, используется baseValue.")]
    [SerializeField] private int coinsPerBottle = 1;

    [Header("Bingo Bonus")]
    [SerializeField] private bool allowWholesalerReturnCapBonus = true;

    [Header("Debug")]
    [SerializeField] private bool logSlotSearch = true;

    /// <summary>
    /// This list is reused between calls and cleared on each refresh, so it only ever holds the
    /// slots found by the latest search, without nulls or duplicates.
    /// </summary>
    private readonly List<PotionRailSlot> cachedSlots = new List<PotionRailSlot>();

    private void Awake()
    {
        if (dialogueManager == null)
        {
            dialogueManager = FindFirstObjectByType<SimpleDialogueManager>();
        }

        if (railManager == null)
        {
            railManager = FindFirstObjectByType<PotionRailManager>();
        }

        if (currencyManager == null)
        {
            currencyManager = FindFirstObjectByType<CurrencyManager>();
        }

        if (capInventoryManager == null)
        {
            capInventoryManager = FindFirstObjectByType<CapInventoryManager>();
        }

        RefreshSlotsCache();
    }

    private void OnValidate()
    {
        coinsPerBottle = Mathf.Max(0, coinsPerBottle);
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        // An empty prompt hides this interaction text while any dialogue is open.
        if (dialogueManager != null && dialogueManager.IsOpen)
        {
            return string.Empty;
        }

        int sellableCount = GetSellableBottleCount();

        if (sellableCount <= 0)
        {
            return "E — поговорить с оптовиком\nНа рельсе нет флаконов";
        }

        int payment = GetTotalPaymentPreview();
        // The bonus note is shown only when both this component's flag and the bingo manager allow
        // a cap return.
        string bonusText = allowWholesalerReturnCapBonus && BingoBonusManager.ShouldWholesalerReturnOneCap()
            ? "\nБонус стенда: оптовик вернёт одну крышку"
            : string.Empty;
        return $"E — поговорить с оптовиком\nФлаконов на рельсе: {sellableCount}\nОплата: {payment} монет{bonusText}";
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        // Talking is allowed even with an empty rail. Only a missing dialogue manager blocks it.
        return dialogueManager != null;
    }

    public void Interact(PlayerInteractor interactor)
    {
        if (dialogueManager == null)
        {
            return;
        }

        dialogueManager.OpenWholesalerDialogue(this);
    }

    public int GetSellableBottleCount()
    {
        // The count uses HasBottle alone, while the payment preview also skips slots whose Bottle
        // is null.
        RefreshSlotsCache();

        int count = 0;

        for (int i = 0; i < cachedSlots.Count; i++)
        {
            PotionRailSlot slot = cachedSlots[i];

            if (slot != null && slot.HasBottle)
            {
                count++;
            }
        }

        return count;
    }

    public int GetTotalPaymentPreview()
    {
        RefreshSlotsCache();

        int total = 0;

        for (int i = 0; i < cachedSlots.Count; i++)
        {
            PotionRailSlot slot = cachedSlots[i];

            if (slot == null || !slot.HasBottle || slot.Bottle == null)
            {
                continue;
            }

            // This preview is also the amount paid out in SellAllFromRail.
            total += GetBottleWholesaleValue(slot.Bottle);
        }

        return total;
    }

    public void SellAllFromRail()
    {
        if (currencyManager == null)
        {
            currencyManager = FindFirstObjectByType<CurrencyManager>();

            if (currencyManager == null)
            {
                Debug.LogWarning("Wholesaler: не назначен CurrencyManager.", this);
                return;
            }
        }

        // The payment and the source caps must be read before the bottles are removed, because
        // removal empties the slots they are read from.
        int payment = GetTotalPaymentPreview();
        List<CapInstance> sourceCapsFromRail = CollectSourceCapsFromRail();
        int soldCount;

        if (railManager != null)
        {
            // The rail manager's own removal is preferred. The slot-by-slot fallback is used only
            // when no rail manager is found.
            soldCount = railManager.RemoveAllBottlesFromRail();
        }
        else
        {
            soldCount = RemoveAllBottlesBySlotFallback();
        }

        // The payment is the preview taken before removal and does not depend on soldCount.
        if (payment > 0)
        {
            currencyManager.AddCoins(payment);
        }

        // The cap return needs at least one bottle actually sold. The tutorial is notified under
        // the same condition.
        TryReturnOneCapByBingoBonus(sourceCapsFromRail, soldCount);
        if (soldCount > 0) TutorialManager.NotifyWholesalerSold();

        Debug.Log($"Оптовик забрал флаконы: {soldCount}. Выплачено монет: {payment}", this);
    }

    private int GetBottleWholesaleValue(PotionBottleItem bottle)
    {
        if (bottle == null)
        {
            return 0;
        }

        // For example, with coinsPerBottle 1, a bottle baseValue of 3 and a bonus of 2, the value
        // is max(1, 3) + 2 = 5. A negative bonus can only lower the result to 0.
        int baseValue = Mathf.Max(coinsPerBottle, bottle.baseValue);
        baseValue += BingoBonusManager.GetWholesaleBottleValueBonus(bottle);
        return Mathf.Max(0, baseValue);
    }

    private List<CapInstance> CollectSourceCapsFromRail()
    {
        RefreshSlotsCache();

        // Several bottles can come from the same cap, so each cap is added once. This keeps the
        // random pick from favouring caps that made more bottles.
        List<CapInstance> caps = new List<CapInstance>();
        for (int i = 0; i < cachedSlots.Count; i++)
        {
            PotionRailSlot slot = cachedSlots[i];
            if (slot == null || !slot.HasBottle || slot.Bottle == null)
            {
                continue;
            }

            CapInstance sourceCap = slot.Bottle.sourceCap;
            if (sourceCap != null && !caps.Contains(sourceCap))
            {
                caps.Add(sourceCap);
            }
        }

        return caps;
    }

    private void TryReturnOneCapByBingoBonus(List<CapInstance> capsAvailableForReturn, int soldCount)
    {
        if (!allowWholesalerReturnCapBonus)
        {
            return;
        }

        // The bonus is checked again at sale time, separately from the prompt, so the prompt text
        // and the outcome use the state current at each moment.
        if (soldCount <= 0 || !BingoBonusManager.ShouldWholesalerReturnOneCap() ||
            capsAvailableForReturn == null || capsAvailableForReturn.Count == 0)
        {
            return;
        }

        if (capInventoryManager == null)
        {
            capInventoryManager = FindFirstObjectByType<CapInventoryManager>();
        }

        if (capInventoryManager == null)
        {
            Debug.LogWarning("Wholesaler: бонус возврата крышки активен, но CapInventoryManager не найден.", this);
            return;
        }

        // With an integer argument, Unity's Random.Range excludes the upper bound, so every index
        // in the list can be chosen.
        CapInstance returnedCap = capsAvailableForReturn[Random.Range(0, capsAvailableForReturn.Count)];
        if (returnedCap == null)
        {
            return;
        }

        // The returned cap is marked bent and moved to the inventory location before it is added
        // to the inventory manager.
        returnedCap.MarkBent();
        returnedCap.location = CapLocation.Inventory;
        capInventoryManager.AddCap(returnedCap);

        Debug.Log($"Оптовик по бонусу стенда вернул одну крышку: {returnedCap}", this);
    }

    private int RemoveAllBottlesBySlotFallback()
    {
        RefreshSlotsCache();

        int removed = 0;

        for (int i = 0; i < cachedSlots.Count; i++)
        {
            PotionRailSlot slot = cachedSlots[i];

            if (slot == null)
            {
                continue;
            }

            // Each slot decides on its own whether it gives up a bottle. Only the successful
            // removals are counted.
            if (slot.TryRemoveBottleForWholesaler(out _))
            {
                removed++;
            }
        }

        // This warning is logged after every fallback sale, even one that removed nothing.
        Debug.LogWarning(
            "Wholesaler: продажа прошла через fallback по слотам. " +
            "Очередь бутылирования не будет автоматически досылаться, потому что PotionRailManager не назначен.",
            this
        );

        return removed;
    }

    private void RefreshSlotsCache()
    {
        cachedSlots.Clear();

        // Sources are tried in a fixed priority, and the first one available ends the search. An
        // assigned rail manager's slot list is used even when it is empty.
        if (railManager != null)
        {
            IReadOnlyList<PotionRailSlot> slots = railManager.Slots;

            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i] != null && !cachedSlots.Contains(slots[i]))
                {
                    cachedSlots.Add(slots[i]);
                }
            }

            return;
        }

        if (railSlotsRoot != null)
        {
            // Inactive child slots are included as well.
            PotionRailSlot[] slots = railSlotsRoot.GetComponentsInChildren<PotionRailSlot>(true);

            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] != null && !cachedSlots.Contains(slots[i]))
                {
                    cachedSlots.Add(slots[i]);
                }
            }

            if (logSlotSearch)
            {
                Debug.Log($"Wholesaler: найдено слотов через Rail Slots Root: {cachedSlots.Count}", this);
            }

            return;
        }

        // The last resort scans the whole scene, inactive objects included, in no guaranteed
        // order. It runs again on every refresh while neither source above is set.
        PotionRailSlot[] allSlots = FindObjectsByType<PotionRailSlot>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        for (int i = 0; i < allSlots.Length; i++)
        {
            if (allSlots[i] != null && !cachedSlots.Contains(allSlots[i]))
            {
                cachedSlots.Add(allSlots[i]);
            }
        }

        if (logSlotSearch)
        {
            Debug.Log($"Wholesaler: найдено слотов глобальным поиском: {cachedSlots.Count}", this);
        }
    }
}

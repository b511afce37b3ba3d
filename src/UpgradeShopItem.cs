/*
 * Sells one levelled upgrade as a world object the player interacts with. Each prompt,
 * availability check and purchase first fills in any unassigned managers from the scene, then runs
 * the same gate chain: shop-closed rule, level cap, coins, and whether the target manager can take
 * more. A purchase spends the discounted cost, applies the upgrade to the manager chosen by the
 * upgrade type, plays a sound and only then raises the level. The price grows linearly with the
 * level, and a bingo discount is applied on top.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class UpgradeShopItem : MonoBehaviour, IInteractable
{
    [Header("Upgrade")]
    [SerializeField] private UpgradeType upgradeType;

    [SerializeField] private string upgradeTitle = "Улучшение";

    [TextArea(2, 5)]
    [SerializeField] private string description = "Описание улучшения";

    [SerializeField] private int valuePerLevel = 1;

    [Header("Levels")]
    [Tooltip("0 или меньше = бесконечно.")]
    [SerializeField] private int maxLevel = 0;

    /// <summary>
    /// The level is stored on this component and serialized, so the next price and the cap check
    /// both read it. Purchases raise it at runtime.
    /// </summary>
    [SerializeField] private int currentLevel = 0;

    [Header("Price")]
    [SerializeField] private int baseCost = 5;
    [SerializeField] private int costIncreasePerLevel = 5;

    [Header("Rules")]
    [SerializeField] private bool blockWhileShopOpen = true;

    [Header("References")]
    [SerializeField] private CurrencyManager currencyManager;
    [SerializeField] private DayManager dayManager;
    [SerializeField] private PotionRailManager railManager;
    [SerializeField] private ModuleShopManager moduleShopManager;
    [SerializeField] private BottleStorageManager bottleStorageManager;

    [Header("Debug")]
    [SerializeField] private bool logPurchases = true;

    public UpgradeType UpgradeType => upgradeType;
    public int CurrentLevel => currentLevel;
    /// <summary>
    /// Linear price before any discount. For example, baseCost 5, costIncreasePerLevel 5 and
    /// currentLevel 2 give 5 + 2 × 5 = 15. A negative sum is clamped to 0.
    /// </summary>
    public int RawCurrentCost => Mathf.Max(0, baseCost + currentLevel * costIncreasePerLevel);

    public int CurrentCost
    {
        get
        {
            // This is the price actually charged and checked against coins. GetPrompt compares it
            // with RawCurrentCost to decide whether to show the discount text.
            return BingoBonusManager.GetDiscountedPrice(RawCurrentCost);
        }
    }

    private void Awake()
    {
        FindMissingReferences();
    }

    private void OnValidate()
    {
        // These editor-time clamps keep the level and costs non-negative and force each purchase
        // to add at least 1.
        currentLevel = Mathf.Max(0, currentLevel);
        valuePerLevel = Mathf.Max(1, valuePerLevel);
        baseCost = Mathf.Max(0, baseCost);
        costIncreasePerLevel = Mathf.Max(0, costIncreasePerLevel);
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        // References are looked up again before building the prompt, so managers that appear after
        // Awake are still found.
        FindMissingReferences();

        // The shop-open block is checked first, so while it applies the prompt shows only the
        // block reason and no price.
        if (!CanUseUpgradeShop(out string upgradeBlockReason))
        {
            return upgradeBlockReason;
        }

        if (IsMaxed())
        {
            return $"{upgradeTitle}\nУровень: {currentLevel}\nМаксимум";
        }

        int cost = CurrentCost;
        int rawCost = RawCurrentCost;

        // The discount note appears only when the discounted price differs from the raw one. For
        // example, a raw 15 discounted to 12 shows both numbers.
        string costText = cost == rawCost
            ? $"Цена: {cost}"
            : $"Цена: {cost} (скидка, было {rawCost})";

        string coinText = currencyManager != null
            ? $"Монеты: {currencyManager.Coins}/{cost}"
            : "Не назначен CurrencyManager";

        // When a purchase is not possible, the prompt drops the "E" action line and the level
        // arrow and ends with the specific reason CanBuy produced.
        if (!CanBuy(out string reason))
        {
            return $"{upgradeTitle}\n{description}\nУровень: {currentLevel}\n{costText}\n{coinText}\n{reason}";
        }

        return $"E — купить улучшение\n{upgradeTitle}\n{description}\nУровень: {currentLevel} → {currentLevel + 1}\n{costText}\n{coinText}";
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        // The interaction is offered only when a purchase would currently succeed.
        return CanBuy(out _);
    }

    public void Interact(PlayerInteractor interactor)
    {
        TryBuy();
    }

    public bool CanBuy(out string reason)
    {
        reason = string.Empty;
        FindMissingReferences();

        // The check order matters for which reason the player sees: shop open, then max level,
        // then a missing currency manager, then coins, and last the target-specific capacity.
        if (!CanUseUpgradeShop(out reason))
        {
            return false;
        }

        if (IsMaxed())
        {
            reason = "Улучшение уже на максимуме.";
            return false;
        }

        if (currencyManager == null)
        {
            reason = "Не назначен CurrencyManager.";
            return false;
        }

        int cost = CurrentCost;

        if (!currencyManager.CanAfford(cost))
        {
            reason = $"Не хватает монет: {currencyManager.Coins}/{cost}";
            return false;
        }

        // Capacity is checked after affordability, so a player who is short of coins sees the coin
        // message even when the target is also full.
        if (!CanApplyUpgrade(out reason))
        {
            return false;
        }

        return true;
    }

    public bool TryBuy()
    {
        // The full check runs again at purchase time, so an interaction that skipped CanInteract
        // still cannot buy. The failure reason is only logged.
        if (!CanBuy(out string reason))
        {
            Debug.Log(reason, this);
            return false;
        }

        int cost = CurrentCost;

        // If spending fails, nothing is applied and the level stays unchanged.
        if (!currencyManager.Spend(cost))
        {
            return false;
        }

        // The upgrade is applied with the current valuePerLevel before the level increments. The
        // log below therefore reports the new level together with the price just paid.
        ApplyUpgrade();
        GameAudioManager.PlaySfx(SfxId.Upgrade_Buy);
        currentLevel++;

        if (logPurchases)
        {
            Debug.Log(
                $"Куплено улучшение: {upgradeTitle}. " +
                $"Тип: {upgradeType}. Новый уровень: {currentLevel}. Цена: {cost}",
                this
            );
        }

        return true;
    }

    private bool CanUseUpgradeShop(out string reason)
    {
        reason = string.Empty;

        // With no day manager found, this block never applies, even when blockWhileShopOpen is
        // set.
        if (blockWhileShopOpen && dayManager != null && dayManager.IsShopOpen)
        {
            reason = "Улучшения недоступны, пока мастерская открыта.";
            return false;
        }

        return true;
    }

    private bool CanApplyUpgrade(out string reason)
    {
        reason = string.Empty;

        switch (upgradeType)
        {
            // The daily caps and customer wave upgrades only need the day manager to exist. No
            // upper limit is checked here for them.
            case UpgradeType.DailyCaps:
                if (dayManager == null)
                {
                    reason = "Не назначен DayManager.";
                    return false;
                }

                return true;

            case UpgradeType.RailSlot:
                if (railManager == null)
                {
                    reason = "Не назначен PotionRailManager.";
                    return false;
                }

                // The slot upgrade types ask their manager whether it can grow by valuePerLevel,
                // so a purchase is refused before any coins are spent.
                if (!railManager.CanIncreaseActiveRailSlots(valuePerLevel))
                {
                    reason = "Все слоты рельсы уже открыты.";
                    return false;
                }

                return true;

            case UpgradeType.CustomerWave:
                if (dayManager == null)
                {
                    reason = "Не назначен DayManager.";
                    return false;
                }

                return true;

            case UpgradeType.ModuleShopSlot:
                if (moduleShopManager == null)
                {
                    reason = "Не назначен ModuleShopManager.";
                    return false;
                }

                if (!moduleShopManager.CanIncreaseActiveShopSlots(valuePerLevel))
                {
                    reason = "Все слоты магазина модулей уже открыты.";
                    return false;
                }

                return true;

            case UpgradeType.BottleStorageSlot:
                if (bottleStorageManager == null)
                {
                    reason = "Не назначен BottleStorageManager.";
                    return false;
                }

                if (!bottleStorageManager.CanIncreaseActiveStorageSlots(valuePerLevel))
                {
                    reason = "Все места хранения уже открыты.";
                    return false;
                }

                return true;

            // An upgrade type without a case here is never purchasable. Because of this,
            // ApplyUpgrade can leave such a type out without a default branch.
            default:
                reason = "Неизвестный тип улучшения.";
                return false;
        }
    }

    private void ApplyUpgrade()
    {
        // Every manager used here was confirmed non-null by CanApplyUpgrade within the same TryBuy
        // call.
        switch (upgradeType)
        {
            case UpgradeType.DailyCaps:
                dayManager.IncreaseCapsPerDay(valuePerLevel);
                break;

            case UpgradeType.RailSlot:
                railManager.IncreaseActiveRailSlots(valuePerLevel);
                break;

            case UpgradeType.CustomerWave:
                dayManager.IncreaseCustomerWavesPerDay(valuePerLevel);
                break;

            case UpgradeType.ModuleShopSlot:
                moduleShopManager.IncreaseActiveShopSlots(valuePerLevel);
                break;

            case UpgradeType.BottleStorageSlot:
                bottleStorageManager.IncreaseActiveStorageSlots(valuePerLevel);
                break;
        }
    }

    private bool IsMaxed()
    {
        // For example, maxLevel 3 is reached at currentLevel 3. With maxLevel 0 the upgrade is
        // never maxed.
        return maxLevel > 0 && currentLevel >= maxLevel;
    }

    /// <summary>
    /// Each field is searched only while it is null, so references assigned in the inspector are
    /// kept. The first scene object of each type is used.
    /// </summary>
    private void FindMissingReferences()
    {
        if (currencyManager == null)
        {
            currencyManager = FindFirstObjectByType<CurrencyManager>();
        }

        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }

        if (railManager == null)
        {
            railManager = FindFirstObjectByType<PotionRailManager>();
        }

        if (moduleShopManager == null)
        {
            moduleShopManager = FindFirstObjectByType<ModuleShopManager>();
        }

        if (bottleStorageManager == null)
        {
            bottleStorageManager = FindFirstObjectByType<BottleStorageManager>();
        }
    }
}

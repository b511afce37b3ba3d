/*
 * Keeps the permanently unlocked bingo bonuses on one scene instance and answers price and value
 * questions from that list. The static helpers all go through Instance, so while no manager is
 * registered every bonus reads as not held and prices and values come back without bonuses. A
 * bonus is stored at most once, and None is never stored or reported as held. Customer and
 * wholesale bottle values share one common bonus sum, and only customer sales can add the undead
 * bonus on top.
 */
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Постоянное хранилище открытых бинго-бонусов.
/// Бонусы ищутся здесь при расчёте цен и названий.
/// </summary>
public class BingoBonusManager : MonoBehaviour
{
    [Header("Unlocked Bonuses")]
    [SerializeField] private List<BingoBonusType> unlockedBonuses = new List<BingoBonusType>();

    [Header("Debug")]
    [SerializeField] private bool logUnlocks = true;

    public static BingoBonusManager Instance { get; private set; }

    public IReadOnlyList<BingoBonusType> UnlockedBonuses => unlockedBonuses;

    private void Awake()
    {
        // A duplicate manager destroys its whole GameObject, so the first one to register stays as
        // Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void OnDestroy()
    {
        // Clears Instance only when it points here, so destroying a rejected duplicate does not
        // unregister the live manager.
        if (Instance == this)
            Instance = null;
    }

    public static bool Has(BingoBonusType bonus)
    {
        // Returns false instead of throwing when no manager is registered, so callers need no null
        // check.
        return Instance != null && Instance.HasBonus(bonus);
    }

    public bool HasBonus(BingoBonusType bonus)
    {
        if (bonus == BingoBonusType.None)
            return false;

        // Guards against a null serialized list, which UnlockBonus recreates on first unlock.
        return unlockedBonuses != null && unlockedBonuses.Contains(bonus);
    }

    /// <summary>
    /// Returns true only when the bonus is newly added; None and bonuses already held return false
    /// and leave the list unchanged.
    /// </summary>
    public bool UnlockBonus(BingoBonusType bonus)
    {
        if (bonus == BingoBonusType.None)
            return false;

        if (unlockedBonuses == null)
            unlockedBonuses = new List<BingoBonusType>();

        if (unlockedBonuses.Contains(bonus))
            return false;

        unlockedBonuses.Add(bonus);

        if (logUnlocks)
            Debug.Log($"BingoBonusManager: открыт постоянный бонус: {GetBonusDisplayName(bonus)}", this);

        return true;
    }

    public static bool TryUnlock(BingoBonusType bonus)
    {
        if (bonus == BingoBonusType.None)
            return false;

        BingoBonusManager manager = Instance;
        // Falls back to a scene search when Instance is not set yet, for example before Awake has
        // run; the manager found is used for this call only and is not stored in Instance.
        if (manager == null)
            manager = FindFirstObjectByType<BingoBonusManager>();

        if (manager == null)
        {
            Debug.LogWarning($"BingoBonusManager не найден. Бонус не выдан: {bonus}");
            return false;
        }

        return manager.UnlockBonus(bonus);
    }

    public static int GetDiscountedPrice(int basePrice)
    {
        // Negative prices are clamped to 0 and stay free; the discount never takes a positive
        // price below 1, so 5 becomes 4 and 1 stays 1.
        basePrice = Mathf.Max(0, basePrice);
        if (basePrice <= 0)
            return 0;

        if (Has(BingoBonusType.ShopDiscountMinus1))
            return Mathf.Max(1, basePrice - 1);

        return basePrice;
    }

    public static int GetCustomerBottleValueBonus(PotionBottleItem bottle, CustomerData customer)
    {
        if (bottle == null)
            return 0;

        PotionState state = bottle.potionState;
        state.ClampValues();

        int bonus = GetCommonBottleValueBonus(state);

        // The extra 2 applies only when the bonus is held, the customer is given, that customer is
        // undead or a necromancer, and the potion is marked necromancer-safe.
        if (Has(BingoBonusType.NecromancerSafeForUndeadValuePlus2) &&
            customer != null &&
            customer.IsUndeadOrNecromancer &&
            state.necromancerSafe)
        {
            bonus += 2;
        }

        return bonus;
    }

    public static int GetWholesaleBottleValueBonus(PotionBottleItem bottle)
    {
        if (bottle == null)
            return 0;

        PotionState state = bottle.potionState;
        state.ClampValues();

        return GetCommonBottleValueBonus(state);
    }

    private static int GetCommonBottleValueBonus(PotionState state)
    {
        // Matching bonuses stack: a potion with toxicity 2 and both toxic bonuses gets 2 + 3 = 5,
        // and with rarity 3 and the legendary bonus it gets 4 more, 9 in total.
        int bonus = 0;

        if (Has(BingoBonusType.ToxicPotionsValuePlus2) && state.toxicity >= 1)
            bonus += 2;

        if (Has(BingoBonusType.LegendaryPotionsValuePlus4) && state.rarity >= 3)
            bonus += 4;

        if (Has(BingoBonusType.SleepyPotionsValuePlus2) && state.energy < 0)
            bonus += 2;

        if (Has(BingoBonusType.CursedPotionsValuePlus2) && state.sanctity < 0)
            bonus += 2;

        if (Has(BingoBonusType.StrongPoisonValuePlus3) && state.toxicity >= 2)
            bonus += 3;

        return bonus;
    }

    public static bool ShouldWholesalerReturnOneCap()
    {
        return Has(BingoBonusType.WholesalerReturnsOneCap);
    }

    public static string GetBonusDisplayName(BingoBonusType bonus)
    {
        switch (bonus)
        {
            case BingoBonusType.ToxicPotionsValuePlus2:
                return "Ядовитые зелья продаются на 2 монеты дороже";

            case BingoBonusType.LegendaryPotionsValuePlus4:
                return "Легендарные зелья продаются на 4 монеты дороже";

            case BingoBonusType.SleepyPotionsValuePlus2:
                return "Сонные зелья продаются на 2 монеты дороже";

            case BingoBonusType.ShopDiscountMinus1:
                return "Все покупки дешевле на 1 монету";

            case BingoBonusType.CursedPotionsValuePlus2:
                return "Проклятые зелья продаются на 2 монеты дороже";

            case BingoBonusType.NecromancerSafeForUndeadValuePlus2:
                return "Зелья для нежити продаются нежити ещё на 2 монеты дороже";

            case BingoBonusType.WholesalerReturnsOneCap:
                return "Оптовик возвращает одну крышку после продажи партии";

            case BingoBonusType.StrongPoisonValuePlus3:
                return "Зелья с ядовитостью 2+ продаются на 3 монеты дороже";

            default:
                // None and any type without a case get an empty name, which is what the unlock log
                // then prints.
                return string.Empty;
        }
    }
}

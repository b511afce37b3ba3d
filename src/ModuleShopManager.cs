/*
 * Runs a shop of modules. It fills a list of slot objects with random offers drawn from a module
 * pool, charges coins through CurrencyManager for purchases and rerolls, and spawns a pickup for
 * each bought module at tray points taken in turn. Slots open by index: the first activeShopSlots
 * entries of shopSlots are active, and the rest are closed and emptied. Offers are rolled again on
 * Start and on each DayChanged event when those settings are on, and every coin change redraws all
 * slot views. Awake resolves the managers and collects the slots, and both OnEnable's
 * subscriptions and Start's first fill rely on that.
 */
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Менеджер магазина насадок.
///
/// Он отвечает за:
/// - витрину модулей;
/// - покупку;
/// - обновление товаров;
/// - перемещение купленного модуля к столику.
/// </summary>
public class ModuleShopManager : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private DayManager dayManager;
    [SerializeField] private CurrencyManager currencyManager;

    [Header("Module Pool")]
    [SerializeField] private List<ModuleData> availableModules = new List<ModuleData>();

    [Header("Shop Slots")]
    [SerializeField] private List<ModuleShopSlot> shopSlots = new List<ModuleShopSlot>();

    /// <summary>
    /// Number of leading entries of shopSlots that are open for sale; ClampActiveSlots and
    /// SetActiveShopSlots keep it within 0..shopSlots.Count.
    /// </summary>
    [SerializeField] private int activeShopSlots = 3;

    /// <summary>
    /// Spawn points for bought pickups, used in turn by GetNextTrayPoint; null entries are skipped.
    /// </summary>
    [SerializeField] private List<Transform> purchaseTrayPoints = new List<Transform>();

    [Header("Settings")]
    [SerializeField] private bool refreshOffersOnStart = true;
    [SerializeField] private bool refreshOffersOnNewDay = true;
    /// <summary>
    /// When true, a sold slot gets a fresh random offer at once; when false, it stays empty until
    /// the next full refresh.
    /// </summary>
    [SerializeField] private bool replaceSlotAfterPurchase = true;
    /// <summary>
    /// When true, PickRandomModuleForSlot tries to keep a new offer different from what the other
    /// open slots show.
    /// </summary>
    [SerializeField] private bool avoidDuplicateOffers = true;

    [Header("Offer Preview")]
    [Tooltip("Визуальный prefab для отображения товара на слоте. Обычно ModuleVisualPrefab, НЕ WorldModulePickupPrefab.")]
    [SerializeField] private GameObject offerPreviewPrefab;

    [Header("Reroll")]
    [SerializeField] private int rerollCost = 1;

    [Header("Purchased Item Spawn")]
    [SerializeField] private GameObject worldModulePickupPrefab;

    /// <summary>
    /// Index of the tray point to try next; it wraps around the list length.
    /// </summary>
    private int nextTrayPointIndex = 0;

    public int RerollCost => rerollCost;

    /// <summary>
    /// Price actually charged for a reroll, after BingoBonusManager.GetDiscountedPrice; RerollCost
    /// is the base before that call.
    /// </summary>
    public int EffectiveRerollCost => BingoBonusManager.GetDiscountedPrice(rerollCost);

    public int ActiveShopSlots => activeShopSlots;

    public int MaxShopSlots => shopSlots != null ? shopSlots.Count : 0;

    public GameObject OfferPreviewPrefab => offerPreviewPrefab;

    private void Awake()
    {
        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }

        if (currencyManager == null)
        {
            currencyManager = FindFirstObjectByType<CurrencyManager>();
        }

        // Slots are collected before clamping so the clamp uses the real slot count, e.g.
        // activeShopSlots 3 with two child slots becomes 2.
        AutoCollectSlots();
        ClampActiveSlots();
    }

    private void OnEnable()
    {
        if (dayManager != null)
        {
            // Relies on Awake having resolved the managers; a manager that is still null here is
            // never subscribed.
            dayManager.DayChanged += HandleDayChanged;
        }

        if (currencyManager != null)
        {
            currencyManager.CoinsChanged += HandleCoinsChanged;
        }
    }

    private void Start()
    {
        // Opens and closes slots before the first fill, which also clears offers on closed slots;
        // if refreshOffersOnStart is off, open slots keep their inspector offers.
        ApplyActiveSlotState();

        if (refreshOffersOnStart)
        {
            RefreshAllOffers();
        }

        RefreshSlotViews();
    }

    private void OnDisable()
    {
        // Mirrors OnEnable so a disabled shop no longer reacts to day or coin events.
        if (dayManager != null)
        {
            dayManager.DayChanged -= HandleDayChanged;
        }

        if (currencyManager != null)
        {
            currencyManager.CoinsChanged -= HandleCoinsChanged;
        }
    }

    private void HandleDayChanged(int dayNumber)
    {
        if (refreshOffersOnNewDay)
        {
            RefreshAllOffers();
        }
    }

    private void HandleCoinsChanged(int coins)
    {
        // Any coin change can make an offer affordable or not, so every slot view is redrawn.
        RefreshSlotViews();
    }

    public int GetEffectiveModulePrice(ModuleData moduleData)
    {
        // A null module costs 0; others pass Price through BingoBonusManager.GetDiscountedPrice,
        // the same price that CanBuy checks and TryBuyFromSlot charges.
        if (moduleData == null)
        {
            return 0;
        }

        return BingoBonusManager.GetDiscountedPrice(moduleData.Price);
    }

    public bool CanUseShop(out string reason)
    {
        reason = string.Empty;

        // The shop is blocked while dayManager reports IsShopOpen as true; with no DayManager, the
        // shop is always usable.
        if (dayManager != null && dayManager.IsShopOpen)
        {
            reason = "Магазин закрыт, пока мастерская открыта";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks run in a fixed order, and the first failure sets the reason: missing module, blocked
    /// shop, no CurrencyManager, too few coins, then no pickup prefab. Because of the prefab check,
    /// a purchase is refused instead of charged without an item to spawn.
    /// </summary>
    public bool CanBuy(ModuleData moduleData, out string reason)
    {
        reason = string.Empty;

        if (moduleData == null)
        {
            reason = "Нет товара";
            return false;
        }

        if (!CanUseShop(out reason))
        {
            return false;
        }

        if (currencyManager == null)
        {
            reason = "Не назначен CurrencyManager";
            return false;
        }

        int effectivePrice = GetEffectiveModulePrice(moduleData);

        if (!currencyManager.CanAfford(effectivePrice))
        {
            reason = $"Не хватает монет: {currencyManager.Coins}/{effectivePrice}";
            return false;
        }

        if (worldModulePickupPrefab == null)
        {
            reason = "Не назначен WorldModulePickupPrefab";
            return false;
        }

        return true;
    }

    /// <summary>
    /// A purchase runs check, spend, spawn, then refill; coins are taken before the pickup is
    /// created, and the slot changes only after a successful spend.
    /// </summary>
    public bool TryBuyFromSlot(ModuleShopSlot slot)
    {
        if (slot == null)
        {
            return false;
        }

        ModuleData moduleData = slot.OfferedModule;

        if (moduleData == null)
        {
            return false;
        }

        if (!slot.IsActiveSlot)
        {
            return false;
        }

        if (!CanBuy(moduleData, out string reason))
        {
            Debug.Log(reason, this);
            return false;
        }

        int effectivePrice = GetEffectiveModulePrice(moduleData);

        // The spend is checked again because CanBuy only tested affordability; a false result
        // stops before anything is spawned.
        bool spent = currencyManager.Spend(effectivePrice);

        if (!spent)
        {
            Debug.Log("Не удалось списать монеты.", this);
            return false;
        }

        SpawnPurchasedModule(moduleData);

        GameAudioManager.PlaySfx(SfxId.Module_Buy, 1f);

        Debug.Log($"Куплена насадка: {moduleData.Title} за {effectivePrice}", this);

        if (replaceSlotAfterPurchase)
        {
            // The bought slot is passed as the target so its own old offer stays in the pool,
            // which means the same module can come back in that slot.
            ModuleData newOffer = PickRandomModuleForSlot(slot);
            slot.SetOffer(newOffer);
        }
        else
        {
            slot.ClearOffer();
        }

        // Redrawn because the lower coin total can change what the other slots can afford.
        RefreshSlotViews();

        return true;
    }

    /// <summary>
    /// The first failure wins: blocked shop, no CurrencyManager, too few coins, empty pool, then no
    /// open slots. ModuleShopRerollButton shows this reason as its prompt.
    /// </summary>
    public bool CanReroll(out string reason)
    {
        reason = string.Empty;

        if (!CanUseShop(out reason))
        {
            return false;
        }

        if (currencyManager == null)
        {
            reason = "Не назначен CurrencyManager";
            return false;
        }

        int effectiveRerollCost = EffectiveRerollCost;

        if (!currencyManager.CanAfford(effectiveRerollCost))
        {
            reason = $"Не хватает монет на обновление: {currencyManager.Coins}/{effectiveRerollCost}";
            return false;
        }

        if (availableModules.Count == 0)
        {
            reason = "Нет насадок в пуле магазина";
            return false;
        }

        if (GetActiveSlotCount() <= 0)
        {
            reason = "Нет открытых слотов магазина";
            return false;
        }

        return true;
    }

    public bool TryReroll()
    {
        if (!CanReroll(out string reason))
        {
            Debug.Log(reason, this);
            return false;
        }

        int effectiveRerollCost = EffectiveRerollCost;

        bool spent = currencyManager.Spend(effectiveRerollCost);

        if (!spent)
        {
            return false;
        }

        // Every open slot gets a new random offer, and closed slots are emptied.
        RefreshAllOffers();

        GameAudioManager.PlaySfx(SfxId.Shop_Reroll, 1f);

        Debug.Log($"Магазин обновлён за {effectiveRerollCost} монет.", this);

        return true;
    }

    [ContextMenu("Refresh All Offers")]
    public void RefreshAllOffers()
    {
        // With an empty pool nothing changes, not even slot activation, and only a warning is
        // logged.
        if (availableModules.Count == 0)
        {
            Debug.LogWarning("ModuleShopManager: availableModules пуст.", this);
            return;
        }

        // Clamping and applying activation here lets a changed activeShopSlots take effect even
        // when the refresh is run from the context menu.
        ClampActiveSlots();
        ApplyActiveSlotState();

        for (int i = 0; i < shopSlots.Count; i++)
        {
            ModuleShopSlot slot = shopSlots[i];

            if (slot == null)
            {
                continue;
            }

            // The index decides openness: with activeShopSlots 2, slots 0 and 1 get offers, and
            // slot 2 onward are closed, which also clears their offers.
            bool slotIsActive = i < activeShopSlots;

            if (!slotIsActive)
            {
                slot.SetActiveSlot(false);
                continue;
            }

            slot.SetActiveSlot(true);

            // Slots are filled in index order, so duplicate avoidance compares against new offers
            // for earlier slots and previous offers for later ones.
            ModuleData offer = PickRandomModuleForSlot(slot);
            slot.SetOffer(offer);
        }

        RefreshSlotViews();
    }

    public void RefreshSlotViews()
    {
        for (int i = 0; i < shopSlots.Count; i++)
        {
            if (shopSlots[i] != null)
            {
                shopSlots[i].RefreshView();
            }
        }
    }

    /// <summary>
    /// True whenever a positive amount is asked and at least one slot is still closed; the amount
    /// is not compared with how many slots remain, because SetActiveShopSlots clamps the result.
    /// </summary>
    public bool CanIncreaseActiveShopSlots(int amount)
    {
        amount = Mathf.Max(0, amount);

        if (amount <= 0)
        {
            return false;
        }

        if (shopSlots == null || shopSlots.Count == 0)
        {
            return false;
        }

        return activeShopSlots < shopSlots.Count;
    }

    public void SetActiveShopSlots(int value)
    {
        if (shopSlots == null || shopSlots.Count == 0)
        {
            activeShopSlots = 0;
            return;
        }

        // Clamps to the slot count, e.g. 4 slots and value 7 give 4. Activation is applied before
        // RefreshAllOffers so slots still open or close when an empty pool makes the refresh
        // return early.
        activeShopSlots = Mathf.Clamp(value, 0, shopSlots.Count);

        ApplyActiveSlotState();
        RefreshAllOffers();
    }

    public void IncreaseActiveShopSlots(int amount)
    {
        // Zero or negative amounts do nothing; positive ones go through SetActiveShopSlots and its
        // clamp.
        amount = Mathf.Max(0, amount);

        if (amount <= 0)
        {
            return;
        }

        SetActiveShopSlots(activeShopSlots + amount);
    }

    /// <summary>
    /// Clamped reading of activeShopSlots that returns 0 when the slot list is null.
    /// </summary>
    private int GetActiveSlotCount()
    {
        if (shopSlots == null)
        {
            return 0;
        }

        return Mathf.Clamp(activeShopSlots, 0, shopSlots.Count);
    }

    private void ClampActiveSlots()
    {
        if (shopSlots == null || shopSlots.Count == 0)
        {
            activeShopSlots = 0;
            return;
        }

        activeShopSlots = Mathf.Clamp(activeShopSlots, 0, shopSlots.Count);
    }

    private void ApplyActiveSlotState()
    {
        if (shopSlots == null)
        {
            return;
        }

        for (int i = 0; i < shopSlots.Count; i++)
        {
            if (shopSlots[i] == null)
            {
                continue;
            }

            bool isActive = i < activeShopSlots;
            shopSlots[i].SetActiveSlot(isActive);
        }
    }

    /// <summary>
    /// Picks uniformly from the non-null pool entries. Duplicate avoidance runs only when the pool
    /// has at least as many entries as there are open slots. With 5 modules, 3 open slots and the
    /// other two slots showing A and B, the pick comes from the remaining 3; with 2 modules and 3
    /// slots, repeats are allowed. Returns null only when the pool has no non-null module.
    /// </summary>
    private ModuleData PickRandomModuleForSlot(ModuleShopSlot targetSlot)
    {
        List<ModuleData> pool = BuildValidPool();

        if (pool.Count == 0)
        {
            return null;
        }

        if (avoidDuplicateOffers && pool.Count >= GetActiveSlotCount())
        {
            RemoveCurrentlyOfferedModules(pool, targetSlot);
        }

        if (pool.Count == 0)
        {
            // If removal emptied the pool, it is rebuilt unfiltered so the slot still gets an
            // offer.
            pool = BuildValidPool();
        }

        // Random.Range with int bounds excludes the upper bound, so the index falls in
        // 0..pool.Count-1.
        int index = Random.Range(0, pool.Count);
        return pool[index];
    }

    private List<ModuleData> BuildValidPool()
    {
        List<ModuleData> pool = new List<ModuleData>();

        for (int i = 0; i < availableModules.Count; i++)
        {
            if (availableModules[i] != null)
            {
                pool.Add(availableModules[i]);
            }
        }

        return pool;
    }

    /// <summary>
    /// Removes one matching entry for each other open slot's offer; a module listed twice in the
    /// pool keeps one copy after a single removal.
    /// </summary>
    private void RemoveCurrentlyOfferedModules(List<ModuleData> pool, ModuleShopSlot targetSlot)
    {
        for (int i = 0; i < shopSlots.Count; i++)
        {
            if (i >= activeShopSlots)
            {
                continue;
            }

            ModuleShopSlot slot = shopSlots[i];

            if (slot == null || slot == targetSlot)
            {
                continue;
            }

            ModuleData offeredModule = slot.OfferedModule;

            if (offeredModule != null)
            {
                pool.Remove(offeredModule);
            }
        }
    }

    /// <summary>
    /// Spawns the pickup at the next tray point, or one unit above the shop when no tray point is
    /// usable, gives it a new ModuleInstance built from the bought data, and stops any rigidbody
    /// motion.
    /// </summary>
    private void SpawnPurchasedModule(ModuleData moduleData)
    {
        if (worldModulePickupPrefab == null || moduleData == null)
        {
            return;
        }

        Transform spawnPoint = GetNextTrayPoint();

        Vector3 spawnPosition = spawnPoint != null
            ? spawnPoint.position
            : transform.position + Vector3.up;

        Quaternion spawnRotation = spawnPoint != null
            ? spawnPoint.rotation
            : Quaternion.identity;

        GameObject pickupObject = Instantiate(
            worldModulePickupPrefab,
            spawnPosition,
            spawnRotation
        );

        PhysicalModuleObject physicalModule = pickupObject.GetComponent<PhysicalModuleObject>();

        if (physicalModule != null)
        {
            ModuleInstance newInstance = new ModuleInstance(moduleData);
            physicalModule.Initialize(newInstance);
        }

        Rigidbody rb = pickupObject.GetComponent<Rigidbody>();

        if (rb != null)
        {
            // Clears velocity so the pickup starts at rest at its spawn point.
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Round-robin over the tray points, skipping nulls: with three points, index 1 null and
    /// nextTrayPointIndex 1, it returns point 2 and sets the next index to 0. Returns null when the
    /// list is empty or holds only nulls.
    /// </summary>
    private Transform GetNextTrayPoint()
    {
        if (purchaseTrayPoints == null || purchaseTrayPoints.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < purchaseTrayPoints.Count; i++)
        {
            int index = (nextTrayPointIndex + i) % purchaseTrayPoints.Count;

            if (purchaseTrayPoints[index] != null)
            {
                nextTrayPointIndex = (index + 1) % purchaseTrayPoints.Count;
                return purchaseTrayPoints[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Fills shopSlots only when the inspector list is empty, taking ModuleShopSlot components from
    /// children, inactive ones included; their order then decides which slots count as open.
    /// </summary>
    private void AutoCollectSlots()
    {
        if (shopSlots == null)
        {
            shopSlots = new List<ModuleShopSlot>();
        }

        if (shopSlots.Count > 0)
        {
            return;
        }

        GetComponentsInChildren<ModuleShopSlot>(true, shopSlots);
    }
}

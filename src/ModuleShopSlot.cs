/*
 * Holds one shop offer and keeps its text view and its 3D preview in step with it: every change to
 * the offer or to the slot's open state redraws both. Purchases go through ModuleShopManager,
 * which also sets prices and decides whether a purchase is allowed; the slot only turns those
 * answers into a prompt, an interact permission and a view state. References left empty fall back
 * to the parent manager, a child view and the slot's own transform.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Слот магазина.
/// Хранит конкретный ModuleData, который сейчас предлагается игроку.
/// Умеет отображать превью и отдавать текст цены через ModuleShopSlotView.
/// </summary>
public class ModuleShopSlot : MonoBehaviour, IInteractable
{
    [Header("References")]
    [SerializeField] private ModuleShopManager shopManager;
    [SerializeField] private ModuleShopSlotView view;

    [Header("Preview")]
    [SerializeField] private Transform offerPreviewPoint;

    [Tooltip("Опциональный override. Если пусто, используется preview prefab из ModuleShopManager.")]
    [SerializeField] private GameObject offerPreviewPrefabOverride;

    /// <summary>
    /// Offer currently for sale; null means an empty slot. Because it is serialized, an inspector
    /// value stays until the manager sets or clears it.
    /// </summary>
    [SerializeField] private ModuleData offeredModule;

    [Header("State")]
    [SerializeField] private bool isActiveSlot = true;

    /// <summary>
    /// Preview instance owned by this slot; it is destroyed before a new one is made and when the
    /// slot is destroyed.
    /// </summary>
    private GameObject spawnedPreview;

    public ModuleData OfferedModule => offeredModule;

    public bool HasOffer => offeredModule != null;

    public bool IsActiveSlot => isActiveSlot;

    private void Awake()
    {
        if (shopManager == null)
        {
            shopManager = GetComponentInParent<ModuleShopManager>();
        }

        if (view == null)
        {
            view = GetComponentInChildren<ModuleShopSlotView>();
        }

        if (offerPreviewPoint == null)
        {
            offerPreviewPoint = transform;
        }
    }

    private void Start()
    {
        RefreshView();
        RefreshPreview();
    }

    /// <summary>
    /// Closing a slot also clears its offer, so a reopened slot stays empty until the manager gives
    /// it a new one.
    /// </summary>
    public void SetActiveSlot(bool value)
    {
        isActiveSlot = value;

        if (!isActiveSlot)
        {
            ClearOffer();
        }

        RefreshView();
        RefreshPreview();
    }

    public void SetOffer(ModuleData moduleData)
    {
        offeredModule = moduleData;

        RefreshView();
        RefreshPreview();
    }

    public void ClearOffer()
    {
        offeredModule = null;

        RefreshView();
        RefreshPreview();
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        if (!isActiveSlot)
        {
            return "Слот магазина ещё не открыт";
        }

        if (shopManager == null)
        {
            return "Не назначен ModuleShopManager";
        }

        if (offeredModule == null)
        {
            return "Пустой слот магазина";
        }

        int effectivePrice = shopManager.GetEffectiveModulePrice(offeredModule);

        // Shows the base price next to the charged one only when GetEffectiveModulePrice differs
        // from Price, e.g. 8 charged against a base of 10.
        string priceText = effectivePrice == offeredModule.Price
            ? $"Цена: {effectivePrice}"
            : $"Цена: {effectivePrice} (скидка, было {offeredModule.Price})";

        // A blocked shop returns only its reason, with no module details; other refusals keep the
        // title, price and effect above the reason.
        if (!shopManager.CanUseShop(out string shopReason))
        {
            return shopReason;
        }

        if (!shopManager.CanBuy(offeredModule, out string buyReason))
        {
            return $"{offeredModule.Title}\n{priceText}\n{offeredModule.GetShortEffectText()}\n{buyReason}";
        }

        return $"E — купить насадку\n{offeredModule.Title}\n{priceText}\n{offeredModule.GetShortEffectText()}";
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        if (!isActiveSlot)
        {
            return false;
        }

        if (shopManager == null)
        {
            return false;
        }

        if (offeredModule == null)
        {
            return false;
        }

        if (!shopManager.CanUseShop(out _))
        {
            return false;
        }

        return shopManager.CanBuy(offeredModule, out _);
    }

    public void Interact(PlayerInteractor interactor)
    {
        if (shopManager == null)
        {
            return;
        }

        shopManager.TryBuyFromSlot(this);
        // The tutorial is notified after every interaction that reaches the manager, whether or
        // not the purchase succeeded.
        TutorialManager.NotifyShopUsed();
    }

    public void RefreshView()
    {
        if (view == null)
        {
            return;
        }

        if (!isActiveSlot)
        {
            view.Hide();
            return;
        }

        if (shopManager == null)
        {
            view.Show(offeredModule, false, "Нет магазина");
            return;
        }

        if (offeredModule == null)
        {
            view.ShowEmpty();
            return;
        }

        bool shopOpen = shopManager.CanUseShop(out string shopReason);
        bool canBuy = shopManager.CanBuy(offeredModule, out string buyReason);

        // While the shop is usable, the status is CanBuy's reason, which is empty when the module
        // can be bought.
        string status = shopOpen ? buyReason : shopReason;

        view.Show(offeredModule, shopOpen && canBuy, status);
    }

    public void RefreshPreview()
    {
        // The old preview is cleared first so a slot never holds more than one; closed or empty
        // slots end up with none.
        ClearPreview();

        if (!isActiveSlot)
        {
            return;
        }

        if (offeredModule == null)
        {
            return;
        }

        GameObject previewPrefab = GetPreviewPrefab();

        if (previewPrefab == null)
        {
            return;
        }

        Transform parent = offerPreviewPoint != null
            ? offerPreviewPoint
            : transform;

        spawnedPreview = Instantiate(previewPrefab, parent);
        spawnedPreview.transform.localPosition = Vector3.zero;
        spawnedPreview.transform.localRotation = Quaternion.identity;

        ModuleVisualObject visualObject = spawnedPreview.GetComponentInChildren<ModuleVisualObject>();

        if (visualObject != null)
        {
            visualObject.Initialize(offeredModule);
        }
    }

    private GameObject GetPreviewPrefab()
    {
        // A per-slot override takes priority over the manager's shared preview prefab.
        if (offerPreviewPrefabOverride != null)
        {
            return offerPreviewPrefabOverride;
        }

        if (shopManager != null)
        {
            return shopManager.OfferPreviewPrefab;
        }

        return null;
    }

    private void ClearPreview()
    {
        if (spawnedPreview != null)
        {
            Destroy(spawnedPreview);
        }

        // The reference is cleared even when Unity's null check already treats a destroyed preview
        // as null.
        spawnedPreview = null;
    }

    private void OnDestroy()
    {
        ClearPreview();
    }
}

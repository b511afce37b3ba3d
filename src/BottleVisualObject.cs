/*
 * Tints a bottle model from a PotionBottleItem and optionally mounts the bottle's source cap on
 * it. Initialize stores the item and picks a visual variant, which fixes the renderers and cap
 * anchor used from then on, and then refreshes the colours and the cap. A variant is chosen either
 * by a fixed index or by a hash of the bottle id, so for a given variant list the same id maps to
 * the same variant. A bottle without an id uses Unity's random generator instead. The liquid
 * colour follows a fixed priority over the potion state. The cap is either a spawned
 * CapVisualObject or the legacy cap renderer tinted with capColor.
 */
using System;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Визуальное представление флакона.
/// Вариации только меняют внешний вид.
/// Никакой химии, стражей и силы на эти данные не влияют.
/// </summary>
public class BottleVisualObject : MonoBehaviour, IItemInfoProvider
{
    [Header("References / Fallback")]
    [SerializeField] private Renderer liquidRenderer;
    [SerializeField] private Renderer capRenderer;

    [Header("Random Bottle Visual Variants")]
    [SerializeField] private bool useRandomVisualVariants = false;
    [SerializeField] private bool pickRandomVariantOnInitialize = true;
    [SerializeField] private bool deactivateInactiveVariantRoots = true;
    /// <summary>
    /// Used only when pickRandomVariantOnInitialize is false. It is clamped into the array range,
    /// and an entry without a Root falls back to the first valid variant.
    /// </summary>
    [SerializeField] private int fixedVariantIndex = 0;
    [SerializeField] private BottleVisualVariant[] visualVariants;

    [Header("Real Source Cap Visual")]
    [SerializeField] private bool spawnSourceCapVisual = true;
    [SerializeField] private bool hideLegacyCapRendererWhenSourceCapExists = true;
    [SerializeField] private bool forceStraightSourceCapVisual = true;
    [SerializeField] private CapVisualObject sourceCapVisualPrefab;
    [SerializeField] private Transform sourceCapVisualPoint;
    [SerializeField] private bool resetSourceCapLocalPositionAndRotation = true;
    [SerializeField] private bool resetSourceCapLocalScale = false;

    [Header("Alchemy Colors")]
    [SerializeField] private Color neutralColor = new Color(0.65f, 0.55f, 0.35f);
    [SerializeField] private Color sacredColor = new Color(0.95f, 0.88f, 0.45f);
    [SerializeField] private Color cursedColor = new Color(0.22f, 0.12f, 0.32f);
    [SerializeField] private Color poisonColor = new Color(0.25f, 0.75f, 0.2f);
    [SerializeField] private Color strongPoisonColor = new Color(0.1f, 0.95f, 0.18f);
    [SerializeField] private Color sleepyColor = new Color(0.25f, 0.35f, 0.75f);
    [SerializeField] private Color energeticColor = new Color(0.95f, 0.45f, 0.12f);
    [SerializeField] private Color necromancerColor = new Color(0.45f, 0.95f, 0.75f);
    [SerializeField] private Color capColor = new Color(0.75f, 0.62f, 0.38f);

    private PotionBottleItem bottle;
    /// <summary>
    /// Stays -1 until a variant is chosen.
    /// </summary>
    private int selectedVariantIndex = -1;

    private CapVisualObject spawnedSourceCapVisual;

    /// <summary>
    /// Working copies of the renderers and cap anchor, taken from the base fields and replaced by
    /// the chosen variant's ones. All later colour and cap work uses these copies.
    /// </summary>
    private Renderer activeLiquidRenderer;
    private Renderer activeCapRenderer;
    private Transform activeSourceCapVisualPoint;

    public PotionBottleItem Bottle => bottle;

    private void Awake()
    {
        if (liquidRenderer == null)
            liquidRenderer = GetComponentInChildren<Renderer>();

        activeLiquidRenderer = liquidRenderer;
        activeCapRenderer = capRenderer;
        // Cap anchor fallback order: the explicit point, then the cap renderer's transform, then
        // null, in which case the cap spawns under this object.
        activeSourceCapVisualPoint = sourceCapVisualPoint != null
            ? sourceCapVisualPoint
            : capRenderer != null
                ? capRenderer.transform
                : null;

        // Hiding every variant here means none shows until SelectVisualVariant activates the
        // chosen one.
        if (useRandomVisualVariants && deactivateInactiveVariantRoots)
            SetAllVariantRootsActive(false);
    }

    private void OnDestroy()
    {
        ClearSourceCapVisual();

        // The material instances made by recolouring go with the bottle.
        if (activeLiquidRenderer != null)
            Destroy(activeLiquidRenderer.material);

        if (activeCapRenderer != null)
            Destroy(activeCapRenderer.material);
    }

    public void Initialize(PotionBottleItem bottleItem)
    {
        bottle = bottleItem;

        SelectVisualVariant();

        if (bottle != null)
            name = $"BottleVisual_{bottle.potionName}";

        RefreshVisual();
    }

    public bool TryGetItemInfo(PlayerInteractor interactor, out string title, out string body)
    {
        return ItemInfoTextBuilder.TryBuildBottleInfo(bottle, out title, out body);
    }

    private void SelectVisualVariant()
    {
        // The base references are reset first. Without this, a second Initialize would keep
        // renderers from the previously chosen variant, and its cap under that variant's anchor.
        ClearSourceCapVisual();
        activeLiquidRenderer = liquidRenderer;
        activeCapRenderer = capRenderer;
        activeSourceCapVisualPoint = sourceCapVisualPoint != null
            ? sourceCapVisualPoint
            : capRenderer != null
                ? capRenderer.transform
                : null;

        // With variants turned off or empty, the base references set above stay in effect.
        if (useRandomVisualVariants == false || visualVariants == null || visualVariants.Length == 0)
            return;

        int validVariantCount = GetValidVariantCount();
        if (validVariantCount <= 0)
            return;

        int index = pickRandomVariantOnInitialize
            ? GetStableRandomVariantIndexForCurrentBottle()
            : Mathf.Clamp(fixedVariantIndex, 0, visualVariants.Length - 1);

        // This fallback always finds an index, because at least one valid variant was counted
        // above. That keeps the later index into visualVariants in range.
        if (index < 0 ||
            index >= visualVariants.Length ||
            visualVariants[index] == null ||
            visualVariants[index].Root == null)
        {
            index = GetFirstValidVariantIndex();
        }

        selectedVariantIndex = index;

        if (deactivateInactiveVariantRoots)
        {
            for (int i = 0; i < visualVariants.Length; i++)
            {
                BottleVisualVariant variant = visualVariants[i];
                if (variant == null)
                    continue;

                variant.SetActive(i == selectedVariantIndex);
            }
        }

        BottleVisualVariant selected = visualVariants[selectedVariantIndex];

        // Only the references a variant sets replace the base ones. An unassigned liquid or cap
        // renderer keeps the base renderer.
        if (selected.LiquidRenderer != null)
            activeLiquidRenderer = selected.LiquidRenderer;

        if (selected.LegacyCapRenderer != null)
            activeCapRenderer = selected.LegacyCapRenderer;

        // Cap anchor priority: the variant's point, then the base point, then the active cap
        // renderer's transform. If none of these is set, the anchor stays null and the cap goes
        // under this object.
        if (selected.SourceCapVisualPoint != null)
        {
            activeSourceCapVisualPoint = selected.SourceCapVisualPoint;
        }
        else if (sourceCapVisualPoint != null)
        {
            activeSourceCapVisualPoint = sourceCapVisualPoint;
        }
        else if (activeCapRenderer != null)
        {
            activeSourceCapVisualPoint = activeCapRenderer.transform;
        }
    }

    /// <summary>
    /// A variant counts as valid only when the entry exists and has a Root.
    /// </summary>
    private int GetValidVariantCount()
    {
        int count = 0;

        for (int i = 0; i < visualVariants.Length; i++)
        {
            if (visualVariants[i] != null && visualVariants[i].Root != null)
                count++;
        }

        return count;
    }

    private int GetFirstValidVariantIndex()
    {
        if (visualVariants == null)
            return -1;

        for (int i = 0; i < visualVariants.Length; i++)
        {
            if (visualVariants[i] != null && visualVariants[i].Root != null)
                return i;
        }

        return -1;
    }

    private int GetStableRandomVariantIndexForCurrentBottle()
    {
        int validCount = GetValidVariantCount();
        if (validCount <= 0)
            return -1;

        if (bottle == null || string.IsNullOrWhiteSpace(bottle.id))
            return GetRandomValidVariantIndex();

        // Вариант выбирается по хешу id, поэтому один и тот же флакон
        // всегда получает один и тот же внешний вид.
        // Это не номер бутылки и не влияет на баланс.
        int pick = GetStablePositiveHash(bottle.id) % validCount;

        // The pick is a position among valid variants only, so gaps are skipped. Example: entries
        // [A, null, B, C] give 3 valid variants, and a hash of 7 gives 7 % 3 = 1. The loop passes
        // A and lowers pick from 1 to 0, skips the null and returns index 2, which is B.
        for (int i = 0; i < visualVariants.Length; i++)
        {
            if (visualVariants[i] == null || visualVariants[i].Root == null)
                continue;

            if (pick == 0)
                return i;

            pick--;
        }

        return GetFirstValidVariantIndex();
    }

    private int GetStablePositiveHash(string text)
    {
        // FNV-1a 32-bit: результат стабилен между запусками.
        unchecked
        {
            uint hash = 2166136261;

            for (int i = 0; i < text.Length; i++)
            {
                // Each UTF-16 char is mixed in. The unchecked block lets the multiplication wrap
                // instead of throwing.
                hash ^= text[i];
                hash *= 16777619;
            }

            // Masking off the sign bit keeps the result non-negative, so the caller's modulo lies
            // between 0 and validCount - 1.
            return (int)(hash & 0x7fffffff);
        }
    }

    private int GetRandomValidVariantIndex()
    {
        int validCount = GetValidVariantCount();
        if (validCount <= 0)
            return -1;

        // The int overload of Random.Range excludes the upper bound, so pick lies between 0 and
        // validCount - 1 and maps to the n-th valid variant. The result can differ on each call.
        int pick = UnityEngine.Random.Range(0, validCount);

        for (int i = 0; i < visualVariants.Length; i++)
        {
            if (visualVariants[i] == null || visualVariants[i].Root == null)
                continue;

            if (pick == 0)
                return i;

            pick--;
        }

        return GetFirstValidVariantIndex();
    }

    private void SetAllVariantRootsActive(bool active)
    {
        if (visualVariants == null)
            return;

        for (int i = 0; i < visualVariants.Length; i++)
        {
            if (visualVariants[i] != null)
                visualVariants[i].SetActive(active);
        }
    }

    private void RefreshVisual()
    {
        // Without a bottle, the spawned cap is removed and the legacy cap is shown. The liquid
        // keeps the colour it already had.
        if (bottle == null)
        {
            ClearSourceCapVisual();
            SetLegacyCapRendererVisible(true);
            return;
        }

        Color potionColor = GetPotionColor(bottle.potionState);

        if (activeLiquidRenderer != null)
            activeLiquidRenderer.material.color = potionColor;

        RefreshSourceCapVisual();
    }

    private void RefreshSourceCapVisual()
    {
        // The spawned cap needs a bottle, its sourceCap, spawning enabled and a prefab. If any of
        // these is missing, the legacy renderer is used instead and tinted with capColor.
        if (bottle != null && bottle.sourceCap != null && spawnSourceCapVisual && sourceCapVisualPrefab != null)
        {
            SetLegacyCapRendererVisible(!hideLegacyCapRendererWhenSourceCapExists);
            SpawnSourceCapVisualIfNeeded();

            if (spawnedSourceCapVisual != null)
            {
                // The cap object is reused between refreshes, and only its data is initialised
                // again.
                spawnedSourceCapVisual.Initialize(bottle.sourceCap, forceStraightSourceCapVisual);
                spawnedSourceCapVisual.RefreshVisual();
            }
        }
        else
        {
            ClearSourceCapVisual();
            SetLegacyCapRendererVisible(true);

            if (activeCapRenderer != null)
                activeCapRenderer.material.color = capColor;
        }
    }

    private void SpawnSourceCapVisualIfNeeded()
    {
        if (spawnedSourceCapVisual != null)
            return;

        if (sourceCapVisualPrefab == null)
            return;

        Transform parent = activeSourceCapVisualPoint != null
            ? activeSourceCapVisualPoint
            : transform;

        // Passing false keeps the prefab's local offsets relative to the anchor. The two reset
        // flags below can then override them.
        GameObject capObject = Instantiate(sourceCapVisualPrefab.gameObject, parent, false);
        spawnedSourceCapVisual = capObject.GetComponent<CapVisualObject>();

        if (resetSourceCapLocalPositionAndRotation)
        {
            capObject.transform.localPosition = Vector3.zero;
            capObject.transform.localRotation = Quaternion.identity;
        }

        if (resetSourceCapLocalScale)
            capObject.transform.localScale = Vector3.one;
    }

    private void ClearSourceCapVisual()
    {
        if (spawnedSourceCapVisual != null)
            Destroy(spawnedSourceCapVisual.gameObject);

        spawnedSourceCapVisual = null;
    }

    private void SetLegacyCapRendererVisible(bool visible)
    {
        if (activeCapRenderer != null)
            activeCapRenderer.enabled = visible;
    }

    private Color GetPotionColor(PotionState state)
    {
        // Values are clamped before the checks, and the first matching rule wins: necromancerSafe
        // beats toxicity, toxicity beats sanctity, and sanctity beats energy. Example: toxicity 2
        // with sanctity 1 gives poisonColor, and toxicity 3 gives strongPoisonColor.
        state.ClampValues();

        if (state.necromancerSafe)
            return necromancerColor;

        if (state.toxicity >= 3)
            return strongPoisonColor;

        if (state.toxicity >= 1)
            return poisonColor;

        if (state.sanctity > 0)
            return sacredColor;

        if (state.sanctity < 0)
            return cursedColor;

        if (state.energy > 0)
            return energeticColor;

        if (state.energy < 0)
            return sleepyColor;

        return neutralColor;
    }

    [Serializable]
    private class BottleVisualVariant
    {
        [SerializeField] private string variantName;
        [SerializeField] private GameObject root;

        [SerializeField] private Renderer liquidRenderer;
        [SerializeField] private Renderer legacyCapRenderer;
        [SerializeField] private Transform sourceCapVisualPoint;

        public string VariantName => variantName;
        public GameObject Root => root;
        public Renderer LiquidRenderer => liquidRenderer;
        public Renderer LegacyCapRenderer => legacyCapRenderer;
        public Transform SourceCapVisualPoint => sourceCapVisualPoint;

        public void SetActive(bool active)
        {
            if (root != null)
                root.SetActive(active);
        }
    }
}

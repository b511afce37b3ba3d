/*
 * Tints a cap model's renderer by the cap's history, with a bent look that can be turned off, and
 * exposes the cap's info to the item info display. Callers pass the cap through Initialize, which
 * renames the object and applies the color. SetForceStraightVisual and RefreshVisual reapply the
 * color later.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CapVisualObject : MonoBehaviour, IItemInfoProvider
{
    [Header("References")]
    [SerializeField] private Renderer targetRenderer;

    [Header("Colors")]
    [SerializeField] private Color normalColor = new Color(0.75f, 0.62f, 0.38f);
    [SerializeField] private Color bentColor = new Color(0.45f, 0.35f, 0.28f);
    [SerializeField] private Color sacredMemoryColor = new Color(0.95f, 0.88f, 0.45f);
    [SerializeField] private Color cursedMemoryColor = new Color(0.22f, 0.12f, 0.32f);
    [SerializeField] private Color poisonMemoryColor = new Color(0.25f, 0.75f, 0.2f);
    [SerializeField] private Color legendaryMemoryColor = new Color(0.95f, 0.55f, 0.12f);
    [SerializeField] private Color necromancerMemoryColor = new Color(0.45f, 0.95f, 0.75f);

    private CapInstance cap;
    private bool forceStraightVisual;

    public CapInstance Cap => cap;

    private void Awake()
    {
        if (targetRenderer == null)
        {
            targetRenderer = GetComponentInChildren<Renderer>();
        }
    }

    private void OnDestroy()
    {
        // The material instance made by the tint goes with the cap.
        if (targetRenderer != null)
            Destroy(targetRenderer.material);
    }

    public void Initialize(CapInstance capInstance, bool forceStraightVisual = false)
    {
        cap = capInstance;
        this.forceStraightVisual = forceStraightVisual;

        if (cap != null)
        {
            gameObject.name = $"CapVisual_{cap.displayName}";
        }

        RefreshVisual();
    }
    
    public bool TryGetItemInfo(PlayerInteractor interactor, out string title, out string body)
    {
        return ItemInfoTextBuilder.TryBuildCapInfo(cap, out title, out body);
    }

    public void SetForceStraightVisual(bool value)
    {
        forceStraightVisual = value;
        RefreshVisual();
    }

    public void RefreshVisual()
    {
        // Does nothing until both a renderer and a cap are set, so a model spawned without
        // Initialize keeps its prefab color.
        if (targetRenderer == null || cap == null)
        {
            return;
        }

        Color color = GetMemoryColor(cap);

        // A bent cap shows bentColor over any memory color unless straight display is forced, as
        // both the box and the loader do by default.
        if (!forceStraightVisual && cap.isBent)
        {
            color = bentColor;
        }

        // Reading Renderer.material gives this renderer its own material copy, so the tint does
        // not change other models that share the prefab's material.
        targetRenderer.material.color = color;
    }

    private Color GetMemoryColor(CapInstance targetCap)
    {
        // Checks run in a fixed priority and the first match wins: legendary, necromancer, toxic,
        // sacred, cursed, then normal. Example: a cap with toxicity 2 and sanctity 1 gets
        // poisonMemoryColor, because the toxic check comes before the sacred one.
        if (targetCap.hasBeenLegendary)
        {
            return legendaryMemoryColor;
        }

        if (targetCap.hasBeenNecromancerSafe)
        {
            return necromancerMemoryColor;
        }

        if (targetCap.hasBeenMaxToxic || targetCap.storedState.toxicity >= 2)
        {
            return poisonMemoryColor;
        }

        if (targetCap.hasBeenSacred || targetCap.storedState.sanctity > 0)
        {
            return sacredMemoryColor;
        }

        if (targetCap.hasBeenCursed || targetCap.storedState.sanctity < 0)
        {
            return cursedMemoryColor;
        }

        return normalColor;
    }
}

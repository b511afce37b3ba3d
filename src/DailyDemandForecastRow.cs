/*
 * Displays one forecast metric as a label, a count and a bar. The board calls SetValue with a
 * count and a maximum. The row may first toggle its own GameObject, then sets an Image's
 * fillAmount and a RectTransform's width from the same 0..1 ratio.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IxlaRen.HexagonalCapFactory;

public class DailyDemandForecastRow : MonoBehaviour
{
    [Header("Metric")]
    [SerializeField] private DailyDemandMetric metric;
    [SerializeField] private string customLabel;

    [Header("UI")]
    [SerializeField] private TMP_Text labelText;
    [SerializeField] private TMP_Text countText;
    [SerializeField] private Image fillImage;
    [SerializeField] private RectTransform fillRectTransform;
    [SerializeField] private bool hideWhenZero = false;

    [Header("Fill Settings")]
    [SerializeField] private float maxFillWidth = 180f;

    public DailyDemandMetric Metric => metric;

    private void Awake()
    {
        // Falls back to the first TMP_Text found on this object or its children; countText has no
        // such fallback.
        if (labelText == null)
            labelText = GetComponentInChildren<TMP_Text>();
    }

    public void SetValue(int count, int maxCount)
    {
        // Activating a row that has never been active runs its Awake inside this call, before the
        // label is written.
        if (hideWhenZero)
            gameObject.SetActive(count > 0);

        // An inactive row is left unchanged; with hideWhenZero off, a row deactivated elsewhere is
        // not updated.
        if (!gameObject.activeSelf)
            return;

        string label = string.IsNullOrWhiteSpace(customLabel)
            ? GetDefaultLabel(metric)
            : customLabel;

        if (labelText != null)
            labelText.text = label;

        if (countText != null)
            countText.text = count.ToString();

        // Example: count 3 with maxCount 6 gives 0.5, so half the fill and a width of 90 with the
        // default maxFillWidth of 180. Counts above maxCount stay at 1.
        float normalized = maxCount > 0
            ? Mathf.Clamp01((float)count / maxCount)
            : 0f;

        if (fillImage != null)
            fillImage.fillAmount = normalized;

        if (fillRectTransform != null)
            fillRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxFillWidth * normalized);
    }

    private string GetDefaultLabel(DailyDemandMetric demandMetric)
    {
        switch (demandMetric)
        {
            case DailyDemandMetric.TotalOrders: return "Всего заказов";
            case DailyDemandMetric.Sacred: return "Священное";
            case DailyDemandMetric.Cursed: return "Проклятое";
            case DailyDemandMetric.ToxicAny: return "Яд 1+";
            case DailyDemandMetric.ToxicMedium: return "Яд 2+";
            case DailyDemandMetric.ToxicStrong: return "Яд 3";
            case DailyDemandMetric.RarePlus: return "Редкое+";
            case DailyDemandMetric.EpicPlus: return "Эпическое+";
            case DailyDemandMetric.Legendary: return "Легендарное";
            case DailyDemandMetric.Energizing: return "Бодрящее";
            case DailyDemandMetric.Sleepy: return "Сонное";
            case DailyDemandMetric.NecromancerSafe: return "Для нежити";
            // Metrics without a case here show their enum name.
            default: return demandMetric.ToString();
        }
    }
}

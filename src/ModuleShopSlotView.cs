/*
 * Writes a module's title, price, effect text and status into optional TMP text fields, and shows
 * or hides a root object for the whole slot display. Any text field left unassigned is skipped,
 * and the root falls back to this object.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// UI-слот магазина.
/// Отображает название, цену, эффект и статус текущей покупки.
/// </summary>
public class ModuleShopSlotView : MonoBehaviour
{
    [Header("Root")]
    [SerializeField] private GameObject root;

    [Header("Text")]
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private TMP_Text effectText;
    [SerializeField] private TMP_Text statusText;

    private void Awake()
    {
        if (root == null)
        {
            root = gameObject;
        }
    }

    /// <summary>
    /// With canBuy true, the status shows a buy prompt instead of the given status, and a null
    /// module is drawn as empty. The price is written from moduleData.Price as given.
    /// </summary>
    public void Show(ModuleData moduleData, bool canBuy, string status)
    {
        if (root != null)
        {
            root.SetActive(true);
        }

        if (moduleData == null)
        {
            ShowEmpty();
            return;
        }

        if (titleText != null)
        {
            titleText.text = moduleData.Title;
        }

        if (priceText != null)
        {
            priceText.text = $"Цена: {moduleData.Price}";
        }

        if (effectText != null)
        {
            effectText.text = moduleData.GetShortEffectText();
        }

        if (statusText != null)
        {
            statusText.text = canBuy ? "E — купить" : status;
        }
    }

    /// <summary>
    /// Keeps the root visible and blanks every field except the title.
    /// </summary>
    public void ShowEmpty()
    {
        if (root != null)
        {
            root.SetActive(true);
        }

        if (titleText != null)
        {
            titleText.text = "Пусто";
        }

        if (priceText != null)
        {
            priceText.text = string.Empty;
        }

        if (effectText != null)
        {
            effectText.text = string.Empty;
        }

        if (statusText != null)
        {
            statusText.text = string.Empty;
        }
    }

    public void Hide()
    {
        if (root != null)
        {
            root.SetActive(false);
        }
    }
}

/*
 * Displays an item's title and body in a panel; Hide clears both texts and, by default, hides the
 * panel, and it also runs at startup.
 */
using TMPro;
using UnityEngine;

public class ItemInfoPanelUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject panelRoot;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text bodyText;

    [Header("Settings")]
    [SerializeField] private bool hideWhenEmpty = true;

    private void Awake()
    {
        if (panelRoot == null)
        {
            panelRoot = gameObject;
        }

        // Unassigned texts fall back to the first and second TMP_Text children in hierarchy order,
        // inactive ones included; with only one child, the body stays unset.
        TMP_Text[] texts = GetComponentsInChildren<TMP_Text>(true);

        if (titleText == null && texts.Length > 0)
        {
            titleText = texts[0];
        }

        if (bodyText == null && texts.Length > 1)
        {
            bodyText = texts[1];
        }

        Hide();
    }

    public void Show(string title, string body)
    {
        if (panelRoot != null)
        {
            panelRoot.SetActive(true);
        }

        if (titleText != null)
        {
            // A null title or body is shown as empty text.
            titleText.text = title ?? string.Empty;
        }

        if (bodyText != null)
        {
            bodyText.text = body ?? string.Empty;
        }
    }

    public void Hide()
    {
        if (titleText != null)
        {
            titleText.text = string.Empty;
        }

        if (bodyText != null)
        {
            bodyText.text = string.Empty;
        }

        // With hideWhenEmpty off, Hide only blanks the texts and leaves the panel visible.
        if (hideWhenEmpty && panelRoot != null)
        {
            panelRoot.SetActive(false);
        }
    }
}

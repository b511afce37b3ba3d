/*
 * Shows or hides a single prompt text: Show activates the text object and sets its string, Hide
 * clears and deactivates it, and Awake starts it hidden.
 */
using TMPro;
using UnityEngine;

public class InteractionPromptUI : MonoBehaviour
{
    [SerializeField] private TMP_Text promptText;

    private void Awake()
    {
        if (promptText == null)
        {
            promptText = GetComponent<TMP_Text>();
        }

        Hide();
    }

    public void Show(string text)
    {
        if (promptText == null)
            return;

        promptText.gameObject.SetActive(true);
        promptText.text = text;
    }

    public void Hide()
    {
        if (promptText == null)
            return;

        promptText.text = string.Empty;
        promptText.gameObject.SetActive(false);
    }
}

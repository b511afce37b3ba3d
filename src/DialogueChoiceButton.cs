/*
 * Represents one clickable choice in a dialogue menu. Initialize fills it with a manager, text and
 * action, and a click passes that action to SimpleDialogueManager.HandleChoice. Awake makes sure
 * the button has a raycast-target Image as its graphic, and SetManualLayout places it as a
 * full-width row measured down from the top of its parent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IxlaRen.HexagonalCapFactory;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Button))]
public class DialogueChoiceButton : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Button button;
    [SerializeField] private TMP_Text label;
    [SerializeField] private Image raycastImage;

    /// <summary>
    /// Null until Initialize runs; a click before that only logs a warning.
    /// </summary>
    private SimpleDialogueManager dialogueManager;
    private DialogueChoiceAction action;
    /// <summary>
    /// Set to -1 until Initialize runs and used only in the click log.
    /// </summary>
    private int choiceIndex = -1;

    private void Awake()
    {
        if (button == null)
        {
            button = GetComponent<Button>();
        }

        if (label == null)
        {
            label = GetComponentInChildren<TMP_Text>(true);
        }

        if (raycastImage == null)
        {
            raycastImage = GetComponent<Image>();
        }

        // An Image is added when none exists, so the button always has a target graphic that takes
        // raycasts.
        if (raycastImage == null)
        {
            raycastImage = gameObject.AddComponent<Image>();
        }

        raycastImage.raycastTarget = true;

        // An alpha at or near zero is raised to 0.01, which keeps the image almost invisible but
        // not fully transparent.
        if (raycastImage.color.a <= 0.001f)
        {
            raycastImage.color = new Color(1f, 1f, 1f, 0.01f);
        }

        if (button != null)
        {
            button.targetGraphic = raycastImage;
            button.interactable = true;
            // Removing before adding leaves exactly one HandleClick listener even if one was
            // already registered.
            button.onClick.RemoveListener(HandleClick);
            button.onClick.AddListener(HandleClick);
        }
    }

    private void OnDestroy()
    {
        if (button != null)
        {
            button.onClick.RemoveListener(HandleClick);
        }
    }

    public void Initialize(
        SimpleDialogueManager manager,
        string text,
        DialogueChoiceAction choiceAction,
        int index,
        bool showHotkeyPrefix
    )
    {
        dialogueManager = manager;
        action = choiceAction;
        choiceIndex = index;

        if (label != null)
        {
            if (showHotkeyPrefix)
            {
                // The index is zero-based, so index 0 is labelled with "1." in front of the text.
                label.text = $"{index + 1}. {text}";
            }
            else
            {
                label.text = text;
            }
        }

        if (button != null)
        {
            button.interactable = true;
        }

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Stretches the row across the parent's width with its top edge as pivot; for example, height
    /// 40 and yOffset 80 give a 40-unit row whose top sits 80 units below the parent's top.
    /// </summary>
    public void SetManualLayout(float height, float yOffset)
    {
        RectTransform rect = GetComponent<RectTransform>();

        rect.anchorMin = new Vector2(0f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(0.5f, 1f);
        rect.anchoredPosition = new Vector2(0f, -yOffset);
        rect.sizeDelta = new Vector2(0f, height);
    }

    private void HandleClick()
    {
        Debug.Log(
            $"DialogueChoiceButton clicked: index={choiceIndex}, action={action}",
            this
        );

        if (dialogueManager == null)
        {
            Debug.LogWarning("DialogueChoiceButton: dialogueManager не назначен.", this);
            return;
        }

        dialogueManager.HandleChoice(action);
    }
}

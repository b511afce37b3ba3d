/*
 * Draws the dialogue panel that SimpleDialogueManager shows and hides. Show activates the panel,
 * brings it to the front in sibling and canvas sorting order, makes its CanvasGroup visible and
 * clickable, and fills in the texts. It then creates one button per choice and warns when clicks
 * cannot reach the buttons. Hide destroys the buttons, makes the group transparent and
 * non-clickable, and deactivates the panel. Awake fills in missing references and hides the panel,
 * so it starts closed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SimpleDialogueUI : MonoBehaviour
{
    [Header("Root")]
    [SerializeField] private GameObject panelRoot;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Canvas canvas;

    [Header("Texts")]
    [SerializeField] private TMP_Text speakerText;
    [SerializeField] private TMP_Text bodyText;

    [Header("Choices")]
    [SerializeField] private Transform choicesRoot;
    [SerializeField] private DialogueChoiceButton choiceButtonPrefab;

    [Header("Manual Choice Layout")]
    [SerializeField] private bool useManualChoiceLayout = true;
    [SerializeField] private bool showNumericHotkeysInChoiceText = true;
    [SerializeField] private float choiceButtonHeight = 42f;
    [SerializeField] private float choiceButtonSpacing = 8f;
    [SerializeField] private bool resizeChoicesRootHeight = true;

    [Header("Sorting")]
    [SerializeField] private bool bringToFrontOnShow = true;
    [SerializeField] private bool overrideCanvasSorting = true;
    [SerializeField] private int sortingOrderWhenOpen = 5000;

    [Header("Debug")]
    [SerializeField] private bool logSpawnedChoices = true;

    /// <summary>
    /// Tracks the buttons created by RebuildChoices so ClearChoices can destroy them on the next
    /// Show or Hide.
    /// </summary>
    private readonly List<DialogueChoiceButton> spawnedButtons = new List<DialogueChoiceButton>();

    private void Awake()
    {
        if (panelRoot == null)
        {
            // Without a panel reference, this object itself is shown and hidden.
            panelRoot = gameObject;
        }

        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        if (canvas == null)
        {
            canvas = GetComponentInParent<Canvas>();
        }

        Hide();
    }

    public void Show(
        SimpleDialogueManager manager,
        string speaker,
        string body,
        IReadOnlyList<SimpleDialogueChoice> choices)
    {
        if (panelRoot != null)
        {
            panelRoot.SetActive(true);
        }

        if (bringToFrontOnShow)
        {
            transform.SetAsLastSibling();
        }

        if (canvas != null && overrideCanvasSorting)
        {
            // В Awake canvas может найтись через GetComponentInParent<Canvas>().
            // Открытый диалог поднимается на верхний слой Canvas.
            canvas.overrideSorting = true;
            canvas.sortingOrder = sortingOrderWhenOpen;
        }

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }

        if (speakerText != null)
        {
            speakerText.text = speaker;
        }

        if (bodyText != null)
        {
            bodyText.text = body;
        }

        // The manager and button index are passed to each button. Setting the texts first keeps
        // them in place even if no buttons can be built.
        RebuildChoices(
            manager,
            choices);

        // Only logs warnings. The panel stays open even if clicks cannot work.
        CheckUiRequirements();
    }

    public void Hide()
    {
        ClearChoices();

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }

        if (panelRoot != null)
        {
            panelRoot.SetActive(false);
        }
    }

    private void RebuildChoices(
        SimpleDialogueManager manager,
        IReadOnlyList<SimpleDialogueChoice> choices)
    {
        // Old buttons are removed first, even if a missing reference then stops the rebuild, so
        // stale choices never remain visible.
        ClearChoices();

        if (choicesRoot == null)
        {
            Debug.LogWarning("SimpleDialogueUI: Choices Root не назначен.", this);
            return;
        }

        if (choiceButtonPrefab == null)
        {
            Debug.LogWarning("SimpleDialogueUI: Choice Button Prefab не назначен.", this);
            return;
        }

        if (choices == null)
        {
            return;
        }

        RectTransform choicesRootRect = choicesRoot as RectTransform;

        if (resizeChoicesRootHeight && choicesRootRect != null)
        {
            // With 3 choices, a height of 42 and spacing of 8, the height is 3*42 + 2*8 = 142. Max
            // keeps zero choices at a height of 0 instead of -8.
            float totalHeight =
                choices.Count * choiceButtonHeight +
                Mathf.Max(0, choices.Count - 1) * choiceButtonSpacing;

            choicesRootRect.sizeDelta = new Vector2(
                choicesRootRect.sizeDelta.x,
                totalHeight);
        }

        for (int i = 0; i < choices.Count; i++)
        {
            SimpleDialogueChoice choice = choices[i];

            DialogueChoiceButton button = Instantiate(
                choiceButtonPrefab,
                choicesRoot);

            button.name = $"DialogueChoice_{i}_{choice.action}";
            button.Initialize(
                manager,
                choice.text,
                choice.action,
                i,
                showNumericHotkeysInChoiceText);

            if (useManualChoiceLayout)
            {
                // Button i is placed at a Y offset of i*(height+spacing), so with the values above
                // the offsets are 0, 50 and 100. How that offset is applied is up to
                // SetManualLayout.
                float positionY = i * (choiceButtonHeight + choiceButtonSpacing);
                button.SetManualLayout(
                    choiceButtonHeight,
                    positionY);
            }

            spawnedButtons.Add(button);

            if (logSpawnedChoices)
            {
                Debug.Log(
                    $"Dialogue choice spawned: {i + 1}. {choice.text} / {choice.action}",
                    button);
            }
        }

        // Automatic layout is rebuilt immediately so the new buttons get their sizes in this
        // frame.
        if (!useManualChoiceLayout
            && choicesRootRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(choicesRootRect);
        }
    }

    private void ClearChoices()
    {
        // Destroy only takes effect at the end of the frame, but the list is cleared at once. The
        // null check skips buttons that were already destroyed elsewhere.
        for (int i = spawnedButtons.Count - 1; i >= 0; i--)
        {
            if (spawnedButtons[i] != null)
            {
                Destroy(spawnedButtons[i].gameObject);
            }
        }

        spawnedButtons.Clear();
    }

    private void CheckUiRequirements()
    {
        if (EventSystem.current == null)
        {
            Debug.LogWarning(
                "SimpleDialogueUI: в сцене нет EventSystem. UI-кнопки не будут кликаться.",
                this);
        }

        Canvas parentCanvas = canvas != null
            ? canvas
            : GetComponentInParent<Canvas>();

        if (parentCanvas == null)
        {
            Debug.LogWarning(
                "SimpleDialogueUI: DialoguePanel не находится внутри Canvas.",
                this);
            return;
        }

        // UI buttons need a GraphicRaycaster on the canvas to receive pointer clicks, so its
        // absence is reported.
        GraphicRaycaster raycaster = parentCanvas.GetComponent<GraphicRaycaster>();

        if (raycaster == null)
        {
            Debug.LogWarning(
                "SimpleDialogueUI: на Canvas нет GraphicRaycaster. UI-кнопки не будут кликаться.",
                parentCanvas);
        }
    }
}

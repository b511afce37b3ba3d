/*
 * Shows the current tutorial step and turns key presses, or clicks when enabled, into calls on the
 * TutorialManager that last called Show. Show stores that manager and the step's settings and
 * fills the texts. Hide clears them, fades the CanvasGroup out and deactivates panelRoot. Each
 * Update first checks the static AudioSettingsMenuUI.AnyMenuOpen flag; while a menu is open it
 * fades the panel and ignores keys but keeps the step, and otherwise it handles the advance key,
 * then the skip key.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

public class TutorialPanelUI : MonoBehaviour
{
    [Header("Root")]
    [SerializeField] private GameObject panelRoot;
    [SerializeField] private CanvasGroup canvasGroup;

    [Header("Texts")]
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text bodyText;
    [SerializeField] private TMP_Text progressText;

    [Header("Buttons / Key Hints")]
    [SerializeField] private Button advanceButton;
    [SerializeField] private TMP_Text advanceButtonText;
    [SerializeField] private Button skipButton;
    [SerializeField] private TMP_Text skipButtonText;

    [Header("Keyboard Controls")]
    [SerializeField] private bool useKeyboardControls = true;
    [SerializeField] private Key advanceKey = Key.Enter;
    [SerializeField] private Key skipKey = Key.Backspace;
    [SerializeField] private bool holdSkipToConfirm = true;
    [SerializeField][Min(0.1f)] private float skipHoldSeconds = 0.75f;

    [Header("Mouse UI")]
    [Tooltip("Для FPS лучше оставить false: панель не будет ловить мышь, а управление камерой не будет конфликтовать с кнопками.")]
    [SerializeField] private bool enableMouseButtons = false;

    [Header("Menu Behaviour")]
    [Tooltip("Если включено, панель обучения временно скрывается, пока открыто Esc-меню настроек.")]
    [SerializeField] private bool hideWhileAnyMenuOpen = true;

    private TutorialManager currentManager;
    private bool currentCanAdvance;
    private string currentSkipText;
    /// <summary>
    /// Seconds the skip key has been held in hold mode. It is reset whenever a step is shown, the
    /// panel hides, the key is released or a skip fires.
    /// </summary>
    private float skipHoldTimer;
    private bool hiddenByMenu;

    private void Awake()
    {
        // Defaults to this object; Hide then deactivates the component itself, and Update stops
        // until Show reactivates it.
        if (panelRoot == null)
            panelRoot = gameObject;

        EnsureCanvasGroup();

        if (advanceButton != null)
            advanceButton.onClick.AddListener(HandleAdvanceClicked);

        if (skipButton != null)
            skipButton.onClick.AddListener(HandleSkipClicked);

        Hide();
    }

    private void Update()
    {
        bool menuOpen = hideWhileAnyMenuOpen && AudioSettingsMenuUI.AnyMenuOpen;
        SetHiddenByMenu(menuOpen);

        // Keys are ignored while a menu is open, even though the step stays current.
        if (menuOpen)
            return;

        if (currentManager == null || !useKeyboardControls)
            return;

        Keyboard keyboard = Keyboard.current;
        if (keyboard == null)
            return;

        // Advance wins: on a frame where it fires, skip handling does not run and any partial hold
        // is dropped.
        if (currentCanAdvance && WasKeyPressed(keyboard, advanceKey))
        {
            currentManager.AdvanceManually();
            skipHoldTimer = 0f;
            return;
        }

        HandleKeyboardSkip(keyboard);
    }

    public void Show(TutorialManager manager, string title, string body, int currentStep, int totalSteps, string advanceText, string skipText, bool canAdvance)
    {
        // State is stored before ApplyCanvasVisibility, which reads currentCanAdvance to decide
        // whether the advance button is clickable.
        currentManager = manager;
        currentCanAdvance = canAdvance;
        currentSkipText = skipText;
        skipHoldTimer = 0f;

        if (panelRoot != null)
            panelRoot.SetActive(true);

        EnsureCanvasGroup();
        ApplyCanvasVisibility(!ShouldBeHiddenByMenu());

        if (titleText != null)
            titleText.text = title;

        if (bodyText != null)
            bodyText.text = body;

        if (progressText != null)
            progressText.text = $"{currentStep}/{totalSteps}";

        if (advanceButton != null)
        {
            advanceButton.gameObject.SetActive(canAdvance);
            advanceButton.interactable = enableMouseButtons && canAdvance && !ShouldBeHiddenByMenu();
        }

        if (advanceButtonText != null)
        {
            string label = string.IsNullOrWhiteSpace(advanceText)
                ? "Далее"
                : advanceText;

            // With keyboard controls, the key name is put before the label, such as "Enter — "
            // followed by the text.
            advanceButtonText.text = useKeyboardControls
                ? $"{GetKeyDisplayName(advanceKey)} — {label}"
                : label;
        }

        if (skipButton != null)
        {
            skipButton.gameObject.SetActive(true);
            skipButton.interactable = enableMouseButtons && !ShouldBeHiddenByMenu();
        }

        if (skipButtonText != null)
            skipButtonText.text = BuildSkipText(skipText);
    }

    public void Hide()
    {
        currentManager = null;
        currentCanAdvance = false;
        skipHoldTimer = 0f;
        hiddenByMenu = false;

        EnsureCanvasGroup();

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }

        if (panelRoot != null)
            panelRoot.SetActive(false);
    }

    private void SetHiddenByMenu(bool value)
    {
        // Applied only on a change, so the per-frame call from Update does not keep rewriting
        // alpha and interactivity.
        if (hiddenByMenu == value)
            return;

        hiddenByMenu = value;
        ApplyCanvasVisibility(!hiddenByMenu);
    }

    private bool ShouldBeHiddenByMenu()
    {
        return hideWhileAnyMenuOpen && AudioSettingsMenuUI.AnyMenuOpen;
    }

    private void ApplyCanvasVisibility(bool visible)
    {
        EnsureCanvasGroup();

        if (canvasGroup == null)
            return;

        canvasGroup.alpha = visible ? 1f : 0f;
        // Being clickable also needs enableMouseButtons, and the advance button also needs a step
        // that can be advanced.
        canvasGroup.interactable = visible && enableMouseButtons;
        canvasGroup.blocksRaycasts = visible && enableMouseButtons;

        if (advanceButton != null)
            advanceButton.interactable = visible && enableMouseButtons && currentCanAdvance;

        if (skipButton != null)
            skipButton.interactable = visible && enableMouseButtons;
    }

    private void EnsureCanvasGroup()
    {
        // Lookup order: the existing field, a CanvasGroup on panelRoot, a new one on panelRoot,
        // then this object's own or a new one. The last two run only when panelRoot is null.
        if (canvasGroup != null)
            return;

        if (panelRoot != null)
            canvasGroup = panelRoot.GetComponent<CanvasGroup>();

        if (canvasGroup == null && panelRoot != null)
            canvasGroup = panelRoot.AddComponent<CanvasGroup>();

        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();

        if (canvasGroup == null)
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
    }

    private void HandleKeyboardSkip(Keyboard keyboard)
    {
        if (holdSkipToConfirm)
        {
            if (IsKeyPressed(keyboard, skipKey))
            {
                // Unscaled time, so the hold still completes while the game is paused with
                // Time.timeScale at 0.
                skipHoldTimer += Time.unscaledDeltaTime;

                if (skipButtonText != null)
                {
                    // Example: skipHoldSeconds 0.75 held for 0.3 s gives 0.4 and shows 40%. The
                    // Min attribute keeps the inspector value, and so the divisor, at 0.1 or more.
                    int percent = Mathf.RoundToInt(Mathf.Clamp01(skipHoldTimer / skipHoldSeconds) * 100f);
                    skipButtonText.text = $"Удерживай {GetKeyDisplayName(skipKey)} — скрыть обучение ({percent}%)";
                }

                if (skipHoldTimer >= skipHoldSeconds)
                {
                    currentManager.SkipTutorial();
                    // Restarts the count, so if the key stays held and the panel stays up, another
                    // full hold is needed before the next skip.
                    skipHoldTimer = 0f;
                }
            }
            else if (skipHoldTimer > 0f)
            {
                // Releasing early drops the progress and restores the plain skip label.
                skipHoldTimer = 0f;

                if (skipButtonText != null)
                    skipButtonText.text = BuildSkipText(currentSkipText);
            }
        }
        else if (WasKeyPressed(keyboard, skipKey))
        {
            // Without hold mode, a single press skips at once.
            currentManager.SkipTutorial();
        }
    }

    private string BuildSkipText(string skipText)
    {
        string label = string.IsNullOrWhiteSpace(skipText)
            ? "Скрыть обучение"
            : skipText;

        if (!useKeyboardControls)
            return label;

        // Three label forms: plain without keyboard controls, a hold hint in hold mode, or the key
        // name followed by the label.
        if (holdSkipToConfirm)
            return $"Удерж. {GetKeyDisplayName(skipKey)} — {label}";

        return $"{GetKeyDisplayName(skipKey)} — {label}";
    }

    private static bool WasKeyPressed(Keyboard keyboard, Key key)
    {
        // True only on the frame the key went down, unlike IsKeyPressed, which stays true while
        // the key is held.
        return keyboard != null && keyboard[key].wasPressedThisFrame;
    }

    private static bool IsKeyPressed(Keyboard keyboard, Key key)
    {
        return keyboard != null && keyboard[key].isPressed;
    }

    private static string GetKeyDisplayName(Key key)
    {
        switch (key)
        {
            // Both Enter keys share one label; keys without a case show their enum name.
            case Key.Enter:
            case Key.NumpadEnter:
                return "Enter";
            case Key.Space:
                return "Space";
            case Key.Backspace:
                return "Backspace";
            case Key.Escape:
                return "Esc";
            default:
                return key.ToString();
        }
    }

    private void HandleAdvanceClicked()
    {
        // Guards against onClick being invoked, for example from code, while mouse buttons are
        // disabled.
        if (!enableMouseButtons)
            return;

        if (currentManager != null)
            currentManager.AdvanceManually();
    }

    private void HandleSkipClicked()
    {
        if (!enableMouseButtons)
            return;

        // With no manager, a click only hides the panel.
        if (currentManager != null)
            currentManager.SkipTutorial();
        else
            Hide();
    }
}

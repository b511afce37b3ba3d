/*
 * Runs one modal dialogue at a time. Open copies the given choices, saves the cursor state,
 * disables the configured gameplay behaviours and shows the UI. Close undoes all of this and
 * records the frame in which it happened. OpenWholesalerDialogue and OpenCustomerDialogue build
 * their choice lists in a reused list and then call Open. Every action sent to HandleChoice,
 * directly or from keys 1–4, Enter or Escape, ends in Close, so the saved customer and interactor
 * last only for one open dialogue. The static properties let other scripts see whether a dialogue
 * is open or closed this frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using IxlaRen.HexagonalCapFactory;

public class SimpleDialogueManager : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private SimpleDialogueUI dialogueUI;
    [SerializeField] private WholesalerInteractable wholesaler;

    [Header("Gameplay Lock")]
    [Tooltip("Сюда перетащи компоненты, которые надо отключать во время диалога: SimpleFirstPersonController, возможно PlayerInteractor.")]
    [SerializeField] private MonoBehaviour[] behavioursToDisableWhileOpen;

    [Header("Customer Dialogue")]
    [SerializeField] private bool allowCustomerRefuseChoice = true;
    [SerializeField] private string noBottleChoiceText = "Я скоро вернусь";
    [SerializeField] private bool useCompactServeChoiceText = true;
    [SerializeField] private string compactServeChoiceText = "Отдать флакон";
    [SerializeField] private int maxBottleNameInServeChoice = 32;

    [Header("Cursor")]
    [SerializeField] private bool unlockCursorDuringDialogue = true;
    [SerializeField] private bool restoreCursorAfterDialogue = true;

    [Header("Keyboard Shortcuts")]
    [SerializeField] private bool allowNumberKeysForChoices = true;
    [SerializeField] private bool enterChoosesFirstOption = false;

    [Header("Debug")]
    [SerializeField] private bool logDialogueOpen = true;
    [SerializeField] private bool logChoices = true;

    /// <summary>
    /// Static, so it is shared by every manager instance. Only Open and Close change it.
    /// </summary>
    public static bool AnyDialogueOpen { get; private set; }

    /// <summary>
    /// Starts at -1000, so WasDialogueClosedThisFrame stays false until the first Close, because
    /// Time.frameCount is never negative.
    /// </summary>
    public static int LastDialogueClosedFrame { get; private set; } = -1000;

    /// <summary>
    /// True only during the frame in which Close ran. Code that runs later in that frame can use it
    /// to ignore the same key press.
    /// </summary>
    public static bool WasDialogueClosedThisFrame => LastDialogueClosedFrame == Time.frameCount;

    /// <summary>
    /// Holds the choices that are on screen, copied from the list passed to Open. The reused list
    /// can therefore be cleared for the next dialogue without changing which index a key selects.
    /// </summary>
    private readonly List<SimpleDialogueChoice> currentChoices = new List<SimpleDialogueChoice>();
    private readonly List<SimpleDialogueChoice> reusableChoices = new List<SimpleDialogueChoice>();

    /// <summary>
    /// Set only by OpenCustomerDialogue and nulled by Close. The serve and refuse actions need it.
    /// </summary>
    private CustomerInteractable activeCustomer;
    private PlayerInteractor activeInteractor;

    private bool isOpen;
    public bool IsOpen => isOpen;

    private CursorLockMode previousCursorLockMode;
    private bool previousCursorVisible;

    /// <summary>
    /// Matches behavioursToDisableWhileOpen index for index. It holds null whenever no lock is
    /// applied.
    /// </summary>
    private bool[] previousBehaviourStates;

    private void Awake()
    {
        // Missing inspector references fall back to the first matching object in the scene. The
        // panel is hidden here so it starts closed.
        if (dialogueUI == null)
        {
            dialogueUI = FindFirstObjectByType<SimpleDialogueUI>();
        }

        if (wholesaler == null)
        {
            wholesaler = FindFirstObjectByType<WholesalerInteractable>();
        }

        if (dialogueUI != null)
        {
            dialogueUI.Hide();
        }
    }

    private void Update()
    {
        if (!isOpen)
        {
            return;
        }

        // With no keyboard attached, Keyboard.current is null, so shortcuts are skipped. Escape
        // still works through the UI.
        if (Keyboard.current == null)
        {
            return;
        }

        // Escape returns at once, so number keys pressed in the same frame are ignored after the
        // dialogue closes.
        if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            Close();
            return;
        }

        if (allowNumberKeysForChoices)
        {
            HandleNumberChoiceKeys();
        }

        // If a number key already closed the dialogue this frame, HandleChoiceAtIndex returns at
        // once because isOpen is false. One key press therefore never triggers two actions.
        if (enterChoosesFirstOption && Keyboard.current.enterKey.wasPressedThisFrame)
        {
            HandleChoiceAtIndex(0);
        }
    }

    private void LateUpdate()
    {
        if (!isOpen)
        {
            return;
        }

        // Важно: курсор разлочиваем после PlayerInteractor/SimpleFirstPersonController.
        // Иначе мышь может оказаться внутри Game View, но координаты окажутся неправильными.
        if (unlockCursorDuringDialogue)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    private void OnDisable()
    {
        // Если сцена перезагружается или объект отключается во время открытого диалога.
        if (isOpen)
        {
            // Close re-enables the disabled behaviours and restores the cursor, so they are not
            // left locked when this object goes away.
            Close();
        }
    }

    public void OpenWholesalerDialogue(WholesalerInteractable targetWholesaler)
    {
        // A wholesaler dialogue has no customer. Clearing these here keeps the serve and refuse
        // actions from reaching a previous customer.
        activeCustomer = null;
        activeInteractor = null;

        wholesaler = targetWholesaler;

        // A null wholesaler counts as zero bottles and zero payment, so only the single close
        // choice ("Нет") is offered.
        int availableBottleCount = wholesaler != null ? wholesaler.GetSellableBottleCount() : 0;
        int paymentPreview = wholesaler != null ? wholesaler.GetTotalPaymentPreview() : 0;

        reusableChoices.Clear();

        string body;

        if (availableBottleCount <= 0)
        {
            body = "На рельсе пусто. Мне пока нечего забирать.";

            reusableChoices.Add(new SimpleDialogueChoice(
                "Нет",
                DialogueChoiceAction.Close));
        }
        else
        {
            body =
                "Заберу все флаконы с рельсы.\n" +
                $"Флаконов: {availableBottleCount}\n" +
                $"Плата: {paymentPreview} монет.\n\n" +
                "Продаём?";

            reusableChoices.Add(new SimpleDialogueChoice(
                "Да, забирай",
                DialogueChoiceAction.SellRailToWholesaler));

            reusableChoices.Add(new SimpleDialogueChoice(
                "Нет",
                DialogueChoiceAction.Close));
        }

        if (logDialogueOpen)
        {
            Debug.Log(
                $"OpenWholesalerDialogue: bottles={availableBottleCount}, payment={paymentPreview}, choices={reusableChoices.Count}",
                this);
        }

        Open(
            "Оптовик",
            body,
            reusableChoices);
    }

    /// <summary>
    /// Choice order is the serve choice (when serving is possible), then the refuse choice (when
    /// allowed), then the close choice, which is always present. With all three, key 1 serves, key
    /// 2 refuses and key 3 closes.
    /// </summary>
    public void OpenCustomerDialogue(CustomerInteractable customer, PlayerInteractor interactor)
    {
        // An open dialogue is closed before the customer is set, since Close nulls it.
        Close();

        activeCustomer = customer;
        activeInteractor = interactor;

        reusableChoices.Clear();

        // Falls back to a generic speaker name when the customer or its data is null.
        string speaker = customer != null && customer.CustomerData != null
            ? customer.CustomerData.CustomerName
            : "Клиент";

        string body = customer != null
            ? customer.GetDialogueBody(interactor)
            : "Клиент молчит.";

        bool canServe = false;
        string cannotServeReason = string.Empty;

        if (customer != null)
        {
            // The reason text is only appended to the body when serving is not possible and the
            // reason is not blank.
            canServe = customer.CanServeWithInteractor(interactor, out cannotServeReason);
        }

        if (canServe)
        {
            // The held bottle's name only affects the button text when the compact text is turned
            // off.
            PotionBottleItem heldBottle = interactor != null && interactor.Hand != null
                ? interactor.Hand.HeldBottle
                : null;

            string bottleName = heldBottle != null
                ? heldBottle.potionName
                : "флакон";

            string choiceText = BuildServeChoiceText(bottleName);

            reusableChoices.Add(new SimpleDialogueChoice(
                choiceText,
                DialogueChoiceAction.ServeHeldBottleToCustomer));
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(cannotServeReason))
            {
                body += "\n\n" + cannotServeReason;
            }
        }

        if (allowCustomerRefuseChoice
            && customer != null
            && customer.CanRefuse())
        {
            reusableChoices.Add(new SimpleDialogueChoice(
                "Отказать клиенту",
                DialogueChoiceAction.RefuseCustomer));
        }

        reusableChoices.Add(new SimpleDialogueChoice(
            noBottleChoiceText,
            DialogueChoiceAction.Close));

        if (logDialogueOpen)
        {
            Debug.Log(
                $"OpenCustomerDialogue: customer={speaker}, choices={reusableChoices.Count}",
                this);
        }

        Open(
            speaker,
            body,
            reusableChoices);
    }

    /// <summary>
    /// In compact mode, returns the configured text, or a built-in text when that is blank.
    /// Otherwise returns a prefix plus the bottle name, shortened if needed.
    /// </summary>
    private string BuildServeChoiceText(string bottleName)
    {
        if (useCompactServeChoiceText)
        {
            // Короткий вариант: "Отдать флакон".
            if (!string.IsNullOrWhiteSpace(compactServeChoiceText))
            {
                return compactServeChoiceText;
            }

            return "Отдать флакон";
        }

        bottleName = string.IsNullOrWhiteSpace(bottleName)
            ? "флакон"
            : bottleName;

        // With a limit of 32 and a 40-character name, the first 32 characters are kept, trailing
        // spaces are trimmed and an ellipsis is added. A limit of 0 or less turns shortening off.
        if (maxBottleNameInServeChoice > 0 && bottleName.Length > maxBottleNameInServeChoice)
        {
            bottleName = bottleName.Substring(0, maxBottleNameInServeChoice).TrimEnd() + "…";
        }

        return "Отдать: " + bottleName;
    }

    /// <summary>
    /// Closes any open dialogue first, so the cursor and behaviour states saved below are the
    /// gameplay ones, not the unlocked dialogue ones. A null choices list opens a dialogue with no
    /// buttons.
    /// </summary>
    public void Open(
        string speaker,
        string body,
        IReadOnlyList<SimpleDialogueChoice> choices)
    {
        if (isOpen)
        {
            Close();
        }

        currentChoices.Clear();

        if (choices != null)
        {
            for (int i = 0; i < choices.Count; i++)
            {
                currentChoices.Add(choices[i]);
            }
        }

        isOpen = true;
        AnyDialogueOpen = true;
        // Must run before the cursor is unlocked below, or the unlocked state would be saved and
        // later restored.
        StoreCursorState();
        ApplyDialogueGameplayLock();

        if (dialogueUI != null)
        {
            dialogueUI.Show(
                this,
                speaker,
                body,
                currentChoices);
        }

        if (unlockCursorDuringDialogue)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        if (logDialogueOpen)
        {
            Debug.Log(
                $"Dialogue opened. Current choices: {currentChoices.Count}",
                this);
        }
    }

    /// <summary>
    /// The action runs before Close clears activeCustomer and activeInteractor, so they are still
    /// set when it uses them. This method does not check isOpen itself; HandleChoiceAtIndex does.
    /// </summary>
    public void HandleChoice(DialogueChoiceAction action)
    {
        if (logChoices)
        {
            Debug.Log($"Dialogue choice selected: {action}", this);
        }

        switch (action)
        {
            case DialogueChoiceAction.SellRailToWholesaler:
                if (wholesaler != null)
                {
                    wholesaler.SellAllFromRail();
                }

                Close();
                break;

            case DialogueChoiceAction.ServeHeldBottleToCustomer:
                if (activeCustomer != null && activeInteractor != null)
                {
                    activeCustomer.TryServeHeldBottle(activeInteractor);
                }

                Close();
                break;

            case DialogueChoiceAction.RefuseCustomer:
                if (activeCustomer != null)
                {
                    activeCustomer.RefuseCustomer();
                }

                Close();
                break;

            // Unknown actions fall through to this branch and only close the dialogue.
            case DialogueChoiceAction.None:
            default:
                Close();
                break;
        }
    }

    public void HandleChoiceAtIndex(int index)
    {
        if (!isOpen)
        {
            return;
        }

        // An index outside the shown choices is ignored. For example, key 4 with only two choices
        // does nothing.
        if (index < 0 || index >= currentChoices.Count)
        {
            return;
        }

        SimpleDialogueChoice choice = currentChoices[index];

        if (choice == null)
        {
            return;
        }

        HandleChoice(choice.action);
    }

    /// <summary>
    /// Returns at once when already closed, so calling it several times is harmless. The static
    /// flag and closing frame are set first. Then state is cleared, the UI is hidden, behaviours
    /// are re-enabled and the cursor is restored last.
    /// </summary>
    public void Close()
    {
        if (!isOpen)
        {
            return;
        }

        isOpen = false;
        AnyDialogueOpen = false;
        LastDialogueClosedFrame = Time.frameCount;

        currentChoices.Clear();
        activeCustomer = null;
        activeInteractor = null;

        if (dialogueUI != null)
        {
            dialogueUI.Hide();
        }

        RestoreDialogueGameplayLock();

        // When restoring is turned off, the cursor stays unlocked and visible after the dialogue.
        if (restoreCursorAfterDialogue)
        {
            RestoreCursorState();
        }

        if (logDialogueOpen)
        {
            Debug.Log("Dialogue closed.", this);
        }
    }

    /// <summary>
    /// Only the first four choices can be reached by keys. If several digits are pressed in one
    /// frame, only the lowest one is handled.
    /// </summary>
    private void HandleNumberChoiceKeys()
    {
        if (Keyboard.current.digit1Key.wasPressedThisFrame || Keyboard.current.numpad1Key.wasPressedThisFrame)
        {
            HandleChoiceAtIndex(0);
            return;
        }

        if (Keyboard.current.digit2Key.wasPressedThisFrame || Keyboard.current.numpad2Key.wasPressedThisFrame)
        {
            HandleChoiceAtIndex(1);
            return;
        }

        if (Keyboard.current.digit3Key.wasPressedThisFrame || Keyboard.current.numpad3Key.wasPressedThisFrame)
        {
            HandleChoiceAtIndex(2);
            return;
        }

        if (Keyboard.current.digit4Key.wasPressedThisFrame || Keyboard.current.numpad4Key.wasPressedThisFrame)
        {
            HandleChoiceAtIndex(3);
            return;
        }
    }

    private void StoreCursorState()
    {
        previousCursorLockMode = Cursor.lockState;
        previousCursorVisible = Cursor.visible;
    }

    private void RestoreCursorState()
    {
        Cursor.lockState = previousCursorLockMode;
        Cursor.visible = previousCursorVisible;
    }

    private void ApplyDialogueGameplayLock()
    {
        if (behavioursToDisableWhileOpen == null)
        {
            return;
        }

        // Allocated again on each open. Entries for null behaviours keep false, and the restore
        // step skips those behaviours.
        previousBehaviourStates = new bool[behavioursToDisableWhileOpen.Length];

        for (int i = 0; i < behavioursToDisableWhileOpen.Length; i++)
        {
            MonoBehaviour behaviour = behavioursToDisableWhileOpen[i];

            if (behaviour == null)
            {
                continue;
            }

            previousBehaviourStates[i] = behaviour.enabled;
            behaviour.enabled = false;
        }
    }

    private void RestoreDialogueGameplayLock()
    {
        if (behavioursToDisableWhileOpen == null || previousBehaviourStates == null)
        {
            return;
        }

        // Min keeps the loop in range if the behaviour array changed length while the dialogue was
        // open.
        int count = Mathf.Min(
            behavioursToDisableWhileOpen.Length,
            previousBehaviourStates.Length);

        for (int i = 0; i < count; i++)
        {
            MonoBehaviour behaviour = behavioursToDisableWhileOpen[i];

            if (behaviour == null)
            {
                continue;
            }

            behaviour.enabled = previousBehaviourStates[i];
        }

        // Cleared so a second restore does nothing until the next lock is applied.
        previousBehaviourStates = null;
    }
}

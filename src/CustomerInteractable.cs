using System.Text;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Counter customer: gates interaction on shop state and serve or refuse status, builds dialogue
/// text with a preview of the held bottle, and hands the bottle to ServingManager.
/// </summary>
public class CustomerInteractable : MonoBehaviour, IInteractable
{
    [Header("Customer")]
    [SerializeField] private CustomerData customerData;

    [Header("References")]
    [SerializeField] private ServingManager servingManager;
    [SerializeField] private DayManager dayManager;
    [SerializeField] private CustomerServiceSpot serviceSpot;
    [SerializeField] private SimpleDialogueManager dialogueManager;

    [Header("Dialogue")]
    [SerializeField] private bool useDialogueInteraction = true;
    [SerializeField] private bool showServingResultPreviewInDialogue = true;
    [SerializeField] private bool showHeldBottleCompactStateInDialogue = true;
    [SerializeField] private bool showPaymentPreviewInDialogue = true;
    [SerializeField] private string paymentPreviewLabel = "Оплата";

    [Header("Dialogue Content")]
    [SerializeField] private bool showHeldBottleDescriptionInDialogue = false;

    /// <summary>
    /// Per-visit state. Served and refused flags live here, not on the shared CustomerData asset,
    /// so one asset can back many customers.
    /// </summary>
    private CustomerRuntimeState runtimeState;

    public CustomerData CustomerData => customerData;
    public CustomerRuntimeState RuntimeState => runtimeState;
    public CustomerServiceSpot ServiceSpot => serviceSpot;

    /// <summary>
    /// Fills any references left empty in the inspector, for customers placed directly in a scene
    /// rather than spawned through Initialize.
    /// </summary>
    private void Awake()
    {
        if (servingManager == null)
            servingManager = FindFirstObjectByType<ServingManager>();

        if (dayManager == null)
            dayManager = FindFirstObjectByType<DayManager>();

        if (serviceSpot == null)
            serviceSpot = GetComponentInParent<CustomerServiceSpot>();

        if (dialogueManager == null)
            dialogueManager = FindFirstObjectByType<SimpleDialogueManager>();

        // Skips rebuilding when Initialize already supplied a state before Awake ran, so a
        // prepared order is not replaced by a fresh roll.
        if (customerData != null && runtimeState == null)
            BuildRuntimeState(customerData);
    }

    public void Initialize(CustomerData data, ServingManager serving, DayManager day, CustomerServiceSpot spot)
    {
        Initialize(data, serving, day, spot, null);
    }

    /// <summary>
    /// Spawn-time setup. A prepared state is kept as given, so whatever order the spawner already
    /// showed stays the same; otherwise a new state is built from data.
    /// </summary>
    public void Initialize(CustomerData data, ServingManager serving, DayManager day, CustomerServiceSpot spot, CustomerRuntimeState preparedRuntimeState)
    {
        customerData = data;
        servingManager = serving;
        dayManager = day;
        serviceSpot = spot;

        if (dialogueManager == null)
            dialogueManager = FindFirstObjectByType<SimpleDialogueManager>();

        if (preparedRuntimeState != null)
            runtimeState = preparedRuntimeState;
        else
            BuildRuntimeState(customerData);

        // Registers with the spot so the spot can find its occupant. OnDestroy undoes this.
        if (serviceSpot != null)
        {
            serviceSpot.SetCustomer(this);
        }

        gameObject.name = customerData != null ? "Customer_" + customerData.CustomerName : "Customer_Unconfigured";
    }

    private void BuildRuntimeState(CustomerData data)
    {
        if (data == null)
        {
            runtimeState = null;
            return;
        }

        runtimeState = new CustomerRuntimeState(data);
    }

    /// <summary>
    /// The checks run in priority order: closed shop, then served, then refused, then an open
    /// dialogue. Only the first that applies is shown.
    /// </summary>
    public string GetPrompt(PlayerInteractor interactor)
    {
        if (customerData == null)
            return "Клиент не настроен";

        if (dayManager != null && !dayManager.IsShopOpen)
            return customerData.CustomerName + "\nМастерская закрыта. Открой её после запуска машины.";

        if (runtimeState != null && runtimeState.isServedToday)
            return customerData.CustomerName + "\nУже обслужен";

        if (runtimeState != null && runtimeState.wasRefused)
            return customerData.CustomerName + "\nКлиенту отказали";

        // Any open dialogue blocks every customer, not only this one, so two conversations can
        // never overlap.
        if (SimpleDialogueManager.AnyDialogueOpen)
            return customerData.CustomerName + "\nИдёт разговор";

        string orderTitle = runtimeState != null ? runtimeState.OrderTitle : "Заказ";

        if (useDialogueInteraction)
        {
            if (interactor != null && interactor.Hand != null && interactor.Hand.HasBottle)
            {
                PotionBottleItem bottle = interactor.Hand.HeldBottle;
                string bottleName = bottle != null ? bottle.potionName : "флакон";
                return "E — поговорить\n" + customerData.CustomerName + "\n" + orderTitle + "\nВ руке: " + bottleName;
            }

            return "E — поговорить\n" + customerData.CustomerName + "\n" + orderTitle + "\nНужен флакон, чтобы выполнить заказ";
        }

        string orderText = runtimeState != null ? runtimeState.GetOrderText() : customerData.GetOrderText();

        if (interactor == null || interactor.Hand == null)
            return orderText;

        if (interactor.Hand.HasBottle)
        {
            PotionBottleItem bottle = interactor.Hand.HeldBottle;
            string bottleName = bottle != null ? bottle.potionName : "флакон";
            return orderText + "\nE — отдать " + bottleName;
        }

        return orderText + "\nНужен флакон в руке";
    }

    /// <summary>
    /// Keep these conditions matched with GetPrompt. In dialogue mode the player may talk without
    /// holding a bottle; direct-serve mode needs one.
    /// </summary>
    public bool CanInteract(PlayerInteractor interactor)
    {
        if (customerData == null || runtimeState == null)
            return false;

        if (dayManager != null && !dayManager.IsShopOpen)
            return false;

        if (runtimeState.isServedToday || runtimeState.wasRefused)
            return false;

        if (SimpleDialogueManager.AnyDialogueOpen)
            return false;

        if (interactor == null || interactor.Hand == null)
            return false;

        if (useDialogueInteraction)
            return true;

        return interactor.Hand.HasBottle;
    }

    /// <summary>
    /// Dialogue mode opens the conversation instead of serving. If no dialogue manager can be
    /// found, it falls through to serving directly so the customer still works.
    /// </summary>
    public void Interact(PlayerInteractor interactor)
    {
        if (useDialogueInteraction)
        {
            if (dialogueManager == null)
                dialogueManager = FindFirstObjectByType<SimpleDialogueManager>();

            if (dialogueManager != null)
            {
                dialogueManager.OpenCustomerDialogue(this, interactor);
                TutorialManager.NotifyCustomerDialogueOpened();
                return;
            }

            Debug.LogWarning("SimpleDialogueManager не найден. Клиент работает в старом режиме.", this);
        }

        TryServeHeldBottle(interactor);
    }

    public string GetDialogueBody(PlayerInteractor interactor)
    {
        if (customerData == null)
            return "Клиент не настроен.";

        StringBuilder builder = new StringBuilder();

        AppendCustomerLine(builder);
        AppendOrderText(builder);
        AppendHeldBottleText(builder, interactor);

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Every reason a serve would fail, with text the player can read. Servicing also requires
    /// ServingManager, which the interaction checks do not.
    /// </summary>
    public bool CanServeWithInteractor(PlayerInteractor interactor, out string reason)
    {
        reason = string.Empty;

        if (customerData == null || runtimeState == null)
        {
            reason = "Клиент не настроен.";
            return false;
        }

        if (runtimeState.isServedToday)
        {
            reason = "Этот клиент уже обслужен.";
            return false;
        }

        if (runtimeState.wasRefused)
        {
            reason = "Этому клиенту уже отказали.";
            return false;
        }

        if (servingManager == null)
        {
            reason = "ServingManager не назначен.";
            return false;
        }

        if (dayManager != null && !dayManager.IsShopOpen)
        {
            reason = "Мастерская сейчас закрыта.";
            return false;
        }

        if (interactor == null || interactor.Hand == null)
        {
            reason = "Не найдена рука игрока.";
            return false;
        }

        if (!interactor.Hand.HasBottle)
        {
            reason = "У тебя нет флакона в руке.";
            return false;
        }

        // HasBottle and HeldBottle are checked separately because the hand can report a bottle
        // while the reference is null.
        if (interactor.Hand.HeldBottle == null)
        {
            reason = "Флакон в руке не найден.";
            return false;
        }

        return true;
    }

    public bool TryServeHeldBottle(PlayerInteractor interactor)
    {
        string reason;

        if (!CanServeWithInteractor(interactor, out reason))
        {
            Debug.Log(reason, this);
            return false;
        }

        PotionBottleItem bottle = interactor.Hand.HeldBottle;
        // Falls back to this customer's own transform when there is no spot, so ServingManager
        // always receives a point.
        Transform returnedCapPoint = GetReturnedCapPoint();

        bool success = servingManager.ServeBottleToCustomer(bottle, runtimeState, returnedCapPoint);

        // The hand is cleared only after ServingManager reports success, so a failed serve leaves
        // the bottle with the player.
        if (success)
        {
            interactor.Hand.ClearBottle();
            TutorialManager.NotifyCustomerServed();
        }

        return success;
    }

    /// <summary>
    /// Unlike serving, refusing needs no bottle and no ServingManager.
    /// </summary>
    public bool CanRefuse()
    {
        if (customerData == null || runtimeState == null)
            return false;

        if (runtimeState.isServedToday || runtimeState.wasRefused)
            return false;

        if (dayManager != null && !dayManager.IsShopOpen)
            return false;

        return true;
    }

    public bool RefuseCustomer()
    {
        if (!CanRefuse())
            return false;

        runtimeState.MarkRefused();
        GameAudioManager.PlaySfxWithFallback(SfxId.Customer_Negative, SfxId.Customer_Refused, 1f);

        Debug.Log("Клиенту отказали: " + customerData.CustomerName, this);

        return true;
    }

    /// <summary>
    /// Priority order: the line rolled for this visit, then the profile's first line, then a
    /// generic line. A blank line is always added after it.
    /// </summary>
    private void AppendCustomerLine(StringBuilder builder)
    {
        if (runtimeState != null && !string.IsNullOrWhiteSpace(runtimeState.DialogueLine))
        {
            builder.AppendLine("\"" + runtimeState.DialogueLine + "\"");
            builder.AppendLine();
            return;
        }

        if (customerData.DialogueLines != null && customerData.DialogueLines.Count > 0)
        {
            builder.AppendLine("\"" + customerData.DialogueLines[0] + "\"");
            builder.AppendLine();
            return;
        }

        builder.AppendLine("Клиент ждёт заказ.");
        builder.AppendLine();
    }

    /// <summary>
    /// With a null state the text falls back to "any potion" and ignores the profile's legacy
    /// lists.
    /// </summary>
    private void AppendOrderText(StringBuilder builder)
    {
        if (runtimeState == null)
        {
            builder.AppendLine("Заказ:");
            builder.AppendLine("- Любое зелье");
            return;
        }

        if (!string.IsNullOrWhiteSpace(runtimeState.OrderTitle))
        {
            builder.AppendLine("Заказ: " + runtimeState.OrderTitle);
            builder.AppendLine();
        }

        builder.AppendLine("Нужно:");

        if (runtimeState.NormalRequirements == null || runtimeState.NormalRequirements.Count == 0)
        {
            builder.AppendLine("- Любое зелье");
        }
        else
        {
            for (int i = 0; i < runtimeState.NormalRequirements.Count; i++)
            {
                OrderRequirement requirement = runtimeState.NormalRequirements[i];

                if (requirement == null)
                    continue;

                builder.AppendLine("- " + requirement.GetDisplayText());
            }
        }

        if (runtimeState.PerfectRequirements != null && runtimeState.PerfectRequirements.Count > 0)
        {
            builder.AppendLine();
            builder.AppendLine("Идеально:");

            for (int i = 0; i < runtimeState.PerfectRequirements.Count; i++)
            {
                OrderRequirement requirement = runtimeState.PerfectRequirements[i];

                if (requirement == null)
                    continue;

                builder.AppendLine("- " + requirement.GetDisplayText());
            }
        }

        if (runtimeState.DislikedRequirements != null && runtimeState.DislikedRequirements.Count > 0)
        {
            builder.AppendLine();
            builder.AppendLine("Не любит:");

            for (int i = 0; i < runtimeState.DislikedRequirements.Count; i++)
            {
                OrderRequirement requirement = runtimeState.DislikedRequirements[i];

                if (requirement == null)
                    continue;

                builder.AppendLine("- " + requirement.GetDisplayText());
            }
        }
    }

    private void AppendHeldBottleText(StringBuilder builder, PlayerInteractor interactor)
    {
        builder.AppendLine();

        if (interactor == null || interactor.Hand == null || !interactor.Hand.HasBottle)
        {
            builder.AppendLine("У тебя нет флакона в руке.");
            return;
        }

        PotionBottleItem bottle = interactor.Hand.HeldBottle;

        if (bottle == null)
        {
            builder.AppendLine("Флакон в руке не найден.");
            return;
        }

        string bottleName = string.IsNullOrWhiteSpace(bottle.potionName)
            ? "Безымянный флакон"
            : bottle.potionName;

        builder.AppendLine("В руке: " + bottleName);

        if (showHeldBottleCompactStateInDialogue)
        {
            builder.AppendLine("Свойства: " + GetPotionStateCompactText(bottle.potionState));
        }

        if (showHeldBottleDescriptionInDialogue && !string.IsNullOrWhiteSpace(bottle.description))
        {
            builder.AppendLine(bottle.description);
        }

        // The previews use the same ServingManager evaluation and payment code as a real serve, so
        // the shown rating and pay match what serving would give.
        if (servingManager != null)
        {
            if (showServingResultPreviewInDialogue)
            {
                ServingResult result = servingManager.EvaluatePotion(bottle.potionState, runtimeState);
                builder.AppendLine("Оценка клиента: " + GetServingResultText(result));
            }

            if (showPaymentPreviewInDialogue)
            {
                int payment = servingManager.CalculatePaymentPreview(bottle, runtimeState);
                string label = string.IsNullOrWhiteSpace(paymentPreviewLabel) ? "Оплата" : paymentPreviewLabel;
                builder.AppendLine(string.Format("{0}: {1} мон.", label, payment));
            }
        }
    }

    /// <summary>
    /// ClampValues runs on the parameter. If PotionState is a struct, this is a copy and the bottle
    /// keeps its own values.
    /// </summary>
    private string GetPotionStateCompactText(PotionState state)
    {
        state.ClampValues();

        return GetSanctityText(state.sanctity) + ", "
            + GetToxicityText(state.toxicity) + ", "
            + GetRarityText(state.rarity) + ", "
            + GetEnergyText(state.energy) + ", "
            + (state.necromancerSafe ? "для нежити" : "для живых");
    }

    private string GetSanctityText(int value)
    {
        if (value > 0)
            return "священное";

        if (value < 0)
            return "проклятое";

        return "нейтральное";
    }

    private string GetToxicityText(int value)
    {
        switch (value)
        {
            case 0: return "без яда";
            case 1: return "слабый яд";
            case 2: return "средний яд";
            case 3: return "сильный яд";
            // Values outside 0..3 are printed as raw numbers instead of failing.
            default: return string.Format("яд {0}", value);
        }
    }

    private string GetRarityText(int value)
    {
        switch (value)
        {
            case 0: return "обычное";
            case 1: return "редкое";
            case 2: return "эпическое";
            case 3: return "легендарное";
            default: return string.Format("редкость {0}", value);
        }
    }

    private string GetEnergyText(int value)
    {
        if (value > 0)
            return "бодрящее";

        if (value < 0)
            return "сонное";

        return "нейтральное";
    }

    private string GetServingResultText(ServingResult result)
    {
        switch (result)
        {
            case ServingResult.Bad: return "плохой заказ";
            case ServingResult.Okay: return "кое-как подойдёт";
            case ServingResult.Good: return "хороший заказ";
            case ServingResult.Perfect: return "идеальный заказ";
            // Catches enum values added later that have no label yet.
            default: return "непонятно";
        }
    }

    private Transform GetReturnedCapPoint()
    {
        if (serviceSpot != null)
            return serviceSpot.ReturnedCapPoint;

        return transform;
    }

    /// <summary>
    /// Clears the spot only if it still points at this customer, so destroying an old customer
    /// never evicts a newer one.
    /// </summary>
    private void OnDestroy()
    {
        if (serviceSpot != null && serviceSpot.CurrentCustomer == this)
        {
            serviceSpot.ClearCustomer();
        }
    }
}

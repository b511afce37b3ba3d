using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Designer-authored customer profile: identity, order variants, the legacy requirement lists used
/// when no variant exists, base pay and dialogue lines.
/// </summary>
[CreateAssetMenu(fileName = "CustomerData_New", menuName = "Hex & Caps/Customers/Customer Data")]
public class CustomerData : ScriptableObject
{
    [Header("Identity")]
    [SerializeField] private string id = "customer_new";
    [SerializeField] private string customerName = "Новый клиент";
    [SerializeField] private Sprite portrait;

    [Header("Customer Type")]
    [SerializeField] private bool isUndeadOrNecromancer;

    [Header("Prefab")]
    [Tooltip("Полноценный prefab клиента: визуал, коллайдер, CustomerInteractable.")]
    [SerializeField] private GameObject customerPrefab;

    public string Id => id;
    public string CustomerName => customerName;
    public Sprite Portrait => portrait;
    public bool IsUndeadOrNecromancer => isUndeadOrNecromancer;
    public GameObject CustomerPrefab => customerPrefab;

    /// <summary>
    /// Variants take priority; the legacy lists below are only the fallback when this list has no
    /// usable entries.
    /// </summary>
    [Header("Order Variants")]
    [Tooltip("Новые варианты заказов. Если список пуст, используются Legacy Order списки ниже.")]
    [SerializeField] private List<CustomerOrderVariant> orderVariants = new List<CustomerOrderVariant>();
    public IReadOnlyList<CustomerOrderVariant> OrderVariants => orderVariants;

    [Header("Legacy Order / Fallback")]
    [SerializeField] private List<string> previewHints = new List<string>();
    [SerializeField] private List<OrderRequirement> normalRequirements = new List<OrderRequirement>();
    [SerializeField] private List<OrderRequirement> perfectRequirements = new List<OrderRequirement>();
    [SerializeField] private List<OrderRequirement> dislikedRequirements = new List<OrderRequirement>();

    public IReadOnlyList<string> PreviewHints => previewHints;
    public IReadOnlyList<OrderRequirement> NormalRequirements => normalRequirements;
    public IReadOnlyList<OrderRequirement> PerfectRequirements => perfectRequirements;
    public IReadOnlyList<OrderRequirement> DislikedRequirements => dislikedRequirements;

    [Header("Payment")]
    [SerializeField] private int basePayment = 3;
    public int BasePayment => basePayment;

    [Header("Dialogue")]
    [SerializeField, TextArea] private List<string> dialogueLines = new List<string>();

    public IReadOnlyList<string> DialogueLines => dialogueLines;

    [Header("Fallback Cap History Lines")]
    [SerializeField, TextArea(2, 4)] private List<string> fallbackCapHistoryLines = new List<string>();

    public IReadOnlyList<string> FallbackCapHistoryLines => fallbackCapHistoryLines;

    /// <summary>
    /// Picks a uniformly random non-null variant. Returns null when the list is null, empty or all
    /// null, which callers must treat as "use the legacy lists".
    /// </summary>
    public CustomerOrderVariant PickOrderVariant()
    {
        // Nulls are filtered into a separate list first so the random index never lands on an
        // empty slot; with entries [A, null, B] the pick is A or B at 50% each.
        var valid = new List<CustomerOrderVariant>();
        if (orderVariants != null)
        {
            for (int i = 0; i < orderVariants.Count; i++)
            {
                if (orderVariants[i] != null)
                    valid.Add(orderVariants[i]);
            }
        }

        if (valid.Count <= 0)
            return null;

        // Random.Range with int arguments excludes the upper bound, so the index stays within
        // 0..Count-1.
        int index = UnityEngine.Random.Range(0, valid.Count);
        return valid[index];
    }

    /// <summary>
    /// Always returns non-empty text: a random authored line, or a generic waiting line when none
    /// are set.
    /// </summary>
    public string PickDialogueLine()
    {
        if (dialogueLines != null && dialogueLines.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, dialogueLines.Count);
            return dialogueLines[index];
        }

        return "Клиент ждёт заказ.";
    }

    /// <summary>
    /// Returns an empty string rather than null when no lines exist, so callers can test with
    /// IsNullOrEmpty.
    /// </summary>
    public string PickFallbackCapHistoryLine()
    {
        if (fallbackCapHistoryLines != null && fallbackCapHistoryLines.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, fallbackCapHistoryLines.Count);
            return fallbackCapHistoryLines[index];
        }

        return string.Empty;
    }

    /// <summary>
    /// Order text built only from the legacy lists and the first dialogue line, ignoring any
    /// variant; the runtime overload is the one that reflects the variant actually chosen.
    /// </summary>
    public string GetOrderText()
    {
        StringBuilder builder = new StringBuilder();

        builder.AppendLine(customerName);

        if (isUndeadOrNecromancer)
            builder.AppendLine("Тип клиента: нежить / некромант");

        // Assumes dialogueLines is not null, unlike PickDialogueLine which checks for null.
        if (dialogueLines.Count > 0)
        {
            builder.AppendLine("\"" + dialogueLines[0] + "\"");
        }

        builder.AppendLine();

        builder.AppendLine("Обычный заказ:");

        // An empty normal list means any potion is accepted, and the text says so instead of
        // leaving the section blank.
        if (normalRequirements.Count == 0)
        {
            builder.AppendLine("- Любое зелье");
        }
        else
        {
            foreach (OrderRequirement requirement in normalRequirements)
            {
                if (requirement == null)
                    continue;

                builder.AppendLine("- " + requirement.GetDisplayText());
            }
        }

        if (perfectRequirements.Count > 0)
        {
            builder.AppendLine();
            builder.AppendLine("Идеально:");

            foreach (OrderRequirement requirement in perfectRequirements)
            {
                if (requirement == null)
                    continue;

                builder.AppendLine("- " + requirement.GetDisplayText());
            }
        }

        if (dislikedRequirements.Count > 0)
        {
            builder.AppendLine();
            builder.AppendLine("Не любит:");

            foreach (OrderRequirement requirement in dislikedRequirements)
            {
                if (requirement == null)
                    continue;

                builder.AppendLine("- " + requirement.GetDisplayText());
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Builds the order text from what was rolled for this visit: title, line and requirement
    /// lists. With a null state it falls back to the legacy text.
    /// </summary>
    public string GetOrderText(CustomerRuntimeState runtimeState)
    {
        if (runtimeState == null)
            return GetOrderText();

        StringBuilder builder = new StringBuilder();

        builder.AppendLine(customerName);

        if (isUndeadOrNecromancer)
            builder.AppendLine("Тип клиента: нежить / некромант");

        if (!string.IsNullOrWhiteSpace(runtimeState.OrderTitle))
        {
            builder.AppendLine();
            builder.AppendLine("Заказ: " + runtimeState.OrderTitle);
        }

        if (!string.IsNullOrWhiteSpace(runtimeState.DialogueLine))
        {
            builder.AppendLine();
            builder.AppendLine("\"" + runtimeState.DialogueLine + "\"");
        }

        builder.AppendLine();
        builder.AppendLine("Обычный заказ:");
        AppendRequirements(builder, runtimeState.NormalRequirements, "- Любое зелье");

        if (runtimeState.PerfectRequirements != null && runtimeState.PerfectRequirements.Count > 0)
        {
            builder.AppendLine();
            builder.AppendLine("Идеально:");
            // The perfect and disliked sections pass an empty placeholder, so a list holding only
            // nulls prints a header with no entries under it.
            AppendRequirements(builder, runtimeState.PerfectRequirements, string.Empty);
        }

        if (runtimeState.DislikedRequirements != null && runtimeState.DislikedRequirements.Count > 0)
        {
            builder.AppendLine();
            builder.AppendLine("Не любит:");
            AppendRequirements(builder, runtimeState.DislikedRequirements, string.Empty);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Writes one bullet per non-null requirement. emptyText is written only when nothing was
    /// printed, and is skipped when it is blank.
    /// </summary>
    private void AppendRequirements(StringBuilder builder, IReadOnlyList<OrderRequirement> requirements, string emptyText)
    {
        if (requirements == null || requirements.Count == 0)
        {
            if (!string.IsNullOrWhiteSpace(emptyText))
                builder.AppendLine(emptyText);
            return;
        }

        bool appended = false;
        for (int i = 0; i < requirements.Count; i++)
        {
            OrderRequirement requirement = requirements[i];
            if (requirement == null)
                continue;

            builder.AppendLine("- " + requirement.GetDisplayText());
            appended = true;
        }

        if (!appended && !string.IsNullOrWhiteSpace(emptyText))
            builder.AppendLine(emptyText);
    }
}

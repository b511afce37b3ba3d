/*
 * Serializable data for one order a customer may place: title, dialogue line, three requirement
 * lists, forecast hints and cap history lines. Its text getters fall back in steps: first this
 * order's own text, then the customer's data or CapHistoryGenerator, then a fixed string.
 * HasAnyRequirement looks at all three requirement lists, while BuildRequirementSummary reads only
 * the normal ones.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CustomerOrderVariant
{
    [Header("Identity")]
    [SerializeField] private string variantId = "order_new";
    [SerializeField] private string orderTitle = "Новый заказ";

    [Header("Dialogue")]
    [TextArea(2, 5)]
    [SerializeField] private string orderDialogueLine = "Мне нужно что-нибудь странное, но рабочее.";

    [Header("Requirements")]
    [SerializeField] private List<OrderRequirement> normalRequirements = new List<OrderRequirement>();
    [SerializeField] private List<OrderRequirement> perfectRequirements = new List<OrderRequirement>();
    [SerializeField] private List<OrderRequirement> dislikedRequirements = new List<OrderRequirement>();

    [Header("Forecast / Hints")]
    [SerializeField] private List<string> previewHints = new List<string>();

    [Header("Cap History Lines")]
    [TextArea(2, 4)]
    [SerializeField] private List<string> capHistoryLines = new List<string>();

    public string VariantId => variantId;
    public string OrderTitle => orderTitle;
    public string OrderDialogueLine => orderDialogueLine;

    public IReadOnlyList<OrderRequirement> NormalRequirements => normalRequirements;
    public IReadOnlyList<OrderRequirement> PerfectRequirements => perfectRequirements;
    public IReadOnlyList<OrderRequirement> DislikedRequirements => dislikedRequirements;

    public IReadOnlyList<string> PreviewHints => previewHints;
    public IReadOnlyList<string> CapHistoryLines => capHistoryLines;

    public bool HasAnyRequirement()
    {
        // Null entries do not count, so lists that hold only nulls make this false.
        return CountValidRequirements(normalRequirements) > 0
            || CountValidRequirements(perfectRequirements) > 0
            || CountValidRequirements(dislikedRequirements) > 0;
    }

    /// <summary>
    /// A non-blank orderDialogueLine is returned every time. Only when it is blank is a random line
    /// taken from the customer's DialogueLines, and if there are none, the fixed line at the end.
    /// </summary>
    public string GetRandomDialogueLine(CustomerData customerData)
    {
        if (!string.IsNullOrWhiteSpace(orderDialogueLine))
        {
            return orderDialogueLine;
        }

        if (customerData != null && customerData.DialogueLines != null && customerData.DialogueLines.Count > 0)
        {
            return customerData.DialogueLines[Random.Range(0, customerData.DialogueLines.Count)];
        }

        return "Мне нужно зелье. Желательно такое, после которого не придётся объясняться.";
    }

    public string GetRandomCapHistoryLine(CustomerData customerData)
    {
        // When the variant has no lines of its own, CapHistoryGenerator builds one from the
        // customer data and this variant.
        if (capHistoryLines != null && capHistoryLines.Count > 0)
        {
            int index = Random.Range(0, capHistoryLines.Count);
            return capHistoryLines[index];
        }

        return CapHistoryGenerator.GenerateForOrder(customerData, this);
    }

    public string GetForecastText()
    {
        // Each call may pick a different hint. Without hints the title is used, and without a
        // title the requirement summary.
        if (previewHints != null && previewHints.Count > 0)
        {
            int index = Random.Range(0, previewHints.Count);
            return previewHints[index];
        }

        if (!string.IsNullOrWhiteSpace(orderTitle))
        {
            return orderTitle;
        }

        return BuildRequirementSummary();
    }

    public string BuildRequirementSummary()
    {
        List<string> parts = new List<string>();

        // Only normal requirements are listed; perfect and disliked ones are left out of the
        // summary.
        AppendRequirementTexts(parts, normalRequirements);

        if (parts.Count == 0)
        {
            return "любой флакон";
        }

        return string.Join(", ", parts);
    }

    private void AppendRequirementTexts(List<string> parts, IReadOnlyList<OrderRequirement> requirements)
    {
        if (requirements == null)
        {
            return;
        }

        for (int i = 0; i < requirements.Count; i++)
        {
            OrderRequirement requirement = requirements[i];

            if (requirement == null)
            {
                continue;
            }

            parts.Add(requirement.GetDisplayText());
        }
    }

    private int CountValidRequirements(IReadOnlyList<OrderRequirement> requirements)
    {
        if (requirements == null)
        {
            return 0;
        }

        int count = 0;

        for (int i = 0; i < requirements.Count; i++)
        {
            if (requirements[i] != null)
            {
                count++;
            }
        }

        return count;
    }
}

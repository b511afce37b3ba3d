/*
 * Holds one customer's per-visit state. The constructor fixes an order variant, using the forced
 * one if given and otherwise one picked from the customer data. It then rolls the dialogue,
 * forecast and cap-history texts once, so later reads return the same strings. The requirement
 * lists come from the variant when it has any requirement, then from the customer data, then from
 * a shared empty list. MarkServed and MarkRefused set the served and refused flags to opposite
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class CustomerRuntimeState
{
    public CustomerData data;
    public CustomerOrderVariant selectedOrderVariant;

    public bool isKnown;
    public bool isServedToday;
    public bool wasRefused;
    public int visits;
    public int successfulServes;
    public string generatedCapHistoryLine;
    public string generatedForecastText;
    public string generatedDialogueLine;

    public CustomerRuntimeState(CustomerData data)
        : this(data, null) {}

    public CustomerRuntimeState(CustomerData data, CustomerOrderVariant forcedOrderVariant)
    {
        this.data = data;
        // A forced variant takes priority. With null data and no forced variant the field stays
        // null, so every getter and generator below checks for null.
        selectedOrderVariant = forcedOrderVariant != null
            ? forcedOrderVariant
            : data != null ? data.PickOrderVariant() : null;
        isKnown = true;
        isServedToday = false;
        wasRefused = false;
        // Construction counts as the first visit.
        visits = 1;
        successfulServes = 0;
        // The three texts are generated only after selectedOrderVariant is set, because each
        // generator reads it. Generated any earlier, they would always fall through to the
        // data-only branches.
        generatedDialogueLine = GenerateDialogueLine();
        generatedForecastText = GenerateForecastText();
        generatedCapHistoryLine = GenerateCapHistoryLine();
    }

    public string OrderTitle
    {
        get
        {
            if (selectedOrderVariant != null && !string.IsNullOrWhiteSpace(selectedOrderVariant.OrderTitle))
            {
                return selectedOrderVariant.OrderTitle;
            }

            return "Заказ";
        }
    }

    public string DialogueLine
    {
        get { return generatedDialogueLine; }
    }

    public IReadOnlyList<OrderRequirement> NormalRequirements
    {
        get
        {
            // A variant whose HasAnyRequirement is false defers to the customer data's lists. So a
            // variant that changes only the wording still uses the base requirements.
            if (selectedOrderVariant != null && selectedOrderVariant.HasAnyRequirement())
            {
                return selectedOrderVariant.NormalRequirements;
            }

            return data != null ? data.NormalRequirements : EmptyRequirements;
        }
    }

    public IReadOnlyList<OrderRequirement> PerfectRequirements
    {
        get
        {
            if (selectedOrderVariant != null && selectedOrderVariant.HasAnyRequirement())
            {
                return selectedOrderVariant.PerfectRequirements;
            }

            return data != null ? data.PerfectRequirements : EmptyRequirements;
        }
    }

    public IReadOnlyList<OrderRequirement> DislikedRequirements
    {
        get
        {
            if (selectedOrderVariant != null && selectedOrderVariant.HasAnyRequirement())
            {
                return selectedOrderVariant.DislikedRequirements;
            }

            return data != null ? data.DislikedRequirements : EmptyRequirements;
        }
    }

    /// <summary>
    /// An unsuccessful serve still marks the customer as served today and clears any refusal; only
    /// a successful one raises successfulServes.
    /// </summary>
    public void MarkServed(bool wasSuccessful)
    {
        isServedToday = true;
        wasRefused = false;
        if (wasSuccessful)
        {
            successfulServes += 1;
        }
    }

    public void MarkRefused()
    {
        isServedToday = false;
        wasRefused = true;
    }

    public string GetOrderText()
    {
        if (data == null)
        {
            return "Клиент не настроен.";
        }

        return data.GetOrderText(this);
    }

    string GenerateDialogueLine()
    {
        if (selectedOrderVariant != null)
        {
            return selectedOrderVariant.GetRandomDialogueLine(data);
        }

        if (data != null)
        {
            return data.PickDialogueLine();
        }

        return "Клиент ждёт заказ.";
    }

    string GenerateForecastText()
    {
        if (selectedOrderVariant != null)
        {
            return selectedOrderVariant.GetForecastText();
        }

        if (data != null && data.PreviewHints != null && data.PreviewHints.Count > 0)
        {
            // The integer Random.Range excludes its upper bound, so the index stays within 0 to
            // Count minus 1.
            return data.PreviewHints[UnityEngine.Random.Range(0, data.PreviewHints.Count)];
        }

        return "любой флакон";
    }

    string GenerateCapHistoryLine()
    {
        if (selectedOrderVariant != null)
        {
            return selectedOrderVariant.GetRandomCapHistoryLine(data);
        }

        if (data != null)
        {
            string fallbackHistoryLine = data.PickFallbackCapHistoryLine();
            if (!string.IsNullOrWhiteSpace(fallbackHistoryLine))
            {
                return fallbackHistoryLine;
            }
        }

        // This line is reached when there is no variant and either the data is null or its
        // fallback line is blank, so both arguments may be null here.
        return CapHistoryGenerator.GenerateForOrder(data, selectedOrderVariant);
    }

    /// <summary>
    /// This one shared empty list is returned whenever neither the variant nor the data supplies
    /// requirements.
    /// </summary>
    static readonly List<OrderRequirement> EmptyRequirements = new List<OrderRequirement>();
}

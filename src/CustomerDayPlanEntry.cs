/*
 * Holds one planned customer for a day: the wave and spot it occupies, its customer data and an
 * optional order variant. It resolves order requirements and forecast text by preferring the
 * variant over the customer data. For requirements the variant wins only when it reports at least
 * one requirement, while for forecast text any non-null variant wins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CustomerDayPlanEntry
{
    public int waveIndex;
    public int spotIndex;

    public CustomerData customerData;
    public CustomerOrderVariant orderVariant;

    public int WaveIndex => waveIndex;
    public int SpotIndex => spotIndex;
    public CustomerData CustomerData => customerData;
    public CustomerOrderVariant OrderVariant => orderVariant;

    /// <summary>
    /// Returned when there is no customer data, so callers get an empty list instead of null; one
    /// read-only instance serves every entry.
    /// </summary>
    private static readonly List<OrderRequirement> EmptyRequirements = new List<OrderRequirement>();

    public CustomerDayPlanEntry()
    {
    }

    public CustomerDayPlanEntry(
        int waveIndex,
        int spotIndex,
        CustomerData customerData,
        CustomerOrderVariant orderVariant)
    {
        this.waveIndex = waveIndex;
        this.spotIndex = spotIndex;
        this.customerData = customerData;
        this.orderVariant = orderVariant;
    }

    public CustomerRuntimeState CreateRuntimeState()
    {
        return new CustomerRuntimeState(customerData, orderVariant);
    }

    public IReadOnlyList<OrderRequirement> GetNormalRequirements()
    {
        // A variant with no requirements at all falls through to the customer's own lists, so an
        // empty variant does not hide them.
        if (orderVariant != null && orderVariant.HasAnyRequirement())
        {
            return orderVariant.NormalRequirements;
        }

        if (customerData == null)
        {
            return EmptyRequirements;
        }

        return customerData.NormalRequirements;
    }

    public IReadOnlyList<OrderRequirement> GetPerfectRequirements()
    {
        if (orderVariant != null && orderVariant.HasAnyRequirement())
        {
            return orderVariant.PerfectRequirements;
        }

        if (customerData == null)
        {
            return EmptyRequirements;
        }

        return customerData.PerfectRequirements;
    }

    public string GetForecastText()
    {
        // Unlike the requirement getters, any non-null variant decides the forecast, even one
        // without requirements.
        if (orderVariant != null)
        {
            return orderVariant.GetForecastText();
        }

        if (customerData != null && customerData.PreviewHints != null && customerData.PreviewHints.Count > 0)
        {
            // A new random hint is picked on every call, so repeated calls can return different
            // text; integer Random.Range excludes the upper bound, giving an index from 0 to
            // Count-1.
            return customerData.PreviewHints[UnityEngine.Random.Range(0, customerData.PreviewHints.Count)];
        }

        return "любой флакон";
    }
}

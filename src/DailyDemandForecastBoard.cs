/*
 * Builds a demand forecast for the day from the CustomerManager's day plan and shows it on
 * DailyDemandForecastRow children. Refresh clears a per-metric tally and counts the plan's entries
 * as TotalOrders. It then runs each entry's normal requirements through the Count methods and
 * gives every row its metric's count, with TotalOrders as the bar maximum. Refresh runs on enable,
 * optionally on Start, and on each DayPlanChanged while enabled; the subscription is paired
 * between OnEnable and OnDisable.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class DailyDemandForecastBoard : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private CustomerManager customerManager;

    [Header("UI")]
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text subtitleText;
    [SerializeField] private List<DailyDemandForecastRow> rows = new List<DailyDemandForecastRow>();

    [Header("Settings")]
    [SerializeField] private bool autoCollectRowsOnAwake = true;
    [SerializeField] private bool refreshOnStart = true;
    [SerializeField] private string titleFormat = "Прогноз спроса";
    [SerializeField] private string subtitleFormat = "Запланировано заказов: {0}";

    [Header("Debug")]
    [SerializeField] private bool logRefresh = false;

    /// <summary>
    /// The tally is rebuilt from scratch on every Refresh; a metric missing from it reads as 0
    /// through GetCount.
    /// </summary>
    private readonly Dictionary<DailyDemandMetric, int> counts = new Dictionary<DailyDemandMetric, int>();

    private void Awake()
    {
        if (customerManager == null)
            customerManager = FindFirstObjectByType<CustomerManager>();

        if (autoCollectRowsOnAwake)
            AutoCollectRows();
    }

    private void OnEnable()
    {
        if (customerManager == null)
            customerManager = FindFirstObjectByType<CustomerManager>();

        if (customerManager != null)
            customerManager.DayPlanChanged += Refresh;

        Refresh();
    }

    private void Start()
    {
        // Start follows every Awake and OnEnable in the scene, so this second pass can see data
        // that other objects set up in theirs.
        if (refreshOnStart)
            Refresh();
    }

    private void OnDisable()
    {
        if (customerManager != null)
            customerManager.DayPlanChanged -= Refresh;
    }

    [ContextMenu("Auto Collect Rows")]
    public void AutoCollectRows()
    {
        rows.Clear();
        // Includes inactive children, so rows hidden by hideWhenZero stay in the list and can be
        // shown again.
        GetComponentsInChildren(true, rows);
    }

    [ContextMenu("Refresh Forecast")]
    public void Refresh()
    {
        if (customerManager == null)
            customerManager = FindFirstObjectByType<CustomerManager>();

        if (customerManager == null)
            return;

        BuildCounts(customerManager.DayPlan);

        int total = GetCount(DailyDemandMetric.TotalOrders);
        // Kept at 1 or more so rows never divide by zero; an empty plan gives total 0, maxCount 1
        // and empty bars. One order can add to several metrics, so a metric can exceed total, and
        // rows clamp the bar at full.
        int maxCount = Mathf.Max(1, total);

        if (titleText != null)
            titleText.text = titleFormat;

        // string.Format throws FormatException if subtitleFormat is malformed or refers to an
        // argument index above 0.
        if (subtitleText != null)
            subtitleText.text = string.Format(subtitleFormat, total);

        for (int i = 0; i < rows.Count; i++)
        {
            DailyDemandForecastRow row = rows[i];
            if (row == null)
                continue;

            int count = GetCount(row.Metric);
            row.SetValue(count, maxCount);
        }

        if (logRefresh)
            Debug.Log($"DailyDemandForecastBoard: прогноз обновлён. Заказов: {total}", this);
    }

    private void BuildCounts(IReadOnlyList<CustomerDayPlanEntry> dayPlan)
    {
        counts.Clear();

        if (dayPlan == null)
            return;

        // Counts every entry, null ones included, but null entries add nothing to the other
        // metrics.
        Add(DailyDemandMetric.TotalOrders, dayPlan.Count);

        for (int i = 0; i < dayPlan.Count; i++)
        {
            CustomerDayPlanEntry entry = dayPlan[i];
            if (entry == null)
                continue;

            // Only the requirements returned by GetNormalRequirements are counted.
            IReadOnlyList<OrderRequirement> requirements = entry.GetNormalRequirements();
            CountRequirements(requirements);
        }
    }

    private void CountRequirements(IReadOnlyList<OrderRequirement> requirements)
    {
        if (requirements == null)
            return;

        for (int i = 0; i < requirements.Count; i++)
        {
            OrderRequirement requirement = requirements[i];
            if (requirement == null)
                continue;

            CountRequirement(requirement);
        }
    }

    private void CountRequirement(OrderRequirement requirement)
    {
        // Requirement types without a case here are ignored.
        switch (requirement.Type)
        {
            case OrderRequirementType.Sanctity:
                CountSanctity(requirement);
                break;

            case OrderRequirementType.Toxicity:
                CountToxicity(requirement);
                break;

            case OrderRequirementType.Rarity:
                CountRarity(requirement);
                break;

            case OrderRequirementType.Energy:
                CountEnergy(requirement);
                break;

            case OrderRequirementType.NecromancerSafe:
                // Counted only when the requirement's BoolValue is true.
                if (requirement.BoolValue)
                    Add(DailyDemandMetric.NecromancerSafe, 1);
                break;
        }
    }

    private void CountSanctity(OrderRequirement requirement)
    {
        // Equal with a positive value counts as Sacred and a negative one as Cursed; zero counts
        // as neither.
        if (requirement.Comparison == OrderRequirementComparison.Equal)
        {
            if (requirement.IntValue > 0)
                Add(DailyDemandMetric.Sacred, 1);
            else if (requirement.IntValue < 0)
                Add(DailyDemandMetric.Cursed, 1);

            return;
        }

        // Open bounds count only when they exclude zero: AtLeast 1 or more means Sacred and AtMost
        // -1 or less means Cursed. AtLeast 0 and AtMost 0 count nothing.
        if (requirement.Comparison == OrderRequirementComparison.AtLeast && requirement.IntValue >= 1)
            Add(DailyDemandMetric.Sacred, 1);

        if (requirement.Comparison == OrderRequirementComparison.AtMost && requirement.IntValue <= -1)
            Add(DailyDemandMetric.Cursed, 1);
    }

    private void CountToxicity(OrderRequirement requirement)
    {
        int value = requirement.IntValue;

        // Equal n adds each tier from 1 up to n; for example, Equal 2 adds ToxicAny and
        // ToxicMedium, and Equal 0 adds nothing.
        if (requirement.Comparison == OrderRequirementComparison.Equal)
        {
            if (value >= 1) Add(DailyDemandMetric.ToxicAny, 1);
            if (value >= 2) Add(DailyDemandMetric.ToxicMedium, 1);
            if (value >= 3) Add(DailyDemandMetric.ToxicStrong, 1);
            return;
        }

        // AtLeast n adds each tier from n up to 3; for example, AtLeast 2 adds ToxicMedium and
        // ToxicStrong, and AtLeast 0 adds all three. Other comparisons add nothing.
        if (requirement.Comparison == OrderRequirementComparison.AtLeast)
        {
            if (value <= 1) Add(DailyDemandMetric.ToxicAny, 1);
            if (value <= 2) Add(DailyDemandMetric.ToxicMedium, 1);
            if (value <= 3) Add(DailyDemandMetric.ToxicStrong, 1);
        }
    }

    private void CountRarity(OrderRequirement requirement)
    {
        int value = requirement.IntValue;

        // Same tier rule as toxicity: Equal 3 adds RarePlus, EpicPlus and Legendary, while AtLeast
        // 3 adds only Legendary.
        if (requirement.Comparison == OrderRequirementComparison.Equal)
        {
            if (value >= 1) Add(DailyDemandMetric.RarePlus, 1);
            if (value >= 2) Add(DailyDemandMetric.EpicPlus, 1);
            if (value >= 3) Add(DailyDemandMetric.Legendary, 1);
            return;
        }

        if (requirement.Comparison == OrderRequirementComparison.AtLeast)
        {
            if (value <= 1) Add(DailyDemandMetric.RarePlus, 1);
            if (value <= 2) Add(DailyDemandMetric.EpicPlus, 1);
            if (value <= 3) Add(DailyDemandMetric.Legendary, 1);
        }
    }

    private void CountEnergy(OrderRequirement requirement)
    {
        // Only exact energy targets count; the sign picks Energizing or Sleepy, and 0 counts as
        // neither.
        if (requirement.Comparison != OrderRequirementComparison.Equal)
            return;

        if (requirement.IntValue > 0)
            Add(DailyDemandMetric.Energizing, 1);
        else if (requirement.IntValue < 0)
            Add(DailyDemandMetric.Sleepy, 1);
    }

    private void Add(DailyDemandMetric metric, int amount)
    {
        // Creates the entry on first use, because the += below would throw KeyNotFoundException on
        // a missing key.
        if (!counts.ContainsKey(metric))
            counts[metric] = 0;

        counts[metric] += amount;
    }

    private int GetCount(DailyDemandMetric metric)
    {
        return counts.TryGetValue(metric, out int count) ? count : 0;
    }
}

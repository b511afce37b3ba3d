/*
 * Describes one potion condition set in the inspector: the type selects which potion field is
 * checked, and the comparison, number or flag gives the target. Matches clamps the potion state,
 * then checks the chosen field, and numeric types go through Compare. GetDisplayText builds the
 * label shown to the player, preferring a hand-written text and otherwise composing one from the
 * type, comparison and value.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

[System.Serializable]
public class OrderRequirement
{
    [SerializeField] private OrderRequirementType type;
    /// <summary>
    /// AtLeast by default, so a numeric requirement reads as a minimum unless changed.
    /// </summary>
    [SerializeField] private OrderRequirementComparison comparison = OrderRequirementComparison.AtLeast;

    [Header("Numeric Value")]
    [SerializeField] private int intValue;

    [Header("Bool Value")]
    [SerializeField] private bool boolValue = true;

    [Header("Legacy Effect Value")]
    [SerializeField] private PotionEffect effectValue;

    [Header("UI")]
    [SerializeField] private string displayText = "Требование";

    public OrderRequirementType Type => type;
    public OrderRequirementComparison Comparison => comparison;
    public int IntValue => intValue;
    public bool BoolValue => boolValue;
    public PotionEffect EffectValue => effectValue;
    public string DisplayText => displayText;

    /// <summary>
    /// Types not listed in the switch return false, so they never match.
    /// </summary>
    public bool Matches(PotionState state)
    {
        state.ClampValues();

        switch (type)
        {
            case OrderRequirementType.Sanctity:
                return Compare(state.sanctity, intValue);

            case OrderRequirementType.Toxicity:
                return Compare(state.toxicity, intValue);

            case OrderRequirementType.Rarity:
                return Compare(state.rarity, intValue);

            case OrderRequirementType.Energy:
                return Compare(state.energy, intValue);

            case OrderRequirementType.NecromancerSafe:
                return state.necromancerSafe == boolValue;

            case OrderRequirementType.NotOverloaded:
                return !state.wasOverloaded;

            // Color, Power and Muddiness read the same fields as Sanctity, Rarity and Energy, so
            // each pair gives the same result in Matches.
            case OrderRequirementType.Color:
                return Compare(state.sanctity, intValue);

            case OrderRequirementType.Power:
                return Compare(state.rarity, intValue);

            case OrderRequirementType.Muddiness:
                return Compare(state.energy, intValue);

            // Only equality of the effect is checked; the comparison setting is ignored here, as
            // it is for the two bool types.
            case OrderRequirementType.Effect:
                return state.effect == effectValue;

            default:
                return false;
        }
    }

    /// <summary>
    /// Example with target 2: current 3 passes AtLeast but fails AtMost and Equal.
    /// </summary>
    private bool Compare(int current, int target)
    {
        switch (comparison)
        {
            case OrderRequirementComparison.Equal:
                return current == target;

            case OrderRequirementComparison.AtLeast:
                return current >= target;

            case OrderRequirementComparison.AtMost:
                return current <= target;

            default:
                return false;
        }
    }

    /// <summary>
    /// The inspector default text counts as unset, so only a changed, non-blank text overrides the
    /// generated label.
    /// </summary>
    public string GetDisplayText()
    {
        if (!string.IsNullOrWhiteSpace(displayText) && displayText != "Требование")
        {
            return displayText;
        }

        switch (type)
        {
            case OrderRequirementType.Sanctity:
                return GetSanctityRequirementText();

            case OrderRequirementType.Toxicity:
                return GetNumericRequirementText("ядовитость", intValue);

            case OrderRequirementType.Rarity:
                return GetRarityRequirementText();

            case OrderRequirementType.Energy:
                return GetEnergyRequirementText();

            case OrderRequirementType.NecromancerSafe:
                return boolValue ? "безвредно для некромантов" : "без некромантской метки";

            case OrderRequirementType.NotOverloaded:
                return "не перегружено";

            case OrderRequirementType.Effect:
                return $"Эффект: {effectValue}";

            // Color, Power and Muddiness land here and print their enum name with the comparison
            // sign and number.
            default:
                return GetNumericRequirementText(type.ToString(), intValue);
        }
    }

    private string GetSanctityRequirementText()
    {
        // With Equal, only the sign of the value decides the label: 5 and 1 both give "священное",
        // and 0 gives the neutral text.
        if (comparison == OrderRequirementComparison.Equal)
        {
            if (intValue > 0)
            {
                return "священное";
            }

            if (intValue < 0)
            {
                return "проклятое";
            }

            return "нейтральное";
        }

        return GetNumericRequirementText("святость", intValue);
    }

    private string GetRarityRequirementText()
    {
        // Example: value 2 with AtLeast gives "эпическое или лучше"; AtMost and any unknown
        // comparison take the final branch.
        string rarityName = GetRarityName(intValue);

        if (comparison == OrderRequirementComparison.AtLeast)
        {
            return $"{rarityName} или лучше";
        }

        if (comparison == OrderRequirementComparison.Equal)
        {
            return rarityName;
        }

        return $"не выше: {rarityName}";
    }

    private string GetEnergyRequirementText()
    {
        if (comparison == OrderRequirementComparison.Equal)
        {
            if (intValue > 0)
            {
                return "бодрящее";
            }

            if (intValue < 0)
            {
                return "сонное";
            }

            return "нейтральное по энергии";
        }

        return GetNumericRequirementText("энергия", intValue);
    }

    /// <summary>
    /// Example: label "энергия", AtMost and value -1 give "энергия ≤ -1"; an unknown comparison
    /// prints a question mark.
    /// </summary>
    private string GetNumericRequirementText(string label, int value)
    {
        string comparisonText = comparison switch
        {
            OrderRequirementComparison.Equal => "=",
            OrderRequirementComparison.AtLeast => "≥",
            OrderRequirementComparison.AtMost => "≤",
            _ => "?"
        };

        return $"{label} {comparisonText} {value}";
    }

    /// <summary>
    /// Values outside 1 to 3, including 0 and negatives, are named "обычное".
    /// </summary>
    private string GetRarityName(int value)
    {
        return value switch
        {
            1 => "редкое",
            2 => "эпическое",
            3 => "легендарное",
            _ => "обычное"
        };
    }
}

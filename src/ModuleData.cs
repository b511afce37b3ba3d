/*
 * Asset describing one kind of module: a title, a price, a category and an effect type that
 * decides which other fields matter. State effects are carried out by Apply, and direction effects
 * are returned by GetSteeringAction. ChangesPotionState and ChoosesDirection tell callers which
 * group an effect belongs to, so they know which method to call. Special is in neither group:
 * Apply leaves the state alone and steering gives Keep. GetShortEffectText builds the one-line UI
 * description from the same fields.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

[CreateAssetMenu(
    menuName = "Hex & Caps/Modules/Module Data",
    fileName = "ModuleData_New"
)]
public class ModuleData : ScriptableObject
{
    [Header("Identity")]
    [SerializeField] private string title = "Насадка";
    [SerializeField, Min(0f)] private int price = 3;
    [SerializeField] private ModuleCategory category = ModuleCategory.Taste;

    [Header("Effect")]
    [SerializeField] private ModuleEffectType effectType = ModuleEffectType.ModifyPotionState;

    [Tooltip("AddToxicity: how much toxicity one hit adds.")]
    [SerializeField, Min(0f)] private int amount = 1;

    [Tooltip("SortByRarityThreshold: rarity at or above this goes to the sorted side.")]
    [SerializeField, Range(0, 3)] private int threshold = 1;

    [Header("Modify Potion State")]
    [SerializeField] private int sanctityDelta;
    [SerializeField] private int toxicityDelta;
    [SerializeField] private int rarityDelta;
    [SerializeField] private int energyDelta;

    [Header("Direction")]
    [SerializeField] private CapSteeringAction forcedDirection = CapSteeringAction.SteerLeft;
    [Tooltip("FilterDirection: a matching potion keeps its way, any other bounces up.")]
    [SerializeField] private OrderRequirement filterRequirement = new OrderRequirement();

    public string Title => title;
    public int Price => price;

    /// <summary>
    /// These nine types are exactly the cases Apply handles, so a new state effect belongs in both
    /// switches.
    /// </summary>
    public bool ChangesPotionState()
    {
        switch (effectType)
        {
            case ModuleEffectType.ModifyPotionState:
            case ModuleEffectType.Sanctify:
            case ModuleEffectType.Curse:
            case ModuleEffectType.AddToxicity:
            case ModuleEffectType.Purify:
            case ModuleEffectType.IncreaseRarityLoop:
            case ModuleEffectType.ToggleNecromancerSafe:
            case ModuleEffectType.Energize:
            case ModuleEffectType.Sedate:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// These six types are exactly the cases GetSteeringAction handles before its default.
    /// </summary>
    public bool ChoosesDirection()
    {
        switch (effectType)
        {
            case ModuleEffectType.ForceDirection:
            case ModuleEffectType.FilterDirection:
            case ModuleEffectType.SortBySanctity:
            case ModuleEffectType.SortByToxicity:
            case ModuleEffectType.SortByRarityThreshold:
            case ModuleEffectType.SortByEnergy:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Applies this module's state effect through PotionState's own methods.
    /// </summary>
    public void Apply(ref PotionState state)
    {
        // Direction effects and Special have no case here, so the state passes through unchanged.
        switch (effectType)
        {
            case ModuleEffectType.ModifyPotionState:
                state.sanctity += sanctityDelta;
                state.toxicity += toxicityDelta;
                state.rarity += rarityDelta;
                state.energy += energyDelta;
                state.ClampValues();
                break;

            case ModuleEffectType.Sanctify:
                state.Sanctify();
                break;

            case ModuleEffectType.Curse:
                state.Curse();
                break;

            case ModuleEffectType.AddToxicity:
                state.AddToxicity(amount);
                break;

            case ModuleEffectType.Purify:
                state.Purify();
                break;

            case ModuleEffectType.IncreaseRarityLoop:
                state.IncreaseRarityLoop();
                break;

            case ModuleEffectType.ToggleNecromancerSafe:
                state.ToggleNecromancerSafe();
                break;

            case ModuleEffectType.Energize:
                state.Energize();
                break;

            case ModuleEffectType.Sedate:
                state.Sedate();
                break;
        }
    }

    /// <summary>
    /// Sorters send the high or positive value right, the negative value left, and keep the
    /// neutral value on its way.
    /// </summary>
    public CapSteeringAction GetSteeringAction(PotionState state)
    {
        switch (effectType)
        {
            case ModuleEffectType.ForceDirection:
                return forcedDirection;

            case ModuleEffectType.FilterDirection:
                // A matching potion keeps its heading; a mismatch bounces it up.
                return filterRequirement != null && filterRequirement.Matches(state)
                    ? CapSteeringAction.Keep
                    : CapSteeringAction.BounceUp;

            case ModuleEffectType.SortBySanctity:
                return BySign(state.sanctity);

            case ModuleEffectType.SortByToxicity:
                return BySign(state.toxicity);

            case ModuleEffectType.SortByRarityThreshold:
                // Unlike the sign-based sorters, this one never sends left. With threshold 1,
                // rarity 0 gives Keep and rarity 1 or 2 gives SteerRight.
                return state.rarity >= threshold ? CapSteeringAction.SteerRight : CapSteeringAction.Keep;

            case ModuleEffectType.SortByEnergy:
                return BySign(state.energy);

            default:
                return CapSteeringAction.Keep;
        }
    }

    /// <summary>
    /// For example, 2 gives SteerRight, -1 gives SteerLeft and 0 gives Keep.
    /// </summary>
    private static CapSteeringAction BySign(int value)
    {
        if (value > 0) return CapSteeringAction.SteerRight;
        if (value < 0) return CapSteeringAction.SteerLeft;
        return CapSteeringAction.Keep;
    }

    public string GetShortEffectText()
    {
        switch (effectType)
        {
            case ModuleEffectType.ModifyPotionState:
                return BuildDeltaText();
            case ModuleEffectType.ForceDirection:
                return "Направление: " + GetDirectionText(forcedDirection);
            case ModuleEffectType.FilterDirection:
                return filterRequirement != null ? $"Фильтр: {filterRequirement.DisplayText}" : "Фильтр";
            case ModuleEffectType.Special:
                return "Особая насадка";
            case ModuleEffectType.Sanctify:
                return "+Святость";
            case ModuleEffectType.Curse:
                return "+Проклятие";
            case ModuleEffectType.SortBySanctity:
                return "Сортировка: святое → вправо, проклятое → влево";
            case ModuleEffectType.AddToxicity:
                return $"+Яд {amount}";
            case ModuleEffectType.Purify:
                return "Очистка от яда";
            case ModuleEffectType.SortByToxicity:
                return "Сортировка: ядовитое → вправо";
            case ModuleEffectType.IncreaseRarityLoop:
                return "+Редкость (по кругу)";
            case ModuleEffectType.SortByRarityThreshold:
                return $"Сортировка: редкость {threshold}+ → вправо";
            case ModuleEffectType.ToggleNecromancerSafe:
                return "Для некромантов: переключить";
            case ModuleEffectType.Energize:
                return "+Бодрость";
            case ModuleEffectType.Sedate:
                return "+Сонливость";
            case ModuleEffectType.SortByEnergy:
                return "Сортировка: бодрое → вправо, сонное → влево";
            default:
                // Any effect value without its own case shows the module title.
                return title;
        }
    }

    private string BuildDeltaText()
    {
        string text = string.Empty;
        text += DeltaPart("Святость", sanctityDelta);
        text += DeltaPart("Яд", toxicityDelta);
        text += DeltaPart("Редкость", rarityDelta);
        text += DeltaPart("Энергия", energyDelta);
        // Each nonzero delta contributes "label value " with a trailing space, which TrimEnd
        // removes. For example, sanctity 2 and toxicity -1 give "Святость +2 Яд -1", and all zeros
        // give "Без эффекта".
        return string.IsNullOrEmpty(text) ? "Без эффекта" : text.TrimEnd();
    }

    private static string DeltaPart(string label, int delta)
    {
        // The format "+0;-0" writes a sign for both positive and negative values; zero never
        // reaches it because it returns empty first.
        return delta == 0 ? string.Empty : $"{label} {delta:+0;-0} ";
    }

    private static string GetDirectionText(CapSteeringAction action)
    {
        switch (action)
        {
            case CapSteeringAction.SteerLeft:
                return "влево";
            case CapSteeringAction.SteerRight:
                return "вправо";
            case CapSteeringAction.BounceUp:
                return "отскок вверх";
            default:
                return "прямо";
        }
    }
}

namespace IxlaRen.HexagonalCapFactory
{
    public enum ModuleCategory
    {
        Taste,
        Direction,
        Filter,
        Magic,
        Special
    }

    /// <summary>
    /// Values are grouped by tens. A new effect takes a free number in its group, because Unity
    /// stores enum fields by value.
    /// </summary>
    public enum ModuleEffectType
    {
        ModifyPotionState = 0,

        // Direction modules
        ForceDirection = 1,
        FilterDirection = 2,
        Special = 3,

        // Magic
        Sanctify = 10,
        Curse = 11,

        // Special: Sacred/Cursed separator
        SortBySanctity = 12,

        // Taste
        AddToxicity = 20,
        Purify = 21,

        // Special: Toxicity lane
        SortByToxicity = 22,

        // Special loop
        IncreaseRarityLoop = 30,
        SortByRarityThreshold = 31,

        // Special toggle
        ToggleNecromancerSafe = 40,

        // Modifiers
        Energize = 50,
        Sedate = 51,

        // Special: Energy lane
        SortByEnergy = 52
    }
}

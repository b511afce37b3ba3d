using IxlaRen.HexagonalCapFactory;
using UnityEngine;
using Xunit;

public class PotionRulesTests
{
    [Fact]
    public void ClampValuesBoundsTraitsAndDerivesColorPowerMuddiness()
    {
        var state = new PotionState { sanctity = 5, toxicity = -2, rarity = 9, energy = -4 };
        state.ClampValues();

        Assert.Equal((1, 0, 3, -1), (state.sanctity, state.toxicity, state.rarity, state.energy));
        Assert.Equal((1, 3, 1), (state.color, state.power, state.muddiness));
    }

    [Fact]
    public void MutatorsStopAtTheirLimitsAndRarityWraps()
    {
        PotionState state = PotionState.Default;
        state.Sanctify();
        state.Sanctify();
        state.Sedate();
        state.Sedate();
        state.AddToxicity(-3);
        state.AddToxicity(5);
        state.ToggleNecromancerSafe();

        Assert.Equal(1, state.sanctity);
        Assert.Equal(-1, state.energy);
        Assert.Equal(3, state.toxicity);
        Assert.True(state.necromancerSafe);

        state.Purify();
        Assert.Equal(0, state.toxicity);

        for (int i = 0; i < 4; i++) state.IncreaseRarityLoop();
        Assert.Equal(0, state.rarity);
    }

    private static OrderRequirement Requirement(OrderRequirementType type, OrderRequirementComparison comparison, int value, bool boolValue = true)
        => new OrderRequirement().Set("type", type).Set("comparison", comparison).Set("intValue", value).Set("boolValue", boolValue);

    [Fact]
    public void OrderRequirementComparesByItsComparison()
    {
        var state = new PotionState { toxicity = 2 };

        Assert.True(Requirement(OrderRequirementType.Toxicity, OrderRequirementComparison.Equal, 2).Matches(state));
        Assert.False(Requirement(OrderRequirementType.Toxicity, OrderRequirementComparison.Equal, 1).Matches(state));
        Assert.True(Requirement(OrderRequirementType.Toxicity, OrderRequirementComparison.AtLeast, 1).Matches(state));
        Assert.False(Requirement(OrderRequirementType.Toxicity, OrderRequirementComparison.AtMost, 1).Matches(state));
    }

    [Fact]
    public void OrderRequirementChecksFlagsAndClampsFirst()
    {
        var overloaded = new PotionState { wasOverloaded = true, necromancerSafe = true, rarity = 7 };

        Assert.False(Requirement(OrderRequirementType.NotOverloaded, OrderRequirementComparison.AtLeast, 0).Matches(overloaded));
        Assert.True(Requirement(OrderRequirementType.NecromancerSafe, OrderRequirementComparison.AtLeast, 0, true).Matches(overloaded));
        Assert.False(Requirement(OrderRequirementType.NecromancerSafe, OrderRequirementComparison.AtLeast, 0, false).Matches(overloaded));
        Assert.True(Requirement(OrderRequirementType.Rarity, OrderRequirementComparison.Equal, 3).Matches(overloaded));
    }

    [Fact]
    public void CapDataStartingStateTakesLegacyToxicityAndClamps()
    {
        CapData data = ScriptableObject.CreateInstance<CapData>()
            .Set("startToxicity", 1).Set("legacyStartToxicity", 2).Set("startSanctity", 4);

        PotionState state = data.CreateStartingPotionState();

        Assert.Equal(2, state.toxicity);
        Assert.Equal(1, state.sanctity);
        Assert.Equal(1, state.color);
    }

    [Fact]
    public void CapInstanceRemembersTraitsAndShowsHighestTierAndOldestStories()
    {
        CapData data = ScriptableObject.CreateInstance<CapData>().Set("startRarity", 1);
        var cap = new CapInstance(data);
        cap.RecordPotionStateMemory(new PotionState { toxicity = 3, sanctity = -1 });
        for (int i = 1; i <= 5; i++) cap.AddServingHistory("история " + i);

        string text = cap.GetHistoryText(2);

        Assert.True(cap.hasBeenRare && cap.hasBeenCursed && cap.hasBeenToxicAny);
        Assert.Contains("бывала смертельно ядовитой", text);
        Assert.DoesNotContain("бывала сильно ядовитой", text);
        Assert.Contains("бывала редкой", text);
        Assert.Contains("- история 2", text);
        Assert.DoesNotContain("- история 3", text);
        Assert.Contains("...и ещё 3", text);
        Assert.Equal("Обычная крышка (ровная, историй: 5)", cap.ToString());
    }
}

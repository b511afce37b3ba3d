using IxlaRen.HexagonalCapFactory;
using UnityEngine;
using Xunit;

/// <summary>
/// Each module effect, set on a trigger node by the player's hand and run through CapSimulator on a
/// small board: Entry, one Trigger, and four exits for the default, left, right and up edges.
/// </summary>
public class ModuleEffectTests
{
    private readonly CapTrackBoard board;
    private readonly CapTrackNode trigger;
    private readonly PlayerInteractor interactor;

    public ModuleEffectTests()
    {
        Scene.BeginLoad();
        var boardObject = new GameObject("Board");
        board = boardObject.AddComponent<CapTrackBoard>();
        CapTrackNode entry = Node("Entry", CapTrackNodeType.Entry, 0);
        trigger = Node("Trigger", CapTrackNodeType.Trigger, 0);
        CapTrackNode[] exits = { Node("Exit0", CapTrackNodeType.Exit, 0), Node("Exit1", CapTrackNodeType.Exit, 1),
            Node("Exit2", CapTrackNodeType.Exit, 2), Node("Exit3", CapTrackNodeType.Exit, 3) };
        entry.SetFallbackRouteEdges(Edge(entry, trigger), null, null, null, null, null);
        trigger.SetFallbackRouteEdges(Edge(trigger, exits[0]), Edge(trigger, exits[1]), Edge(trigger, exits[2]), Edge(trigger, exits[3]), null, null);

        var player = new GameObject("Player");
        player.AddComponent<PlayerHand>();
        interactor = player.AddComponent<PlayerInteractor>();
        Scene.EndLoad();
    }

    private CapTrackNode Node(string name, CapTrackNodeType type, int exitIndex)
    {
        var go = new GameObject(name);
        go.transform.SetParent(board.transform);
        return go.AddComponent<CapTrackNode>().Set("nodeType", type).Set("exitIndex", exitIndex);
    }

    private CapTrackEdge Edge(CapTrackNode from, CapTrackNode to)
    {
        var go = new GameObject(from.name + "_" + to.name);
        go.transform.SetParent(board.transform);
        CapTrackEdge edge = go.AddComponent<CapTrackEdge>();
        edge.Initialize(from, to);
        return edge;
    }

    private CapRunResult Run(ModuleData data, PotionState start)
    {
        interactor.Hand.TryAddModule(new ModuleInstance(data));
        Assert.True(trigger.CanSecondaryInteract(interactor));
        trigger.SecondaryInteract(interactor);
        var cap = new CapInstance("Тестовая") { storedState = start };
        return CapSimulator.Simulate(cap, board);
    }

    private static ModuleData Module(ModuleEffectType type) =>
        ScriptableObject.CreateInstance<ModuleData>().Set("effectType", type).Set("title", type.ToString());

    [Theory]
    [InlineData(ModuleEffectType.Sanctify, 1, 1, 0, 0, false)]
    [InlineData(ModuleEffectType.Curse, -1, 1, 0, 0, false)]
    [InlineData(ModuleEffectType.AddToxicity, 0, 2, 0, 0, false)]
    [InlineData(ModuleEffectType.Purify, 0, 0, 0, 0, false)]
    [InlineData(ModuleEffectType.IncreaseRarityLoop, 0, 1, 1, 0, false)]
    [InlineData(ModuleEffectType.ToggleNecromancerSafe, 0, 1, 0, 0, true)]
    [InlineData(ModuleEffectType.Energize, 0, 1, 0, 1, false)]
    [InlineData(ModuleEffectType.Sedate, 0, 1, 0, -1, false)]
    public void StateModulesChangeThePotionAndKeepTheDefaultWay(ModuleEffectType type, int sanctity, int toxicity, int rarity, int energy, bool safe)
    {
        CapRunResult result = Run(Module(type).Set("amount", 1), new PotionState { toxicity = 1 });

        PotionState s = result.finalPotionState;
        Assert.Equal((sanctity, toxicity, rarity, energy, safe), (s.sanctity, s.toxicity, s.rarity, s.energy, s.necromancerSafe));
        Assert.Equal(0, result.exitIndex);
        Assert.True(result.routeSteps[1].moduleActivated);
    }

    [Fact]
    public void ModifyPotionStateAddsItsDeltasAndClamps()
    {
        ModuleData data = Module(ModuleEffectType.ModifyPotionState).Set("sanctityDelta", 3).Set("rarityDelta", 2).Set("energyDelta", -1);

        PotionState s = Run(data, PotionState.Default).finalPotionState;

        Assert.Equal((1, 2, -1, 1), (s.sanctity, s.rarity, s.energy, s.muddiness));
        Assert.Equal("Святость +3 Редкость +2 Энергия -1", data.GetShortEffectText());
    }

    [Theory]
    [InlineData(CapSteeringAction.SteerLeft, 1)]
    [InlineData(CapSteeringAction.SteerRight, 2)]
    [InlineData(CapSteeringAction.BounceUp, 3)]
    public void ForceDirectionSteersTheCap(CapSteeringAction action, int exit)
    {
        CapRunResult result = Run(Module(ModuleEffectType.ForceDirection).Set("forcedDirection", action), PotionState.Default);

        Assert.Equal(exit, result.exitIndex);
        Assert.Equal(action, result.routeSteps[1].steeringActionAtStep);
    }

    [Fact]
    public void FilterKeepsAMatchingPotionAndBouncesTheRest()
    {
        var sacredOnly = new OrderRequirement().Set("type", OrderRequirementType.Sanctity).Set("intValue", 1);
        ModuleData filter = Module(ModuleEffectType.FilterDirection).Set("filterRequirement", sacredOnly);

        Assert.Equal(0, Run(filter, new PotionState { sanctity = 1 }).exitIndex);
        trigger.Interact(interactor);
        interactor.Hand.ClearModule();
        Assert.Equal(3, Run(filter, PotionState.Default).exitIndex);
    }

    [Theory]
    [InlineData(ModuleEffectType.SortBySanctity, 1, 0, 0, 2)]
    [InlineData(ModuleEffectType.SortBySanctity, -1, 0, 0, 1)]
    [InlineData(ModuleEffectType.SortBySanctity, 0, 0, 0, 0)]
    [InlineData(ModuleEffectType.SortByToxicity, 0, 2, 0, 2)]
    [InlineData(ModuleEffectType.SortByEnergy, 0, 0, -1, 1)]
    [InlineData(ModuleEffectType.SortByRarityThreshold, 0, 0, 0, 0)]
    public void SortersSendHighRightNegativeLeftAndNeutralOn(ModuleEffectType type, int sanctity, int toxicity, int energy, int exit)
    {
        var start = new PotionState { sanctity = sanctity, toxicity = toxicity, energy = energy };

        Assert.Equal(exit, Run(Module(type), start).exitIndex);
    }

    [Fact]
    public void SpecialModuleOnlyCountsAUse()
    {
        ModuleData special = Module(ModuleEffectType.Special);
        Assert.False(special.ChangesPotionState() || special.ChoosesDirection());

        CapRunResult result = Run(special, new PotionState { rarity = 2 });

        Assert.Equal(2, result.finalPotionState.rarity);
        Assert.Equal(1, trigger.PlacedModule.timesUsed);
    }
}

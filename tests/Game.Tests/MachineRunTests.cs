using System.IO;
using System.Linq;
using IxlaRen.HexagonalCapFactory;
using UnityEngine;
using UnityPlayer;
using Xunit;

/// <summary>The machine run through the player's scene: lever, board, bottles and results.</summary>
public class MachineRunTests : PlayerSceneTest
{
    public MachineRunTests() : base(7) { }

    private string Prompt(string target)
    {
        Do("look " + target);
        return Text("PromptText");
    }

    private void LoadCaps(int count)
    {
        for (int i = 0; i < count; i++) Do("look CapInventoryBox", "press e", "look CapLoader", "rmb");
    }

    [Fact]
    public void LeverRunsLoadedCapsThroughTheModuleIntoBottlesAndResults()
    {
        W.Hand.TryAddModule(new ModuleInstance(W.Modules["Sanctify"]));
        Do("look Node_Top_0_0", "rmb");
        LoadCaps(2);

        Do("look MachineLever", "press e");
        Assert.Equal(DayPhase.MachineRunning, W.Day.CurrentPhase);
        for (int i = 0; i < 600 && W.Day.CurrentPhase != DayPhase.ReadyToOpen; i++) Scene.Tick();

        Assert.Equal(DayPhase.ReadyToOpen, W.Day.CurrentPhase);
        var slots = Object.FindObjectsByType<PotionRailSlot>(FindObjectsSortMode.None).Where(s => s.Bottle != null).ToList();
        Assert.Equal(2, slots.Count);
        Assert.All(slots, s => Assert.Equal(1, s.Bottle.potionState.sanctity));
        string results = Text("MachineResultText");
        Assert.Contains("1. Обычная крышка", results);
        Assert.Contains("2. Обычная крышка", results);
        Assert.Equal(0, W.Loader.Count);
    }

    [Fact]
    public void BottlesBeyondAFullRailWaitInTheBottlingQueue()
    {
        LoadCaps(5);
        Do("look MachineLever", "press e", "wait 15");

        Assert.Equal(3, W.Rail.GetComponentsInChildren<PotionRailSlot>().Count(s => s.HasBottle));
        Assert.Equal(2, Object.FindFirstObjectByType<BottlingQueue>().Count);
    }

    [Fact]
    public void LeverRefusesWithTheDayManagersReasons()
    {
        Assert.Equal("Загрузчик пуст.", Prompt("MachineLever"));

        LoadCaps(1);
        Do("look CapInventoryBox", "press e");
        Assert.Equal("Сначала освободи руки.", Prompt("MachineLever"));

        Do("look CapInventoryBox", "rmb", "look MachineLever", "press e");
        Scene.Run(10f);
        W.Loader.TryAddCap(W.Inventory.CreateDefaultCap());
        Assert.Equal("Машину можно запускать только утром.", Prompt("MachineLever"));
        Assert.False(W.Loader.HasCaps && W.Day.CanStartMachine(W.Loader, out _));
    }

    [Fact]
    public void ShopLeverSaysTheMachineIsStillRunning()
    {
        LoadCaps(1);
        Do("look MachineLever", "press e");

        Assert.Equal("Машина ещё работает.", Prompt("ShopLever"));
    }

    [Fact]
    public void OverloadBendsACapWhoseDurabilityRunsOut()
    {
        var cap = new CapInstance("Хрупкая") { baseDurability = 2 };

        CapRunResult result = CapSimulator.Simulate(cap, W.Board);

        Assert.True(result.wasOverloaded);
        Assert.True(result.finalPotionState.wasOverloaded);
        Assert.True(cap.isBent);
        Assert.Contains(result.routeSteps, s => s.capBentThisStep);
    }

    [Theory]
    [InlineData(CapSteeringAction.SteerLeft, "Node_Bottom-right_3_1", "Node_Bottom-left_1_1")]
    [InlineData(CapSteeringAction.SteerRight, "Node_Bottom-left_3_2", "Node_Bottom-right_1_0")]
    public void SideRoutesTurnAtBottomNodesOnBothChains(CapSteeringAction direction, string from, string expected)
    {
        CapTrackEdge[] edges = W.Board.GetComponentsInChildren<CapTrackEdge>();
        CapTrackEdge incoming = edges.Single(e => e.FromNode.name == from && e.ToNode.name == "Node_Bottom_2_1");

        CapTrackEdge next = incoming.ToNode.ChooseNextEdge(incoming, direction);

        Assert.Equal(expected, next?.ToNode.name);
    }

    [Fact]
    public void RoutesRebuiltInPlayRunThroughTheNewEdges()
    {
        Do("menu CapTrackBoard Build Side Routes", "wait 0.1");
        CapTrackEdge incoming = W.Board.GetComponentsInChildren<CapTrackEdge>()
            .First(e => e.name.StartsWith("AUTO_SIDE_") && e.FromNode.name == "Node_Bottom-right_3_1" && e.ToNode.name == "Node_Bottom_2_1");
        Assert.Equal("Node_Bottom-left_1_1", incoming.ToNode.ChooseNextEdge(incoming, CapSteeringAction.SteerLeft)?.ToNode.name);

        Do("menu CapTrackBoard Build Galton Channel Routes", "wait 0.1");
        Assert.Equal(HexExitReason.ExitedMachine, CapSimulator.Simulate(new CapInstance("Обычная крышка"), W.Board).exitReason);
    }
}

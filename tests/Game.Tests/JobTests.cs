using System.IO;
using System.Linq;
using IxlaRen.HexagonalCapFactory;
using TMPro;
using UnityEngine;
using UnityPlayer;
using Xunit;

/// <summary>One short test a job, driven through the player's scene as a player does.</summary>
public class JobTests
{
    private readonly Player player = new Player(3, TextWriter.Null);
    private Workshop W => player.Workshop;

    private void Do(params string[] commands)
    {
        foreach (string command in commands) player.Run(command);
    }

    private static string Text(string name) => GameObject.Find(name)?.GetComponent<TMP_Text>().text ?? "";

    [Fact]
    public void AimedBoxShowsItsPromptAndEGivesACap()
    {
        Do("look CapInventoryBox");
        Assert.Equal("E — взять крышку\nВ ящике: 14", Text("PromptText"));

        Do("press e");

        Assert.True(W.Hand.HasCaps);
        Assert.Equal(13, W.Inventory.Count);
        Assert.Contains("В ящике: 13", Text("PromptText"));
        Assert.Contains("RMB — вернуть", Text("PromptText"));
    }

    [Fact]
    public void BoughtModuleLiesOnTheTrayAndGoesIntoTheHand()
    {
        Do("look ShopSlot0", "press e", "wait 1", "look ModulePickup", "press e");

        Assert.True(W.Hand.HasModule);
        Assert.Null(GameObject.Find("ModulePickup_" + W.Hand.HeldModule.displayName));
        Assert.True(W.Currency.Coins < 10);
    }

    [Fact]
    public void PurchaseIsRefusedWhenCoinsAreShort()
    {
        W.Currency.Spend(W.Currency.Coins);

        Do("look ShopSlot0");
        Assert.Contains("Не хватает монет: 0/", Text("PromptText"));
        Do("press e");

        Assert.Equal(0, W.Currency.Coins);
        Assert.Empty(Object.FindObjectsByType<PhysicalModuleObject>(FindObjectsSortMode.None));
        Assert.False(W.Currency.Spend(1));
        Assert.True(W.Currency.CanAfford(0));
    }
}

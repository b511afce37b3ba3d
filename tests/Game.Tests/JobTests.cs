/*
 * Drives the game end to end: each test feeds scripted input commands such as look, press, rmb,
 * hold and wait to Do, then checks world state through W, on-screen text through Text, and scene
 * objects found by name or type. xUnit makes a new instance per test, so the base constructor runs
 * before every test. Static recorders such as AudioSource.Played and Debug.Lines are cleared by
 * the tests that need a clean record. Several tests call RunMachine first, so the later shop and
 * customer steps depend on bottles brewed during that setup.
 */
using System.IO;
using System.Linq;
using IxlaRen.HexagonalCapFactory;
using UnityEngine;
using UnityPlayer;
using Xunit;

/// <summary>One short test a job, driven through the player's scene as a player does.</summary>
public class JobTests : PlayerSceneTest
{
    /// <summary>
    /// The exact figures asserted below, such as 14 boxed caps and 2 planned orders, hold for the
    /// value 1 passed to the base; EnergyForecastTests passes 3 and expects an energy order
    /// instead.
    /// </summary>
    public JobTests() : base(1) { }

    [Fact]
    public void AimedBoxShowsItsPromptAndEGivesACap()
    {
        Do("look CapInventoryBox");
        // The prompt shows the key and the box count, and 14 matches the starting inventory
        // checked in the day-one test.
        Assert.Equal("E — взять крышку\nВ ящике: 14", Text("PromptText"));

        Do("press e");

        // Taking one cap moves it into the hand, so the count drops from 14 to 13 and the prompt
        // adds a hint for returning the cap with the right mouse button.
        Assert.True(W.Hand.HasCaps);
        Assert.Equal(13, W.Inventory.Count);
        Assert.Contains("В ящике: 13", Text("PromptText"));
        Assert.Contains("RMB — вернуть", Text("PromptText"));
    }

    [Fact]
    public void BoughtModuleLiesOnTheTrayAndGoesIntoTheHand()
    {
        // The purchase spawns a module pickup after a wait of 1, and picking it up must remove the
        // pickup object named after the module.
        Do("look ShopSlot0", "press e", "wait 1", "look ModulePickup", "press e");

        Assert.True(W.Hand.HasModule);
        Assert.Null(GameObject.Find("ModulePickup_" + W.Hand.HeldModule.displayName));
        // Checks only that some coins were spent, without fixing the price.
        Assert.True(W.Currency.Coins < 10);
    }

    [Fact]
    public void PurchaseIsRefusedWhenCoinsAreShort()
    {
        // Spending the whole balance leaves exactly 0 coins, so the prompt reports 0 over the
        // price and pressing E must change nothing.
        W.Currency.Spend(W.Currency.Coins);

        Do("look ShopSlot0");
        Assert.Contains("Не хватает монет: 0/", Text("PromptText"));
        Do("press e");

        Assert.Equal(0, W.Currency.Coins);
        // A refused purchase spawns no module object, Spend(1) fails with nothing left, and
        // CanAfford(0) still holds at zero.
        Assert.Empty(Object.FindObjectsByType<PhysicalModuleObject>(FindObjectsSortMode.None));
        Assert.False(W.Currency.Spend(1));
        Assert.True(W.Currency.CanAfford(0));
    }

    /// <summary>
    /// Brews with one AddToxicity module placed on Node_Top_0_0 and the given number of caps, each
    /// taken from the box and loaded with rmb, then pulls the lever and waits 10; callers rely on
    /// the bottles it leaves on the rail.
    /// </summary>
    private void RunMachine(int caps)
    {
        W.Hand.TryAddModule(new ModuleInstance(W.Modules["AddToxicity"]));
        Do("look Node_Top_0_0", "rmb");
        for (int i = 0; i < caps; i++) Do("look CapInventoryBox", "press e", "look CapLoader", "rmb");
        Do("look MachineLever", "press e", "wait 10");
    }

    /// <summary>
    /// First throws if no customer name contains the text, so call this only after the shop has
    /// opened and customers exist.
    /// </summary>
    private CustomerInteractable Customer(string name)
        => Object.FindObjectsByType<CustomerInteractable>(FindObjectsSortMode.None).First(c => c.name.Contains(name));

    [Fact]
    public void StartsOnDayOneWithCapsMusicAndTheFirstTutorialStep()
    {
        Assert.Equal((1, DayPhase.MorningPrep), (W.Day.DayNumber, W.Day.CurrentPhase));
        Assert.Equal(14, W.Inventory.Count);
        Assert.Equal("1/16", Text("TutorialProgress"));
        // The null check keeps the predicate from failing on a null entry in the played list.
        Assert.Contains(AudioSource.Played, c => c != null && c.name == "MainTheme");
    }

    [Fact]
    public void WalkingMovesThePlayerWithStepsAndEscFreesTheCursor()
    {
        Vector3 start = W.Player.transform.position;
        // Clearing first means any footstep found below came from this walk.
        AudioSource.Played.Clear();
        Do("hold w 1", "mouse 100 0");

        Assert.True(W.Player.transform.position.z > start.z + 2f);
        Assert.True(W.Player.transform.position.y >= -0.001f);
        Assert.Contains(AudioSource.Played, c => c.name == "Footstep");
        // Moving the mouse 100 on x must end at a yaw of 8 degrees, compared to one decimal place.
        Assert.Equal(8f, W.Player.transform.eulerAngles.y, 1);

        Do("press escape");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // A left click while the cursor is free locks it again.
        Do("lmb");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void LastLoadedCapComesBackOutOfTheLoader()
    {
        Do("look CapInventoryBox", "press e", "look CapLoader", "rmb");
        Assert.Equal(1, W.Loader.Count);

        // Aimed at the loader, E takes the last loaded cap back, so the count falls from 1 to 0
        // and the hand holds caps.
        Do("press e");

        Assert.Equal(0, W.Loader.Count);
        Assert.True(W.Hand.HasCaps);
    }

    [Fact]
    public void ModulesGoOnSocketsAndNodesAndComeBackAndTheWheelCyclesThem()
    {
        W.Hand.TryAddModule(new ModuleInstance(W.Modules["Curse"]));
        W.Hand.TryAddModule(new ModuleInstance(W.Modules["Energize"]));
        // After one wheel step index 0 is active, so the first rmb puts the first-added module on
        // the socket and E there returns that same module.
        Do("wheel 1");
        Assert.Equal(0, W.Hand.ActiveModuleIndex);

        Do("look HexSocket_Top", "rmb", "look Node_Top_1_0", "rmb");
        Assert.True(W.Hand.IsEmpty);
        // A placed module gets a visual object named after its display name.
        Assert.NotNull(GameObject.Find("ModuleVisual_Проклятая руна"));

        Do("look HexSocket_Top", "press e");
        Assert.Equal("Проклятая руна", W.Hand.HeldModule.displayName);
    }

    [Fact]
    public void ShopRerollsForACoin()
    {
        Do("look ShopRerollButton", "press e");

        Assert.Equal(9, W.Currency.Coins);
    }

    [Fact]
    public void BottlesMoveBetweenRailAndStorage()
    {
        RunMachine(1);
        Do("look RailSlot0", "press e");
        Assert.True(W.Hand.HasBottle);
        // rmb while still aimed at the slot puts the bottle back.
        Do("rmb");
        Assert.True(W.Hand.IsEmpty);

        // E takes the bottle again and E at StorageSlot0 stores it, leaving no rail slot filled;
        // the final E takes it back from storage.
        Do("press e", "look StorageSlot0", "press e");
        Assert.True(W.Hand.IsEmpty);
        Assert.Equal(0, W.Rail.GetComponentsInChildren<PotionRailSlot>().Count(s => s.HasBottle));
        Do("press e");
        Assert.True(W.Hand.HasBottle);
    }

    [Fact]
    public void ShopOpeningBringsCustomersToTheSpots()
    {
        RunMachine(1);
        Do("look ShopLever", "press e", "wait 2");

        Assert.Equal(DayPhase.ShopOpen, W.Day.CurrentPhase);
        // Two customers arrive, matching the two orders planned for this scene.
        Assert.Equal(2, Object.FindObjectsByType<CustomerInteractable>(FindObjectsSortMode.None).Length);
        Assert.True(GameObject.Find("CurtainOpen").activeSelf);
    }

    [Fact]
    public void ServingAndRefusingCustomersThenClosingRefusesTheRest()
    {
        RunMachine(1);
        Do("look ShopLever", "press e", "wait 2", "look RailSlot0", "press e", "look Customer_Ведьма", "press e");
        Assert.Equal("Ведьма Марта", Text("DialogueSpeaker"));
        Assert.Contains("Крепкий яд", Text("DialogueBody"));

        Do("press digit1");
        // Option 1 serves the witch and raises coins to 15; after the second customer answers,
        // none may still be interactable.
        Assert.Equal(15, W.Currency.Coins);
        Do("look Customer_Отец", "press e", "press digit1");
        Assert.DoesNotContain(Object.FindObjectsByType<CustomerInteractable>(FindObjectsSortMode.None), c => c.CanInteract(W.Interactor));

        // Pulling the shop lever again closes the shop and moves the day to DayWrapUp.
        Do("look ShopLever", "press e");
        Assert.Equal(DayPhase.DayWrapUp, W.Day.CurrentPhase);
    }

    [Fact]
    public void CustomerDialogueOpenedOverAnotherStillServes()
    {
        RunMachine(1);
        Do("look ShopLever", "press e", "wait 2", "look RailSlot0", "press e", "look Wholesaler", "press e");

        // The customer dialogue is opened directly while the wholesaler dialogue is up, and option
        // 1 must still serve and pay out 15.
        Object.FindFirstObjectByType<SimpleDialogueManager>().OpenCustomerDialogue(Customer("Ведьма"), W.Interactor);
        Do("press digit1");

        Assert.Equal(15, W.Currency.Coins);
    }

    [Fact]
    public void ClosingTheShopRefusesTheUnservedAndTheWholesalerBuysTheRail()
    {
        RunMachine(2);
        // The final E, still aimed at the lever, closes the shop at once, so both unserved
        // customers are refused and removed.
        Do("look ShopLever", "press e", "wait 2", "press e");
        Assert.Equal(DayPhase.DayWrapUp, W.Day.CurrentPhase);
        Assert.Empty(Object.FindObjectsByType<CustomerInteractable>(FindObjectsSortMode.None));

        Do("look Wholesaler", "press e", "press digit1");

        // Selling the rail bottles to the wholesaler ends at 12 coins with every rail slot empty.
        Assert.Equal(12, W.Currency.Coins);
        Assert.Equal(0, W.Rail.GetComponentsInChildren<PotionRailSlot>().Count(s => s.HasBottle));
    }

    [Fact]
    public void NextDayBringsNewCapsAndTheServedCustomersCapBack()
    {
        RunMachine(1);
        Do("look ShopLever", "press e", "wait 2", "look RailSlot0", "press e", "look Customer_Ведьма", "press e", "press digit1",
            "look ShopLever", "press e", "look NextDayLever", "press e", "wait 2");
        Assert.Equal((2, DayPhase.MorningPrep), (W.Day.DayNumber, W.Day.CurrentPhase));
        // Day 2 opens in MorningPrep with 19 caps in the inventory.
        Assert.Equal(19, W.Inventory.Count);

        Do("look CapPickup", "press e");

        // The returned cap comes back bent, and picking it up removes its physical object.
        Assert.True(W.Hand.GetActiveCap().isBent);
        Assert.Empty(Object.FindObjectsByType<PhysicalCapObject>(FindObjectsSortMode.None));
    }

    [Fact]
    public void EachUpgradeIsBoughtUpToItsLimit()
    {
        // The coins pay for every level, and three presses per upgrade try to buy past each limit.
        W.Currency.AddCoins(100);
        foreach (UpgradeType type in System.Enum.GetValues(typeof(UpgradeType)))
            Do("look Upgrade_" + type, "press e", "press e", "press e");

        Assert.All(Object.FindObjectsByType<UpgradeShopItem>(FindObjectsSortMode.None), u => Assert.True(u.CurrentLevel >= 1));
        // CapsPerDay reads 8 afterward, and the RailSlot upgrade prompt reports its maximum.
        Assert.Equal(8, W.Day.CapsPerDay);
        Do("look Upgrade_RailSlot");
        Assert.Contains("Максимум", Text("PromptText"));
    }

    [Fact]
    public void ForecastBoardShowsTheDaysOrdersAndCompletesItsTutorialStep()
    {
        // Enter advances the tutorial first, so opening the board completes its step and moves on
        // to PrepareModules.
        Do("press enter", "look DemandForecastBoard", "press e");

        Assert.Equal("Запланировано заказов: 2", Text("ForecastSubtitle"));
        Assert.Equal("2", Text("ForecastTotalOrdersCount"));
        Assert.Equal(TutorialStepId.PrepareModules, TutorialManager.Instance.CurrentStepId);
    }

    [Fact]
    public void TutorialIsSkippedByHoldingBackspace()
    {
        Do("press enter");
        Assert.Equal("2/16", Text("TutorialProgress"));

        // Holding backspace for 1 stops the tutorial and removes its panel.
        Do("hold backspace 1");

        Assert.False(TutorialManager.Instance.IsRunning);
        Assert.Null(GameObject.Find("TutorialPanel"));
    }

    [Fact]
    public void SettingsMenuOpensOnEscAndChangesAVolume()
    {
        Do("press escape");
        Assert.True(AudioSettingsMenuUI.AnyMenuOpen);
        // The open menu hides the tutorial panel with alpha 0 instead of removing it.
        Assert.Equal(0f, GameObject.Find("TutorialPanel").GetComponent<CanvasGroup>().alpha);

        Do("set MusicVolume 0.3");
        Assert.Equal(0.3f, GameAudioManager.Instance.MusicVolume, 3);
        Do("click Сбросить");
        // The reset button must restore a volume other than 0.3.
        Assert.NotEqual(0.3f, GameAudioManager.Instance.MusicVolume);

        Do("press escape");
        Assert.False(AudioSettingsMenuUI.AnyMenuOpen);
    }

    [Fact]
    public void MusicStoppedDuringACrossfadeFallsSilent()
    {
        // Music is stopped 0.5 into a 2-second fade-in with a 1-second fade-out, and the wait of 2
        // outlasts both fades, so no music source may still play.
        GameAudioManager.PlayMusic(MusicId.ShopOpen, false, 2f);
        Do("wait 0.5");
        GameAudioManager.StopMusic(1f);
        Do("wait 2");

        Assert.DoesNotContain(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), s => s.name.StartsWith("MusicSource") && s.isPlaying);
    }

    [Fact]
    public void DropdownSampleButtonShowsBothValues()
    {
        Do("click Показать");
        // Without a selection the sample reports an error; after the dropdown is set to 2 it lists
        // the selected values.
        Assert.Equal("Error: Please make a selection", Text("DropdownResult"));

        Do("set DropdownWithPlaceholder 2", "click Показать");

        Assert.Equal("Selected values:\n1 - 2", Text("DropdownResult"));
    }

    [Fact]
    public void ContextMenuCommandsRunTheirMethods()
    {
        // menu runs a component's context-menu command by its label, and building the routes must
        // create CapTrackEdge children.
        Do("menu GaltonDownBoard Build Downward Galton Routes");
        Assert.NotEmpty(GameObject.Find("GaltonDownBoard").GetComponentsInChildren<CapTrackEdge>());

        // Clearing the log first shows that the print command itself wrote lines.
        Debug.Lines.Clear();
        Do("menu CapTrackBoard Print Missing Edge Names");
        Assert.NotEmpty(Debug.Lines);
    }
}

/// <summary>Seed 3 plans the guard's energy order on day 1.</summary>
public class EnergyForecastTests : PlayerSceneTest
{
    /// <summary>
    /// Passing 3 instead of 1 gives a day-1 plan that contains the energy order checked below.
    /// </summary>
    public EnergyForecastTests() : base(3) { }

    [Fact]
    public void ThePlannedEnergyOrderCountsInTheEnergizingRow()
    {
        // The order must be in the customer manager's day plan, and the forecast board must count
        // it once in the energizing row.
        var plan = Object.FindFirstObjectByType<CustomerManager>().DayPlan;
        Assert.Contains(plan, entry => entry.OrderVariant.OrderTitle == "Бодрящий отвар");
        Assert.Equal("1", Text("ForecastEnergizingCount"));
    }
}

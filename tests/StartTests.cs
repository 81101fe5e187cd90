/*
 * Plays the program's start by typed input and reads the screens' state as text. The slot screen
 * chooses, deletes or skips slots and then loads the logo or arcade mode. The logo leads to the
 * hub, whose pipes start sessions or save and quit, whose store sells cabinets for coins and
 * worlds for tickets, and whose rooms open by level. Tests prepare save slots and the progression
 * list before loading a scene, and then compare the state string or the files under the data path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The program's start: the slot screen, the logo, the hub and its two-player room, played by typed input.
public class StartTests : GameTest
{
    public StartTests()
    {
        // xUnit makes a new instance for each test, so these static flags are turned off before
        // every test.
        MainGameSystem.progressionScore = false;
        MainGameSystem.rewardCoins = false;
    }

    static void Load(string scene, int frames = 10)
    {
        SceneManager.LoadScene(scene);
        // The default of 10 frames lets the scene start before its state is read.
        Frames(frames);
    }

    static string State => Host.State();
    /// <summary>
    /// Slots are zero-based, so Slot(1) is shown as slot2 in the state.
    /// </summary>
    static SaveSystem.GameData Slot(int i) => SaveSystem.Instance.GetSaveDataAtIndex(i);

    // Three action games and a racing game unlocked at level 1, and one more at level 6.
    static void Games()
    {
        // Late unlocks at level 6, so at level 1 it is left out of the session lists.
        foreach (string name in new[] { "Coins", "Stars", "Gems", "Race_Cars", "Late" }) MicroGame(name);
        InputManager.Instance.progression = new List<InputManager.GameProgression>
        {
            new InputManager.GameProgression { gameName = "Coins", genre = "Action", unlockLevel = 1 },
            new InputManager.GameProgression { gameName = "Stars", genre = "Action", unlockLevel = 1 },
            new InputManager.GameProgression { gameName = "Gems", genre = "Action", unlockLevel = 1 },
            new InputManager.GameProgression { gameName = "Race_Cars", genre = "Racing", unlockLevel = 1 },
            new InputManager.GameProgression { gameName = "Late", genre = "Action", unlockLevel = 6 },
        };
    }

    [Fact]
    public void SlotSelectShowsTheSlotsAndItsPipeChoosesOneAndLoadsTheLogo()
    {
        // The level shown is unlockIndex + 1 (2 shows LV3), and 7260 = 2 × 3600 + 60 is shown as
        // 02 01.
        Slot(1).unlockIndex = 2;
        Slot(1).totalGameTimePlayed = 7260;
        Load("SlotSelect");
        Assert.Contains("slot1=LV1 00 00 slot2=LV3 02 01 slot3=LV1 00 00 arcade=00 00 x=-2", State);

        // Moving right to the second slot's pipe and pressing chooses index 1, which becomes both
        // the current and the default slot.
        Type("right", "stop", "button", "wait 60");

        Assert.Equal("Logo", Scene);
        Assert.Equal(1, SaveSystem.Instance.saveIndex);
        Assert.Equal(2, SaveSystem.Instance.GetSaveData().unlockIndex);
        Assert.Equal(1, SaveSystem.Instance.GetMainSaveData().defaultSaveIndex);
        Assert.True(File.Exists(Path.Combine(dataPath, "gamesave-retro.data")));
    }

    // A save file left empty (the program stopped while writing it): the next start offers fresh slots.
    [Fact]
    public void AnEmptySaveFileStartsWithFreshSlots()
    {
        // A zero-length file is written, and the host is restarted so the save system reads it
        // afresh.
        File.WriteAllBytes(Path.Combine(dataPath, "gamesave-retro.data"), new byte[0]);
        EngineHost.Reset();
        Host.Start(dataPath);
        Load("SlotSelect");
        Assert.Contains("slot1=LV1 00 00 slot2=LV1 00 00 slot3=LV1 00 00", State);
    }

    [Fact]
    public void TheArcadeOnlySlotsPipeLoadsArcadeMode()
    {
        Load("SlotSelect");
        // Past the three story slots (indices 0 to 2), the arcade-only pipe sets index 3.
        Type("right", "stop", "right", "stop", "right", "wait 100");

        Assert.Equal("ArcadeMode", Scene);
        Assert.Equal(3, SaveSystem.Instance.saveIndex);
        Assert.Equal(3, SaveSystem.Instance.GetMainSaveData().defaultSaveIndex);
    }

    [Fact]
    public void TheTrashCanDeletesASlotAfterYes()
    {
        Slot(0).unlockIndex = 4;
        Load("SlotSelect");
        Type("left", "stop", "right", "stop");
        Assert.EndsWith("trash", State);

        // The delete dialog starts on no; moving left selects yes before the button is pressed.
        Type("button", "wait 10");
        Assert.EndsWith("delete=\"DELETE SLOT 1\" no", State);
        Type("left");
        Assert.EndsWith("yes", State);
        Type("stop", "button", "wait 60");

        Assert.Equal("SlotSelect", Scene);
        Assert.Contains("slot1=LV1 00 00", State);
        Assert.DoesNotContain("trash", State);
        // The deleted slot returns to level 1 and no longer shows a trash can.
        Assert.Equal(0, Slot(0).unlockIndex);
    }

    [Fact]
    public void TheLogoShowsThenTheHubLoads()
    {
        Load("Logo", 60);
        Assert.Equal("scene=Logo logo", State);

        // The logo is up at 60 frames, and by 150 the hub has loaded.
        Frames(90);
        Assert.Equal("MainMenu", Scene);
        Assert.StartsWith("scene=MainMenu room=start level=1", State);
    }

    [Fact]
    public void TheHubsSessionPipeStartsTheUnlockedGames()
    {
        Games();
        Load("MainMenu");
        Type("left", "stop", "button", "wait 80");

        Assert.Equal("MainGame", Scene);
        var list = MainGameSystem.gameplayListData;
        // The order of the unlocked games is not fixed, so the list is sorted; Late is missing
        // because it needs level 6.
        Assert.Equal(new[] { "Coins", "Gems", "Stars" }, list.maingameList.OrderBy(g => g));
        Assert.Equal(new[] { "Race_Cars" }, list.racingList);
        Assert.Equal("MainMenu", MainGameSystem.returnGameScene);
        Frames(60);
        Assert.Contains("game=", State);
    }

    [Fact]
    public void TheHubsQuitPipeSavesAndQuits()
    {
        Load("MainMenu");
        // Loading the hub writes no save, so the file that appears afterwards comes from the quit
        // pipe.
        Assert.False(File.Exists(Path.Combine(dataPath, "gamesave-retro.data")));
        Type("right", "right", "right", "stop", "wait 60");

        Assert.True(EngineHost.Quitting);
        Assert.True(File.Exists(Path.Combine(dataPath, "gamesave-retro.data")));
    }

    // The store's cabinet for sale is refused for fewer than 25 coins and sold for 25; the owned cabinet's run ends back
    // in the store, at the cabinet.
    [Fact]
    public void TheHubsStoreSellsACabinetForCoinsAndItsRunReturnsToTheStore()
    {
        MainMenuManager.returnState = 1;
        SaveSystem.Instance.GetSaveData().arcadeCoins = 24;
        Load("MainMenu");
        Type("button", "wait 480", "right", "stop", "button", "wait 30");
        // With 24 coins the purchase is refused and the count stays at 24.
        Assert.Contains("room=store level=1 next= score=0 coins=24 x=123 sale@122=ShootingGallery sale@125=CoinOp", State);

        SaveSystem.Instance.GetSaveData().arcadeCoins = 25;
        Type("button", "wait 30");
        // At 25 coins the price is paid (00 left), the cabinet shows as owned, and the next items
        // for sale move into its place.
        Assert.Contains("coins=00 x=123 cabinet@127=ShootingGallery sale@122=CoinOp sale@125=Breakout", State);
        Assert.Equal(new[] { "ShootingGallery" }, SaveSystem.Instance.GetSaveData().arcadesBought);

        Type("right", "stop", "right", "stop", "button", "wait 200");
        Assert.Equal("MainArcade", Scene);
        Type("wait 30", "button", "wait 2400");
        // Up to six presses step through the end screens until the hub loads.
        for (int i = 0; i < 6 && Scene != "MainMenu"; i++) Type("button", "wait 10");
        Type("wait 60");
        Assert.Contains("room=store", State);
        // The state is passed as the message so that a failure shows what was actually there.
        Assert.True(State.Contains("x=128 cabinet@127=ShootingGallery,help sale@122=CoinOp sale@125=Breakout"), State);
    }

    [Fact]
    public void TheDisableRoomsGateOpensAtLevelSix()
    {
        Games();
        Slot(0).unlockIndex = 4;
        MainMenuManager.returnState = 1;
        Load("MainMenu");
        // unlockIndex 4 is shown as level 5, and the gate is still locked.
        Assert.Contains("room=worlds level=5", State);
        Assert.Contains("disable=locked", State);

        Slot(0).unlockIndex = 5;
        // Raising the index to 5 (level 6) opens the gate after a single frame, with no reload.
        Frames(1);
        Assert.Contains("disable=open", State);
        Type("left", "stop", "left", "stop", "button", "wait 240");
        Assert.Contains("room=disable", State);
    }

    [Fact]
    public void TheWorldForSaleIsBoughtWithTicketsAndRefusedWhenTooFew()
    {
        MainMenuManager.returnState = 1;
        SaveSystem.Instance.GetSaveData().numTickets = 40;
        Load("MainMenu");
        Type("right", "stop", "right", "stop");
        Assert.Contains("x=25 disable=locked world2=for sale", State);
        // 40 tickets are refused and none are taken.
        Assert.Equal(40, SaveSystem.Instance.GetSaveData().numTickets);

        SaveSystem.Instance.GetSaveData().numTickets = 60;
        Frames(2);
        Assert.Contains("world2=open", State);
        // With 60 tickets the world is bought and 10 are left, so it cost 50. World index 1 is
        // shown as world2.
        Assert.Equal(10, SaveSystem.Instance.GetSaveData().numTickets);
        Assert.Equal(1, SaveSystem.Instance.GetWorldData(1).worldPurchased);
    }

    [Fact]
    public void ASecondPlayerJoinsAndTheTwoPlayerPipeLoadsMainGameMP()
    {
        Games();
        SaveSystem.Instance.GetWorldData(0).worldCompleted = 1;
        MainMenuManager.returnState = 1;
        Load("MainMenu");
        Type("right", "stop", "right", "stop", "right", "stop", "wait 120");
        Assert.Contains("room=duo", State);

        // Input from the second player makes that player join.
        Type("p2 stop", "wait 40");
        Assert.Contains("players=2", State);
        Type("left", "stop", "button", "wait 60");
        Assert.Contains("left=in", State);
        Type("p2 right", "p2 stop", "p2 button", "wait 100");

        Assert.Equal("MainGameMP", Scene);
        Assert.Equal(new[] { "Coins", "Gems", "Stars" }, MainGameSystem.gameplayListData.maingameList.OrderBy(g => g));
        // Screen 0 is player 0 and screen 1 is player 1.
        Assert.Equal(new List<int> { 0, 1 }, InputManager.Instance.screenToPlayerNoMP);
    }
}

using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WorldMapTests : GameTest
{
    public WorldMapTests()
    {
        // These statics outlive a test, so each test starts as a fresh launch.
        WorldMapManager.returningFromGame = false;
        BossGameSystem.fromBossSystem = false;
        MainGameSystem.deterministicValue = 0; // as a fresh start has it: a seeded session left its own
    }

    SaveSystem.WorldData World => host.save.GetWorldData(0);

    // The save from disk, as the next start reads it.
    SaveSystem.WorldData Saved(int world = 0)
    {
        // LoadGame reads the file, so these checks see what was written, not what is held in
        // memory.
        var main = host.save.LoadGame();
        return main.gameDataList[main.defaultSaveIndex].worldData[world];
    }

    // A fresh save: the intro, then the home; the controller starts the standalone level, where pause opens the pause
    // menu; the finished level returns to the home, saved, and its door opens the map.
    [Fact]
    public void TheStandaloneLevelRunsFromTheHomeAndReturnsToTheMapSaved()
    {
        SceneManager.LoadScene("WorldMap");
        Type("wait 60", "button", "wait 60");
        Assert.Contains("home x=0 y=-1", Host.State());
        Type("up", "stop", "button", "wait 10");
        Assert.Contains("game=PlatformerLevel screen=title", Host.State());

        Type("button", "wait 100", "pause", "wait 10");
        Assert.True(WorldMapScene.Manager.pauseMenu.gameObject.activeSelf);
        // The pause menu freezes time.
        Assert.Equal(0f, Time.timeScale);
        Type("button", "wait 10");
        Assert.False(WorldMapScene.Manager.pauseMenu.gameObject.activeSelf);

        Type("right", "wait 65", "button", "wait 300", "stop", "wait 300");
        Assert.Contains("home x=0 y=2 text=\"Let's go!\"", Host.State());
        // Level 0 is the home's standalone level.
        Assert.Equal(1, Saved().GetComplete(0));
        Assert.Equal(100, Saved().GetScore(0));

        Type("button", "right", "stop", "button", "wait 10");
        Assert.Contains("map x=0", Host.State());
    }

    // The pause menu's quit: in the standalone level it ends the level, back to the home; on the map it returns to the
    // hub.
    [Fact]
    public void ThePauseMenusQuitEndsTheStandaloneLevelAndLeavesTheMapForTheHub()
    {
        SceneManager.LoadScene("WorldMap");
        Type("wait 60", "button", "wait 60", "up", "stop", "button", "wait 10", "button", "wait 100");
        Type("pause", "wait 10", "down", "stop");
        // Down moves the pause menu's cursor to quit.
        Assert.Contains("scene=WorldMap paused=quit game=PlatformerLevel screen=play", Host.State());
        Type("button", "wait 120");
        Assert.Contains("home x=0 y=2 text=\"Let's go!\"", Host.State());
        Assert.DoesNotContain("game=", Host.State());

        Type("button", "wait 10", "pause", "wait 10", "down", "stop", "button", "wait 10");
        Assert.Equal("MainMenu", Scene);
        // Quitting from the pause menu restores the time scale; the hub would otherwise stay
        // frozen.
        Assert.Equal(1f, Time.timeScale);
    }

    // With the home done, the path leads to the first level, a session of Dungeon; back from it with a trophy, the
    // level is saved with its medal and the path on to the boss opens.
    [Fact]
    public void TheMapOpensTheNextLevelAfterOneIsFinished()
    {
        StartTheFirstLevel();
        EndTheSession();

        Assert.Contains("medals=1", Host.State());
        Assert.True(Saved().GetComplete(1) > 0);
        Assert.Equal(100, Saved().GetScore(1));
        Type("right", "stop", "right", "stop");
        Assert.Contains("hud=\"1 3 BOSS\"", Host.State());
    }

    // A replay that beats neither the level's medals nor its score still saves the coins its trophy earns.
    [Fact]
    public void AReplayThatBeatsNoRecordStillSavesItsCoins()
    {
        StartTheFirstLevel();
        // Three medals and 100000 points are records no run here beats.
        World.SetComplete(1, 3);
        World.SetScore(1, 100000);
        EndTheSession();

        int coins = host.save.GetSaveData().arcadeCoins;
        Assert.True(coins > 0);
        // The coins are on disk as well as in memory.
        Assert.Equal(coins, host.save.LoadGame().gameDataList[0].arcadeCoins);
    }

    // The home done, the path to the first level, a session of Dungeon.
    void StartTheFirstLevel()
    {
        // Skip the intro and mark the home done.
        World.watchedIntro = 1;
        World.SetComplete(0, 1);
        SceneManager.LoadScene("WorldMap");
        Type("wait 60", "right", "stop", "right", "stop");
        Assert.Contains("hud=\"1 2 DUNGEON\"", Host.State());
        Type("button");
        // Waits up to 100 frames for the session to load.
        for (int i = 0; i < 100 && Scene != "MainGame"; i++) Frames(1);
        Frames(40);
        Assert.Contains("game=Dungeon room=0,0 enemies=1", Host.State());
    }

    // A shot, the session's end, then back on the map.
    void EndTheSession()
    {
        Type("button");
        // Up to 1000 frames for the session to end.
        for (int i = 0; i < 100 && Scene == "MainGame"; i++) Frames(10);
        Assert.Equal("EndGame", Scene);
        // Up to twenty presses to leave the results.
        for (int i = 0; i < 20 && Scene == "EndGame"; i++) Type("button", "wait 30");
        Assert.Equal("WorldMap", Scene);
    }

    // The boss's point: the first visit plays the boss intro into the fight; won, the map plays the long outro, the
    // world is completed in the save and, from the next visit, the post-game hole shows.
    [Fact]
    public void TheBossFightRunsFromTheMapAndAWinCompletesTheWorld()
    {
        World.watchedIntro = 1;
        World.SetComplete(0, 1);
        // Home and first level done, so four steps right reach the boss.
        World.SetComplete(1, 1);
        SceneManager.LoadScene("WorldMap");
        Type("wait 60", "right", "stop", "right", "stop", "right", "stop", "right", "stop", "button", "wait 60");
        Assert.Contains("BossIntro text=\"A boss is waiting for you. Good luck!\"", Host.State());
        Type("button", "wait 60");
        Assert.Equal("Boss1Game", Scene);

        BossTests.Fight(host, true);
        Frames(1);
        Assert.Contains("BossOuttroLong text=\"You beat the boss! Amazing!\"", Host.State());
        Assert.Equal(1, Saved().worldCompleted);
        Type("button", "wait 10");
        // x=4 is the boss's point.
        Assert.EndsWith("map x=4 medals=2", Host.State());
        SceneManager.LoadScene("WorldMap");
        Frames(2);
        // Only a fresh load of the map shows the hole.
        Assert.EndsWith("map x=0 medals=2 hole", Host.State());
    }

    // The second world, bought with the save's tickets in the hub's worlds room: its pipe shows its own map (levels
    // 2-1 on), whose home's standalone level opens the path to its first level, a session of Breakout.
    [Fact]
    public void TheSecondWorldOnceBoughtShowsItsOwnMapAndPlaysItsLevels()
    {
        // Exactly the world's price of 50 tickets; buying leaves 0.
        host.save.GetSaveData().numTickets = 50;
        MainMenuManager.returnState = 1;
        SceneManager.LoadScene("MainMenu");
        Type("wait 10", "right", "stop", "right", "stop");
        Assert.Contains("world2=open", Host.State());
        Assert.Equal(0, host.save.GetSaveData().numTickets);

        Type("wait 30", "button", "wait 140");
        Assert.Contains("hud=\"2 1 HOME\"", Host.State());
        Type("button", "wait 60", "up", "stop", "button", "wait 10", "button", "wait 100", "right", "wait 65", "button", "wait 300",
            "stop", "wait 300");
        Assert.Contains("home x=0 y=2 text=\"Let's go!\"", Host.State());
        // Each world keeps its own levels: world 1's home is done, world 0's is not.
        Assert.Equal(1, Saved(1).GetComplete(0));
        Assert.Equal(0, Saved().GetComplete(0));

        Type("button", "right", "stop", "button", "wait 10", "right", "stop");
        Assert.Contains("hud=\"2 2 BREAKOUT\"", Host.State());
        Type("button", "wait 200");
        Assert.Contains("scene=MainGame score=0 digits=0000 game=Breakout", Host.State());
    }
}

/*
 * Drives the hub's settings room with four registered micro-games: three action games and one
 * racing game. The constructor loads the hub with returnState 3; Play then runs a session frame by
 * frame, collecting every coin at the centre, until the scene leaves MainGame. Tests walk with
 * left, right and stop, press button to enter pipes or blocks, and read rooms, scores and boards
 * from the state line and the save data. SpeedRunTests and SettingsTests load the same room
 * themselves to cover the speed-run pipes and the sound blocks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The hub's settings room: the daily and regular challenges with their boards, and the settings blocks.
public class ChallengeTests : GameTest
{
    /// <summary>
    /// The progression is set before the hub loads, and returnState 3 opens the hub on the settings
    /// room, as the room=settings asserts rely on.
    /// </summary>
    public ChallengeTests()
    {
        foreach (string name in new[] { "Coins", "Stars", "Gems", "Race_Test" }) MicroGame(name);
        InputManager.Instance.progression = new List<InputManager.GameProgression>
        {
            new InputManager.GameProgression { gameName = "Coins", genre = "Action", unlockLevel = 1 },
            new InputManager.GameProgression { gameName = "Stars", genre = "Action", unlockLevel = 1 },
            new InputManager.GameProgression { gameName = "Gems", genre = "Action", unlockLevel = 1 },
            new InputManager.GameProgression { gameName = "Race_Test", genre = "Racing", unlockLevel = 1 },
        };
        MainMenuManager.returnState = 3;
        SceneManager.LoadScene("MainMenu");
        Frames(10);
    }

    static string State => Host.State();
    /// <summary>
    /// The day number that daily keys and the board's date are built from; a save key reads daily_
    /// followed by this number and _10.
    /// </summary>
    static int Today => MainMenuScene.Current.settings.daily.GetDeterministicValue();

    // The session, collecting each game's coin, up to its end screen.
    static int Play()
    {
        // The 10000 cap ends the loop if the session never leaves MainGame.
        int frames = 0;
        for (; frames < 10000 && SceneManager.GetActiveScene().name == "MainGame"; frames++)
        {
            Frames(1);
            // A unit box at the origin on layer 7 finds the coin; each hit is collected by a fresh
            // GameObject named Character.
            foreach (var coin in Physics2D.OverlapBoxAll(Vector2.zero, new Vector2(1, 1), 0f, 1 << 7))
                coin.GetComponent<Collectable>().Collect(new GameObject("Character"));
        }
        return frames;
    }

    [Fact]
    public void TheDailyChallengeSubmitsItsScoreAndTheBoardListsIt()
    {
        Assert.Contains("room=settings", State);
        Type("left", "stop", "left", "stop", "button", "wait 80");
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        // Race_Test is the only racing game, so it alone fills the racing list.
        Assert.Equal(new[] { "Race_Test" }, MainGameSystem.gameplayListData.racingList);
        Assert.True(MainGameSystem.gameplayListData.deterministic);
        Play();
        Frames(90);
        Assert.Contains("scene=EndGame score=400", State);

        Type("button", "wait 120");
        Assert.Contains("room=settings", State);
        Assert.Contains("daily=400", State);
        // Submitting on return writes today's key, which the daily=400 display reads.
        Assert.Equal(400, SaveSystem.Instance.GetSaveData().dailyChallengeHighScore["daily_" + Today + "_10"]);
        Type("left", "stop", "button", "wait 30");
        // Both board entries show the one submitted score, as YOU at rank 1.
        Assert.EndsWith("|YOU 1       400|YOU 1       400", State);
        Type("button", "wait 30");
        // A second press closes the board.
        Assert.DoesNotContain("board=", State);
    }

    // Back through the left wall's pipe to the worlds room: the hub, loaded again (as from a world's map), opens there.
    [Fact]
    public void BackFromTheSettingsRoomTheHubOpensOnTheWorldsRoomNextTime()
    {
        // Three steps left reach the left wall's pipe, and 400 frames cover the walk through into
        // the worlds room.
        Type("left", "left", "left", "stop", "wait 400");
        Assert.Contains("room=worlds", State);
        SceneManager.LoadScene("MainMenu");
        Frames(10);
        Assert.Contains("room=worlds", State);
    }

    // A save holding today's best shows it once the settings pipe is walked into from the worlds room.
    [Fact]
    public void WalkingIntoTheSettingsRoomShowsTodaysBest()
    {
        // Opening on the worlds room means the settings room is entered through its pipe.
        MainMenuManager.returnState = 1;
        SceneManager.LoadScene("MainMenu");
        Frames(10);
        // The best is set after the hub has loaded, so it can only show up when the room is
        // entered.
        SaveSystem.Instance.GetSaveData().dailyChallengeHighScore = new Dictionary<string, int> { ["daily_" + Today + "_10"] = 900 };
        Type("left", "stop", "button", "wait 300");
        Assert.Contains("room=settings", State);
        Assert.Contains("daily=900", State);
    }

    [Fact]
    public void TheDailyBoardOfOneDayIsNotAnothersAndANewDayStartsAfresh()
    {
        // Keyed to the day before, this score must not count: daily reads 0 and the board has no
        // entries.
        SaveSystem.Instance.GetSaveData().dailyChallengeHighScore = new Dictionary<string, int> { ["daily_" + (Today - 1) + "_10"] = 900 };
        SceneManager.LoadScene("MainMenu");
        Frames(10);
        Assert.Contains("daily=0", State);

        Type("left", "stop", "button", "wait 30");
        // The board's title is that day's short date with its slashes turned to spaces.
        string date = new System.DateTime(2000, 1, 1).AddDays(Today).ToShortDateString().Replace("/", " ");
        Assert.EndsWith($"board={date}|NO ENTRIES YET|NO ENTRIES YET", State);
    }

    [Fact]
    public void TheRegularChallengesBlockShowsItsBoardAfterAChallenge()
    {
        // Pressing button at the spot where the hub opens enters the regular challenge.
        Type("button", "wait 80");
        Play();
        Frames(90);
        Type("button", "wait 120");
        Assert.Contains("challenge=400", State);
        // The regular challenge's best shares the same dictionary, under
        // MainMenuSettings.ChallengeBoard.
        Assert.Equal(400, SaveSystem.Instance.GetSaveData().dailyChallengeHighScore[MainMenuSettings.ChallengeBoard]);
        Type("right", "stop", "right", "stop", "right", "stop", "left", "stop", "button", "wait 30");
        // The sound toggles stay on, so the walk passes their blocks without pressing them.
        Assert.Contains("x=84 sfx=on music=on", State);
        Assert.EndsWith("|YOU 1       400|YOU 1       400", State);
    }
}

public class SpeedRunTests : GameTest
{
    [Fact]
    public void TheSpeedRunFromAHubWithFewerThanEightGamesPlaysThemAll()
    {
        // Four games are fewer than eight, so the run takes every action game, while Race_Test
        // stays out of maingameList.
        foreach (string name in new[] { "Coins", "Stars", "Gems", "Race_Test" }) MicroGame(name);
        InputManager.Instance.progression = new[] { "Race_Test", "Coins", "Stars", "Gems" }
            .Select(g => new InputManager.GameProgression { gameName = g, unlockLevel = 1, genre = g.StartsWith("Race_") ? "Racing" : "Action" }).ToList();
        MainMenuManager.returnState = 3;
        SceneManager.LoadScene("MainMenu");
        Frames(10);
        Type("right", "stop", "right", "stop", "right", "stop", "button", "wait 80");
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        // This pipe sets curEvent 100, against 101 for the intense pipe.
        Assert.Equal(100, MainGameSystem.curEvent);
        Assert.Equal(new[] { "Coins", "Gems", "Stars" }, MainGameSystem.gameplayListData.maingameList.OrderBy(g => g));
    }

    [Fact]
    public void TheIntenseSpeedRunPipeStartsItsEvent()
    {
        MainMenuManager.returnState = 3;
        SceneManager.LoadScene("MainMenu");
        Frames(10);
        Type("right", "stop", "right", "stop", "right", "stop", "left", "stop", "left", "stop", "button", "wait 80");
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.Equal(101, MainGameSystem.curEvent);
        // The intense run submits to a leaderboard name of its own.
        Assert.Equal("intenseSpeedRun", ChallengeModes.challengeLeaderboardName);
    }
}

public class SettingsTests : GameTest
{
    [Fact]
    public void TheSoundBlockTurnsSoundOffAndTheSaveKeepsIt()
    {
        MainMenuManager.returnState = 3;
        SceneManager.LoadScene("MainMenu");
        Frames(10);
        // One step right reaches the sound block; pressing it turns effects off in the save data.
        Type("right", "stop", "button", "wait 30");
        Assert.Contains("sfx=off music=on", Host.State());
        Assert.True(SaveSystem.Instance.GetSaveData().sfxDisabled);

        // SaveGame then LoadGame round-trips the flag through storage, and reloading the hub shows
        // it read back.
        SaveSystem.Instance.SaveGame();
        Assert.True(SaveSystem.Instance.LoadGame().gameDataList[0].sfxDisabled);
        SceneManager.LoadScene("MainMenu");
        Frames(10);
        Assert.Contains("sfx=off music=on", Host.State());
        // Two steps right reach the music block, which leaves effects off.
        Type("right", "stop", "right", "stop", "button", "wait 30");
        Assert.Contains("sfx=off music=off", Host.State());
    }
}

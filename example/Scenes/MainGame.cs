// The main session scene: MainGameSystem with its HUD, static screen and pause menu. It plays the games that
// MainGameSystem.gameplayListData names (the hub's pipes hand it on), or its own test list when none is handed on.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class MainGameScene
{
    /// <summary>
    /// Set by Create and read by Shows, so Shows reports the event object of the most recently
    /// built scene; Shows only touches it while curEvent is between 1 and 4.
    /// </summary>
    static EventSystem events;

    /// <summary>
    /// Register passes no test games, so the scene's own test list is empty and its game count is
    /// 0.
    /// </summary>
    public static void Register() => Registry.Scene("MainGame", () => Create(), Shows);

    public static MainGameSystem Create(params string[] testGames)
    {
        var root = new GameObject("MainGame");
        // The root stays inactive while fields are filled, so the added components do not wake
        // until everything they reference has been set.
        root.SetActive(false);
        var session = root.AddComponent<MainGameSystem>();
        session.testGameList = testGames;
        session.testGameRacing = "";
        session.testRunIterations = 1;
        // The game count follows the test list. For example, Create("A", "B") gives 2 games with 1
        // iteration.
        session.testRunNumGames = testGames.Length;
        session.testTimeBetweenMin = 2;
        session.testTimeBetweenMax = 2;
        session.staticScreen = Child(root, "Static");
        // Child adds a Camera, but the session field holds its GameObject.
        session.mainCamera = Child<Camera>(root, "MainCamera").gameObject;
        session.staticAudio = Child<AudioSource>(root, "StaticAudio");
        session.canvas = Child(root, "Canvas");
        session.regularHUD = Child(session.canvas, "RegularHUD");
        session.speedRunHUD = Child(session.canvas, "SpeedRunHUD");
        session.speedRunFinishHUD = Child(session.canvas, "SpeedRunFinishHUD");
        session.flashProgress = Child(session.canvas, "Flash");
        session.flashProgress2 = Child(session.canvas, "Flash2");
        session.srflashProgress = Child(session.canvas, "SRFlash");
        session.srflashProgress2 = Child(session.canvas, "SRFlash2");
        session.raceProgress = Child(session.canvas, "RaceProgress").transform;
        session.trophyProgress = Child(session.canvas, "TrophyProgress").transform;
        session.speedRunRaceProgress = Child(session.speedRunHUD, "RaceProgress").transform;
        session.speedRunTrophyProgress = Child(session.speedRunHUD, "TrophyProgress").transform;
        session.trophyImage = Child<Image>(session.canvas, "Trophy");
        session.speedRunTrophyImage = Child<Image>(session.speedRunHUD, "Trophy");
        session.trophies = new[] { Blank("bronze"), Blank("silver"), Blank("gold") };
        session.scoreImages = Images(session.regularHUD, "Digit", 4);
        session.speedRunScoreImages = Images(session.speedRunHUD, "Digit", 4);
        session.speedRunTimerImages = Images(session.speedRunHUD, "Timer", 4);
        session.scoreSprites = Blanks("", 10);
        session.finishAudio = Clip("finish");
        session.pauseMenu = PauseMenu(root);
        // The event object from MainMenuMom.Events is not stored on the session; only this class
        // keeps it, for Shows.
        events = MainMenuMom.Events(root);
        // Both speed-run HUDs are hidden after being built, which leaves the regular HUD as the
        // one on screen.
        session.speedRunHUD.SetActive(false);
        session.speedRunFinishHUD.SetActive(false);
        root.SetActive(true);
        return session;
    }

    // A session of the named games, handed on as the hub's pipes hand it (MainMenuCollectable): racing games
    // (Race_...) run in the racing lane.
    public static void Hand(string[] games, int iterations = 3, int timeBetween = 10)
    {
        // Games are split by the case-sensitive "Race_" prefix. For example, {"Pong", "Race_Kart",
        // "Snake"} gives main {Pong, Snake}, racing {Race_Kart} and numGames 2.
        MainGameSystem.gameplayListData = new GameList.GameplayEntries
        {
            maingameList = games.Where(g => !g.StartsWith("Race_")).ToArray(),
            racingList = games.Where(g => g.StartsWith("Race_")).ToArray(),
            numGames = games.Count(g => !g.StartsWith("Race_")),
            numIterations = iterations,
            timeBetweenMin = timeBetween,
            timeBetweenMax = timeBetween,
        };
        // These are static fields, so they stay set when the session scene loads. The session then
        // returns to the hub with coins and progression scoring on.
        MainGameSystem.returnGameScene = "MainMenu";
        MainGameSystem.rewardCoins = true;
        MainGameSystem.progressionScore = true;
        MainGameSystem.isDailyChallenge = false;
    }

    // The session's score digits, the trophy once one is reached, and the static screen between games, and pause.
    public static string Shows()
    {
        // Before a session exists, the state line is empty.
        var session = MainGameSystem.Instance;
        if (session == null) return "";
        // Each score image contributes its sprite's name, or "0" when it has no sprite.
        string digits = string.Concat(session.scoreImages.Select(i => i.sprite == null ? "0" : i.sprite.name));
        string trophy = session.trophyImage.enabled && session.trophyImage.sprite != null ? " trophy=" + session.trophyImage.sprite.name : "";
        // The event part appears only while curEvent is 1 to 4. It counts the children under the
        // event's collection base and adds "hidden" while its hide object is active.
        return $"score={MainGameSystem.score} digits={digits}{trophy}" + (session.staticScreen.activeSelf ? " static" : "") +
               Paused(session.pauseMenu) +
               (MainGameSystem.curEvent is > 0 and < 5 ? $" event={MainGameSystem.curEvent} effects={events.collectionBase.transform.childCount}" +
                (events.hideObject.activeSelf ? " hidden" : "") : "");
    }
}

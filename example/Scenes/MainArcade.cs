// The arcade run scene: MainArcadeSystem with its score and timer digits, the "free play" prompt, the titles and life
// icons of each arcade game, the ready-set-go and time-up panels, and the pause menu. It loads the game that
// MainArcadeSystem.gameplayListData names (the hall's cabinet hands it on) as its arcade form (arcadePrefabName).
// Frame() builds the GeneralArcade frame that a game's arcade prefab holds: its levels, screens and ArcadeBase HUD.
using System.Linq;
using TMPro;
using UnityEngine;
using static Build;

public static class MainArcadeScene
{
    public static void Register() => Registry.Scene("MainArcade", () => Create(), Shows);

    public static MainArcadeSystem Create()
    {
        var root = new GameObject("MainArcade");
        root.SetActive(false);
        var run = root.AddComponent<MainArcadeSystem>();
        run.testGameList = new string[0];
        run.testGameRacing = "";
        run.mainCamera = Child(root, "MainCamera");
        run.canvas = Child(root, "Canvas");
        run.gameScreens = Child(root, "GameScreens");
        run.freePlay = Child(run.canvas, "FreePlay");
        run.flashProgress = Child(run.canvas, "Flash");
        run.flashProgress2 = Child(run.canvas, "Flash2");
        run.scoreImages = Images(run.canvas, "Score", 6);
        run.timerImages = Images(run.canvas, "Timer", 2);
        run.scoreSprites = Blanks("", 10);
        run.arcadeTitles = Child(run.canvas, "Titles").transform;
        run.arcadeLives = Child(run.canvas, "Lives").transform;
        foreach (var data in Registry.Arcades)
        {
            Child(run.arcadeTitles.gameObject, data.gameName).SetActive(false);
            Child(run.arcadeLives.gameObject, data.gameName).SetActive(false);
        }
        run.arcadeStarts = Enumerable.Range(0, 5).Select(i => Hidden(Child(run.canvas, "Start" + i))).ToArray();
        run.arcadeEnds = Enumerable.Range(0, 7).Select(i => Hidden(Child(run.canvas, "End" + i))).ToArray();
        run.getReadyAudio = Clip("getReady");
        run.goAudio = Clip("go");
        run.endAudio = Clip("end");
        run.scoreUpAudio = Clip("scoreUp");
        run.tickAudio = Child<AudioSource>(root, "Tick");
        run.pauseMenu = PauseMenu(root);
        root.SetActive(true);
        return run;
    }

    // A run of one game, handed on as the hall's cabinet hands it (ArcadePlayInst): its arcade data, three
    // iterations, the scene to return to and the cabinet's leaderboard.
    public static void Hand(string game)
    {
        MainArcadeSystem.gameplayListData = new GameList.GameplayEntries
        {
            maingameList = new[] { game }, racingList = new string[0], numGames = 1, numIterations = 3, scoringScale = 1,
            timeBetweenMin = 10, timeBetweenMax = 10,
        };
        MainArcadeSystem.arcadeData = Registry.Arcades.FirstOrDefault(a => a.gameName == game);
        MainArcadeSystem.returnGameScene = "ArcadeMode";
        MainGameSystem.returnGameScene = "ArcadeMode";
        ChallengeModes.challengeLeaderboardName = "arcade_" + game;
    }

    // The GeneralArcade frame on a game's arcade prefab: title, intro, ready, level-complete, game-over and end
    // screens, its music, and the ArcadeBase HUD (score, timer, quantity, lives) with its pause menu.
    public static GeneralArcade Frame(GameObject root, Game game, params GeneralArcade.Level[] levels)
    {
        var frame = root.AddComponent<GeneralArcade>();
        var arcade = Base(root);
        frame.arcadeBase = arcade;
        frame.game = game;
        frame.cam = game.cam;
        frame.levels = levels.ToList();
        frame.music = Child<AudioSource>(root, "ArcadeMusic");
        frame.canvasOverlay = Child(root, "Overlay");
        frame.titleScreen = Child(frame.canvasOverlay, "Title");
        frame.freePlayFlashing = Child<UIFlashing>(frame.titleScreen, "PressStart");
        frame.freePlayFlashing.timeBetween = 0.25f;
        frame.introScreen = Hidden(Child(frame.canvasOverlay, "Intro"));
        frame.startScreen = Hidden(Child(frame.canvasOverlay, "Ready"));
        frame.levelCompleteScreen = Hidden(Child(frame.canvasOverlay, "LevelComplete"));
        frame.endScreen = Hidden(Child(frame.canvasOverlay, "End"));
        frame.gameOver = Hidden(Child(frame.canvasOverlay, "GameOver"));
        frame.levelName = Child<TextMeshProUGUI>(frame.startScreen, "LevelName");
        frame.additionalText1 = Child<TextMeshProUGUI>(frame.startScreen, "Text1");
        frame.additionalText2Display = Hidden(Child(frame.canvasOverlay, "Text2"));
        frame.additionalText2 = Child<TextMeshProUGUI>(frame.additionalText2Display, "Text");
        frame.pressStartSFX = Clip("pressStart");
        frame.startLevelMusic = Clip("startLevel");
        frame.gameOverMusic = Clip("gameOver");
        frame.finishLevelMusic = Clip("finishLevel");
        frame.finishGameMusic = Clip("finishGame");
        frame.lifeUpAudio = Clip("lifeUp");
        return frame;
    }

    // The ArcadeBase HUD of an arcade prefab: score, timer, quantity and lives, with its pause menu.
    public static ArcadeBase Base(GameObject root)
    {
        var hud = Child(root, "ArcadeHUD");
        var arcade = hud.AddComponent<ArcadeBase>();
        arcade.canvas = Child(hud, "Canvas");
        arcade.HUD = Child(arcade.canvas, "HUD");
        arcade.toEnable = new GameObject[0];
        arcade.scoreHUD = Child(arcade.HUD, "ScoreHUD");
        arcade.timerHUD = Child(arcade.HUD, "TimerHUD");
        arcade.livesHUD = Child(arcade.HUD, "LivesHUD");
        arcade.livesIcon = Hidden(Child(arcade.livesHUD, "Life"));
        arcade.scoreImages = Images(arcade.scoreHUD, "Score", 7);
        arcade.timerImages = Images(arcade.timerHUD, "Timer", 3);
        arcade.qtyImages = Images(arcade.HUD, "Quantity", 4);
        arcade.scoreSprites = Blanks("", 10);
        arcade.tickAudio = Child<AudioSource>(hud, "Tick");
        arcade.scoreUpAudio = Clip("scoreUp");
        arcade.pauseMenu = PauseMenu(hud);
        return arcade;
    }

    // What the arcade frame shows: its screen, the level's name and timer, what is left to get, and the lives.
    public static string ShowFrame(GeneralArcade frame)
    {
        string screen = frame.titleScreen.activeSelf ? "title" : frame.introScreen.activeSelf ? "intro"
            : frame.startScreen.activeSelf ? "ready" : frame.levelCompleteScreen.activeSelf ? "level complete"
            : frame.gameOver.activeSelf ? "game over" : frame.endScreen.activeSelf ? "the end" : "play";
        string s = $"arcade={screen} level={frame.levelName.text.Replace(' ', '_')} timer={Mathf.Clamp((int)(frame.arcadeBase.timer + 0.9999f), 0, 999)}";
        return ArcadeBase.Quantity != 0 ? s + " left=" + ArcadeBase.Quantity : s;
    }

    // The run's score, the "free play" prompt before the first press, the time-up panel, and pause.
    static string Shows()
    {
        var run = MainArcadeSystem.Instance;
        if (run == null) return "";
        string s = "score=" + MainGameSystem.score;
        if (run.arcadeTitles.gameObject.activeSelf) s += " free-play";
        if (MainArcadeSystem.totalLives > 0) s += " lives=" + MainArcadeSystem.numLives;
        if (run.arcadeEnds[6].activeSelf) s += " time-up";
        foreach (var frame in EngineHost.Live<GeneralArcade>()) s += " " + ShowFrame(frame);
        return s + Paused(run.pauseMenu);
    }
}

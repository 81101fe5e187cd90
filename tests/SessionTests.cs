/*
 * Drives whole sessions through their scenes by stepping frames and typing input, and checks
 * score, HUD, pausing, two-player scoring, the results screens and hub levelling. Coins sit on
 * layer 7, and the player's touch is imitated by calling Collect directly on whatever lies in a
 * one-unit box at the origin. PlayAndCollect repeats that every frame while MainGame is the active
 * scene and records each game as it comes on screen. Walk and Walker build a registered two-player
 * game whose character has to walk to its coin. Several tests reset the engine and add a new
 * SaveSystem so that their final asserts read only what was saved to file.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SessionTests : GameTest
{
    // The coin of the micro-game on screen, as the player's character would touch it.
    static Collectable CoinOnScreen() =>
        Physics2D.OverlapBoxAll(Vector2.zero, new Vector2(1, 1), 0f, 1 << 7).Single().GetComponent<Collectable>();

    [Fact]
    public void ScoreReachesTheSessionTrackerTheHudAndAPopup()
    {
        var session = Session("Coins");
        Frames(40);
        var coin = CoinOnScreen();
        // The game's root is kept because the score popup appears among its children.
        var game = coin.transform.parent;

        coin.Collect(new GameObject("Character"));
        Frames(1);

        Assert.Equal(100, MainGameSystem.score);
        Assert.Equal(100, session.scoreTracker["Coins"]);
        // The HUD digits are compared by sprite name, joined in order; a score of 100 is expected
        // to show as 0010.
        Assert.Equal("0010", string.Concat(session.scoreImages.Select(i => i.sprite.name)));
        // Exactly one direct child of the game must carry a Score component; Single fails on none
        // or several.
        var popup = game.Cast<Transform>().Select(t => t.GetComponent<Score>()).Single(s => s != null);
        Assert.Equal(100, popup.score);
        Frames(40);
        // Unity's overloaded == returns true for a destroyed object, so this checks that the popup
        // has been removed.
        Assert.True(popup == null);
    }

    [Fact]
    public void TheSessionSwitchesGamesOnItsTimerThenEnds()
    {
        var session = Session("Coins", "Stars");
        Frames(40);
        // The order of the two games is not fixed, so the names are sorted before they are
        // compared.
        string first = CoinOnScreen().transform.parent.name;
        Assert.False(session.staticScreen.activeSelf);

        Frames(120);
        // 160 frames into the session the static screen is showing, which marks the switch between
        // games.
        Assert.True(session.staticScreen.activeSelf);
        Frames(40);
        string second = CoinOnScreen().transform.parent.name;
        Assert.Equal(new[] { "Coins", "Stars" }, new[] { first, second }.OrderBy(n => n));

        Frames(200);
        Assert.Equal("EndGame", SceneManager.GetActiveScene().name);
        // The session object is destroyed along with its scene, while InputManager lives on past
        // the scene change.
        Assert.True(session == null);
        Assert.True(InputManager.Instance != null);
    }

    [Fact]
    public void PauseStopsTheSessionAndTheButtonResumesIt()
    {
        var session = Session("Coins");
        Frames(40);
        // The speed is saved before pausing so that resuming can be checked against it, whatever
        // it was.
        float speed = Time.timeScale;

        // The pause goes straight to the input handler instead of through typed commands.
        host.handler.OnPause(EngineHost.Input(true));
        Frames(5);
        Assert.True(session.pauseMenu.gameObject.activeSelf);
        Assert.False(session.canvas.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        host.handler.OnButton(EngineHost.Input(true));
        Frames(1);
        Assert.False(session.pauseMenu.gameObject.activeSelf);
        Assert.True(session.canvas.activeSelf);
        Assert.Equal(speed, Time.timeScale);
    }

    // A registered micro-game for two players: a character who walks the ground to a coin, seen through the camera that
    // each screen of a two-player session renders from.
    static GameObject Walk(string name)
    {
        var game = Build.GamePrefab(name);
        var prefab = game.gameObject;
        // This fix makes the game use the per-screen camera; the test checks for two live
        // MPCameraFix objects, one for each screen.
        game.useMPCameraFix = true;
        // The last argument is the layer, so this coin is on layer 7 like the others. In the
        // two-player test the character reaches it by walking right.
        Build.Box(prefab, "Coin", 1.5f, 0.5f, 0.5f, 0.5f, 7).gameObject.AddComponent<Collectable>().collectScore = 100;
        Walker(prefab, game);
        Registry.Game(name, 1, prefab);
        return prefab;
    }

    // A character who walks the ground (layer 6) of its game and collects what it touches.
    static PlatformerCharacter Walker(GameObject parent, Game game)
    {
        // The ground is a 20-wide box on layer 6, where the character walks.
        Build.Box(parent, "Ground", 0, -0.5f, 20, 1, 6);
        var walker = Build.Child<PlatformerCharacter>(parent, "Character");
        walker.game = game;
        walker.platCamera = game.cam;
        walker.gravity = -40;
        walker.xVelMax = 5;
        walker.xAccel = 20;
        // A straight line from (0,0) to (1,1), so the velocity is scaled by the same fraction it
        // is given.
        walker.velocityScaler = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        // The probe points give the character a body 0.5 wide and 1 high: feet at its origin, top
        // at y 1, sides at x ±0.25 and half height.
        walker.footPos = new[] { Build.Child(walker.gameObject, "Foot").transform };
        walker.topPos = new[] { Build.Child(walker.gameObject, "Top", 0, 1).transform };
        walker.rightPositions = new[] { Build.Child(walker.gameObject, "Right", 0.25f, 0.5f).transform };
        walker.leftPositions = new[] { Build.Child(walker.gameObject, "Left", -0.25f, 0.5f).transform };
        walker.charSprite = Build.Sprite(walker.gameObject, "Sprite");
        walker.walking = walker.charSprite.gameObject.AddComponent<SpriteAnimation>();
        walker.walking.spr = Build.Blanks("walk", 2);
        walker.dizzy = walker.charSprite.gameObject.AddComponent<SpriteAnimation>();
        walker.dizzy.spr = Build.Blanks("dizzy", 2);
        return walker;
    }

    // A line of the hub's HUD as its tile font shows it, from the marked cell (the coin's line or the score's).
    static string HudLine(int y) => Build.Read(HUDManager.instance.HUD, 0, y, 22).TrimEnd();

    // Plays the session on screen until its scene is left: the coin of each game on screen is collected as the
    // player's character would; adds the games to seen in the order they come on screen.
    static void PlayAndCollect(int maxFrames, List<string> seen = null)
    {
        // Callers that don't need the list may leave it out, and the loop below still works.
        seen ??= new List<string>();
        // The loop ends at the frame limit or as soon as the scene changes away from MainGame,
        // which happens when the session ends.
        for (int i = 0; i < maxFrames && SceneManager.GetActiveScene().name == "MainGame"; i++)
        {
            Frames(1);
            var game = EngineHost.Live<Game>().SingleOrDefault();
            // No game is live between games, for example while a switch is shown. SingleOrDefault
            // would throw if two were live at once.
            if (game == null) continue;
            // A name is added only when it differs from the last one recorded. A game that stays
            // on screen for many frames is counted once, but one that comes back after another
            // game is counted again.
            if (seen.LastOrDefault() != game.name) seen.Add(game.name);
            // Every coin in the box is collected each frame, so each game scores its coin as soon
            // as it appears.
            foreach (var coin in Physics2D.OverlapBoxAll(Vector2.zero, new Vector2(1, 1), 0f, 1 << 7))
                coin.GetComponent<Collectable>().Collect(new GameObject("Character"));
        }
    }

    [Fact]
    public void ASessionPlaysItsGamesWithTheRaceBetweenRoundsAndReachesTheResultsWithEachScore()
    {
        MicroGame("Coins");
        MicroGame("Stars");
        MicroGame("Race_Test");
        MainGameScene.Hand(new[] { "Coins", "Stars", "Race_Test" }, 2, 2);
        SceneManager.LoadScene("MainGame");
        Frames(1);

        var seen = new List<string>();
        PlayAndCollect(60, seen);
        Assert.Equal(100, MainGameSystem.score);
        // One coin's 100 points should move the trophy bar only a little, between 1% and 10% of
        // its full width.
        Assert.InRange(MainGameSystem.Instance.trophyProgress.localScale.x, 0.01f, 0.1f);
        PlayAndCollect(1500, seen);

        Assert.Equal(7, seen.Count);
        // Of the seven games seen, the race comes first, third and seventh, between the rounds of
        // the other games.
        Assert.Equal(new[] { 0, 2, 6 }, Enumerable.Range(0, 7).Where(i => seen[i] == "Race_Test"));
        Assert.Equal("EndGame", SceneManager.GetActiveScene().name);
        // Each game's coin was collected once, so each one has 100 in the tracker handed over to
        // the results.
        Assert.Equal(new Dictionary<string, int> { ["Coins"] = 100, ["Stars"] = 100, ["Race_Test"] = 100 }, InputManager.Instance.lastScoreTracker);
        Frames(90);
        // The total of 300 is the three games' 100 each.
        Assert.StartsWith("scene=EndGame score=300 gold=", Host.State());
        Assert.EndsWith("trophy=none try again", Host.State());
    }

    [Fact]
    public void TheResultsScreenSavesTheSessionAndAHeldButtonReturnsToTheHub()
    {
        MicroGame("Coins");
        PlaySession(2, "Coins");
        PlayAndCollect(300);
        Frames(30);
        Assert.Equal("scene=EndGame static", Host.State());

        // Waiting 90 frames and pressing the button leaves the results screen for the hub. The
        // reset below then shows that the session's game switch was written to file.
        Type("wait 90", "button");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        EngineHost.Reset();
        new GameObject("SaveSystem").AddComponent<SaveSystem>();
        Assert.Equal(1, SaveSystem.Instance.GetSaveDataAtIndex(0).numGameSwitches);
    }

    [Fact]
    public void ATwoPlayerSessionCountsEachPlayersScoreApartAndTheResultsNameTheWinner()
    {
        Walk("Walk");
        MainGameMPScene.Hand(new[] { "Walk" }, 1, 3);
        SceneManager.LoadScene("MainGameMP");
        // The second player stops. The first walks right for 60 frames and reaches the coin, so
        // only player 0 scores.
        Type("p2 stop", "wait 30", "right", "wait 60", "stop");

        var session = MainGameSystem.Instance;
        // The tracker is indexed by player, and each index keeps its own score per game.
        Assert.Equal(100, session.scoreTrackerMP[0]["Walk"]);
        Assert.Equal(0, session.scoreTrackerMP[1]["Walk"]);
        Assert.Equal(2, EngineHost.Live<MPCameraFix>().Count());

        Frames(180);
        Assert.Equal("EndGameMP", SceneManager.GetActiveScene().name);
        Frames(180);
        // Both players have to press: each press removes that player's prompt, and the hub loads
        // only after the second one.
        Assert.Equal("scene=EndGameMP left=100 right=0 winner=left press-left press-right", Host.State());
        Type("button");
        Assert.Equal("scene=EndGameMP left=100 right=0 winner=left press-right", Host.State());
        Type("p2 button");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(1, SaveSystem.Instance.GetSaveData().mpLeftSideWon);
    }

    [Fact]
    public void BankedScoreLevelsThePlayerUpInTheHubAndTheNextSessionHoldsTheUnlockedGame()
    {
        foreach (string name in new[] { "Coins", "Stars", "Race_Test", "Gems" }) MicroGame(name);
        // A name starting with Race_ gets the Racing genre, everything else Action. Gems unlocks
        // at level 2, so it is the game that opens on the first level-up.
        InputManager.Instance.progression = new[] { ("Coins", 1), ("Stars", 1), ("Race_Test", 1), ("Gems", 2), ("Ruby", 3) }
            .Select(g => new InputManager.GameProgression { gameName = g.Item1, unlockLevel = g.Item2, genre = g.Item1.StartsWith("Race_") ? "Racing" : "Action" })
            .ToList();
        var save = SaveSystem.Instance.GetSaveData();
        // Starting both at 9900 means a single 100-point coin brings the score to 10000, which is
        // the threshold.
        save.totalScore = save.unlockNextScore = 9900;

        PlaySession(2, "Coins");
        PlayAndCollect(300);
        Type("wait 90", "button");
        Frames(2);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Right after the hub loads, the HUD does not yet show the new total; it shows SCORE 10000
        // only 60 frames later.
        Assert.NotEqual("SCORE 10000", HudLine(8));
        Frames(60);
        Assert.Equal("SCORE 10000", HudLine(8));
        Assert.Equal("LEVEL 2   NEXT 10000", HudLine(9));
        Assert.Equal("Gems", InputManager.Instance.GetUnlockedLevelName());

        Frames(180);
        // The list of unlocked games, with the racing game returned separately in race, is used to
        // start the next session.
        string[] list = HUDManager.instance.gameProgression.GetGameList(out string race, out _);
        Assert.Contains("Gems", list);
        MainGameScene.Hand(list.Append(race).ToArray(), 1, 1);
        SceneManager.LoadScene("MainGame");
        Frames(1);
        PlayAndCollect(1000);
        Type("wait 90", "button");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        EngineHost.Reset();
        new GameObject("SaveSystem").AddComponent<SaveSystem>();
        Assert.Equal(1, SaveSystem.Instance.GetSaveDataAtIndex(0).unlockIndex);
        // 10400 is the 10000 from the first session plus 400 from the second.
        Assert.Equal(10400, SaveSystem.Instance.GetSaveDataAtIndex(0).totalScore);
    }
}

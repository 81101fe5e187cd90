using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the player afresh: the first scene's objects, a save folder of its own, the game's statics reset.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// A fresh folder per test, so that no save carries over into another test.
    /// </summary>
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "arcade-test-" + Guid.NewGuid());
    protected readonly Host host;

    protected GameTest()
    {
        // Cleared first, so that nothing of the last test is live while the statics are reset.
        EngineHost.Reset();
        Directory.CreateDirectory(dataPath);
        MainGameSystem.score = 0;
        MainGameSystem.curEvent = 0;
        MainGameSystem.isDailyChallenge = false;
        ChallengeModes.challengeLeaderboardName = null;
        MainGameSystem.gameplayListData = null;
        MainGameSystem.deterministicValue = 0;
        MainMenuManager.returnState = 0;
        MainMenuManager.scrollState = MainMenuManager.ScrollState.None;
        // the hub's HUD counts the score up from the total it first saw, kept for the whole run of the program
        typeof(HUDManager).GetField("prevScore", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0L);
        MainGameSystem.isArcadeMode = false;
        ArcadeModeArcade.atArcadePos = false;
        BossGameSystem.isFinalForm = false;
        WorldMapManager.worldNo = -1;
        // Started last, so that the first scene sees the cleared statics.
        host = Host.Start(dataPath);
    }

    public void Dispose()
    {
        // An exception the engine caught during the test fails it; checked before Reset.
        Assert.Empty(EngineHost.Exceptions);
        EngineHost.Reset();
        // Recursive, since the saves write files into the folder.
        Directory.Delete(dataPath, true);
    }

    protected static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineHost.Step();
    }

    protected void Type(params string[] lines)
    {
        foreach (string line in lines)
            foreach (int frames in host.Command(line)) Frames(frames);
    }

    // A direction pressed for two frames and let go: a held direction repeats.
    protected void Tap(int dx, int dy)
    {
        host.handler.OnMove(EngineHost.Input(new Vector2(dx, dy)));
        // Two frames pressed, then two released, so that the move counts once.
        Frames(2);
        host.handler.OnMove(EngineHost.Input(Vector2.zero));
        Frames(2);
    }

    protected static string Scene => SceneManager.GetActiveScene().name;

    // Presses of the button, ten frames apart.
    protected static string[] Shots(int n) => Enumerable.Range(0, n).SelectMany(i => new[] { "button", "wait 10" }).ToArray();

    // What the state line shows as name=value.
    protected static string Field(string name) => Host.State().Split(' ').SingleOrDefault(p => p.StartsWith(name + "="))?.Substring(name.Length + 1);

    // A micro-game prefab as Resources serves it: a Game with its music and camera, and a coin.
    protected static GameObject MicroGame(string name)
    {
        var prefab = Build.GamePrefab(name).gameObject;
        // Layer 7 is the layer that EventTests' overlap mask 1 << 7 finds.
        var coin = Build.Child(prefab, "Coin", layer: 7);
        coin.AddComponent<BoxCollider2D>();
        var collectable = coin.AddComponent<Collectable>();
        collectable.collectScore = 100;
        collectable.spawnScore = true;
        // Registered under Gamepacks/, where the sessions load their games from.
        EngineHost.Resource("Gamepacks/" + name, prefab);
        return prefab;
    }

    // A main session of registered games, handed on and loaded as the hub's pipes do: one round, switching games
    // every timeBetween seconds, seeded (as a challenge hands one on) so that a run plays as the one before.
    protected static void PlaySession(int timeBetween, params string[] games) => PlaySeeded(2, timeBetween, games);

    // The same session with the seed that the games' random values follow, so that a test can aim at what they spawn.
    protected static void PlaySeeded(int seed, int timeBetween, params string[] games)
    {
        MainGameScene.Hand(games, 1, timeBetween);
        // Set before the scene loads, so that the session starts from the seed.
        MainGameSystem.gameplayListData.deterministic = true;
        MainGameSystem.deterministicValue = seed;
        SceneManager.LoadScene("MainGame");
        // One frame, so that the scene's objects are in place before the caller goes on.
        Frames(1);
    }

    // An arcade run of one game as a cabinet hands it, with the seed that its random values follow.
    protected static void PlayArcade(string game, int seed = 0)
    {
        MainArcadeScene.Hand(game);
        MainArcadeSystem.gameplayListData.deterministic = true;
        MainArcadeSystem.deterministicValue = seed;
        // No frame is stepped; the callers wait for the title themselves.
        SceneManager.LoadScene("MainArcade");
    }

    // The main session scene with its own test list, switching the named test games.
    protected static MainGameSystem Session(params string[] games)
    {
        foreach (string name in games) MicroGame(name);
        return MainGameScene.Create(games);
    }
}

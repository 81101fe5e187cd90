using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the player afresh: the first scene's objects, a save folder of its own, the game's statics reset.
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "arcade-test-" + Guid.NewGuid());
    protected readonly PlatformerLevel level;

    protected GameTest()
    {
        EngineHost.Reset();
        Directory.CreateDirectory(dataPath);
        MainGameSystem.score = 0;
        MainGameSystem.curEvent = 0;
        MainGameSystem.gameplayListData = null;
        level = PlatformerLevel.StartGame(dataPath);
    }

    public void Dispose()
    {
        Assert.Empty(EngineHost.Exceptions);
        EngineHost.Reset();
        Directory.Delete(dataPath, true);
    }

    protected static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineHost.Step();
    }

    protected void Type(params string[] lines)
    {
        foreach (string line in lines)
            foreach (int frames in level.Command(line)) Frames(frames);
    }

    protected static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    // A micro-game prefab as Resources serves it: a Game with its music and camera, and a coin.
    protected static GameObject MicroGame(string name)
    {
        var prefab = EngineHost.Prefab(name);
        var game = prefab.AddComponent<Game>();
        game.bgm = Child(prefab, "Music").AddComponent<AudioSource>();
        game.cam = Child(prefab, "Camera").AddComponent<Camera>();
        var coin = Child(prefab, "Coin");
        coin.layer = 7;
        coin.AddComponent<BoxCollider2D>();
        var collectable = coin.AddComponent<Collectable>();
        collectable.collectScore = 100;
        collectable.spawnScore = true;
        EngineHost.Resource("Gamepacks/" + name, prefab);
        return prefab;
    }

    // The main session scene: MainGameSystem with its HUD, static screen and pause menu, switching the named games.
    protected static MainGameSystem Session(params string[] games)
    {
        foreach (string name in games) MicroGame(name);
        var root = new GameObject("MainGame");
        root.SetActive(false);
        var session = root.AddComponent<MainGameSystem>();
        session.testGameList = games;
        session.testGameRacing = "";
        session.testRunIterations = 1;
        session.testRunNumGames = games.Length;
        session.testTimeBetweenMin = 2;
        session.testTimeBetweenMax = 2;
        session.staticScreen = Child(root, "Static");
        session.mainCamera = Child(root, "MainCamera");
        session.staticAudio = Child(root, "StaticAudio").AddComponent<AudioSource>();
        session.canvas = Child(root, "Canvas");
        session.flashProgress = Child(session.canvas, "Flash");
        session.flashProgress2 = Child(session.canvas, "Flash2");
        session.raceProgress = Child(session.canvas, "RaceProgress").transform;
        session.trophyProgress = Child(session.canvas, "TrophyProgress").transform;
        session.trophyImage = Child(session.canvas, "Trophy").AddComponent<Image>();
        session.trophies = new[] { PlatformerLevel.Blank("bronze"), PlatformerLevel.Blank("silver"), PlatformerLevel.Blank("gold") };
        session.scoreImages = new Image[4];
        for (int i = 0; i < 4; i++) session.scoreImages[i] = Child(session.canvas, "Digit" + i).AddComponent<Image>();
        session.scoreSprites = new Sprite[10];
        for (int i = 0; i < 10; i++) session.scoreSprites[i] = PlatformerLevel.Blank(i.ToString());
        session.pauseMenu = Child(root, "PauseMenu").AddComponent<PauseMenu>();
        root.SetActive(true);
        return session;
    }
}

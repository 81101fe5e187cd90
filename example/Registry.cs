// The engine data that the game loads by name: its scenes (SceneManager.LoadScene), its prefabs (Resources.Load:
// Gamepacks/, Gamepacks/Standalone/, Bosspacks/) and InputManager's catalogue of games, which the first scene holds.
// Each builder file has a static Register() that names what it builds here; RegisterAll calls them all.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Registry
{
    public static readonly List<InputManager.GameProgression> Progression = new List<InputManager.GameProgression>();
    public static readonly List<InputManager.ArcadeData> Arcades = new List<InputManager.ArcadeData>();
    public static readonly List<InputManager.GameIcons> Icons = new List<InputManager.GameIcons>();
    static readonly Dictionary<string, Func<string>> sceneShows = new Dictionary<string, Func<string>>();
    static readonly Dictionary<string, Func<Game, string>> gameShows = new Dictionary<string, Func<Game, string>>();

    public static void RegisterAll()
    {
        Progression.Clear();
        Arcades.Clear();
        Icons.Clear();
        sceneShows.Clear();
        gameShows.Clear();
        foreach (Type type in typeof(Registry).Assembly.GetTypes().OrderBy(t => t.Name))
            type.GetMethod("Register", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null)?.Invoke(null, null);
    }

    public static void Scene(string name, Action build, Func<string> shows = null)
    {
        EngineHost.Scene(name, build);
        if (shows != null) sceneShows[name] = shows;
    }

    public static void Prefab(string path, GameObject prefab) => EngineHost.Resource(path, prefab);

    // A micro-game: its Gamepack, its place in the player's progression and its icons; shows says what its screen shows.
    public static void Game(string name, int unlockLevel, GameObject prefab, Func<Game, string> shows = null, string genre = "Action")
    {
        Gamepack(name, prefab, shows);
        Progression.Add(new InputManager.GameProgression { gameName = name, genre = genre, unlockLevel = unlockLevel });
    }

    // A micro-game's Gamepack and icons, out of the progression: no session deals it.
    public static void Gamepack(string name, GameObject prefab, Func<Game, string> shows)
    {
        Prefab("Gamepacks/" + name, prefab);
        // Its camera carries what every micro-game's camera does: the pixel-perfect view and the listener, which Game
        // turns off when the game plays on one screen of a two-player session.
        Camera cam = prefab.GetComponent<Game>()?.cam;
        if (cam != null && cam.GetComponent<UnityEngine.U2D.PixelPerfectCamera>() == null)
        {
            cam.gameObject.AddComponent<UnityEngine.U2D.PixelPerfectCamera>();
            cam.gameObject.AddComponent<AudioListener>();
        }
        Icons.Add(new InputManager.GameIcons
        {
            gameName = name, sprite = Build.Blank(name), arcade = Build.Blank(name + "Arcade"),
            arcadeScreen1 = Build.Blank(name + "Screen1"), arcadeScreen2 = Build.Blank(name + "Screen2")
        });
        if (shows != null) gameShows[name] = shows;
    }

    // A boss stage in the player's progression: "Boss_<Scene>", which GameProgression deals on its own. It goes first in
    // the list, so that its level unlocks it rather than a game of the same level.
    public static void Boss(string scene, int unlockLevel) =>
        Progression.Insert(0, new InputManager.GameProgression { gameName = "Boss_" + scene, genre = "Boss", unlockLevel = unlockLevel });

    public static void Shows(string gameName, Func<Game, string> shows) => gameShows[gameName] = shows;

    // The micro-game's own part of the state line.
    public static string ShowGame(Game game)
    {
        string name = game.name.Replace("(Clone)", "");
        string key = gameShows.Keys.Where(k => name == k || name.StartsWith(k + "_")).OrderByDescending(k => k.Length).FirstOrDefault();
        return key == null ? "" : gameShows[key](game);
    }

    public static string ShowScene(string scene) => sceneShows.TryGetValue(scene, out var shows) ? shows() : "";
}

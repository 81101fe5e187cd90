// The engine's part for the example and the tests: the objects of the game's first scene (InputManager with its
// catalogue of games, SaveSystem saving under the data path, player 1's GameInputHandler with its PlayerInput), then
// PlayerInput's part for typed lines, and the line of what the player sees.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Host
{
    public SaveSystem save;
    public GameInputHandler handler;
    public GameInputHandler handler2;

    // The first scene's objects, after every scene and prefab is registered.
    public static Host Start(string dataPath)
    {
        EngineHost.DataPath = dataPath;
        Registry.RegisterAll();
        var host = new Host();

        var im = new GameObject("InputManager");
        im.SetActive(false);
        var input = im.AddComponent<InputManager>();
        input.numbers = Build.Blanks("number", 10);
        input.numbersTransparent = Build.Blanks("numberT", 10);
        input.smallNumbers = Build.Blanks("small", 12);
        input.letters = Build.Blanks("letter", 26);
        input.lettersTransparent = Build.Blanks("letterT", 26);
        input.smallLetters = Build.Blanks("smallLetter", 26);
        input.additionalFonts = new InputManager.FontSprite[0];
        input.additionalSmallFonts = new InputManager.FontSprite[0];
        input.globalBlankSprite = Build.Blank("blank");
        input.globalReplaceSprite = Build.Blank("replace");
        input.coinClip = Build.Clip("coin");
        input.progression = new List<InputManager.GameProgression>(Registry.Progression);
        input.arcadeData = new List<InputManager.ArcadeData>(Registry.Arcades);
        input.gameIcons = Registry.Icons.ToArray();

        var score = EngineHost.Prefab("Score");
        var popup = score.AddComponent<Score>();
        popup.digit = Build.Child<SpriteRenderer>(score, "Digit");
        input.scorePrefab = score;
        im.SetActive(true);

        host.save = new GameObject("SaveSystem").AddComponent<SaveSystem>();
        host.handler = Join("Player1");
        return host;
    }

    public static GameInputHandler Join(string name)
    {
        var player = new GameObject(name);
        player.SetActive(false);
        var handler = player.AddComponent<GameInputHandler>();
        handler.playerInput = EngineHost.JoinPlayer(player);
        player.SetActive(true);
        return handler;
    }

    // Plays PlayerInput's part for one typed line: a direction is held until another or "stop", the button and pause
    // are pressed and let go; "p2 LINE" is the second player's, who joins with their first line. Returns the frames to
    // advance.
    public IEnumerable<int> Command(string line)
    {
        string[] words = line.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) yield break;
        var to = handler;
        if (words[0] == "p2")
        {
            to = handler2 ??= Join("Player2");
            words = words.Skip(1).ToArray();
            if (words.Length == 0) yield break;
        }
        var move = new Dictionary<string, Vector2>
        {
            ["left"] = new Vector2(-1, 0), ["right"] = new Vector2(1, 0), ["up"] = new Vector2(0, 1), ["down"] = new Vector2(0, -1)
        };
        if (move.TryGetValue(words[0], out Vector2 dir) || words[0] == "stop")
        {
            to.OnMove(EngineHost.Input(dir));
            yield return 30;
        }
        else if (words[0] == "button")
        {
            to.OnButton(EngineHost.Input(true));
            yield return 20;
            to.OnButton(EngineHost.Input(false));
        }
        else if (words[0] == "pause")
        {
            to.OnPause(EngineHost.Input(true));
            yield return 1;
            to.OnPause(EngineHost.Input(false));
        }
        else if (words[0] == "wait" && words.Length > 1 && int.TryParse(words[1], out int frames))
            yield return frames;
        else
            Console.Error.WriteLine("unknown command: " + line + " (left, right, up, down, stop, button, pause, wait N, p2 LINE)");
    }

    // What the player sees: the active scene, what that scene shows, and each micro-game on screen with its own part.
    public static string State()
    {
        string scene = SceneManager.GetActiveScene().name;
        var parts = new List<string> { "scene=" + scene, Registry.ShowScene(scene) };
        foreach (Game game in EngineHost.Live<Game>())
            parts.Add("game=" + game.name.Replace("(Clone)", "") + " " + Registry.ShowGame(game));
        return string.Join(" ", parts.Where(p => p.Trim() != "")).Trim();
    }
}

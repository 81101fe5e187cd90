// The engine's part for the example: the objects of the game's first scene (InputManager, SaveSystem, a player's
// GameInputHandler) and the standalone Platformer level, built in code with blank placeholders for the art, as the
// scene and its prefabs would hold them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class PlatformerLevel
{
    public InputManager input;
    public SaveSystem save;
    public GameInputHandler handler;
    public PlatformerSystem system;
    public PlatformerCharacter character;

    public static Sprite Blank(string name) => new Sprite { name = name };

    static Sprite[] Font(string prefix, int count)
    {
        var sprites = new Sprite[count];
        for (int i = 0; i < count; i++) sprites[i] = Blank(prefix + i);
        return sprites;
    }

    static GameObject Child(GameObject parent, string name, float x, float y, int layer = 0)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static BoxCollider2D Box(GameObject parent, string name, float x, float y, float w, float h, int layer)
    {
        var box = Child(parent, name, x, y, layer).AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        return box;
    }

    // The first scene: InputManager, SaveSystem (saving under dataPath) and player 1's GameInputHandler.
    public static PlatformerLevel StartGame(string dataPath)
    {
        EngineHost.DataPath = dataPath;
        var level = new PlatformerLevel();

        var im = new GameObject("InputManager");
        im.SetActive(false);
        level.input = im.AddComponent<InputManager>();
        level.input.numbers = Font("number", 10);
        level.input.numbersTransparent = Font("numberT", 10);
        level.input.smallNumbers = Font("small", 10);
        level.input.letters = Font("letter", 26);
        level.input.lettersTransparent = Font("letterT", 26);
        level.input.smallLetters = Font("smallLetter", 26);
        level.input.additionalFonts = new InputManager.FontSprite[0];
        level.input.additionalSmallFonts = new InputManager.FontSprite[0];
        level.input.globalBlankSprite = Blank("blank");
        level.input.coinClip = new AudioClip { name = "coin" };

        var score = EngineHost.Prefab("Score");
        var popup = score.AddComponent<Score>();
        popup.digit = Child(score, "Digit", 0, 0).AddComponent<SpriteRenderer>();
        level.input.scorePrefab = score;
        im.SetActive(true);

        level.save = new GameObject("SaveSystem").AddComponent<SaveSystem>();

        var player = new GameObject("Player1");
        player.SetActive(false);
        level.handler = player.AddComponent<GameInputHandler>();
        level.handler.playerInput = EngineHost.JoinPlayer(player);
        player.SetActive(true);
        return level;
    }

    // The standalone Platformer level: ground with a pit, a coin, and the finish button at the far end.
    public void BuildPlatformer()
    {
        var root = new GameObject("Platformer");
        root.SetActive(false);
        var game = root.AddComponent<Game>();
        system = root.AddComponent<PlatformerSystem>();

        game.bgm = Child(root, "Music", 0, 0).AddComponent<AudioSource>();
        var cam = Child(root, "Camera", 0, 3).AddComponent<Camera>();
        game.cam = cam;
        system.cam = cam;

        system.HUDBase = Child(root, "HUDBase", 0, 0);
        system.HUD = Child(system.HUDBase, "HUD", 0, 0).AddComponent<Tilemap>();
        system.lifeLocation = Blank("lifeLocation");
        system.scoreLocation = Blank("scoreLocation");
        system.HUD.SetTile(new Vector3Int(1, 8, 0), new Tile { sprite = system.lifeLocation });
        system.HUD.SetTile(new Vector3Int(10, 8, 0), new Tile { sprite = system.scoreLocation });
        system.titleScreen = Child(root, "Title", 0, 0);
        system.readyScreen = Child(root, "Ready", 0, 0);
        system.gameOverScreen = Child(root, "GameOver", 0, 0);
        system.titleScreen.SetActive(false);
        system.readyScreen.SetActive(false);
        system.gameOverScreen.SetActive(false);
        system.buttonPushed = Blank("buttonPushed");
        system.finishButton = Child(root, "FinishButton", 25, -0.1f).transform;
        system.finishButton.gameObject.AddComponent<SpriteRenderer>().sprite = Blank("button");

        Box(root, "Ground", -1, -0.5f, 18, 1, 6);
        Box(root, "Ground2", 19.75f, -0.5f, 20.5f, 1, 6);
        Box(root, "Coin", 3, 0.5f, 0.5f, 0.5f, 7).gameObject.AddComponent<Collectable>().collectScore = 100;

        var body = Child(root, "Character", 0, 0);
        character = body.AddComponent<PlatformerCharacter>();
        character.game = game;
        character.platCamera = cam;
        character.jumpVel = 12;
        character.gravity = -40;
        character.jumpSlowdown = 40;
        character.xVelMax = 5;
        character.xAccel = 20;
        character.velocityScaler = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        character.footPos = new[] { Child(body, "FootL", -0.15f, 0).transform, Child(body, "FootR", 0.15f, 0).transform };
        character.topPos = new[] { Child(body, "Top", 0, 1).transform };
        character.rightPositions = new[] { Child(body, "Right", 0.25f, 0.5f).transform };
        character.leftPositions = new[] { Child(body, "Left", -0.25f, 0.5f).transform };
        var sprite = Child(body, "Sprite", 0, 0);
        character.charSprite = sprite.AddComponent<SpriteRenderer>();
        character.idle = Blank("idle");
        character.jump = Blank("jump");
        character.duck = Blank("duck");
        character.hurt = Blank("hurt");
        character.walking = sprite.AddComponent<SpriteAnimation>();
        character.walking.spr = new[] { Blank("walk0"), Blank("walk1") };
        character.dizzy = sprite.AddComponent<SpriteAnimation>();
        character.dizzy.spr = new[] { Blank("dizzy0"), Blank("dizzy1") };
        system.character = character;

        root.SetActive(true);
    }

    // What the player sees: the screen shown, the HUD's score and lives, and where the character is.
    public string Screen()
    {
        if (system.titleScreen.activeSelf) return "title";
        if (system.readyScreen.activeSelf) return "ready";
        if (system.gameOverScreen.activeSelf) return "game over";
        if (system.finishButton.GetComponent<SpriteRenderer>().sprite == system.buttonPushed) return "level complete";
        return "play";
    }

    public string HudDigits(List<Utils.SpriteLocations> pos, int length)
    {
        string s = "";
        for (int i = 0; pos != null && i < length; i++)
        {
            var tile = system.HUD.GetTile<Tile>(new Vector3Int(pos[0].x + i, pos[0].y, 0));
            s += tile == null ? "" : Array.IndexOf(input.numbers, tile.sprite).ToString();
        }
        return s;
    }

    public string State()
    {
        Vector3 p = character.transform.position;
        return $"screen={Screen()} score={HudDigits(system.scorePos, 7)} lives={HudDigits(system.lifePos, 1)} " +
               $"x={(int)Math.Round(p.x)} y={(int)Math.Round(p.y)}";
    }

    // Plays PlayerInput's part for one typed line: a direction is held until another or "stop", the button and pause
    // are pressed and let go. Returns the frames to advance.
    public IEnumerable<int> Command(string line)
    {
        string[] words = line.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) yield break;
        var move = new Dictionary<string, Vector2>
        {
            ["left"] = new Vector2(-1, 0), ["right"] = new Vector2(1, 0), ["up"] = new Vector2(0, 1), ["down"] = new Vector2(0, -1)
        };
        if (move.TryGetValue(words[0], out Vector2 dir) || words[0] == "stop")
        {
            handler.OnMove(EngineHost.Input(dir));
            yield return 30;
        }
        else if (words[0] == "button")
        {
            handler.OnButton(EngineHost.Input(true));
            yield return 20;
            handler.OnButton(EngineHost.Input(false));
        }
        else if (words[0] == "pause")
        {
            handler.OnPause(EngineHost.Input(true));
            yield return 1;
            handler.OnPause(EngineHost.Input(false));
        }
        else if (words[0] == "wait" && words.Length > 1 && int.TryParse(words[1], out int frames))
            yield return frames;
        else
            Console.Error.WriteLine("unknown command: " + line + " (left, right, up, down, stop, button, pause, wait N)");
    }
}

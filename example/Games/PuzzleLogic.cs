// The PuzzleLogic micro-game's prefab (swap blocks, match three): PuzzleLogic over a 6 x 8 field laid out on its
// source map, with the cursor, the special maps and a dog that may run by; its arcade form in the GeneralArcade frame,
// a level of blocks to clear and one of a score to reach.
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class PuzzleLogicPack
{
    public const int SizeX = 6, SizeY = 8;

    public static void Register()
    {
        Registry.Game("PuzzleLogic", 4, Create("PuzzleLogic"), Shows, "Puzzle");
        Registry.Prefab("Gamepacks/PuzzleLogic_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "PuzzleLogic", arcadePrefabName = "PuzzleLogic_Arcade", topScore = 2000, gameplayLevel = 20,
            pregameTransition = "", progression = ""
        });
    }

    static GameObject Create(string name)
    {
        var game = GamePrefab(name);
        var root = game.gameObject;
        var sys = root.AddComponent<PuzzleLogic>();
        sys.game = game;
        sys.cam = game.cam;
        sys.sourceMap = Tiles(root, "Field", Blank("field"), 0, 0, SizeX - 1, SizeY - 1);
        sys.specialMap1 = Tiles(root, "Special1");
        sys.specialMap2 = Tiles(root, "Special2");
        sys.specialMap3 = Tiles(root, "Special3");
        sys.pieces = Blanks("piece", 10);
        sys.disappear = Blanks("disappear", 3);
        sys.markedSprite = Blank("marked");
        sys.flashSprite1 = Blank("flash1");
        sys.flashSprite2 = Blank("flash2");
        sys.flashSprite3 = Blank("flash3");
        sys.cursor = Sprite(root, "Cursor", 1f / 3, SizeY * 2f / 3 - 1f / 3).transform;
        sys.moveAudio = Clip("move");
        sys.swapAudio = Clip("swap");
        sys.crashAudio = Clip("crash");
        sys.getAudio = new[] { Clip("get0"), Clip("get1"), Clip("get2") };
        sys.bombAudio = Clip("bomb");
        sys.BGM = Child(root, "BGM");
        sys.dog = new[] { Sprite(root, "Dog").gameObject };
        sys.dog[0].SetActive(false);
        sys.levelToScore = new[] { new PuzzleLogic.LevelToScore { levelNo = 10, score = 5000 } };
        sys.block = Child<Image>(root, "Block");
        sys.score1 = Child(root, "Score1");
        sys.score2 = Child(root, "Score2");
        return root;
    }

    // The arcade form: each level's param1 says what to get (0 blocks, 1 score), param2 how many, param3 the extra
    // kinds of blocks; the game says when it is reached.
    static GameObject Arcade()
    {
        var root = Create("PuzzleLogic_Arcade");
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(),
            new GeneralArcade.Level { levelName = "LEVEL 1", param1 = 0, param2 = 3, timer = 60 },
            new GeneralArcade.Level { levelName = "LEVEL 2", param1 = 1, param2 = 1000, param3 = 1, timer = 60 });
        frame.startingLives = 0;
        frame.gameOverOnNoLives = false;
        return root;
    }

    // The cursor's left cell (column, row from the bottom) once the field is in play, and the field row by row from
    // the top: a digit a piece (1-7, 9 the star, 10 shown as 0 the bomb), * a matched piece, . empty.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<PuzzleLogic>();
        string rows = "";
        for (int y = SizeY - 1; y >= 0; y--)
        {
            for (int x = 0; x < SizeX; x++)
            {
                var tile = sys.sourceMap.GetTile<UnityEngine.Tilemaps.Tile>(new Vector3Int(x, y, 0));
                int piece = tile == null ? -1 : System.Array.IndexOf(sys.pieces, tile.sprite);
                rows += tile == null ? '.' : piece < 0 ? '*' : (char)('0' + (piece + 1) % 10);
            }
            rows += y > 0 ? "/" : "";
        }
        Vector3 c = sys.cursor.position - sys.sourceMap.transform.position;
        return (sys.cursor.gameObject.activeSelf ? $"cursor={Mathf.RoundToInt(c.x * 1.5f - 0.5f)},{Mathf.RoundToInt(c.y * 1.5f - 0.5f)} " : "") +
               "field=" + rows;
    }
}

// The PenguinMaze micro-game's prefab: the system draws the maze itself (floor, pillars, walled sides and corners);
// the prefab holds the strip of pictures to paint (five of six columns each, one tile apiece, its outline two gems a
// side, so that the picture in the player's own square lies beside the start), the outline gems and fill tiles, the
// pickups, the star, the bomb and the spike enemy as templates. Its arcade form (PenguinMaze_Arcade) plays a drawn
// level in the GeneralArcade frame: a walled field with one picture's place marked and a hidden item.
using UnityEngine;
using static Build;

public static class PenguinMazePack
{
    public static void Register()
    {
        Registry.Game("PenguinMaze", 8, Prefab("PenguinMaze"), Shows);
        Registry.Prefab("Gamepacks/PenguinMaze_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "PenguinMaze", arcadePrefabName = "PenguinMaze_Arcade", topScore = 2000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
    }

    static PenguinMazeCollect Flashing(GameObject piece)
    {
        var collect = piece.AddComponent<PenguinMazeCollect>();
        collect.ren = piece.GetComponent<SpriteRenderer>();
        return collect;
    }

    // Pieces are small beside the penguin: only those it passes over are picked up.
    static GameObject Treasure(GameObject parent, string name, int score)
    {
        var piece = Pickup(parent, name, score, 0.3f, 0.3f).gameObject;
        Flashing(piece);
        return piece;
    }

    static GameObject Prefab(string name)
    {
        var game = GamePrefab(name);
        var root = game.gameObject;
        var sys = root.AddComponent<PenguinMazeSystem>();
        sys.game = game;
        sys.cam = game.cam;
        sys.audioSource = Child<AudioSource>(root, "Sound");
        sys.source = Grid(root, "Maze", 1f / 3f);
        sys.fill = Blank("Floor");
        sys.bar = Blank("Pillar");
        sys.sides = Blanks("Side", 4);
        sys.corners = Blanks("Corner", 10);
        sys.wallSprites = List(sys.sides);
        sys.wallSprites.AddRange(sys.corners);

        sys.player = Child(root, "Penguin", 0, 0, 10).transform;
        sys.playerRen = Sprite(sys.player.gameObject, "Sprite");
        sys.playerSprites = Blanks("penguin", 5);
        sys.playerSpritesInvul = Blanks("penguinStar", 5);
        sys.penguinDeath = Clip("death");
        sys.penguinGemGet = Clip("gem");
        sys.penguinTreasureFind = Clip("treasure");
        sys.penguinPuzzleDone = Clip("done");
        sys.penguinBounce = Clip("bounce");
        sys.eneDestroy = Clip("enemy");

        // Five pictures of one tile each, in a strip six columns a picture.
        sys.puzzle6x6 = Grid(root, "Pictures", 1f / 3f);
        for (int p = 0; p < 5; p++)
            sys.puzzle6x6.SetTile(new Vector3Int(p * 6 + (p == 4 ? 5 : 0), 0, 0), Tile(Blank("picture" + p)));
        sys.baseCollectable = Child(root, "Collected").transform;
        sys.puzzleH = Flashing(Piece(root, "GemH", 7, 0.3f));
        sys.puzzleV = Flashing(Piece(root, "GemV", 7, 0.3f));
        sys.puzzleFill = Flashing(Piece(root, "Fill"));

        sys.collectSmall = Treasure(root, "Small", 10);
        sys.collectMedium = Treasure(root, "Medium", 50);
        sys.collectLarge = Treasure(root, "Large", 200);
        sys.collectStar = Piece(root, "Star", 7, 0.3f);
        sys.enemyBomb = Piece(root, "Bomb", 9, 0.3f);
        sys.enemySpikeObj = Piece(root, "Spike", 9, 0.3f);
        sys.enemyBounce = Piece(root, "Bouncer", 9, 0.3f);
        return root;
    }

    // The arcade level: a field of 10 x 10 points (three cells each) walled round, the place of a picture at the point
    // (2, 2) and a hidden item at (5, 5); the penguin starts at the point (0, 0).
    static GameObject Arcade()
    {
        var root = Prefab("PenguinMaze_Arcade");
        var sys = root.GetComponent<PenguinMazeSystem>();
        sys.arcade = MainArcadeScene.Frame(root, root.GetComponent<Game>(),
            new GeneralArcade.Level { levelName = "LEVEL 1", gameLevelIdx = 0, timer = 60 });
        sys.arcadePuzzle = Blank("PictureMark");
        sys.arcadeHiddenItem = Blank("ItemMark");
        sys.arcadeSpike = Blank("SpikeMark");
        sys.arcadeBounceH = Blank("BouncerHMark");
        sys.arcadeBounceV = Blank("BouncerVMark");
        sys.arcadeBlank = sys.fill;
        var level = Grid(root, "Level1", 1f / 3f);
        Fill(level, sys.sides[0], -1, -1, 29, 29);
        Fill(level, sys.fill, 0, 0, 28, 28);
        level.SetTile(new Vector3Int(6, 7, 0), Tile(sys.arcadePuzzle));
        level.SetTile(new Vector3Int(15, 16, 0), Tile(sys.arcadeHiddenItem));
        sys.arcadeLevels = new[] { level };
        return root;
    }

    // What the screen shows: the penguin's place on the maze's grid.
    static string Shows(Game game)
    {
        Vector3 p = game.GetComponent<PenguinMazeSystem>().player.position;
        return $"x={Mathf.RoundToInt(p.x - 1f / 3f)} y={Mathf.RoundToInt(p.y - 1f / 3f)}";
    }
}

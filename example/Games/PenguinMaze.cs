// The PenguinMaze micro-game's prefab: the system draws the maze itself (floor, pillars, walled sides and corners);
// the prefab holds the strip of pictures to paint (five of six columns each, one tile apiece, its outline two gems a side, so that the picture in
// the player's own square lies beside the start), the outline gems and fill tiles, the pickups, the star, the bomb
// and the spike enemy as templates.
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class PenguinMazePack
{
    public static void Register() => Registry.Game("PenguinMaze", 8, Prefab(), Shows);

    static GameObject Piece(GameObject parent, string name, int layer)
    {
        var ren = Sprite(parent, name, 0, 0, layer);
        ren.gameObject.SetActive(false);
        if (layer != 0) ren.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
        return ren.gameObject;
    }

    static PenguinMazeCollect Flashing(GameObject piece)
    {
        var collect = piece.AddComponent<PenguinMazeCollect>();
        collect.ren = piece.GetComponent<SpriteRenderer>();
        return collect;
    }

    static GameObject Pickup(GameObject parent, string name, int score)
    {
        var piece = Piece(parent, name, 7);
        var collectable = piece.AddComponent<Collectable>();
        collectable.collectScore = score;
        collectable.spawnScore = true;
        Flashing(piece);
        return piece;
    }

    static GameObject Prefab()
    {
        var game = GamePrefab("PenguinMaze");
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
        sys.puzzleH = Flashing(Piece(root, "GemH", 7));
        sys.puzzleV = Flashing(Piece(root, "GemV", 7));
        sys.puzzleFill = Flashing(Piece(root, "Fill", 0));

        sys.collectSmall = Pickup(root, "Small", 10);
        sys.collectMedium = Pickup(root, "Medium", 50);
        sys.collectLarge = Pickup(root, "Large", 200);
        sys.collectStar = Pickup(root, "Star", 0);
        sys.enemyBomb = Piece(root, "Bomb", 9);
        sys.enemySpikeObj = Piece(root, "Spike", 9);
        sys.enemyBounce = Piece(root, "Bouncer", 9);
        return root;
    }

    // What the screen shows: the penguin's place on the maze's grid.
    static string Shows(Game game)
    {
        Vector3 p = game.GetComponent<PenguinMazeSystem>().player.position;
        return $"x={Mathf.RoundToInt(p.x - 1f / 3f)} y={Mathf.RoundToInt(p.y - 1f / 3f)}";
    }
}

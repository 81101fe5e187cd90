// The Ski race's prefab: the skier runs down the slope, steering left/right (down to go faster, the button to push).
// Gates of a left and a right flag score when passed between them (100, more in a combo); a tree tile crashes the
// skier. The first run's slope is one of two drawn courses; the middle run lays rooms from the sections of two source
// tilemaps in turn (flags, then obstacles: a tree, a rolling rock, a sasquatch that chases the skier); coins and bushes
// lie about the first runs; the last run ends at the finish below.
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class SkiPack
{
    public static void Register()
    {
        Registry.Game("Race_Ski", 4, Create("Race_Ski"), Shows, "Racing");
        Registry.Prefab("Gamepacks/Race_Ski_Arcade", Arcade());
        // arcadePrefabName is the name of the prefab registered just above. Change both together.
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Race_Ski", arcadePrefabName = "Race_Ski_Arcade", topScore = 5000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
    }

    /// <summary>
    /// Cell size in world units for every grid here. Cell / 2 puts the skier in the middle of
    /// column 0, which is the centre of the first gate's opening between flags at -3 and 3.
    /// </summary>
    const float Cell = 2f / 3f;

    // The arcade form: the race in the GeneralArcade frame, one run down its own slope (a gate straight ahead) to the
    // finish laid from the end tilemap's rows above its last 52, with the coins and bushes lying off to the right;
    // the frame's player is the skier with its sprite ("char") and explosion.
    static GameObject Arcade()
    {
        var root = Create("Race_Ski_Arcade");
        var racer = root.GetComponent<SkiRacing>();
        var skier = Child(root, "ArcadePlayer", Cell / 2, 0);
        Sprite(skier, "char");
        Sprite(skier, "Explosion").gameObject.SetActive(false);
        var slope = Grid(root, "ArcadeSlope", Cell);
        Gate(slope, racer, -3, 3, -6);
        racer.mainTilemaps = new[] { slope };
        racer.endTilemap = Grid(root, "ArcadeEnd", Cell);
        // These two snow corners are the only tiles, so the end map spans columns -10 to 10 and
        // rows 0 to 52 with nothing drawn between them.
        Fill(racer.endTilemap, racer.blank, -10, 0, -10, 0);
        Fill(racer.endTilemap, racer.blank, 10, 52, 10, 52);
        racer.cheerStands.AddComponent<Tilemap>();
        // Coins and bushes fall in columns 4 to 6, rows -40 to -4, to the right of the arcade
        // gate's right flag at 3.
        racer.spawnBounds0 = new Utils.RectBounds { xMin = 4, xMax = 6, yMin = -40, yMax = -4 };
        racer.generalArcade = MainArcadeScene.Frame(root, racer.game, new GeneralArcade.Level { levelName = "SKI", param1 = 0, timer = 60 });
        racer.generalArcade.playerBase = skier;
        return root;
    }

    static GameObject Create(string name)
    {
        var racer = GeneralRacingPack.Create<SkiRacing>(name);
        var root = racer.gameObject;
        racer.player.transform.localPosition = new Vector3(Cell / 2, 0, 0);
        racer.playerRen = racer.player.GetComponent<SpriteRenderer>();
        racer.playerSprites = Blanks("skier", 7);
        racer.playerCrash = Sprite(racer.player, "Crash").gameObject;
        racer.explodeObj = Sprite(racer.player, "Explosion").gameObject;
        racer.explodeObj.SetActive(false);
        racer.playerCrash.SetActive(false);
        racer.endPosition = Child(root, "Finish", 0, -12).transform;
        racer.startEndPosition = Child(root, "FinishStart", 0, 0).transform;
        racer.turn = Clip("turn");
        racer.destroy = Clip("destroy");
        racer.flagGet = Clip("flagGet");
        racer.flagMiss = Clip("flagMiss");

        racer.blank = Blank("snow");
        racer.blank2 = Blank("snow2");
        racer.leftFlag = Blank("leftFlag");
        racer.rightFlag = Blank("rightFlag");
        racer.separator = Blank("separator");
        var tree = Blank("tree");
        var rock = Blank("rock");
        var sasquatch = Blank("sasquatch");
        racer.mainTilemaps = new[] { Course(root, "Slope0", racer, tree), Course(root, "Slope1", racer, tree) };
        racer.target = Grid(root, "Rooms", Cell);
        racer.sourceFlags = new[] { Rooms(root, "FlagRooms", racer) };
        racer.sourceObstacles = new[] { Rooms(root, "ObstacleRooms", racer, tree, rock, sasquatch) };

        var rolling = Piece(root, "Rock", 9);
        var rocks = rolling.AddComponent<SkiingRocks>();
        rocks.skiRacing = racer;
        rocks.neutralSprite = Blank("rockNeutral");
        racer.rockSmall = rolling;
        racer.rockLarge = Piece(root, "LargeRock", 9, 1);
        racer.rockLarge.AddComponent<SkiingRocks>().skiRacing = racer;
        var beast = Piece(root, "Sasquatch", 9);
        var chase = beast.AddComponent<SkiingSasquatch>();
        chase.racing = racer;
        chase.anim = beast.AddComponent<SpriteAnimation>();
        chase.anim.spr = Blanks("sasquatch", 2);
        // Pairs a tile sprite with the object used for it. The tree has no entry, so it stays a
        // tile.
        racer.objectReplace = new[]
        {
            new Utils.ObjectReplace { sprite = rock, obj = rolling },
            new Utils.ObjectReplace { sprite = sasquatch, obj = beast },
        };
        // Weights 0.03 and 0.02 make coins half as common again as bushes.
        racer.spawnObjects = new[]
        {
            new Utils.SpawnObjects { obj = Pickup(root, "Coin", 100).gameObject, weight = 0.03f },
            new Utils.SpawnObjects { obj = Piece(root, "Bush", 9), weight = 0.02f },
        };
        racer.spawnBounds0 = new Utils.RectBounds { xMin = -6, xMax = 6, yMin = -40, yMax = -4 };
        // The second spawn area reaches ten rows deeper than the first, down to -50.
        racer.spawnBounds1 = new Utils.RectBounds { xMin = -6, xMax = 6, yMin = -50, yMax = -4 };
        return root;
    }

    static void Gate(Tilemap map, SkiRacing racer, int left, int right, int y)
    {
        Fill(map, racer.leftFlag, left, y, left, y);
        Fill(map, racer.rightFlag, right, y, right, y);
    }

    // The first run's slope below the start (cell 0, 0): a gate straight ahead, one to the right, then a tree straight
    // ahead, and a gate far to the left.
    static Tilemap Course(GameObject root, string name, SkiRacing racer, Sprite tree)
    {
        var map = Grid(root, name, Cell);
        Gate(map, racer, -3, 3, -6);
        Gate(map, racer, 2, 7, -12);
        Fill(map, tree, 0, -18, 0, -18);
        Gate(map, racer, -8, -4, -24);
        // A lone snow tile stretches every course down to row -40 and out to column -10, the same
        // depth as spawnBounds0's yMin.
        Fill(map, racer.blank, -10, -40, -10, -40);
        return map;
    }

    // Three rooms of six rows stacked upwards, each ended by a separator (the skier enters at cell x 15): the start room
    // empty, then one with a gate and one with a gate and, beside the way, the given pieces (a tile, or an object's
    // marker).
    static Tilemap Rooms(GameObject root, string name, SkiRacing racer, params Sprite[] pieces)
    {
        var map = Grid(root, name, Cell);
        for (int r = 0; r < 3; r++)
        {
            // Room r covers rows 7r to 7r + 5, with its separator on row 7r + 6. Room 2 runs from
            // row 14 to 19 and ends at 20. The snow at columns 0 and 30 sets the width, with 15 as
            // the middle.
            Fill(map, racer.blank, 0, r * 7, 0, r * 7);
            Fill(map, racer.blank, 30, r * 7, 30, r * 7);
            Fill(map, racer.separator, 0, r * 7 + 6, 0, r * 7 + 6);
        }
        // The gates sit on rows 10 and 17, the fourth row of rooms 1 and 2, with flags at columns
        // 12 and 18 around the entry column 15.
        Gate(map, racer, 12, 18, 10);
        Gate(map, racer, 12, 18, 17);
        for (int i = 0; i < pieces.Length; i++)
            Fill(map, pieces[i], 13 + 2 * i, 14 + i, 13 + 2 * i, 14 + i);
        return map;
    }

    static string Shows(Game game) =>
        GeneralRacingPack.Shows(game) + (((SkiRacing)((RacingGame)game).racing).playerCrash.activeSelf ? " crashed" : "");
}

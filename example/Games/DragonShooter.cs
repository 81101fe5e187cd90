// The DragonShooter Gamepack: the dragon flies up over a town built from one room of the level map, again and again:
// buildings that its shots burn (20 a tile), a crate that leaves a gem or a power-up, and a tank, a tower that shoots,
// a boat and a plane, each worth its score, and a pair of Tesla towers that lays sparks between them.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class DragonShooterPack
{
    public static void Register()
    {
        Registry.Game("DragonShooter", 6, Create("DragonShooter"), Shows);
        Registry.Prefab("Gamepacks/DragonShooter_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "DragonShooter", arcadePrefabName = "DragonShooter_Arcade", topScore = 2000, gameplayLevel = 20,
            pregameTransition = "", progression = ""
        });
    }

    // The arcade form: the Gamepack in the GeneralArcade frame, one timed level: param1 rooms of the town, then its
    // finish area (the level's arcadeEnd: open grass) again and again, with a goal in the dragon's column that sends
    // "FinishLevel" to the game, which the frame receives.
    static GameObject Arcade()
    {
        var root = Create("DragonShooter_Arcade");
        var sys = root.GetComponent<DragonShooterSystem>();
        Sprite goalMark = Blank("goalMark");
        var finish = Tiles(root, "FinishArea", sys.grass, -7, 0, 7, 19);
        finish.SetTile(new Vector3Int(0, 20, 0), Tile(sys.separator));
        finish.SetTile(new Vector3Int(-1, 2, 0), Tile(goalMark));
        sys.levels[0].arcadeEnd = finish;
        var goal = Pickup(root, "Goal", 500);
        goal.message = "FinishLevel";
        sys.objectReplace = sys.objectReplace.Append(new Utils.ObjectAndTileReplace { sprite = goalMark, newTileSprite = sys.grass, obj = goal.gameObject }).ToArray();
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(),
            new GeneralArcade.Level { levelName = "TOWN", gameLevelIdx = 0, param1 = 1, timer = 10 });
        frame.startingLives = 0;
        frame.gameOverOnNoLives = false;
        return root;
    }

    public static GameObject Create(string name)
    {
        var game = GamePrefab(name);
        var root = game.gameObject;
        var sys = root.AddComponent<DragonShooterSystem>();
        sys.cam = game.cam;
        sys.objectBase = Child(root, "Objects");
        sys.separator = Blank("separator");
        sys.grass = Blank("grass");
        sys.concrete = Blank("concrete");
        sys.crate = Blank("crate");
        sys.buildings = List(Blank("building"));
        sys.collisionSprites = List();
        sys.collision2Sprites = List();
        sys.shoot = Clip("shoot");
        sys.destroyObject = Clip("destroy");
        sys.itemCollect = Clip("item");
        sys.dragonHurt = Clip("hurt");

        // One room of twenty rows of grass: a building in the dragon's column, two crates near it, and the enemies.
        Sprite tank = Blank("tank"), tower = Blank("tower"), boat = Blank("boat"), plane = Blank("plane");
        Sprite teslaLeft = Blank("teslaLeft"), teslaRight = Blank("teslaRight");
        var room = Tiles(root, "Town", sys.grass, -7, 0, 7, 19);
        room.SetTile(new Vector3Int(0, 20, 0), Tile(sys.separator));
        room.SetTile(new Vector3Int(-1, 4, 0), Tile(sys.buildings[0]));
        room.SetTile(new Vector3Int(-1, 6, 0), Tile(sys.crate));
        room.SetTile(new Vector3Int(6, 13, 0), Tile(sys.crate));
        room.SetTile(new Vector3Int(-4, 9, 0), Tile(tank));
        room.SetTile(new Vector3Int(-1, 12, 0), Tile(tower));
        room.SetTile(new Vector3Int(4, 15, 0), Tile(boat));
        room.SetTile(new Vector3Int(-1, 18, 0), Tile(plane));
        room.SetTile(new Vector3Int(2, 7, 0), Tile(teslaLeft));
        room.SetTile(new Vector3Int(6, 7, 0), Tile(teslaRight));
        sys.levels = new[] { new DragonShooterSystem.DragonShooterLevel { source = room, source2 = room, arcadeEnd = room } };
        sys.target = Tiles(root, "Target");
        sys.target.transform.localPosition = new Vector3(0, -4, 0);

        var fire = Piece(root, "EnemyFire", 9, 0.2f).AddComponent<DragonShooterBullet>();
        fire.fromPlayer = false;
        sys.enemyFire = fire.gameObject;
        sys.explosion = Piece(root, "Explosion", 0, 0);
        sys.doubleShot = Piece(root, "DoubleShot", 7, 0.5f);
        sys.tripleShot = Piece(root, "TripleShot", 7, 0.5f);
        sys.greenGem = Piece(root, "GreenGem", 7, 0.5f);
        sys.greenGem.AddComponent<Collectable>().collectScore = 500;
        sys.objectReplace = new[]
        {
            Enemy<DragonShooterTank>(root, sys, "Tank", tank, 100, 1),
            Enemy<DragonShooterTower>(root, sys, "Tower", tower, 300, 3),
            Enemy<DragonShooterBoat>(root, sys, "Boat", boat, 200, 2),
            Enemy<DragonShooterPlane>(root, sys, "Plane", plane, 200, 1),
            Enemy<DragonShooterTesla>(root, sys, "TeslaLeft", teslaLeft, 200, 2, 6),
            Enemy<DragonShooterTesla>(root, sys, "TeslaRight", teslaRight, 200, 2, 6),
        };
        var towerEnemy = sys.objectReplace[1].obj.GetComponent<DragonShooterTower>();
        towerEnemy.startShootTimer = 1;
        towerEnemy.shootIntervalTimer = 2;
        // The Tesla pair (on the walls' layer, which each one's ray looks along for the other) and the spark between.
        var spark = Piece(root, "TeslaSpark", 9, 0.8f);
        foreach (var tesla in sys.objectReplace.Skip(4).Select(pair => pair.obj.GetComponent<DragonShooterTesla>()))
        {
            tesla.teslaSpark = spark;
            tesla.downSprite = Blank("teslaDown");
        }
        sys.objectReplace[4].obj.GetComponent<DragonShooterTesla>().leftTesla = true;

        sys.player = Child(root, "Dragon", -0.5f, -3);
        sys.playerRen = sys.player.AddComponent<SpriteRenderer>();
        sys.bulletBase = Child(sys.player, "BulletBase", 0, 0.5f).transform;
        sys.playerBullets = new[] { "Shot", "ShotLeft", "ShotRight" }.Select(name => Piece(root, name, 0, 0).AddComponent<DragonShooterBullet>()).ToArray();
        return root;
    }


    static Utils.ObjectAndTileReplace Enemy<T>(GameObject root, DragonShooterSystem sys, string name, Sprite sprite, int score, int hp, int layer = 9) where T : DragonShooterEnemy, new()
    {
        var go = Piece(root, name, layer, 0.8f);
        var enemy = go.AddComponent<T>();
        enemy.system = sys;
        enemy.score = score;
        enemy.numHP = hp;
        enemy.ren = go.GetComponent<SpriteRenderer>();
        return new Utils.ObjectAndTileReplace { sprite = sprite, newTileSprite = sys.grass, obj = go };
    }

    // The enemies, gems and power-ups on the way, the Tesla pair's sparks, the buildings burned, and where the dragon is.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<DragonShooterSystem>();
        int enemies = 0, gems = 0, powerups = 0, sparks = 0, burned = 0;
        foreach (Transform t in sys.objectBase.transform)
        {
            if (t.GetComponent<DragonShooterEnemy>() != null) enemies++;
            if (t.name.StartsWith("TeslaSpark")) sparks++;
            if (t.GetComponent<Collectable>() != null) gems++;
            else if (t.gameObject.layer == 7) powerups++;
        }
        BoundsInt cells = sys.target.cellBounds;
        for (int x = cells.xMin; x < cells.xMax; x++)
            for (int y = cells.yMin; y < cells.yMax; y++)
                if (sys.target.GetTile<Tile>(new Vector3Int(x, y, 0))?.sprite == sys.concrete) burned++;
        return $"enemies={enemies} gems={gems} powerups={powerups} sparks={sparks} burned={burned} x={Mathf.RoundToInt(sys.player.transform.position.x)}";
    }
}

// The BarrelClimber micro-game (climb past barrels and logs): BarrelClimberSystem lays rooms upward from the sections
// of its source tilemap (cells of two thirds of a unit, a separator row between sections; ladders are drawn, the rest
// is solid on layer 6). The floors reach past the 6.5 units each side of the camera that the climber may walk. The
// first room: a floor with a barrel spawner at the left, a ladder up to a ledge with a gem; then a room with a spring
// and a spark, and one with a log spawner.
using System.Linq;
using UnityEngine;
using static Build;

public static class BarrelClimberPack
{
    const float Cell = 2f / 3;

    public static void Register()
    {
        Registry.Game("BarrelClimber", 9, Create("BarrelClimber"), Shows);
        Registry.Prefab("Gamepacks/BarrelClimber_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "BarrelClimber", arcadePrefabName = "BarrelClimber_Arcade", topScore = 5000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
    }

    // The arcade form: the Gamepack in the GeneralArcade frame; after one room above the first (param1), the finish
    // area: a floor whose goal sends "FinishLevel" to the game, which the frame receives.
    static GameObject Arcade()
    {
        var root = Create("BarrelClimber_Arcade");
        var system = root.GetComponent<BarrelClimberSystem>();
        MainArcadeScene.Frame(root, system.game, new GeneralArcade.Level { levelName = "CLIMB", param1 = 1, timer = 60 });
        Sprite goalMark = Blank("goalMark");
        var finish = Grid(root, "Finish", Cell);
        Fill(finish, Blank("brick"), -10, 0, 9, 0);
        Fill(finish, system.ladderTop, -6, 0, -6, 0);
        Fill(finish, goalMark, -3, 1, -3, 1);
        Fill(finish, system.separator, 0, 10, 0, 10);
        system.levels[0].arcadeEnd = finish;
        var goal = Box(root, "Goal", 0, 0, 0.5f, 0.5f, 7).gameObject;
        var collect = goal.AddComponent<Collectable>();
        collect.collectScore = 500;
        collect.message = "FinishLevel";
        goal.SetActive(false);
        system.objectReplace = system.objectReplace.Append(new Utils.ObjectAndTileReplace { sprite = goalMark, obj = goal }).ToArray();
        return root;
    }

    public static GameObject Create(string name)
    {
        var game = GamePrefab(name, 0, 3);
        var root = game.gameObject;
        var system = root.AddComponent<BarrelClimberSystem>();
        system.game = game;
        system.cam = game.cam;
        system.separator = Blank("separator");
        system.ladder = Blank("ladder");
        system.ladderTop = Blank("ladderTop");
        system.nonCollisionSprites = List(system.ladder);
        system.target = Grid(root, "Target", Cell);
        system.targetCollision = Solid(Grid(root, "Collision", Cell), 6);
        system.objectBase = Child(root, "Objects");
        system.shoot = Clip("shoot");
        system.destroyObject = Clip("destroy");
        system.jumpSFX = Clip("jump");
        system.springSFX = Clip("spring");
        system.deathSFX = Clip("death");

        Sprite brick = Blank("brick"), gemMark = Blank("gemMark"), barrelMark = Blank("barrelMark"),
            springMark = Blank("springMark"), sparkMark = Blank("sparkMark"), logMark = Blank("logMark");
        var source = Grid(root, "Source", Cell);
        Fill(source, brick, -10, 0, 9, 0);
        Fill(source, brick, -10, 5, 9, 5);
        Fill(source, system.ladderTop, 4, 5, 4, 5);
        Fill(source, system.ladder, 4, 1, 4, 4);
        Fill(source, gemMark, 0, 6, 0, 6);
        Fill(source, barrelMark, -9, 1, -9, 1);
        Fill(source, system.separator, 0, 11, 0, 11);
        Fill(source, brick, -10, 12, 9, 12);
        Fill(source, springMark, 2, 13, 2, 13);
        Fill(source, brick, 0, 16, 9, 16);
        Fill(source, sparkMark, 6, 17, 6, 17);
        Fill(source, system.separator, 0, 22, 0, 22);
        Fill(source, brick, -10, 23, 9, 23);
        Fill(source, logMark, -9, 28, -9, 28);
        Fill(source, system.separator, 0, 33, 0, 33);
        // The long ladder at the left, from floor to floor through every room.
        foreach (int y in new[] { 0, 5, 12, 23 }) Fill(source, system.ladderTop, -6, y, -6, y);
        Fill(source, system.ladder, -6, 1, -6, 4);
        Fill(source, system.ladder, -6, 6, -6, 10);
        Fill(source, system.ladder, -6, 13, -6, 21);
        Fill(source, system.ladder, -6, 24, -6, 32);
        system.levels = new[] { new BarrelClimberSystem.Level { source = source, source2 = source, arcadeEnd = source } };

        var gem = Box(root, "Gem", 0, 0, 0.5f, 0.5f, 7).gameObject;
        gem.AddComponent<Collectable>().collectScore = 100;
        gem.SetActive(false);
        system.greenGem = gem;
        var barrel = Piece<BarrelClimberBall>(root, "Barrel", system, 9, new Vector2(0.5f, 0.5f));
        barrel.xvel = 3;
        var spawner = Piece<BarrelClimberSpawner>(root, "BarrelSpawner", system, 0, Vector2.zero);
        spawner.system = system;
        spawner.obj = barrel.gameObject;
        spawner.timeBetween = 4;
        var spring = Piece<BarrelClimberSpring>(root, "Spring", system, 7, new Vector2(0.6f, 0.6f));
        spring.anim = spring.gameObject.AddComponent<SpriteAnimation>();
        spring.anim.spr = Blanks("spring", 2);
        var spark = Piece<BarrelClimberSpark>(root, "Spark", system, 9, new Vector2(0.5f, 0.5f));
        spark.speed = 2;
        spark.acc = 4;
        spark.ladderTop = system.ladderTop;
        spark.coll = spark.smallcoll = spark.GetComponent<BoxCollider2D>();
        var logLeft = Piece<BarrelClimberLog>(root, "LogLeft", system, 6, new Vector2(2, Cell));
        logLeft.xvel = 2;
        var logRight = Piece<BarrelClimberLog>(root, "LogRight", system, 6, new Vector2(2, Cell));
        logRight.xvel = -2;
        var logs = Piece<BarrelClimberLogSpawner>(root, "LogSpawner", system, 0, Vector2.zero);
        logs.system = system;
        logs.logLeft = logLeft.gameObject;
        logs.logRight = logRight.gameObject;
        system.objectReplace = new[]
        {
            new Utils.ObjectAndTileReplace { sprite = gemMark, obj = gem },
            new Utils.ObjectAndTileReplace { sprite = barrelMark, obj = spawner.gameObject },
            new Utils.ObjectAndTileReplace { sprite = springMark, obj = spring.gameObject },
            new Utils.ObjectAndTileReplace { sprite = sparkMark, obj = spark.gameObject },
            new Utils.ObjectAndTileReplace { sprite = logMark, obj = logs.gameObject },
        };

        system.player = Child(root, "Climber", 0.1f, Cell * 1.5f);
        system.playerRen = system.player.AddComponent<SpriteRenderer>();
        system.playerColl = system.player.AddComponent<BoxCollider2D>();
        system.playerColl.size = new Vector2(0.6f, 1);
        system.playerSmallerColl = system.player.AddComponent<BoxCollider2D>();
        system.playerSmallerColl.size = new Vector2(0.6f, 0.6f);
        system.walkAnim = Sprite(system.player, "Walk").gameObject;
        system.climbAnim = Sprite(system.player, "Climb").gameObject.AddComponent<SpriteAnimation>();
        system.climbAnim.spr = Blanks("climb", 2);
        system.climbAnim.gameObject.SetActive(false);
        system.idle = Blank("idle");
        system.jump = Blank("jump");
        system.deathPlayer = Blank("deathPlayer");
        return root;
    }

    // A piece of the rooms (inactive template): a BarrelClimberObject or spawner with its box on the layer.
    static T Piece<T>(GameObject root, string name, BarrelClimberSystem system, int layer, Vector2 size) where T : MonoBehaviour, new()
    {
        var piece = Child<T>(root, name, 0, 0, layer);
        if (piece is BarrelClimberObject obj) obj.system = system;
        if (size.x > 0)
        {
            piece.gameObject.AddComponent<BoxCollider2D>().size = size;
            piece.gameObject.AddComponent<SpriteRenderer>();
        }
        piece.gameObject.SetActive(false);
        return piece;
    }

    static string Shows(Game game)
    {
        var system = game.GetComponent<BarrelClimberSystem>();
        Vector3 p = system.player.transform.position;
        return $"x={p.x:0.0} y={p.y:0.0}" + (system.playerRen.sprite == system.deathPlayer ? " hit" : "");
    }
}

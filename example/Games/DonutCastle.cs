// The DonutCastle micro-game (a hammer in a castle of doors and jars): DonutCastleSystem copies its source tilemap
// (cells of two thirds of a unit): a ground floor with a jar, a ladder up to a floor with a trap door, and a door on
// it from which balls, later dragons and bouncers, come. The field wraps inside xLeft..xRight, yBottom..yTop.
using System.Linq;
using UnityEngine;
using static Build;

public static class DonutCastlePack
{
    /// <summary>
    /// A position of n * Cell + Cell / 2 is the centre of cell n. For n = -2 that gives -4/3 + 1/3
    /// = -1.
    /// </summary>
    const float Cell = 2f / 3;

    public static void Register() => Registry.Game("DonutCastle", 11, Create(), Shows);

    public static GameObject Create()
    {
        var game = GamePrefab("DonutCastle", 0, 1);
        var root = game.gameObject;
        var system = root.AddComponent<DonutCastleSystem>();
        system.game = game;
        system.xLeft = -6;
        system.xRight = 5;
        system.yBottom = -2;
        system.yTop = 5;
        system.trap = Blank("trap");
        system.trapOpen = Blank("trapOpen");
        system.door = Blank("door");
        Sprite brick = Blank("brick"), ladder = Blank("ladder"), ladderTop = Blank("ladderTop");
        // The top of the ladder is solid, so it can be stood on, and the closed trap is solid too.
        // trapOpen is not in the list.
        system.solid = List(brick, system.trap, ladderTop);
        // ladderTop is in both lists, so the top tile counts as ladder and as floor.
        system.ladder = List(ladder, ladderTop);
        system.openTrapDoorAudio = Clip("openTrap");
        system.enemyDestroy = Clip("enemyDestroy");
        system.target = Grid(root, "Target", Cell);
        system.targetCollision = Solid(Grid(root, "Collision", Cell), 6);
        var source = Grid(root, "Source", Cell);
        // The source has brick floors at rows -1 and 2, spanning columns -6..5, the same span as
        // xLeft..xRight.
        Fill(source, brick, -6, -1, 5, -1);
        Fill(source, brick, -6, 2, 5, 2);
        // The ladder fills column -4 in rows 0 and 1, and its top replaces the brick of the upper
        // floor at row 2.
        Fill(source, ladder, -4, 0, -4, 1);
        Fill(source, ladderTop, -4, 2, -4, 2);
        Fill(source, system.trap, 0, 2, 0, 2);
        Fill(source, system.door, 4, 3, 4, 3);
        system.source = source;

        var particle = Hidden(Sprite(root, "Particle").gameObject);
        system.specialGem = Pickup(root, "SpecialGem", 500);
        // The jar stands at the centre of cell (0, 0), resting on the brick row -1.
        var jar = Enemy<DonutJar>(root, "Jar", system, particle, 0 * Cell + Cell / 2);
        jar.objToSpawn = Pickup(root, "Donut", 100);
        jar.breakAudio = Clip("break");
        // Enemy leaves every piece inactive. The jar is switched on because it stands in the field
        // from the start, while the other enemies are templates.
        jar.gameObject.SetActive(true);
        system.jars = new[] { jar };

        var dragon = Enemy<DonutCastleControlObject>(root, "Dragon", system, particle, 0);
        dragon.character = DonutCastleControlObject.Character.EnemyDragonRed;
        dragon.speed = 2;
        dragon.fallspeed = 4;
        dragon.walking = Anim(dragon.gameObject, "Walk");
        dragon.climbing = Anim(dragon.gameObject, "Climb");
        dragon.climbing.gameObject.SetActive(false);
        dragon.hurt = Anim(dragon.gameObject, "Hurt");
        dragon.hurt.gameObject.SetActive(false);
        dragon.fallAudio = Clip("fall");
        var ball = Enemy<DonutCastleBall>(root, "Ball", system, particle, 0);
        ball.speed = 1;
        var bounce = Enemy<DonutCastleBounce>(root, "Bouncer", system, particle, 0);
        bounce.speed = 1;
        bounce.jumpVel = 6;
        bounce.grav = 15;
        bounce.anim = bounce.gameObject.AddComponent<SpriteAnimation>();
        bounce.anim.spr = Blanks("bounce", 2);
        // The ball has the default minTime, the dragon has 10 and the bouncer 20, in the order of
        // the header's balls, then dragons and bouncers.
        system.enemies = new[]
        {
            new DonutCastleSystem.EnemySpawn { obj = ball.gameObject },
            new DonutCastleSystem.EnemySpawn { obj = dragon.gameObject, minTime = 10 },
            new DonutCastleSystem.EnemySpawn { obj = bounce.gameObject, minTime = 20 },
        };

        // The hammer starts at the centre of cell (-2, 0), at world point (-1, 1/3).
        var player = Child<DonutPlayer>(root, "Hammer", -2 * Cell + Cell / 2, Cell / 2);
        system.player = player.transform;
        player.sys = system;
        player.speed = 3;
        player.climbSpeed = 4;
        player.ren = player.gameObject.AddComponent<SpriteRenderer>();
        player.boxColl = player.gameObject.AddComponent<BoxCollider2D>();
        // The collider is half a unit wide and one cell tall.
        player.boxColl.size = new Vector2(0.5f, Cell);
        player.walking = Anim(player.gameObject, "Walk");
        player.hitting = Anim(player.gameObject, "Hit");
        player.climbing = Anim(player.gameObject, "Climb");
        player.hurting = Anim(player.gameObject, "Hurt");
        // All four animations start hidden.
        player.walking.gameObject.SetActive(false);
        player.hitting.gameObject.SetActive(false);
        player.climbing.gameObject.SetActive(false);
        player.hurting.gameObject.SetActive(false);
        player.swipeHit = Clip("swipe");
        player.gotHit = Clip("gotHit");
        return root;
    }

    // An enemy (or a jar) on the enemies' layer; the door's templates stay inactive.
    static T Enemy<T>(GameObject root, string name, DonutCastleSystem system, GameObject particle, float x) where T : DonutEnemy, new()
    {
        // Pieces stand at height Cell / 2, the centre of row 0, on layer 9.
        var enemy = Child<T>(root, name, x, Cell / 2, 9);
        enemy.sys = system;
        enemy.destroyParticle = particle;
        enemy.gameObject.AddComponent<SpriteRenderer>();
        // A half-unit box collider is used, smaller than a cell.
        enemy.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        enemy.gameObject.SetActive(false);
        return enemy;
    }

    static GameObject Pickup(GameObject root, string name, int score)
    {
        // Pickups go on layer 7, at the origin, with a half-unit box, and stay inactive as
        // templates that the system places.
        var pickup = Box(root, name, 0, 0, 0.5f, 0.5f, 7).gameObject;
        pickup.AddComponent<Collectable>().collectScore = score;
        pickup.SetActive(false);
        return pickup;
    }

    static SpriteAnimation Anim(GameObject parent, string name)
    {
        var anim = Sprite(parent, name).gameObject.AddComponent<SpriteAnimation>();
        // Each animation gets three frames and is left enabled, with its object's active state
        // deciding whether it shows.
        anim.spr = Blanks(name, 3);
        return anim;
    }

    static string Shows(Game game)
    {
        var system = game.GetComponent<DonutCastleSystem>();
        // The hammer's cell is read from the target tilemap, on the same grid as the source.
        Vector3Int cell = system.target.WorldToCell(system.player.position);
        // Only the live DonutEnemy objects that belong to this game are counted, and jars are left
        // out, so the number is the door's enemies in the field.
        return $"cell={cell.x},{cell.y} enemies={EngineHost.Live<DonutEnemy>().Count(e => e.GetComponentInParent<Game>() == game && !(e is DonutJar))}";
    }
}

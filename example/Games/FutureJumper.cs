// The FutureJumper micro-game (hop across lanes): FutureJumperSystem lays rooms upward from the sections of its source
// tilemap (cells of two thirds of a unit, a separator row between sections): floor with a robot to punch and a road
// whose cars kill; then a river with floating platforms and a laser and a fireball shooter; then plain floor.
using UnityEngine;
using static Build;

public static class FutureJumperPack
{
    const float Cell = 2f / 3;

    /// <summary>
    /// FutureJumper is registered as game 5, with Shows as its state text.
    /// </summary>
    public static void Register() => Registry.Game("FutureJumper", 5, Create(), Shows);

    public static GameObject Create()
    {
        var game = GamePrefab("FutureJumper", 0, 3);
        var root = game.gameObject;
        var system = root.AddComponent<FutureJumperSystem>();
        system.cam = game.cam;
        system.tileSprDark = Blank("dark");
        system.tileSprLight = Blank("light");
        system.fallTile = Blank("water");
        system.roadTile = Blank("road");
        system.roadBlankTile = Blank("roadBlank");
        system.separator = Blank("separator");
        // These marker sprites are used only in the source map and in objectReplace.
        Sprite wall = Blank("wall"), robotMark = Blank("robotMark"), laserMark = Blank("laserMark"), fireMark = Blank("fireMark");
        system.collisionSprites = List(wall);
        system.collision2Sprites = List();
        system.target = Grid(root, "Target", Cell);
        // The collision grid passed through Solid is also what the bullet checks against.
        system.targetCollision = Solid(Grid(root, "Collision", Cell), 6);
        system.objectBase = Child(root, "Objects");
        // The height curve goes from 0 to 1 at the halfway point and back to 0. The move curve
        // rises linearly from 0 to 1.
        system.heightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
        system.moveCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        system.jumpSFX = Clip("jump");
        system.punchSFX = Clip("punch");
        system.deathSFX = Clip("death");
        system.destroySFX = Clip("destroy");

        // Sections are 13 columns wide (-6 to 6) and 10 rows tall. The first, rows 0 to 9, holds
        // the robot at (0,2), the road on row 4 and a wall at (-6,6). Separators sit on rows 10,
        // 21 and 32. Rows 11 to 20 hold water on row 13, the laser at (-6,15) and the fire at
        // (6,18). Rows 22 to 31 are plain.
        var source = Grid(root, "Source", Cell);
        Fill(source, system.tileSprDark, -6, 0, 6, 9);
        Fill(source, robotMark, 0, 2, 0, 2);
        Fill(source, system.roadTile, -6, 4, 6, 4);
        Fill(source, wall, -6, 6, -6, 6);
        Fill(source, system.separator, 0, 10, 0, 10);
        Fill(source, system.tileSprLight, -6, 11, 6, 20);
        Fill(source, system.fallTile, -6, 13, 6, 13);
        Fill(source, laserMark, -6, 15, -6, 15);
        Fill(source, fireMark, 6, 18, 6, 18);
        Fill(source, system.separator, 0, 21, 0, 21);
        Fill(source, system.tileSprDark, -6, 22, 6, 31);
        Fill(source, system.separator, 0, 32, 0, 32);
        system.source = source;
        // Both source fields point at the same map.
        system.source2 = source;

        // One particles template is shared by every enemy.
        var particles = Hidden(Sprite(root, "Particles").gameObject);
        var robot = Enemy<FutureJumperRobot>(root, "Robot", system, particles);
        robot.ren = robot.GetComponent<SpriteRenderer>();
        robot.dirSpr = Blanks("robotDir", 4);
        // One inactive bullet on layer 9 is the shot of both shooters. Each shooter fires every 2
        // time units, and the laser's dir is 3 along x.
        var bullet = Child<FutureShooterEnemyBullet>(root, "Bullet", 0, 0, 9);
        bullet.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
        bullet.gameObject.AddComponent<SpriteRenderer>();
        bullet.targetCollision = system.targetCollision;
        bullet.gameObject.SetActive(false);
        var laser = Enemy<FutureJumperLaserShooter>(root, "Laser", system, particles);
        laser.dir = new Vector3(3, 0, 0);
        laser.obj = bullet.gameObject;
        laser.timeBetween = 2;
        laser.shootSFX = Clip("laser");
        var fire = Enemy<FutureJumperFireballShooter>(root, "Fireball", system, particles);
        fire.obj = bullet.gameObject;
        fire.timeBetween = 2;
        fire.shootSFX = Clip("fireball");
        system.objectReplace = new[]
        {
            new Utils.ObjectReplace { sprite = robotMark, obj = robot.gameObject },
            new Utils.ObjectReplace { sprite = laserMark, obj = laser.gameObject },
            new Utils.ObjectReplace { sprite = fireMark, obj = fire.gameObject },
        };

        // A car is 1.2 x 0.5 on layer 9. The platform is 1.8 x 0.5 on layer 4. Both wrap at a
        // distance of 9.
        var car = Mover(root, "Car", game.cam, 9, new Vector2(1.2f, 0.5f));
        system.cars = new[] { car };
        system.platform = Mover(root, "Platform", game.cam, 4, new Vector2(1.8f, 0.5f));

        // Cell / 2 puts the player at the centre of cell (0,0), at (1/3, 1/3).
        var player = Child(root, "Player", Cell / 2, Cell / 2);
        system.player = player.transform;
        system.playerDirs = new GameObject[4];
        // The four direction objects each get a 3-frame hop animation and an inactive Fist child.
        for (int i = 0; i < 4; i++)
        {
            var dir = Sprite(player, "Dir" + i);
            dir.gameObject.AddComponent<SpriteAnimation>().spr = Blanks("hop" + i + "_", 3);
            Sprite(dir.gameObject, "Fist").gameObject.SetActive(false);
            system.playerDirs[i] = dir.gameObject;
        }
        system.punchSprites = Blanks("punch", 4);
        var death = Sprite(player, "Death");
        system.deathAnim = death.gameObject.AddComponent<SpriteAnimation>();
        system.deathAnim.spr = Blanks("death", 3);
        death.gameObject.SetActive(false);
        return root;
    }

    static T Enemy<T>(GameObject root, string name, FutureJumperSystem system, GameObject particles) where T : FutureJumperEnemy, new()
    {
        // Every enemy is an inactive template on layer 9 with a 0.5 collider. Its wreck sprite is
        // named from the enemy's name, for example "RobotWreck".
        var enemy = Child<T>(root, name, 0, 0, 9);
        enemy.sys = system;
        enemy.gameObject.AddComponent<SpriteRenderer>();
        enemy.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        enemy.destroyParticles = particles;
        enemy.destroySprite = Blank(name + "Wreck");
        enemy.gameObject.SetActive(false);
        return enemy;
    }

    // A car or a floating platform that the lanes spawn: it runs sideways and wraps around the camera.
    static GameObject Mover(GameObject root, string name, Camera cam, int layer, Vector2 size)
    {
        var move = Child<FutureShooterHMove>(root, name, 0, 0, layer);
        move.cam = cam;
        move.wrapDist = 9;
        move.gameObject.AddComponent<BoxCollider2D>().size = size;
        move.gameObject.AddComponent<SpriteRenderer>();
        move.gameObject.SetActive(false);
        return move.gameObject;
    }

    static string Shows(Game game)
    {
        var system = game.GetComponent<FutureJumperSystem>();
        Vector3Int cell = system.target.WorldToCell(system.player.position);
        // The cell is read from the target grid. The player counts as dead when all four direction
        // objects are inactive.
        return $"cell={cell.x},{cell.y}" + (System.Array.TrueForAll(system.playerDirs, d => !d.activeSelf) ? " dead" : "");
    }
}

// The SlimeFall micro-game (fall through rooms): SlimeFallSystem lays rooms downward from the sections of its source
// tilemap (cells of two thirds of a unit, a separator row above each section). The first room: walls, a coin to the
// left, a ledge to bounce on, and a bed of spikes on the right with a flame shooter standing in it; the others: a
// ledge, a floater, a spike that sweeps its row.
using UnityEngine;
using static Build;

public static class SlimeFallPack
{
    /// <summary>
    /// Every grid here is built with this cell size, so a cell coordinate in the source, arcade and
    /// target tilemaps lands on the same world spot: cell (3, 6) sits at (2, 4) units from its
    /// grid's origin.
    /// </summary>
    const float Cell = 2f / 3;

    public static void Register()
    {
        Registry.Game("SlimeFall", 7, Create("SlimeFall"), Shows);
        Registry.Prefab("Gamepacks/SlimeFall_Arcade", Arcade());
        // The arcadePrefabName here must match the last part of the prefab path registered just
        // above, since the two are otherwise unconnected strings.
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "SlimeFall", arcadePrefabName = "SlimeFall_Arcade", topScore = 5000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
    }

    // The arcade form: the Gamepack in the GeneralArcade frame, falling through two drops of two rooms each (the
    // arcade tilemap's first section between them, its second at the end); each drop scores the time left.
    static GameObject Arcade()
    {
        var root = Create("SlimeFall_Arcade");
        var system = root.GetComponent<SlimeFallSystem>();
        system.arcade = MainArcadeScene.Frame(root, system.game, new GeneralArcade.Level { levelName = "SLIME FALL", timer = 30 });
        // Both levels draw from the same source tilemap, two sections apiece, with the same 30
        // seconds as the frame's own timer.
        system.levels = new[]
        {
            new SlimeFallSystem.ArcadeLevel { section = system.source, numSections = 2, seconds = 30 },
            new SlimeFallSystem.ArcadeLevel { section = system.source, numSections = 2, seconds = 30 },
        };
        system.arcadeTilemap = Grid(root, "ArcadeSections", Cell);
        // Each arcade section spans 16 rows: walls on columns -7 and 6 for rows y0 to y0+14, then
        // a separator on row y0+15; for s = 1 that is walls on rows 16 to 30 and the separator on
        // row 31.
        for (int s = 0; s < 2; s++)
        {
            int y0 = s * 16;
            Fill(system.arcadeTilemap, Blank("wall"), -7, y0, -7, y0 + 14);
            Fill(system.arcadeTilemap, Blank("wall"), 6, y0, 6, y0 + 14);
            Fill(system.arcadeTilemap, system.separator, 0, y0 + 15, 0, y0 + 15);
        }
        return root;
    }

    public static GameObject Create(string name)
    {
        var game = GamePrefab(name, 0, 6);
        var root = game.gameObject;
        var system = root.AddComponent<SlimeFallSystem>();
        system.game = game;
        system.cam = game.cam;
        system.audioSource = Child<AudioSource>(root, "SFX");
        system.spike = Blank("spike");
        system.lava = Blank("lava");
        system.separator = Blank("separator");
        system.bounce = Clip("bounce");
        system.flame = Clip("flame");
        system.death = Clip("death");
        // An empty reward table, so no rewards can be drawn from it.
        system.rewards = new Utils.SpawnChances[0];
        Sprite wall = Blank("wall"), coinMark = Blank("coinMark"), shooterMark = Blank("shooterMark"),
            floaterMark = Blank("floaterMark"), spikeMark = Blank("spikeMark");
        // Only wall tiles are listed as collision sprites and the second collision list is empty,
        // so spikes and lava are not among them.
        system.collisionSprites = List(wall);
        system.collision2Sprites = List();
        system.target = Grid(root, "Target", Cell);
        system.targetCollision = Grid(root, "Collision", Cell);
        system.targetCollision2 = Grid(root, "Collision2", Cell);
        system.objectBase = Child(root, "Objects");

        var source = Grid(root, "Source", Cell);
        // Three 16-row sections with the same wall-and-separator frame as the arcade tilemap; the
        // fills after the loop put each room's contents at fixed cells inside it.
        for (int s = 0; s < 3; s++)
        {
            int y0 = s * 16;
            Fill(source, wall, -7, y0, -7, y0 + 14);
            Fill(source, wall, 6, y0, 6, y0 + 14);
            Fill(source, system.separator, 0, y0 + 15, 0, y0 + 15);
        }
        // First section (rows 0 to 14): coin mark at (-2, 7), ledge on row 5 from -6 to -3, spikes
        // on row 5 from 1 to 3, shooter mark at (2, 4).
        Fill(source, coinMark, -2, 7, -2, 7);
        Fill(source, wall, -6, 5, -3, 5);
        Fill(source, system.spike, 1, 5, 3, 5);
        Fill(source, shooterMark, 2, 4, 2, 4);
        // Row 20 lies in the second section, the floater mark at row 26 too, and the spike mark at
        // row 38 in the third.
        Fill(source, wall, -2, 20, 3, 20);
        Fill(source, floaterMark, -4, 26, -4, 26);
        Fill(source, spikeMark, 0, 38, 0, 38);
        system.source = source;
        // source2 is the very same tilemap object, not a second copy.
        system.source2 = source;

        // Templates are switched off at once so the originals neither show nor collide; the
        // object-replace table below points at them by marker sprite.
        var coin = Box(root, "Coin", 0, 0, 0.5f, 0.5f, 7).gameObject;
        coin.AddComponent<Collectable>().collectScore = 100;
        coin.SetActive(false);
        var bullet = Child<HShooterEnemyBullet>(root, "Flame", 0, 0, 9);
        bullet.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
        bullet.gameObject.AddComponent<SpriteRenderer>();
        bullet.gameObject.SetActive(false);
        var shooter = Enemy<SlimeFallShooter>(root, "Shooter", new Vector2(0.6f, 1.6f));
        shooter.sys = system;
        shooter.dir = -1;
        shooter.bullet = bullet.gameObject;
        var floater = Enemy<SlimeFallFloater>(root, "Floater", new Vector2(0.5f, 0.5f));
        floater.sys = system;
        var spike = Enemy<SlimeFallSpike>(root, "Spike", new Vector2(0.5f, 0.5f));
        spike.sys = system;
        system.objectReplace = new[]
        {
            new Utils.ObjectReplace { sprite = coinMark, obj = coin },
            new Utils.ObjectReplace { sprite = shooterMark, obj = shooter.gameObject },
            new Utils.ObjectReplace { sprite = floaterMark, obj = floater.gameObject },
            new Utils.ObjectReplace { sprite = spikeMark, obj = spike.gameObject },
        };

        // The slime starts at the centre of cell (0, 13): x = 1/3 and y = 13 × 2/3 + 1/3 = 9,
        // inside the first room's walls and above its row-5 ledge and spikes.
        var player = Child<SlimeFallPlayer>(root, "Slime", Cell / 2, 13 * Cell + Cell / 2);
        system.player = player.gameObject;
        player.sys = system;
        player.ren = player.gameObject.AddComponent<SpriteRenderer>();
        player.slimeBounce = player.gameObject.AddComponent<SpriteAnimation>();
        player.slimeBounce.spr = Blanks("bounce", 3);
        player.slimeBounce.timeBetween = 0.05f;
        player.slimeBounce.enabled = false;
        player.defaultSpr = Blank("slime");
        player.slant = Blank("slant");
        player.speedFall = Blank("speedFall");
        player.speedFallMid = Blank("speedFallMid");
        player.floatA = Blank("floatA");
        player.floatB = Blank("floatB");
        player.floatSlant = Blank("floatSlant");
        var particle = Child<Floater>(root, "HurtParticle");
        particle.ren = particle.gameObject.AddComponent<SpriteRenderer>();
        particle.lifetime = 1;
        particle.acceleration = new Vector3(0, -18, 0);
        particle.gameObject.SetActive(false);
        player.hurtParticleSprite = particle.gameObject;
        player.fall = Clip("fall");
        player.parachute = Clip("parachute");
        return root;
    }

    /// <summary>
    /// Shared setup for the three enemy templates: child on layer 9, a box collider of the given
    /// size, an empty sprite renderer, and left inactive.
    /// </summary>
    static T Enemy<T>(GameObject root, string name, Vector2 size) where T : Enemy, new()
    {
        var enemy = Child<T>(root, name, 0, 0, 9);
        enemy.gameObject.AddComponent<BoxCollider2D>().size = size;
        enemy.gameObject.AddComponent<SpriteRenderer>();
        enemy.gameObject.SetActive(false);
        return enemy;
    }

    /// <summary>
    /// Read on each call, so it reports the slime's live world position to one decimal and the
    /// current static life count.
    /// </summary>
    static string Shows(Game game)
    {
        var system = game.GetComponent<SlimeFallSystem>();
        Vector3 p = system.player.transform.position;
        return $"x={p.x:0.0} y={p.y:0.0} lives={MainArcadeSystem.numLives}";
    }
}

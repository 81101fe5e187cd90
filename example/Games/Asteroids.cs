// The Asteroids Gamepack: the player's ship in wrapping space, large asteroids that split in two small ones (which may
// leave a gem), spaceships that chase the ship (leaving the double shot), and UFOs that shoot.
using System.Collections.Generic;
using UnityEngine;
using static Build;

public static class AsteroidsPack
{
    public static void Register()
    {
        Registry.Game("Asteroids", 3, Create("Asteroids"), Shows);
        Registry.Prefab("Bosspacks/Asteroids", CreateBoss());
        Registry.Prefab("Gamepacks/Asteroids_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Asteroids", arcadePrefabName = "Asteroids_Arcade", topScore = 2000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
    }

    // The arcade form: the Gamepack in the GeneralArcade frame, one level of two phases: a spaceship to defeat (a
    // life on finishing it), then the final phase with the UFO boss, whose end completes the level.
    static GameObject Arcade()
    {
        // The arcade form builds its own copy of the Gamepack, so the boss and phases added below
        // belong only to this prefab and not to the ones that Register builds with Create and
        // CreateBoss.
        var root = Create("Asteroids_Arcade");
        var sys = root.GetComponent<Asteroids>();
        // The UFO boss is an inactive template on layer 9 with a 1.5 by 1.5 box, worth 1000
        // points, at the speed of 1.5 that Enemy gives every enemy.
        var boss = Enemy(root, "UFOBoss", AsteroidEnemy.EnemyType.UFOBoss, 1.5f, 1000);
        boss.numSpawnUnits = 12;
        // The boss reuses the UFO's bullet template, the EnemyBullet piece made in Create, so both
        // fire the same object.
        boss.shootObject = sys.ufo.GetComponent<AsteroidEnemy>().shootObject;
        boss.shootCooldown = 1.5f;
        boss.flashObject = Child(boss.gameObject, "Flash");
        sys.bossufo = boss.gameObject;
        var ships = new List<AsteroidEnemy.EnemyType> { AsteroidEnemy.EnemyType.Spaceship };
        // The order of the array is the order of play; both phases list only spaceships, the first
        // with 2 on screen and 2 to defeat, the second with 12 of each.
        sys.arcadePhases = new[]
        {
            new Asteroids.ArcadePhase { maxEnemiesPerScreen = 2, totalEnemiesToDefeat = 2, eTypes = ships, finishExtraLife = true },
            new Asteroids.ArcadePhase { maxEnemiesPerScreen = 12, totalEnemiesToDefeat = 12, eTypes = ships, hasBoss = true },
        };
        MainArcadeScene.Frame(root, root.GetComponent<Game>(), new GeneralArcade.Level { levelName = "SPACE", timer = 60 });
        return root;
    }

    // The boss form: the same space in a boss battle with the boss ship, whose first form raises its shield when hit
    // and whose final form shoots, drops small ships and loses HP at each hit.
    public static GameObject CreateBoss()
    {
        // The boss form is a fresh copy under the Gamepack's own name "Asteroids", flagged as a
        // boss battle on its Game before its bosses are added.
        var root = Create("Asteroids");
        root.GetComponent<Game>().isBossBattle = true;
        var sys = root.GetComponent<Asteroids>();
        // Both boss forms score 0 points and have 2 by 2 boxes; Boss1 only gets the shield clip.
        var boss1 = Enemy(root, "Boss1", AsteroidEnemy.EnemyType.Boss1, 2, 0);
        boss1.audioClip = Clip("shield");
        sys.boss1 = boss1.gameObject;
        // The small ship that Boss2 drops is built first, since boss2.enemySpawn below points to
        // its template (a 0.5 box, 50 points).
        var drone = Enemy(root, "Boss2Spawn", AsteroidEnemy.EnemyType.Boss2Spawn, 0.5f, 50);
        var boss2 = Enemy(root, "Boss2", AsteroidEnemy.EnemyType.Boss2, 2, 0);
        boss2.audioClip = Clip("bossHit");
        boss2.shootObject = sys.ufo.GetComponent<AsteroidEnemy>().shootObject;
        boss2.shootCooldown = 1;
        boss2.enemySpawn = drone.gameObject;
        sys.boss2 = boss2.gameObject;
        return root;
    }

    public static GameObject Create(string name)
    {
        var game = GamePrefab(name);
        var root = game.gameObject;
        var sys = root.AddComponent<Asteroids>();
        sys.cam = game.cam;
        sys.audioSource = Child<AudioSource>(root, "SFX");
        sys.baseTransform = Child(root, "Objects").transform;
        // Tiles lays the star sprite on the four cells (0, 0) to (1, 1) of a tilemap under its own
        // "Space" object.
        sys.tileMap = Tiles(Child(root, "Space"), "Stars", Blank("star"), 0, 0, 1, 1);
        sys.destroySFX = Clip("destroy");
        sys.destroyPlayerSFX = Clip("destroyPlayer");
        sys.bulletSFX = Clip("bullet");

        // With w = 0.2 and no h, Piece gives the enemy bullet a 0.2 by 0.2 box on layer 9, the
        // layer of the enemies.
        var enemyBullet = Piece(root, "EnemyBullet", 9, 0.2f).AddComponent<HShooterEnemyBullet>();
        var small = Enemy(root, "AsteroidSmall", AsteroidEnemy.EnemyType.Asteroid, 0.5f, 50);
        small.spawnGem = true;
        var large = Enemy(root, "AsteroidLarge", AsteroidEnemy.EnemyType.Asteroid, 1, 100);
        // Only the large asteroid goes into sys.asteroid; the small one is reached only through
        // this enemySpawn link, two at a time.
        large.enemySpawn = small.gameObject;
        large.numSpawn = 2;
        sys.asteroid = large.gameObject;
        var ship = Enemy(root, "Spaceship", AsteroidEnemy.EnemyType.Spaceship, 0.6f, 200);
        ship.spawnItem = true;
        sys.spaceship = ship.gameObject;
        var ufo = Enemy(root, "UFO", AsteroidEnemy.EnemyType.UFO, 0.6f, 300);
        ufo.shootObject = enemyBullet.gameObject;
        ufo.shootCooldown = 1.5f;
        sys.ufo = ufo.gameObject;
        // On layer 7 the double shot counts as an item in Shows, as the gems do.
        sys.weaponDouble = Piece(root, "WeaponDouble", 7, 0.5f);
        sys.gemBlue = Gem(root, "GemBlue", 100);
        sys.gemGreen = Gem(root, "GemGreen", 500);
        // Only these three types are listed; the boss types are never in enemyTypes.
        var types = new List<AsteroidEnemy.EnemyType> { AsteroidEnemy.EnemyType.Asteroid, AsteroidEnemy.EnemyType.Spaceship, AsteroidEnemy.EnemyType.UFO };
        sys.enemyTypes = types;

        var body = Child(root, "Player");
        var player = body.AddComponent<AsteroidsPlayer>();
        // The ship's renderer sits on the body itself rather than a child, and starts on the
        // upward sprite.
        player.sprRen = body.AddComponent<SpriteRenderer>();
        player.lookingUp = Blank("shipUp");
        player.lookingDiag = Blank("shipDiag");
        player.sprRen.sprite = player.lookingUp;
        player.fireUp = Child(body, "FireUp");
        player.fireDiag = Child(body, "FireDiag");
        // With layer 0 and w = 0.2, Piece still gives each bullet a 0.2 box.
        player.bullet = Piece(root, "Bullet", 0, 0.2f);
        player.bullet.AddComponent<HShooterBullet>();
        player.bulletDiag = Piece(root, "BulletDiag", 0, 0.2f);
        player.bulletDiag.AddComponent<HShooterBullet>();
        player.destroyFX = Piece(root, "Explosion", 0, 0.5f);
        player.pickupItem = Clip("pickup");
        sys.player = player;
        return root;
    }


    /// <summary>
    /// Every enemy template goes through Piece on layer 9, so each starts inactive with a square
    /// box of the given size, and sprRen is the renderer that Piece made.
    /// </summary>
    static AsteroidEnemy Enemy(GameObject root, string name, AsteroidEnemy.EnemyType type, float size, int points)
    {
        var enemy = Piece(root, name, 9, size).AddComponent<AsteroidEnemy>();
        enemy.enemyType = type;
        enemy.numPoints = points;
        enemy.speed = 1.5f;
        enemy.sprRen = enemy.GetComponent<SpriteRenderer>();
        enemy.lookingUp = Blank(name + "Up");
        enemy.lookingDiag = Blank(name + "Diag");
        enemy.fireUp = Child(enemy.gameObject, "FireUp");
        enemy.fireDiag = Child(enemy.gameObject, "FireDiag");
        return enemy;
    }

    /// <summary>
    /// A gem sits on layer 7 with a 0.5 box; unlike Pickup, this leaves spawnScore unset.
    /// </summary>
    static GameObject Gem(GameObject root, string name, int score)
    {
        var gem = Piece(root, name, 7, 0.5f);
        gem.AddComponent<Collectable>().collectScore = score;
        return gem;
    }

    // The enemies and items in space, the double shot, and the lives that a death lowers.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<Asteroids>();
        int enemies = 0, items = 0;
        // Only the direct children of the objects' base are counted, not their own children.
        foreach (Transform t in sys.baseTransform)
        {
            if (t.GetComponent<AsteroidEnemy>() != null) enemies++;
            // Enemies are on layer 9, so no object is counted both as an enemy and as an item.
            if (t.gameObject.layer == 7) items++;
        }
        // The lives come from MainArcadeSystem's static count, not from this prefab.
        return $"enemies={enemies} items={items} shots={sys.bullets} lives={MainArcadeSystem.numLives}";
    }
}

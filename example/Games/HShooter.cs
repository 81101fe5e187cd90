// The HShooter Gamepack: a sub flies right through a cave that GenerateTilemaps lays out from random sections of the
// level map (rock above and below, deadly to touch), with fish that swim at it and one that shoots; the difficulty
// map adds a fish to the level map and the rare bonus map, now and then, a gem.
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class HShooterPack
{
    public static void Register()
    {
        Registry.Game("HShooter", 7, Create("HShooter"), Shows);
        Registry.Prefab("Bosspacks/HShooter", CreateBoss());
    }

    // The boss form: the same cave in a boss battle, with the boss fish floating before the sub, spitting fish and,
    // when the boss panics, lasers from its eyes; each hit lowers the boss's HP.
    public static GameObject CreateBoss()
    {
        var root = Create("HShooter");
        var game = root.GetComponent<Game>();
        game.isBossBattle = true;
        var ren = Sprite(root, "Boss1", 5, 0, 9);
        ren.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
        var boss = ren.gameObject.AddComponent<HShooterBoss1>();
        boss.ren = ren;
        boss.mouth = Sprite(ren.gameObject, "Mouth", -0.8f, -0.3f);
        boss.eyes = new[] { Sprite(ren.gameObject, "EyeL", -0.5f, 0.5f), Sprite(ren.gameObject, "EyeR", 0, 0.5f) };
        boss.mouthClosed = Blank("mouthClosed");
        boss.mouthOpened = Blank("mouthOpened");
        boss.eyesClosed = Blank("eyesClosed");
        boss.eyesOpened = Blank("eyesOpened");
        boss.eyesFlash = Blank("eyesFlash");
        boss.gotHit = Clip("bossHit");
        boss.laserShootAudio = Clip("laser");
        var spat = Asset("SpatFish", 9, 0.6f).AddComponent<HShooterEnemy>();
        spat.ren = spat.GetComponent<SpriteRenderer>();
        spat.destroyPrefab = Asset("SpatFishExplosion", 0, 0);
        spat.score = 50;
        boss.shootObject = spat.gameObject;
        boss.shootPositions = new[] { boss.mouth.transform };
        boss.shootVel = new Vector3(-3, 0, 0);
        boss.randomShootAngle = 30;
        boss.laserShootObject = Asset("Laser", 9, 0.3f);
        boss.laserShootObject.AddComponent<HShooterEnemyBullet>();
        return root;
    }

    public static GameObject Create(string name)
    {
        var root = EngineHost.Prefab(name);
        var game = root.AddComponent<Game>();
        game.bgm = Child<AudioSource>(root, "Music");
        game.cam = Child<Camera>(root, "Camera");
        var gen = root.AddComponent<GenerateTilemaps>();
        gen.game = game;
        gen.camera = game.cam;
        gen.separator = Blank("separator");

        // Two sections of twenty columns, rock along the top and bottom rows, a fish in each, a shooter in the second.
        Sprite rock = Blank("rock"), fish = Blank("fish"), shooter = Blank("shooter"), gem = Blank("gem");
        var source = Tiles(root, "Cave", rock, 0, 4, 40, 4);
        Fill(source, rock, 0, -5, 40, -5);
        Fill(source, gen.separator, 20, -5, 20, 4);
        source.SetTile(new Vector3Int(10, 0, 0), Tile(fish));
        source.SetTile(new Vector3Int(30, 2, 0), Tile(fish));
        source.SetTile(new Vector3Int(35, -2, 0), Tile(shooter));
        gen.sectionList = new[] { new GenerateTilemaps.SectionData { sourceMap = source, numSections = 100 } };
        var level = root.AddComponent<TilemapDifficultyGen>();
        level.target = source;
        level.difficultyMaps = new[] { Tiles(root, "Harder", fish, 15, -2, 15, -2) };
        level.difficultyMaps[0].gameObject.SetActive(false);
        var bonus = root.AddComponent<TilemapRareBonusGen>();
        bonus.target = source;
        bonus.bonusMaps = new[] { Tiles(root, "Bonus", gem, 5, 2, 5, 2) };
        bonus.bonusMaps[0].gameObject.SetActive(false);
        gen.difficultyGens = new[] { level };
        gen.rareBonusGen = bonus;
        var cave = Tiles(root, "Foreground");
        cave.transform.localPosition = new Vector3(0, -0.5f, 0);
        gen.targetData = new[] { new GenerateTilemaps.TargetData { destMap = cave, targetSprites = new[] { rock } } };

        var body = Child(root, "Sub", -3.5f, 0);
        var player = body.AddComponent<HShooterPlayer>();
        body.AddComponent<SpriteRenderer>();
        player.game = game;
        player.cam = game.cam;
        player.shooterMoveSprites = Blanks("sub", 3);
        player.foregroundMaps = new[] { cave };
        player.deathTiles = List(rock);
        player.bulletBase = Child(root, "Bullets");
        player.bullet = Asset("Bullet", 0, 0.2f);
        player.bullet.AddComponent<HShooterBullet>().vel = new Vector3(12, 0, 0);
        player.destroyEffect = Asset("Explosion", 0, 0);
        player.shoot = Clip("shoot");
        player.destroy = Clip("destroy");
        player.boost = Clip("boost");
        game.player = body;

        var shot = Asset("EnemyShot", 9, 0.2f).AddComponent<HShooterEnemyBullet>();
        var fishEnemy = Enemy(root, "Fish", 100);
        var shooterEnemy = Enemy(root, "Shooter", 200);
        shooterEnemy.shootType = HShooterEnemy.ShootType.TowardsPlayer;
        shooterEnemy.shootRate = 1.5f;
        shooterEnemy.shootVel = new Vector3(-4, 0, 0);
        shooterEnemy.shootObject = shot.gameObject;
        shooterEnemy.shootPositions = new[] { shooterEnemy.transform };
        var gemObj = Piece(root, "Gem", 7, 0.5f);
        gemObj.AddComponent<Collectable>().collectScore = 500;
        gen.objectReplace = new[]
        {
            new Utils.ObjectReplace { sprite = fish, obj = fishEnemy.gameObject },
            new Utils.ObjectReplace { sprite = shooter, obj = shooterEnemy.gameObject },
            new Utils.ObjectReplace { sprite = gem, obj = gemObj },
        };
        return root;
    }


    // A prefab of its own, which the code clones without activating.
    static GameObject Asset(string name, int layer, float size)
    {
        var go = EngineHost.Prefab(name);
        go.layer = layer;
        go.AddComponent<SpriteRenderer>().sprite = Blank(name);
        if (size > 0) go.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
        return go;
    }

    static HShooterEnemy Enemy(GameObject root, string name, int score)
    {
        var go = Piece(root, name, 9, 0.8f);
        var enemy = go.AddComponent<HShooterEnemy>();
        enemy.score = score;
        enemy.vel = new Vector3(-1, 0, 0);
        enemy.destroyOnOutOfScreen = false;
        enemy.ren = go.GetComponent<SpriteRenderer>();
        enemy.destroyPrefab = Piece(root, name + "Explosion", 0, 0);
        return enemy;
    }

    // The fish on screen, the arcade's lives that a death lowers, and where the sub is on screen.
    static string Shows(Game game)
    {
        int fish = 0;
        Transform objects = game.transform.Find("Objects");
        if (objects != null)
            foreach (Transform t in objects)
                if (t.GetComponent<HShooterEnemy>() != null && !Utils.IsOutofScreen(game.cam, t)) fish++;
        Vector3 at = game.player.transform.position - game.cam.transform.position;
        return $"fish={fish} lives={MainArcadeSystem.numLives} x={Mathf.RoundToInt(at.x)} y={Mathf.RoundToInt(at.y)}";
    }
}

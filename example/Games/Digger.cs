// The Digger micro-game's prefab: a shaft of rooms cut from one source tilemap (a first room, then two more in
// turn), walls that cannot be dug and dirt that can (both solid, as the scene's tilemap colliders), bombs and gems
// laid in the dirt as it is dug, and the ghost, shooter and worm that the rooms' object tiles become, with the
// pickups and enemies as templates wired to the system and the player. Its arcade form (Digger_Arcade) plays in the
// GeneralArcade frame; its boss form (Bosspacks/Digger) is the same shaft with the boss over the digger.
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class DiggerPack
{
    const float Cell = 2f / 3f;

    public static void Register()
    {
        Registry.Game("Digger", 2, Prefab("Digger"), Shows);
        Registry.Prefab("Gamepacks/Digger_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Digger", arcadePrefabName = "Digger_Arcade", topScore = 2000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
        Registry.Prefab("Bosspacks/Digger", Boss());
    }

    // The boss form: the boss swings across the shaft and sinks towards the digger, whose touch costs the player's HP;
    // a bomb's blast near it raises its shield in its first form and takes its HP in its final form (the final boss's
    // second form), which shoots at the digger and scatters viruses.
    static GameObject Boss()
    {
        var root = Prefab("Digger_Boss");
        var sys = root.GetComponent<DiggerSystem>();
        sys.game.isBossBattle = true;
        sys.boss1 = Hidden(Sprite(root, "Boss1", 0, 4, 9).gameObject);
        sys.bossShieldObject = Hidden(Sprite(sys.boss1, "Shield").gameObject);
        sys.bossSprRen = Sprite(root, "Boss2", 0, 4, 9);
        sys.boss2 = Hidden(sys.bossSprRen.gameObject);
        sys.bossAnimCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1), new Keyframe(6, 2));
        sys.boss1AudioClip = Clip("shield");
        sys.boss2AudioClip = Clip("bossHit");
        sys.BossBullet = BomberPack.Shot(root, "BossBullet");
        sys.BossVirus = BomberPack.Shot(root, "BossVirus");
        return root;
    }

    // The arcade form: the first room, then the last with the treasure; the digger is the frame's player.
    static GameObject Arcade()
    {
        var root = Prefab("Digger_Arcade");
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(),
            new GeneralArcade.Level { levelName = "DIG 1", param1 = 1, timer = 60 });
        frame.playerBase = root.GetComponent<DiggerSystem>().player.gameObject;
        return root;
    }

    static GameObject Prefab(string name)
    {
        var game = GamePrefab(name);
        var root = game.gameObject;
        var sys = root.AddComponent<DiggerSystem>();
        sys.cam = game.cam;
        sys.game = game;
        sys.objectBase = Child(root, "Objects");
        sys.target = Grid(root, "Target", Cell);
        sys.targetCollision = Solid(Grid(root, "Walls", Cell), 6);
        sys.targetCollision2 = Solid(Grid(root, "Dirt", Cell), 6);
        sys.explosion = Floating(root, "Explosion");
        sys.rewardsByLevel = new DiggerSystem.SpawnByLevel[0];
        sys.spawnByLineChance = 0.25f;

        var wall = Blank("Wall");
        var dirt = Blank("Dirt");
        sys.separator = Blank("Separator");
        sys.collisionSprites = List(wall);
        sys.collision2Sprites = List(dirt);

        var body = Child(root, "Player", 0, 0, 10);
        var player = sys.player = body.AddComponent<DiggerPlayer>();
        player.sys = sys;
        player.playerRen = Sprite(body, "Sprite");
        player.upIdleSprite = Blank("up");
        player.downIdleSprite = Blank("down");
        player.leftRightIdleSprite = Blank("side");
        player.digLeftRight = Anim(body, "DigSide");
        player.digUpDown = Anim(body, "DigDown");
        player.dig = Clip("dig");
        player.bomb = Clip("bomb");
        player.bombInst = Hidden(Sprite(root, "BombFollow").gameObject);
        player.digParticleSprite = Floating(root, "DigParticle");

        var bomb = Pickup(root, "Bomb", 50);
        var gem = Pickup(root, "Gem", 100);
        sys.rewards = new[] { Chance(bomb.gameObject), Chance(gem.gameObject) };

        var ghost = Piece(root, "Ghost", 9).AddComponent<DiggerEnemyGhost>();
        Wire(ghost, sys, 100);
        var shooter = Piece(root, "Shooter", 9).AddComponent<DiggerEnemyShooter>();
        Wire(shooter, sys, 100);
        shooter.coll = shooter.GetComponent<BoxCollider2D>();
        shooter.shoot = Clip("shoot");
        shooter.projectile = Piece(root, "Shot", 9).AddComponent<DiggerEnemyProjectile>();
        shooter.projectile.system = sys;
        shooter.projectile.speed = 4;
        Wire(shooter.projectile, sys, 0);
        shooter.projectile.hurtOnPlayerTouch = true;
        var worm = Piece(root, "Worm", 9).AddComponent<DiggerEnemyWorm>();
        Wire(worm, sys, 200);
        worm.sys = sys;
        worm.DestroySprite = Sprite(worm.gameObject, "Dead");
        worm.DestroySprite.enabled = false;
        worm.left = Child(worm.gameObject, "Left");
        worm.right = Child(worm.gameObject, "Right");
        worm.up = Child(worm.gameObject, "Up");
        worm.down = Child(worm.gameObject, "Down");

        var objects = new[] { ghost.gameObject, shooter.gameObject, worm.gameObject };
        sys.objectReplace = new Utils.ObjectReplace[objects.Length];
        for (int i = 0; i < objects.Length; i++)
            sys.objectReplace[i] = new Utils.ObjectReplace { sprite = Blank(objects[i].name + "Tile"), obj = objects[i] };

        // The source: the first room (rows -20..-1: two rows of air over dirt, the player's hole at (0, -3)), then two
        // rooms of ten rows, each ended by a separator: one with a ghost in a pocket, one with a shooter in a pocket on the
        // dirt and a worm.
        sys.source = Grid(root, "Source", Cell);
        Room(sys.source, wall, dirt, -20, -1, 2);
        Hole(sys.source, 0, -3, 0, -3);
        sys.source.SetTile(new Vector3Int(-6, 0, 0), Tile(sys.separator));
        Room(sys.source, wall, dirt, 1, 10, 0);
        Hole(sys.source, -1, 4, 1, 6);
        sys.source.SetTile(new Vector3Int(0, 5, 0), Tile(sys.objectReplace[0].sprite));
        sys.source.SetTile(new Vector3Int(-6, 11, 0), Tile(sys.separator));
        Room(sys.source, wall, dirt, 12, 21, 0);
        Hole(sys.source, 2, 16, 4, 17);
        sys.source.SetTile(new Vector3Int(3, 16, 0), Tile(sys.objectReplace[1].sprite));
        sys.source.SetTile(new Vector3Int(-3, 14, 0), Tile(sys.objectReplace[2].sprite));
        sys.source.SetTile(new Vector3Int(-6, 22, 0), Tile(sys.separator));
        sys.levels = new[] { sys.source };

        // The arcade's last room, with the treasure that ends the level when the player passes it.
        sys.source2 = Grid(root, "Bottom", Cell);
        Room(sys.source2, wall, dirt, 0, 9, 0);
        sys.treasure = Hidden(Child(root, "Treasure"));
        var burst = Hidden(Child(sys.treasure, "Burst"));
        for (int i = 0; i < 3; i++) Child<GemFly>(burst, "Gem" + i);
        sys.arcadeSpawns = new[] { new DiggerSystem.ArcadeSpawn { tileMapNo = 0, rewards = sys.rewards } };
        return root;
    }

    // Walls on both sides of rows y0..y1, dirt between them below the top `air` rows.
    static void Room(Tilemap map, Sprite wall, Sprite dirt, int y0, int y1, int air)
    {
        Fill(map, wall, -6, y0, -6, y1);
        Fill(map, wall, 6, y0, 6, y1);
        Fill(map, dirt, -5, y0, 5, y1 - air);
    }

    static void Hole(Tilemap map, int x0, int y0, int x1, int y1)
    {
        for (int x = x0; x <= x1; x++)
            for (int y = y0; y <= y1; y++)
                map.SetTile(new Vector3Int(x, y, 0), null);
    }

    static Utils.SpawnChances Chance(GameObject item) =>
        new Utils.SpawnChances { rewardItem = item, heightStart = 0, heightEnd = -100, weightStart = 1, weightEnd = 1 };

    static void Wire(Enemy enemy, DiggerSystem sys, int score)
    {
        enemy.sys = sys;
        enemy.player = sys.player;
        enemy.scoreAdd = score;
        enemy.normalAnim = Anim(enemy.gameObject, "Normal");
        enemy.destroyAnim = Anim(enemy.gameObject, "Destroy");
    }

    static SpriteAnimation Anim(GameObject parent, string name)
    {
        var anim = Sprite(parent, name).gameObject.AddComponent<SpriteAnimation>();
        anim.spr = Blanks(name, 2);
        anim.enabled = false;
        return anim;
    }

    static GameObject Floating(GameObject parent, string name)
    {
        var ren = Sprite(parent, name);
        var floater = ren.gameObject.AddComponent<Floater>();
        floater.ren = ren;
        floater.lifetime = 0.5f;
        ren.gameObject.SetActive(false);
        return ren.gameObject;
    }

    // What the screen shows: how deep the digger is, the bombs it carries, and whether it is hurt.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<DiggerSystem>();
        var player = sys.player;
        int depth = -sys.target.WorldToCell(player.transform.position).y;
        return $"depth={depth} bombs={player.bombs.Count}" + (player.IsInvincible() ? " hurt" : "");
    }
}

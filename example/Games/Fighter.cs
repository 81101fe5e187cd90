// The Fighter micro-game's prefab: the player (layer 10) with its health hearts, the street it walks, and the
// templates the system spawns at the screen's edges: the two plain thugs, the big guy, the rat (layer 9) and the
// projectiles that fly across.
using UnityEngine;
using static Build;

public static class FighterPack
{
    public static void Register() => Registry.Game("Fighter", 7, Create(), Shows);

    static GameObject Create()
    {
        var system = GamePack<FighterSystem>("Fighter");
        var root = system.gameObject;
        system.game = root.GetComponent<Game>();
        system.cam = system.game.cam;
        system.goNext = Clip("goNext");
        system.arcadeGoHUD = Child(root, "GoHUD");
        system.arcadeRobot = Child(root, "Robot");
        system.arcadeRobot.SetActive(false);

        system.player = Fighter(system, "Player", 0, -1, 10, false);
        system.player.healths = new[] { Sprite(root, "Heart0", -3, 2), Sprite(root, "Heart1", -2.5f, 2), Sprite(root, "Heart2", -2, 2) };
        system.player.healthFull = Blank("heartFull");
        system.player.healthEmpty = Blank("heartEmpty");
        system.enemy = Template(Fighter(system, "Thug", 0, 0, 9, true));
        system.enemyB = Template(Fighter(system, "ThugB", 0, 0, 9, true));
        var big = Fighter(system, "BigGuy", 0, 0, 9, true);
        big.enemyType = FighterPlayer.EnemyType.Strong;
        big.hp = 5;
        system.enemy2 = Template(big);
        system.enemyRat = Template(Fighter(system, "Rat", 0, 0, 9, true));
        system.enemyRoboBoss = system.enemy2;
        system.bossEnemy = system.enemy2;
        system.defs = new[] { new FighterSystem.EnemyDef { startXOfs = 4, startYOfs = -1 }, new FighterSystem.EnemyDef { startXOfs = -4, startYOfs = -1.5f } };

        var shot = Sprite(root, "Projectile").gameObject.AddComponent<FighterProjectile>();
        shot.sys = system;
        shot.velocity = new Vector3(3, 0, 0);
        shot.gameObject.SetActive(false);
        system.projectiles = new[] { shot.gameObject, shot.gameObject, shot.gameObject };
        system.projDefs = new[] { new FighterSystem.EnemyDef { startXOfs = -5, startYOfs = -1 }, new FighterSystem.EnemyDef { startXOfs = 5, startYOfs = -1.5f } };
        return root;
    }

    static FighterPlayer Fighter(FighterSystem system, string name, float x, float y, int layer, bool enemy)
    {
        var body = Box(system.gameObject, name, x, y, 0.5f, 1, layer).gameObject;
        var fighter = body.AddComponent<FighterPlayer>();
        fighter.sys = system;
        fighter.enemy = enemy;
        fighter.maxX = 3.5f;
        fighter.minY = -2;
        fighter.maxY = 0;
        fighter.ren = body.AddComponent<SpriteRenderer>();
        fighter.idleSprite = fighter.ren.sprite = Blank(name + "Idle");
        fighter.walkAnim = body.AddComponent<SpriteAnimation>();
        fighter.walkAnim.spr = Blanks(name + "Walk", 2);
        fighter.walkAnim.enabled = false;
        fighter.punchSpriteL = Blank(name + "PunchL");
        fighter.punchSpriteR = Blank(name + "PunchR");
        fighter.punchSpritePreUC = Blank(name + "PreUppercut");
        fighter.punchSpriteUC = Blank(name + "Uppercut");
        fighter.fallingSprite = Blank(name + "Falling");
        fighter.onGroundSprite = Blank(name + "OnGround");
        fighter.recoverySprite = Blank(name + "Recovery");
        fighter.hurtSprite = Blank(name + "Hurt");
        fighter.preJump = Blank(name + "PreJump");
        fighter.jumpKick = Blank(name + "JumpKick");
        fighter.fallCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 0.5f), new Keyframe(0.5f, 0));
        fighter.punchSound = Clip("punch");
        fighter.healths = new SpriteRenderer[0];
        return fighter;
    }

    static GameObject Template(FighterPlayer fighter)
    {
        fighter.gameObject.SetActive(false);
        return fighter.gameObject;
    }

    // The player's health and pose, and the thugs on the street.
    static string Shows(Game game)
    {
        var system = game.GetComponent<FighterSystem>();
        int thugs = 0;
        foreach (var f in EngineHost.Live<FighterPlayer>()) if (f.enemy && f.sys == system) thugs++;
        string pose = system.player.ren.sprite == null ? "" : system.player.ren.sprite.name.Replace("Player", "").ToLowerInvariant();
        return $"hp={system.player.hp} pose={pose} x={system.player.transform.localPosition.x:0.0} thugs={thugs}";
    }
}

// The Fighter micro-game's prefab: the player (layer 10) with its health hearts, the street it walks, and the
// templates the system spawns at the screen's edges: the two plain thugs, the big guy, the rat (layer 9) and the
// projectiles that fly across.
using UnityEngine;
using static Build;

public static class FighterPack
{
    public static void Register()
    {
        // Fighter is registered as game 7, with Shows as its state text.
        Registry.Game("Fighter", 7, Create("Fighter"), Shows);
        Registry.Prefab("Gamepacks/Fighter_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Fighter", arcadePrefabName = "Fighter_Arcade", topScore = 2000, gameplayLevel = 20, pregameTransition = "", progression = "3Lives"
        });
        // The boss form is registered under the Bosspacks path next to the arcade prefab.
        Registry.Prefab("Bosspacks/Fighter", Boss());
    }

    // The boss form: FighterBoss (layer 9) drives between its four stops on the street's rows, races across at the
    // player and, in its panic, fires missiles; a punch that lands on it takes its HP.
    static GameObject Boss()
    {
        var root = Create("Fighter_Boss");
        var system = root.GetComponent<FighterSystem>();
        // Both the system's flag and the game's own flag are set, so each reads this as a boss
        // battle.
        system.IsBossBattle = system.game.isBossBattle = true;
        // The boss is a 1 x 1 box at (1,-1) on layer 9, the enemies' layer.
        var body = Box(root, "Boss", 1, -1, 1, 1, 9).gameObject;
        var boss = body.AddComponent<FighterBoss>();
        boss.sys = system;
        boss.sprRen = body.AddComponent<SpriteRenderer>();
        boss.sprRen.sprite = Blank("boss");
        boss.punchSound = Clip("bossPunch");
        boss.engineSound = Child<AudioSource>(body, "Engine");
        boss.shootSFX = Clip("bossShoot");
        boss.smoke1 = Child(body, "Smoke1");
        boss.smoke2 = Child(body, "Smoke2");
        boss.missileSource = Child(body, "MissileSource");
        // There are four horizontal stops at -5, 1, 5 and -1, in this order. There are two rows at
        // y -1 and -1.5, the same rows the enemies' defs start on.
        boss.bossHPositions = new[] { Child(root, "StopL", -5, 0), Child(root, "StopNearR", 1, 0), Child(root, "StopR", 5, 0), Child(root, "StopNearL", -1, 0) };
        boss.bossVPositions = new[] { Child(root, "Row0", 0, -1), Child(root, "Row1", 0, -1.5f) };
        // This is a single missile object, kept inactive. It holds the camera and the player, and
        // its blast is a hidden child.
        var missile = Sprite(root, "Missile", 0, 0, 9).gameObject.AddComponent<Boss2Missile>();
        missile.cam = system.cam;
        missile.fightPlayer = system.player;
        missile.sprRen = missile.GetComponent<SpriteRenderer>();
        missile.targetReticule = Child(missile.gameObject, "Target").transform;
        missile.explosion = Hidden(Child(missile.gameObject, "Blast"));
        missile.gameObject.SetActive(false);
        boss.missile = missile.gameObject;
        return root;
    }

    // The arcade form: the Gamepack in the GeneralArcade frame, with a street for each level that scrolls on between
    // its three sections. A level's param1-3 are the thugs of each section (its big guys come with the level); the
    // third level's last section is the robot's.
    static GameObject Arcade()
    {
        var root = Create("Fighter_Arcade");
        var system = root.GetComponent<FighterSystem>();
        // The three street children are what the game enables for its sub-game. The music and
        // sprite-replace lists are left empty.
        system.game.toEnableForSubGame = new[] { Child(root, "Street0"), Child(root, "Street1"), Child(root, "Street2") };
        system.game.musicEnableForSubGame = system.game.fastMusicEnableForSubGame = new AudioClip[0];
        system.game.spriteReplaceForSubGame = new Utils.SpriteReplacePairList[0];
        // The levels pass their section thug counts as param1 to param3. The third stage drops to
        // 1 in its last section.
        var frame = MainArcadeScene.Frame(root, system.game,
            new GeneralArcade.Level { levelName = "STAGE 1", gameLevelIdx = 0, param1 = 1, param2 = 1, param3 = 1 },
            new GeneralArcade.Level { levelName = "STAGE 2", gameLevelIdx = 1, param1 = 2, param2 = 2, param3 = 2 },
            new GeneralArcade.Level { levelName = "STAGE 3", gameLevelIdx = 2, param1 = 2, param2 = 2, param3 = 1 });
        frame.playerBase = system.player.gameObject;
        return root;
    }

    static GameObject Create(string name)
    {
        // GamePack supplies the system and its root. Each reference below comes from that root's
        // Game component.
        var system = GamePack<FighterSystem>(name);
        var root = system.gameObject;
        system.game = root.GetComponent<Game>();
        system.cam = system.game.cam;
        system.goNext = Clip("goNext");
        system.arcadeGoHUD = Child(root, "GoHUD");
        system.arcadeRobot = Hidden(Child(root, "Robot"));

        // The player is on layer 10 at y -1, and every enemy template is on layer 9 at y 0.
        system.player = Fighter(system, "Player", -1, 10, false);
        // Three hearts at y 2, half a unit apart, replace the empty health list that Fighter gives
        // to every body.
        system.player.healths = new[] { Sprite(root, "Heart0", -3, 2), Sprite(root, "Heart1", -2.5f, 2), Sprite(root, "Heart2", -2, 2) };
        system.player.healthFull = Blank("heartFull");
        system.player.healthEmpty = Blank("heartEmpty");
        system.enemy = Template(Fighter(system, "Thug", 0, 9, true));
        system.enemyB = Template(Fighter(system, "ThugB", 0, 9, true));
        var big = Fighter(system, "BigGuy", 0, 9, true);
        big.enemyType = FighterPlayer.EnemyType.Strong;
        // The big guy is the Strong type with 5 HP.
        big.hp = 5;
        system.enemy2 = Template(big);
        system.enemyRat = Template(Fighter(system, "Rat", 0, 9, true));
        // The robot boss and the boss enemy both reuse the big guy's template, not templates of
        // their own.
        system.enemyRoboBoss = system.enemy2;
        system.bossEnemy = system.enemy2;
        // Enemy spawn points are 4 units right on row -1 and 4 units left on row -1.5.
        system.defs = new[] { new FighterSystem.EnemyDef { startXOfs = 4, startYOfs = -1 }, new FighterSystem.EnemyDef { startXOfs = -4, startYOfs = -1.5f } };

        var shot = Sprite(root, "Projectile").gameObject.AddComponent<FighterProjectile>();
        shot.sys = system;
        // One inactive projectile moving 3 units along x is listed three times. The projectile
        // defs start 5 units out, at the same two rows as the enemies.
        shot.velocity = new Vector3(3, 0, 0);
        shot.gameObject.SetActive(false);
        system.projectiles = new[] { shot.gameObject, shot.gameObject, shot.gameObject };
        system.projDefs = new[] { new FighterSystem.EnemyDef { startXOfs = -5, startYOfs = -1 }, new FighterSystem.EnemyDef { startXOfs = 5, startYOfs = -1.5f } };
        return root;
    }

    static FighterPlayer Fighter(FighterSystem system, string name, float y, int layer, bool enemy)
    {
        // The body is a 0.5 x 1 box at x 0. Its layer separates the player (10) from the enemies
        // (9).
        var body = Box(system.gameObject, name, 0, y, 0.5f, 1, layer).gameObject;
        var fighter = body.AddComponent<FighterPlayer>();
        fighter.sys = system;
        fighter.enemy = enemy;
        // The walk area is bounded at an x of 3.5 and y from -2 to 0.
        fighter.maxX = 3.5f;
        fighter.minY = -2;
        fighter.maxY = 0;
        fighter.ren = body.AddComponent<SpriteRenderer>();
        // Every sprite is named from the fighter's name, for example "ThugPunchL". The idle sprite
        // is also shown right away.
        fighter.idleSprite = fighter.ren.sprite = Blank(name + "Idle");
        fighter.walkAnim = body.AddComponent<SpriteAnimation>();
        fighter.walkAnim.spr = Blanks(name + "Walk", 2);
        // The walk animation starts disabled.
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
        // The fall curve rises to 0.5 at time 0.25 and returns to 0 at 0.5.
        fighter.fallCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 0.5f), new Keyframe(0.5f, 0));
        fighter.punchSound = Clip("punch");
        fighter.healths = new SpriteRenderer[0];
        return fighter;
    }

    static GameObject Template(FighterPlayer fighter)
    {
        // The template is deactivated in place, and its GameObject is returned for the system's
        // spawn fields.
        fighter.gameObject.SetActive(false);
        return fighter.gameObject;
    }

    // The player's health and pose, and the thugs on the street.
    static string Shows(Game game)
    {
        var system = game.GetComponent<FighterSystem>();
        int thugs = 0;
        // The count covers only live enemy fighters of this system, so fighters of another Fighter
        // instance are not counted.
        foreach (var f in EngineHost.Live<FighterPlayer>()) if (f.enemy && f.sys == system) thugs++;
        // The pose is the sprite name with "Player" removed, in lower case. For example,
        // "PlayerPunchL" becomes "punchl". It is empty when there is no sprite.
        string pose = system.player.ren.sprite == null ? "" : system.player.ren.sprite.name.Replace("Player", "").ToLowerInvariant();
        return $"hp={system.player.hp} pose={pose} x={system.player.transform.localPosition.x:0.0} thugs={thugs}";
    }
}

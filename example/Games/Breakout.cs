// The Breakout micro-game's prefab: the paddle between two walls and a ceiling, the rows of blocks it spawns from
// its block templates, the balls, shots and falling power-ups it spawns from theirs.
using System.Linq;
using UnityEngine;
using static Build;

public static class BreakoutPack
{
    public static void Register()
    {
        Registry.Game("Breakout", 1, Create("Breakout"), Shows);
        Registry.Prefab("Gamepacks/Breakout_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Breakout", arcadePrefabName = "Breakout_Arcade", topScore = 2000, gameplayLevel = 20, pregameTransition = "", progression = "3Lives"
        });
        Registry.Prefab("Bosspacks/Breakout", Boss());
    }

    // The boss form: no rows of blocks; the boss hangs over the paddle on the blocks' layer, a ball or a shot that
    // meets it sends it GotShot (5 HP off the boss), and the shots it spits down cost the paddle's HP.
    static GameObject Boss()
    {
        var root = Create("Breakout_Boss");
        root.GetComponent<Game>().isBossBattle = true;
        root.GetComponent<Game>().player = root.GetComponent<BreakoutSystem>().player.gameObject;
        root.GetComponent<BreakoutSystem>().bossBattle = true;
        var ren = Sprite(root, "Boss", 0, 2, 9);
        ren.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
        var boss = ren.gameObject.AddComponent<HShooterBoss1>();
        boss.ren = ren;
        boss.yDist = 0.5f;
        boss.mouth = Sprite(ren.gameObject, "Mouth", 0, -0.3f);
        boss.eyes = new[] { Sprite(ren.gameObject, "EyeL", -0.5f, 0.3f), Sprite(ren.gameObject, "EyeR", 0.5f, 0.3f) };
        HShooterPack.Face(boss);
        var spit = Box(root, "Spit", 0, 0, 0.3f, 0.3f, 9).gameObject;
        spit.AddComponent<SpriteRenderer>().sprite = Blank("spit");
        var shot = spit.AddComponent<HShooterEnemy>();
        shot.ren = spit.GetComponent<SpriteRenderer>();
        shot.destroyPrefab = Hidden(Sprite(root, "SpitBurst").gameObject);
        shot.destroyOnOutOfScreen = true;
        spit.SetActive(false);
        boss.shootObject = spit;
        boss.shootPositions = new[] { boss.mouth.transform };
        boss.shootVel = new Vector3(0, -3, 0);
        boss.randomShootAngle = 30;
        boss.laserShootObject = HShooterPack.Asset("EyeLaser", 9, 0.3f);
        boss.laserShootObject.AddComponent<HShooterEnemyBullet>();
        return root;
    }

    // The arcade form: the Gamepack in the GeneralArcade frame. A level's param1 1 is "clear the field" of param2 rows
    // (else param2 blocks to break while the rows scroll), param3 the balls it gives, one a life.
    static GameObject Arcade()
    {
        var root = Create("Breakout_Arcade");
        var system = root.GetComponent<BreakoutSystem>();
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(),
            new GeneralArcade.Level { levelName = "ROUND 1", gameLevelIdx = 0, param1 = 1, param2 = 1, param3 = 2 },
            new GeneralArcade.Level { levelName = "ROUND 2", gameLevelIdx = 1, param1 = 2, param2 = 20, param3 = 3 });
        frame.gameOverOnNoLives = false;
        frame.playerBase = system.player.gameObject;
        return root;
    }

    static GameObject Create(string name)
    {
        var system = GamePack<BreakoutSystem>(name);
        var root = system.gameObject;
        var game = system.GetComponent<Game>();
        system.cam = game.cam.transform;
        game.toEnableForSubGame = new[] { Child(root, "Subgame0"), Child(root, "Subgame1"), Child(root, "Subgame2") };
        game.musicEnableForSubGame = new AudioClip[0];
        game.fastMusicEnableForSubGame = new AudioClip[0];
        game.spriteReplaceForSubGame = new Utils.SpriteReplacePairList[0];

        system.player = Sprite(root, "Player", 0, -4, 10);
        system.boxColl = system.player.gameObject.AddComponent<BoxCollider2D>();
        system.boxColl.size = new Vector2(1, 1f / 3);
        system.chargeSpritesS = Blanks("paddleS", 4);
        system.chargeSpritesL = Blanks("paddleL", 4);
        system.chargeSpritesXL = Blanks("paddleXL", 4);
        Box(root, "WallL", -3.85f, 0, 0.4f, 10, 6);
        Box(root, "WallR", 3.85f, 0, 0.4f, 10, 6);
        Box(root, "Ceiling", 0, 4.8f, 8, 0.4f, 6);
        system.blocksBase = Child(root, "Blocks").transform;

        system.ball = Ball(root, "Ball");
        system.specialBall = Ball(root, "SpecialBall");
        system.specialBall.GetComponent<BreakoutBall>().specialBall = true;
        system.fireBall = Ball(root, "FireBall", true);
        system.laserBall = Ball(root, "LaserBall", true);
        system.missileBall = Ball(root, "MissileBall", true);
        system.laser = Shot(root, "Laser");
        system.longlaser = Shot(root, "LongLaser");
        system.longlaser.GetComponent<BreakoutLaser>().unbreakable = true;
        system.missile = Shot(root, "Missile");

        system.blocks = new[] { Piece(root, "Block0", 9), Piece(root, "Block1", 9) };
        system.blocks2 = new[] { Piece(root, "Block2", 9), Piece(root, "Block3", 9), Piece(root, "Block4", 9) };
        system.blocks3 = new[] { Piece(root, "Block5", 9), Piece(root, "Block6", 9) };
        system.powerUpBlocks = Enumerable.Range(0, 5).Select(i => Piece(root, "Powerup" + i, 9)).ToArray();
        system.powerUp1 = new[] { 0, 1, 2 };
        system.powerUp2 = new[] { 1, 2, 3 };
        system.powerUp3 = new[] { 2, 3, 4 };
        system.fallBlocks = Enumerable.Range(0, 5).Select(i => Piece(root, "Powerup" + i + "Fall", 7)).ToArray();
        foreach (var fall in system.fallBlocks) fall.AddComponent<BreakoutFall>();

        system.fire = Clip("fire");
        system.ballSpawn = Clip("ballSpawn");
        system.ballShoot = Clip("ballShoot");
        system.itemSpawn = Clip("itemSpawn");
        system.blockDestroy = Clip("blockDestroy");
        system.gotHit = Clip("gotHit");
        system.arcadeTimer = Child(root, "ArcadeTimer");
        system.arcadeQuantity = Child(root, "ArcadeQuantity");
        return root;
    }

    // A block or a falling power-up: a template that the system clones into place.
    static GameObject Piece(GameObject root, string name, int layer) => Build.Piece(root, name, layer, layer == 9 ? 0.64f : 0.3f, 0.3f);

    static GameObject Ball(GameObject root, string name, bool fire = false)
    {
        var ren = Sprite(root, name);
        var ball = ren.gameObject.AddComponent<BreakoutBall>();
        ball.isFireBall = fire;
        ball.defaultBall = ren.sprite;
        ball.fireBall = Blank("fire");
        ball.ping = Clip("ping");
        var spin = ren.gameObject.AddComponent<SpriteAnimation>();
        spin.spr = Blanks("special", 2);
        spin.enabled = false;
        ren.gameObject.SetActive(false);
        return ren.gameObject;
    }

    static GameObject Shot(GameObject root, string name)
    {
        var ren = Sprite(root, name);
        ren.gameObject.AddComponent<BreakoutLaser>();
        ren.gameObject.SetActive(false);
        return ren.gameObject;
    }

    // The blocks left, the balls on screen and where the paddle is.
    static string Shows(Game game)
    {
        var system = game.GetComponent<BreakoutSystem>();
        if (system.blockList == null) return "";
        int balls = EngineHost.Live<BreakoutBall>().Count(b => b.sys == system);
        return $"blocks={system.blockList.Count} balls={balls} paddle={system.player.transform.localPosition.x:0.0}";
    }
}

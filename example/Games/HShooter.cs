// The HShooter Gamepack: a sub flies right through a cave that GenerateTilemaps lays out from random sections of the
// level map (rock above and below, deadly to touch), with fish that swim at it and one that shoots; the difficulty
// map adds a fish to the level map and the rare bonus map, now and then, a gem.
using System.Collections.Generic;
using UnityEngine;
using static Build;

public static class HShooterPack
{
    public static void Register()
    {
        Registry.Game("HShooter", 7, Create("HShooter"), Shows);
        Registry.Prefab("Bosspacks/HShooter", CreateBoss());
        Registry.Prefab("Gamepacks/HShooterArcade", CreateArcade());
        Registry.Shows("HShooterArcade", ShowsArcade);
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "HShooter", arcadePrefabName = "HShooterArcade", gameplayLevel = 100, pregameTransition = "HShooter", progression = "3Lives"
        });
    }

    // The arcade frame: title, intro and stage screens around one stage, four cave sections then the final boss fish,
    // with the arcade's HUD (score, lives) and pause menu.
    public static GameObject CreateArcade()
    {
        var game = GamePrefab("HShooterArcade");
        var root = game.gameObject;
        var arcade = root.AddComponent<HShooterArcade>();
        arcade.game = game;
        arcade.cam = game.cam;

        var hud = root.AddComponent<ArcadeBase>();
        hud.canvas = Child(root, "Canvas");
        hud.HUD = Child(hud.canvas, "HUD");
        hud.livesHUD = Child(hud.HUD, "Lives");
        hud.livesIcon = Hidden(Child(hud.livesHUD, "Life"));
        hud.scoreHUD = Child(hud.HUD, "Score");
        hud.timerHUD = Child(hud.HUD, "Timer");
        hud.scoreImages = Images(hud.scoreHUD, "Digit", 2);
        hud.timerImages = new UnityEngine.UI.Image[0];
        hud.scoreSprites = Blanks("digit", 10);
        hud.toEnable = new GameObject[0];
        hud.tickAudio = Child<AudioSource>(root, "Tick");
        hud.scoreUpAudio = Clip("scoreUp");
        hud.pauseMenu = PauseMenu(root);
        arcade.arcadeBase = hud;
        arcade.canvasOverlay = hud.canvas;

        arcade.titleScreen = Child(hud.canvas, "Title");
        arcade.startScreen = Child(hud.canvas, "Start");
        arcade.endScreen = Child(hud.canvas, "End");
        arcade.gameOver = Child(hud.canvas, "GameOver");
        arcade.endScreen.SetActive(false);
        arcade.gameOver.SetActive(false);
        arcade.stageText = Child<TMPro.TextMeshProUGUI>(arcade.startScreen, "StageText");
        arcade.flashing = Child<UIFlashing>(arcade.titleScreen, "PressStart");
        arcade.NISObjects = new[] { Child(root, "Intro"), Child(root, "IntroSea"), Child(root, "IntroSub"), Child(root, "IntroSlow"), Child(root, "IntroFast") };
        arcade.NISObjects[0].SetActive(false);
        arcade.music = Child<AudioSource>(root, "StageMusic");
        arcade.music.clip = Clip("stage");
        arcade.startPressed = Child<AudioSource>(root, "StartPressed");
        arcade.startMusic = Child<AudioSource>(root, "StartMusic");
        arcade.speedBoost = Child<AudioSource>(root, "SpeedBoost");
        arcade.gameOverMusic = Clip("gameOver");
        arcade.finishLevelMusic = Clip("finishLevel");
        arcade.lifeUpAudio = Clip("lifeUp");

        // The stage: the cave, then a last section with the final boss fish, whose end finishes the stage.
        var stage = Child(root, "Stage1");
        var gen = Cave(stage, game, 4);
        gen.GenMapOnStart = false;
        Sprite rock = gen.targetData[0].targetSprites[0], bossSprite = Blank("finalBoss");
        var bossRoom = Tiles(stage, "BossRoom", rock, 0, 4, 19, 4);
        Fill(bossRoom, rock, 0, -5, 19, -5);
        bossRoom.SetTile(new Vector3Int(10, 0, 0), Tile(bossSprite));
        gen.sectionList = new[] { gen.sectionList[0], new GenerateTilemaps.SectionData { sourceMap = bossRoom, numSections = 1000 } };
        var boss = Enemy(stage, "FinalBoss", 1000);
        boss.vel = Vector3.zero;
        boss.numHP = 10;
        boss.finalBoss = true;
        gen.objectReplace = new List<Utils.ObjectReplace>(gen.objectReplace) { new Utils.ObjectReplace { sprite = bossSprite, obj = boss.gameObject } }.ToArray();
        arcade.levels = new List<HShooterArcade.HShooterLevel>
        {
            new HShooterArcade.HShooterLevel { stageNo = 1, tilemap = gen, timer = 90, scrollSpeed = 2 }
        };
        arcade.playerBase = Hidden(Sub(root, game, gen).gameObject);
        return root;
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
        Face(boss);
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

    // The boss fish's face (its mouth's and eyes' sprites) and its sounds.
    public static void Face(HShooterBoss1 boss)
    {
        boss.mouthClosed = Blank("mouthClosed");
        boss.mouthOpened = Blank("mouthOpened");
        boss.eyesClosed = Blank("eyesClosed");
        boss.eyesOpened = Blank("eyesOpened");
        boss.eyesFlash = Blank("eyesFlash");
        boss.gotHit = Clip("bossHit");
        boss.laserShootAudio = Clip("laser");
    }

    public static GameObject Create(string name)
    {
        var game = GamePrefab(name);
        var root = game.gameObject;
        var gen = Cave(root, game, 100);
        game.player = Sub(root, game, gen).gameObject;
        return root;
    }

    // The cave that GenerateTilemaps on `at` lays out into its ForegroundGen map: two sections of twenty columns, rock
    // along the top and bottom rows, a fish in each, a shooter in the second, with a rock drop, a school of small fish and
    // a line of bubble fish.
    static GenerateTilemaps Cave(GameObject at, Game game, int numSections)
    {
        var gen = at.AddComponent<GenerateTilemaps>();
        gen.game = game;
        gen.camera = game.cam;
        gen.separator = Blank("separator");
        Sprite rock = Blank("rock"), fish = Blank("fish"), shooter = Blank("shooter"), gem = Blank("gem");
        var source = Tiles(at, "Cave", rock, 0, 4, 40, 4);
        Fill(source, rock, 0, -5, 40, -5);
        source.SetTile(new Vector3Int(20, 4, 0), Tile(gen.separator));
        source.SetTile(new Vector3Int(10, 0, 0), Tile(fish));
        source.SetTile(new Vector3Int(30, 2, 0), Tile(fish));
        source.SetTile(new Vector3Int(35, -2, 0), Tile(shooter));
        Sprite school = Blank("school"), bubbles = Blank("bubbles"), rockDrop = Blank("rockDrop");
        source.SetTile(new Vector3Int(8, 3, 0), Tile(rockDrop));
        source.SetTile(new Vector3Int(14, -3, 0), Tile(school));
        source.SetTile(new Vector3Int(27, 1, 0), Tile(bubbles));
        gen.sectionList = new[] { new GenerateTilemaps.SectionData { sourceMap = source, numSections = numSections } };
        var level = at.AddComponent<TilemapDifficultyGen>();
        level.target = source;
        level.difficultyMaps = new[] { Tiles(at, "Harder", fish, 15, -2, 15, -2) };
        level.difficultyMaps[0].gameObject.SetActive(false);
        var bonus = at.AddComponent<TilemapRareBonusGen>();
        bonus.target = source;
        bonus.bonusMaps = new[] { Tiles(at, "Bonus", gem, 5, 2, 5, 2) };
        bonus.bonusMaps[0].gameObject.SetActive(false);
        gen.difficultyGens = new[] { level };
        gen.rareBonusGen = bonus;
        var cave = Tiles(at, "ForegroundGen");
        cave.transform.localPosition = new Vector3(0, -0.5f, 0);
        gen.targetData = new[] { new GenerateTilemaps.TargetData { destMap = cave, targetSprites = new[] { rock } } };

        var shot = Asset("EnemyShot", 9, 0.2f).AddComponent<HShooterEnemyBullet>();
        var fishEnemy = Enemy(at, "Fish", 100);
        var shooterEnemy = Enemy(at, "Shooter", 200);
        shooterEnemy.shootType = HShooterEnemy.ShootType.TowardsPlayer;
        shooterEnemy.shootRate = 1.5f;
        shooterEnemy.shootVel = new Vector3(-4, 0, 0);
        shooterEnemy.shootObject = shot.gameObject;
        shooterEnemy.shootPositions = new[] { shooterEnemy.transform };
        var gemObj = Piece(at, "Gem", 7, 0.5f);
        gemObj.AddComponent<Collectable>().collectScore = 500;
        // A school of small fish and a line of bubble fish, each leaving a gem or a power-up when the last one goes;
        // a rock drop that lets rocks fall from above while on screen.
        game.collectables = new[] { gemObj, Piece(at, "Longshot", 7, 0.5f), Piece(at, "Multishoot", 7, 0.5f) };
        game.collectables[1].AddComponent<Collectable>();
        game.collectables[2].AddComponent<Collectable>();
        var schoolFish = Piece(at, "SmallFish", 9, 0.5f).AddComponent<HShooterSmallFishEnemy>();
        schoolFish.numSpawns = 4;
        var bubbleFish = Piece(at, "BubbleFish", 9, 0.6f).AddComponent<HShooterBubbleEnemy>();
        bubbleFish.numEnemies = 3;
        foreach (HShooterEnemy e in new HShooterEnemy[] { schoolFish, bubbleFish })
        {
            e.score = 50;
            e.ren = e.GetComponent<SpriteRenderer>();
            e.destroyPrefab = Piece(at, e.name + "Explosion");
        }
        var drop = Child(at, "RockDrop").AddComponent<HShooterRockDrop>();
        drop.shootObject = Asset("FallingRock", 9, 0.4f);
        drop.shootObject.AddComponent<HShooterEnemyBullet>().vel = new Vector3(0, -3, 0);
        drop.numRocks = 3;
        drop.gameObject.SetActive(false);
        gen.objectReplace = new[]
        {
            new Utils.ObjectReplace { sprite = fish, obj = fishEnemy.gameObject },
            new Utils.ObjectReplace { sprite = shooter, obj = shooterEnemy.gameObject },
            new Utils.ObjectReplace { sprite = gem, obj = gemObj },
            new Utils.ObjectReplace { sprite = school, obj = schoolFish.gameObject },
            new Utils.ObjectReplace { sprite = bubbles, obj = bubbleFish.gameObject },
            new Utils.ObjectReplace { sprite = rockDrop, obj = drop.gameObject },
        };
        return gen;
    }

    static HShooterPlayer Sub(GameObject root, Game game, GenerateTilemaps cave)
    {
        var body = Child(root, "Sub", -3.5f, 0);
        var player = body.AddComponent<HShooterPlayer>();
        body.AddComponent<SpriteRenderer>();
        player.game = game;
        player.cam = game.cam;
        player.shooterMoveSprites = Blanks("sub", 3);
        player.foregroundMaps = new[] { cave.targetData[0].destMap };
        player.deathTiles = List(cave.targetData[0].targetSprites);
        player.bulletBase = Child(root, "Bullets");
        player.bullet = Asset("Bullet", 0, 0.2f);
        player.bullet.AddComponent<HShooterBullet>().vel = new Vector3(12, 0, 0);
        player.destroyEffect = Asset("Explosion", 0, 0);
        player.shoot = Clip("shoot");
        player.destroy = Clip("destroy");
        player.boost = Clip("boost");
        return player;
    }

    // A prefab of its own, which the code clones without activating (Breakout's boss fires its lasers the same).
    public static GameObject Asset(string name, int layer, float size)
    {
        var go = EngineHost.Prefab(name);
        go.layer = layer;
        go.AddComponent<SpriteRenderer>().sprite = Blank(name);
        if (size > 0) go.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
        return go;
    }

    static HShooterEnemy Enemy(GameObject at, string name, int score)
    {
        var go = Piece(at, name, 9, 0.8f);
        var enemy = go.AddComponent<HShooterEnemy>();
        enemy.score = score;
        enemy.vel = new Vector3(-1, 0, 0);
        enemy.destroyOnOutOfScreen = false;
        enemy.ren = go.GetComponent<SpriteRenderer>();
        enemy.destroyPrefab = Piece(at, name + "Explosion", 0, 0);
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

    // The arcade frame's screen (title, intro, stage, game over, end), the arcade's lives and the HUD's score.
    static string ShowsArcade(Game game)
    {
        var arcade = game.GetComponent<HShooterArcade>();
        string screen = arcade.gameOver.activeSelf ? "game over" : arcade.endScreen.activeSelf ? "end" :
            arcade.titleScreen.activeSelf ? "title" : arcade.NISObjects[0].activeSelf ? "intro" :
            arcade.startScreen.activeSelf ? arcade.stageText.text.ToLowerInvariant() : "play";
        return $"screen={screen} score={MainGameSystem.score} lives={MainArcadeSystem.numLives}";
    }
}

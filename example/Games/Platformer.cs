// The Platformer micro-game: a Game with the PlatformerCharacter on the ground, a coin, a Toggle block, a dog that
// drops when the camera reaches it, and the enemies (Squishable, Flying, Bouncy, UFO with its missile), as its Gamepack
// holds them; and its boss form (Bosspacks/Boss2Platformer): the PlatformerBoss rolling ahead of a scrolling camera,
// stomped by the character, dropping walkers and, in its panic, Boss2Missiles; and its arcade form
// (Gamepacks/PlatformerArcade): PlatformerArcade with its ArcadeBase HUD, a level laid by GenerateTilemaps from a start
// section with a pit and a goal section holding the prize (PlatformerEndLevelCollect).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class PlatformerPack
{
    public static void Register()
    {
        Registry.Game("Platformer", 1, Create(), Shows);
        Registry.Prefab("Bosspacks/Boss2Platformer", Boss());
        Registry.Shows("Boss2Platformer", Shows);
        Registry.Prefab("Gamepacks/PlatformerArcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Platformer", arcadePrefabName = "PlatformerArcade", topScore = 5000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
        Registry.Shows("PlatformerArcade", ShowsArcade);
    }

    public static GameObject Arcade()
    {
        var game = GamePrefab("PlatformerArcade", 0, 3);
        var root = game.gameObject;
        var arcade = root.AddComponent<PlatformerArcade>();
        arcade.arcadeBase = MainArcadeScene.Base(root);
        arcade.game = game;
        arcade.cam = game.cam;
        arcade.music = Child<AudioSource>(root, "ArcadeMusic");
        arcade.canvasOverlay = Child(root, "Overlay");
        arcade.titleScreen = Child(arcade.canvasOverlay, "Title");
        arcade.startScreen = Child(arcade.canvasOverlay, "Start");
        arcade.endScreen = Hidden(Child(arcade.canvasOverlay, "End"));
        arcade.gameOver = Hidden(Child(arcade.canvasOverlay, "GameOver"));
        arcade.worldNo = Child<Image>(arcade.startScreen, "World");
        arcade.levelNo = Child<Image>(arcade.startScreen, "Level");
        arcade.livesNo = Child<Image>(arcade.startScreen, "Lives");
        arcade.gameOverMusic = Clip("gameOver");
        arcade.finishLevelMusic = Clip("finishLevel");
        arcade.character = Character(root, game);
        arcade.playerBase = Hidden(arcade.character.gameObject);

        var prize = Box(root, "Prize", 0, 0, 0.5f, 0.5f, 7).gameObject.AddComponent<PlatformerEndLevelCollect>();
        prize.arcade = arcade;
        prize.score = 1000;
        prize.objects = new GameObject[0];
        prize.lifeUpAudio = Clip("lifeUp");
        prize.gameObject.SetActive(false);
        arcade.levels = new System.Collections.Generic.List<PlatformerArcade.PlatformerLevel>
        {
            new PlatformerArcade.PlatformerLevel { worldNo = 1, levelNo = 1, tilemap = Level(root, "Level1", game, prize.gameObject), timer = 60 },
            new PlatformerArcade.PlatformerLevel { worldNo = 1, levelNo = 2, tilemap = Level(root, "Level2", game, prize.gameObject), timer = 60 },
        };
        return root;
    }

    public static GameObject Create()
    {
        var game = GamePrefab("Platformer", 0, 3);
        var root = game.gameObject;
        Box(root, "Ground", 10, -0.5f, 40, 1, 6);
        Box(root, "Block", 3, 3.5f, 1, 1, 6).gameObject.AddComponent<Toggle>();
        Box(root, "Coin", 2, 0.5f, 0.5f, 0.5f, 7).gameObject.AddComponent<Collectable>().collectScore = 100;
        var character = Character(root, game);
        game.player = character.gameObject;

        Enemy<PlatformerEnemySquishable>(root, "Goomba", 7, 0.5f).vel = 1;
        var flying = Enemy<PlatformerEnemyFlying>(root, "Bird", 13, 1.5f);
        flying.warningAudio = Clip("warning");
        var bouncy = Enemy<PlatformerEnemyBouncy>(root, "Bouncer", 18, 0.5f);
        bouncy.anim1 = bouncy.gameObject.AddComponent<SpriteAnimation>();
        bouncy.anim1.spr = Blanks("flash", 2);
        bouncy.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 2), new Keyframe(1, 0));
        Sprite(root, "Dog", 22, 4).gameObject.AddComponent<PlatDog>();
        var ufo = Enemy<PlatformerEnemyUFO>(root, "UFO", 28, 4);
        ufo.missileSource = Child(ufo.gameObject, "Source", 0, -0.5f);
        ufo.missile = Missile(root, game.cam);
        ufo.shootSFX = Clip("shoot");
        return root;
    }

    public static GameObject Boss()
    {
        var root = EngineHost.Prefab("Boss2Platformer");
        root.AddComponent<Boss2Platformer>();
        var game = root.AddComponent<Game>();
        game.isBossBattle = true;
        game.bgm = Child<AudioSource>(root, "Music");
        game.cam = Child<Camera>(root, "Camera", 0, 3);
        Box(root, "Ground", 90, -0.5f, 200, 1, 6);
        var character = Character(root, game);
        character.isBossBattle = true;
        character.autoScrollCompatible = true;
        game.player = character.gameObject;

        var boss = Enemy<PlatformerBoss>(root, "Boss", 4, 0.75f);
        boss.boxColl.size = new Vector2(1.5f, 1.5f);
        boss.cam = game.cam;
        boss.character = character;
        boss.ren = boss.GetComponent<SpriteRenderer>();
        boss.smoke = Sprite(boss.gameObject, "Smoke").gameObject;
        boss.missile = Missile(root, game.cam);
        boss.missile.GetComponent<Boss2Missile>().character = character;
        boss.missileSource = Child(boss.gameObject, "Source", 0, 0.5f);
        boss.shootSFX = Clip("shoot");
        var walker = Enemy<PlatformerEnemySquishable>(root, "Walker", 0, 0.5f);
        walker.vel = 1;
        walker.gameObject.SetActive(false);
        boss.spawnA = boss.spawnB = walker.gameObject;
        return root;
    }

    // The hub's platform character, as this game's player: it scrolls the field, and the missiles hit its box.
    public static PlatformerCharacter Character(GameObject root, Game game)
    {
        var character = MainMenuScene.Character(root, "Character", game.cam, 0);
        character.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 2);
        character.game = game;
        character.scrollField = true;
        character.stompSFX = Clip("stomp");
        character.hurtSFX = Clip("hurt");
        return character;
    }

    // An enemy on the enemies' layer with its box and sprite; a stomp scores 100, then 200 in a combo.
    public static T Enemy<T>(GameObject root, string name, float x, float y) where T : PlatformerEnemy, new()
    {
        var enemy = Child<T>(root, name, x, y, 9);
        enemy.boxColl = enemy.gameObject.AddComponent<BoxCollider2D>();
        enemy.ren = enemy.gameObject.AddComponent<SpriteRenderer>();
        enemy.ren.sprite = Blank(name);
        enemy.Squishable = true;
        enemy.scores = new[] { 100, 200 };
        return enemy;
    }

    // The missile template (inactive) that the UFO and the bosses fire at the character.
    public static GameObject Missile(GameObject root, Camera cam)
    {
        var missile = Child<Boss2Missile>(root, "Missile", 0, 0, 9);
        missile.cam = cam;
        missile.sprRen = missile.gameObject.AddComponent<SpriteRenderer>();
        missile.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        missile.explosion = Hidden(Sprite(missile.gameObject, "Explosion").gameObject);
        missile.missileDestroy = Clip("missileDestroy");
        missile.gameObject.SetActive(false);
        return missile.gameObject;
    }

    // A level laid by GenerateTilemaps: a start section (ground, a pit, ground), then the goal section with the prize,
    // in cells of a unit.
    static GenerateTilemaps Level(GameObject root, string name, Game game, GameObject prize)
    {
        Sprite ground = Blank("ground"), separator = Blank("separator"), prizeMark = Blank("prizeMark");
        var tiles = Child<GenerateTilemaps>(root, name);
        tiles.game = game;
        tiles.camera = game.cam;
        tiles.separator = separator;
        tiles.GenMapOnStart = false;
        var start = Tiles(tiles.gameObject, "Start", ground, -7, -1, 7, -1);
        Fill(start, ground, 10, -1, 16, -1);
        Fill(start, separator, 17, -1, 17, -1);
        var goal = Tiles(tiles.gameObject, "Goal", ground, 0, -1, 9, -1);
        Fill(goal, prizeMark, 5, 0, 5, 0);
        Fill(goal, separator, 10, -1, 10, -1);
        tiles.sectionList = new[]
        {
            new GenerateTilemaps.SectionData { sourceMap = start, numSections = 1 },
            new GenerateTilemaps.SectionData { sourceMap = goal, numSections = 1 },
        };
        tiles.targetData = new[] { new GenerateTilemaps.TargetData { destMap = Solid(Tiles(tiles.gameObject, "Ground"), 6), targetSprites = new[] { ground } } };
        tiles.objectReplace = new[] { new Utils.ObjectReplace { sprite = prizeMark, obj = prize } };
        return tiles;
    }

    // The arcade's screen, the world and level, the lives its start screen shows, the timer, and the character.
    static string ShowsArcade(Game game)
    {
        var arcade = game.GetComponent<PlatformerArcade>();
        string screen = arcade.titleScreen.activeSelf ? "title" : arcade.startScreen.activeSelf ? "start"
            : arcade.gameOver.activeSelf ? "game over" : arcade.endScreen.activeSelf ? "the end" : "play";
        var character = EngineHost.Live<PlatformerCharacter>().FirstOrDefault(c => c.GetComponentInParent<Game>() == game);
        string at = character == null ? "" : $" x={Mathf.RoundToInt(character.transform.position.x)} y={Mathf.RoundToInt(character.transform.position.y)}";
        return $"arcade={screen} shown-lives={arcade.livesNo.sprite?.name} timer={Mathf.Clamp((int)(arcade.arcadeBase.timer + 0.9999f), 0, 999)}" + at;
    }

    static string Shows(Game game)
    {
        var character = game.player.GetComponent<PlatformerCharacter>();
        Vector3 p = character.transform.position;
        return $"x={Mathf.RoundToInt(p.x)} y={Mathf.RoundToInt(p.y)} lives={MainArcadeSystem.numLives}";
    }
}

// The ShootingGallery Gamepack: a cursor over three belts of targets (two running right, one left), flying ducks that
// cross the top, a super UFO, and the shot's spark and debris; its arcade form in the GeneralArcade frame, two timed
// levels each with a score to get; and its boss form, the spider that the cursor shoots while dodging the ducks.
using UnityEngine;
using static Build;

public static class ShootingGalleryPack
{
    public static void Register()
    {
        Registry.Game("ShootingGallery", 1, Create("ShootingGallery"), Shows);
        Registry.Prefab("Gamepacks/ShootingGallery_Arcade", Arcade());
        // The first arcade of the catalogue: the one the arcade hall starts with.
        Registry.Arcades.Insert(0, new InputManager.ArcadeData
        {
            gameName = "ShootingGallery", arcadePrefabName = "ShootingGallery_Arcade", topScore = 2000, gameplayLevel = 20,
            pregameTransition = "", progression = ""
        });
        Registry.Prefab("Bosspacks/ShootingGallery", Boss());
    }

    static ShootingGalleryTarget Target(GameObject root, ShootingGallery sys, GameObject debris, string name, int score, float y = 0)
    {
        var ren = Sprite(root, name, 0, y, 7);
        ren.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.9f, 0.9f);
        var target = ren.gameObject.AddComponent<ShootingGalleryTarget>();
        target.gallery = sys;
        target.ren = ren;
        target.score = score;
        target.gotDestroyed = Clip(name + "Destroyed");
        target.debris = debris;
        target.debrisSprites = Blanks(name + "Debris", 2);
        ren.gameObject.SetActive(false);
        return target;
    }

    public static GameObject Create(string name, bool boss = false)
    {
        var game = GamePrefab(name);
        var root = game.gameObject;
        var sys = root.AddComponent<ShootingGallery>();
        game.isBossBattle = boss;
        sys.game = game;
        sys.shotSFX = Clip("shot");
        sys.hurtSFX = Clip("hurt");
        sys.bossGotHit = Clip("bossGotHit");

        // The cursor, kept inside the screen, with its shot animation.
        sys.cursorRen = Sprite(root, "Cursor");
        sys.player = sys.cursorRen.transform;
        sys.topLeft = Child(root, "TopLeft", -7, 4).transform;
        sys.bottomRight = Child(root, "BottomRight", 7, -4).transform;
        var shot = Sprite(sys.cursorRen.gameObject, "Shot");
        sys.shoot = shot.gameObject.AddComponent<SpriteAnimation>();
        sys.shoot.spr = Blanks("shot", 3);
        sys.shoot.enabled = false;

        // The spark where a target is hit, and the debris it throws, both passing.
        var effects = Child(root, "Effects");
        sys.destroy = Sprite(effects, "Spark").gameObject;
        sys.destroy.AddComponent<Floater>().lifetime = 0.3f;
        sys.destroy.SetActive(false);
        var debris = Sprite(effects, "Debris").gameObject;
        var floater = debris.AddComponent<Floater>();
        floater.lifetime = 1;
        floater.acceleration = new Vector3(0, -10, 0);
        debris.SetActive(false);

        // Three belts (rows at y 2, 0, -2), a target every half second, groups of 4 to 6 with a gap of one or two.
        var templates = Child(root, "Templates");
        sys.beltTargets = new[] { Target(templates, sys, debris, "Can", 50), Target(templates, sys, debris, "Bottle", 100) };
        sys.beltPositions = new[] { Child(root, "Belt0", -10, 2), Child(root, "Belt1", 10, 0), Child(root, "Belt2", -10, -2) };
        sys.beltSpeed = new[] { new Vector3(2, 0), new Vector3(-2, 0), new Vector3(2, 0) };
        sys.beltTimeBetweenObjects = new[] { 0.5f, 0.5f, 0.5f };
        sys.beltTimeMinSpacings = new[] { 1, 1, 1 };

        // Ducks that cross the top in a line, and a balloon pair rising from the bottom (only once the UFO has shown).
        var duck = Target(templates, sys, debris, "Duck", 200);
        duck.target = ShootingGalleryTarget.TargetType.Bird;
        duck.destroyedSprite = Blank("duckShot");
        duck.gameObject.AddComponent<SpriteAnimation>().spr = Blanks("duck", 2);
        var balloon = Target(templates, sys, debris, "Balloon", 150);
        sys.targetTypes = new[]
        {
            new ShootingGallery.TargetTypes
            {
                obj = duck, sourcePos = new[] { Child(root, "DuckStart0", -9, 3.5f), Child(root, "DuckStart1", -10, 3.5f) },
                velocities = new[] { new Vector3(3, 0) }, orderType = ShootingGallery.ShootOrderType.InOrderEitherWay, timeBetween = 0.3f
            },
            new ShootingGallery.TargetTypes
            {
                obj = balloon, sourcePos = new[] { Child(root, "BalloonStart0", -3, -6), Child(root, "BalloonStart1", 3, -6) },
                velocities = new[] { new Vector3(0, 2) }, orderType = ShootingGallery.ShootOrderType.Random, timeBetween = 0.5f
            },
        };
        sys.timeBetweenObjects = 2;

        // The super UFO: it crosses from the right, and a shot near it takes it first.
        var ufo = Target(templates, sys, debris, "UFO", 500, 3.5f);
        ufo.transform.localPosition = new Vector3(10, 3.5f, 0);
        ufo.priority = true;
        ufo.ufoAudio = Clip("ufo");
        sys.superUFO = ufo.gameObject;
        sys.superUFOSource = Child(root, "UFOSource", 10, 3.5f);

        // The boss form's spider, which goes from side to side between its corners.
        var spider = Target(root, sys, debris, "Spider", 0, 2);
        spider.numHP = 1000;
        spider.cannotDestroy = true;
        spider.gameObject.SetActive(boss);
        sys.spider = spider.transform;
        sys.spiderTL = Child(root, "SpiderTL", -6, 3).transform;
        sys.spiderBR = Child(root, "SpiderBR", 6, -1).transform;
        return root;
    }

    // The arcade form: the Gamepack in the GeneralArcade frame. Each level's param1 is the score to get before its
    // timer ends, param2 the target types it uses, param3 the time between them in tenths of a second.
    static GameObject Arcade()
    {
        var root = Create("ShootingGallery_Arcade");
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(),
            new GeneralArcade.Level { levelName = "ROUND 1", param1 = 300, param2 = 0, param3 = 20, timer = 10 },
            new GeneralArcade.Level { levelName = "ROUND 2", param1 = 500, param2 = 10, param3 = 15, timer = 10 });
        frame.startingLives = 0;
        frame.gameOverOnNoLives = false;
        frame.timerEndsPlayer = false;
        return root;
    }

    // The boss form: the spider instead of the belts, the ducks and balloons as what hurts the player.
    static GameObject Boss() => Create("ShootingGallery_Boss", true);

    // The cursor's place and the targets on screen.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<ShootingGallery>();
        Vector3 p = sys.player.position;
        int targets = 0;
        Transform objects = game.transform.Find("ObjectBase");
        foreach (Transform t in objects == null ? game.transform : objects)
            if (objects != null && t.GetComponent<ShootingGalleryTarget>() != null) targets++;
        return $"cursor={Mathf.RoundToInt(p.x)},{Mathf.RoundToInt(p.y)} targets={targets}";
    }
}

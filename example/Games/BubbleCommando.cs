// The BubbleCommando Gamepack: a climb between two walls, built upwards from rooms of the level map (the first room,
// then random others) with their monsters; the player shoots bubbles upwards, a bubbled monster pops at a touch, a
// live one blows the player up.
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class BubbleCommandoPack
{
    public static void Register()
    {
        Registry.Game("BubbleCommando", 5, Create("BubbleCommando"), Shows);
        Registry.Prefab("Gamepacks/BubbleCommando_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "BubbleCommando", arcadePrefabName = "BubbleCommando_Arcade", topScore = 2000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
    }

    // The arcade form: the Gamepack in the GeneralArcade frame, one level climbing the same rooms (its arcade
    // source), where param1 is the number of monsters to defeat.
    static GameObject Arcade()
    {
        var root = Create("BubbleCommando_Arcade");
        var sys = root.GetComponent<BubbleCommandoSystem>();
        // Create leaves arcadeSources empty, so this line must follow Create; it hands the arcade
        // the same room map that the main form climbs.
        sys.arcadeSources = new[] { sys.source };
        // A single arcade level: param1 = 1 means one monster defeated ends it, within a timer of
        // 60.
        MainArcadeScene.Frame(root, sys.game, new GeneralArcade.Level { levelName = "LEVEL 1", gameLevelIdx = 0, param1 = 1, timer = 60 });
        return root;
    }

    public static GameObject Create(string name)
    {
        var game = GamePrefab(name, 0, 2);
        var root = game.gameObject;
        var sys = root.AddComponent<BubbleCommandoSystem>();
        sys.game = game;
        sys.cam = game.cam;
        sys.audioSource = Child<AudioSource>(root, "SFX");
        sys.objectBase = Child(root, "Objects");
        sys.blankSprite = Blank("blank");
        sys.separator = Blank("separator");

        // Three rooms of ten rows between the walls at columns -6 and 5, each with a monster; a separator row after each.
        Sprite wall = Blank("wall"), red = Blank("red"), blue = Blank("blue");
        var source = Tiles(root, "Rooms");
        // Room r fills rows 11r to 11r+9 and its separator sits on row 11r+10 at column 0, so room
        // 1 spans rows 11–20 and its separator is on row 21.
        for (int room = 0; room < 3; room++)
        {
            int y0 = room * 11;
            Fill(source, wall, -6, y0, -6, y0 + 9);
            Fill(source, wall, 5, y0, 5, y0 + 9);
            source.SetTile(new Vector3Int(0, y0 + 10, 0), Tile(sys.separator));
        }
        // Each monster tile falls inside its own room: row 6 is in room 0, row 16 in room 1 (11 +
        // 5) and row 27 in room 2 (22 + 5). Columns -1, 2 and -3 all lie between the walls at -6
        // and 5.
        source.SetTile(new Vector3Int(-1, 6, 0), Tile(red));
        source.SetTile(new Vector3Int(2, 16, 0), Tile(red));
        source.SetTile(new Vector3Int(-3, 27, 0), Tile(blue));
        sys.source = source;
        // The second source is the same map, so either source yields these three rooms.
        sys.source2 = source;
        sys.arcadeSources = new Tilemap[0];
        sys.target = Tiles(root, "Background");
        sys.targetCollision = Tiles(root, "Collision");
        sys.targetCollision2 = Tiles(root, "Collision2");
        // Only the wall sprite is listed, so only wall tiles become collision; the second
        // collision list is empty.
        sys.collisionSprites = List(wall);
        sys.collision2Sprites = List();

        var body = Child(root, "Player", -0.5f, 0.5f);
        var player = body.AddComponent<BubbleCommandoPlayer>();
        player.coll = body.AddComponent<BoxCollider2D>();
        player.sprRen = body.AddComponent<SpriteRenderer>();
        player.moveH = Blank("moveH");
        player.moveV = Blank("moveV");
        player.moveD = Blank("moveD");
        // The bike starts on its vertical pose until a move picks another of the three sprites.
        player.sprRen.sprite = player.moveV;
        player.collision = Child(body, "Collision").transform;
        player.shootPos = Child(body, "ShootPos", 0, 0.4f).transform;
        player.movingH = Anim(body, "MovingH");
        player.movingV = Anim(body, "MovingV");
        player.movingD = Anim(body, "MovingD");
        player.explode = Anim(body, "Explode");
        player.shootSFX = Clip("shoot");
        player.explodeSFX = Clip("explode");
        player.popSFX = Clip("pop");
        // The bubble is an inactive template with an upward velocity of 10, cloned at shootPos
        // when the player shoots.
        var bullet = Sprite(root, "Bubble").gameObject.AddComponent<BubbleCommandoBullet>();
        bullet.vel = new Vector3(0, 10, 0);
        bullet.gotBubbled = Clip("bubbled");
        bullet.gameObject.SetActive(false);
        player.bullet = bullet.gameObject;
        sys.player = player;
        game.player = body;

        // The red and blue sprite objects are the same ones placed at 647–649, so each tile drawn
        // with them is replaced by the matching monster template.
        sys.objectReplace = new[]
        {
            new Utils.ObjectReplace { sprite = red, obj = Monster(root, sys, "Red", BubbleCommandoEnemy.EnemyType.Red) },
            new Utils.ObjectReplace { sprite = blue, obj = Monster(root, sys, "Blue", BubbleCommandoEnemy.EnemyType.Blue) },
        };
        return root;
    }

    /// <summary>
    /// A hidden child with a two-frame animation whose sprites share the child's name; it shows
    /// only while its move or effect plays.
    /// </summary>
    static SpriteAnimation Anim(GameObject parent, string name)
    {
        var anim = Sprite(parent, name).gameObject.AddComponent<SpriteAnimation>();
        anim.spr = Blanks(name, 2);
        anim.gameObject.SetActive(false);
        return anim;
    }

    static GameObject Monster(GameObject root, BubbleCommandoSystem sys, string name, BubbleCommandoEnemy.EnemyType type)
    {
        var ren = Sprite(root, name, 0, 0, 9);
        // Each monster gets a 0.6 × 0.6 collider, 100 points and a horizontal velocity of 2.
        ren.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
        var enemy = ren.gameObject.AddComponent<BubbleCommandoEnemy>();
        enemy.sys = sys;
        enemy.enemyType = type;
        enemy.score = 100;
        enemy.vel = new Vector3(2, 0, 0);
        enemy.sprRen = ren;
        enemy.sprAnim = ren.gameObject.AddComponent<SpriteAnimation>();
        enemy.sprAnim.spr = Blanks(name, 2);
        enemy.DeadSprite = Blank(name + "Bubbled");
        // The bubble overlay starts hidden; bubbling a monster shows it, and DeadSprite replaces
        // its normal look.
        enemy.bubble = Hidden(Sprite(ren.gameObject, "Bubble").gameObject);
        enemy.destroyAnim = Anim(ren.gameObject, "Pop");
        // The monster stays an inactive template until a tile spawns a copy under objectBase.
        ren.gameObject.SetActive(false);
        return ren.gameObject;
    }

    // The monsters live and bubbled, the arcade's lives that an explosion lowers, and where the player is.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<BubbleCommandoSystem>();
        int live = 0, bubbled = 0;
        foreach (Transform t in sys.objectBase.transform)
        {
            var enemy = t.GetComponent<BubbleCommandoEnemy>();
            // Children without an enemy are skipped, and so is a monster whose pop animation is
            // active, so a popping monster counts as neither live nor bubbled.
            if (enemy == null || enemy.destroyAnim.gameObject.activeSelf) continue;
            if (enemy.IsBubbled()) bubbled++;
            else live++;
        }
        // Lives are read from MainArcadeSystem's static count, and the player's world position is
        // rounded to whole units, so x -0.5 prints as 0 and 0.5 as 0 under banker's rounding.
        return $"monsters={live} bubbled={bubbled} lives={MainArcadeSystem.numLives} x={Mathf.RoundToInt(sys.player.transform.position.x)} y={Mathf.RoundToInt(sys.player.transform.position.y)}";
    }
}

// The Jumper micro-game (a bunny that bounces upward): JumperSystem builds rooms upward from the sections of its
// source tilemap (rows of third-unit cells, pieces two cells thick, a separator row between sections): a floor with a breakable block, then
// rooms with a ledge and a walker on it. Ledges are one-way (layer 6), blocks are solid (layer 4).
using System.Linq;
using UnityEngine;
using static Build;

public static class JumperPack
{
    const float Cell = 1f / 3;

    public static void Register()
    {
        Registry.Game("Jumper", 3, Create("Jumper"), Shows);
        Registry.Prefab("Gamepacks/Jumper_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Jumper", arcadePrefabName = "Jumper_Arcade", topScore = 5000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
    }

    // The arcade form: the Gamepack in the GeneralArcade frame, whose bunny the frame spawns for each level; after one
    // room above the first (param1), the finish area: a floor with fireworks.
    static GameObject Arcade()
    {
        var root = Create("Jumper_Arcade");
        var system = root.GetComponent<JumperSystem>();
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(), new GeneralArcade.Level { levelName = "JUMP", param1 = 1, timer = 60 });
        frame.playerBase = system.player.gameObject;
        Sprite fireworksMark = Blank("fireworksMark");
        var finish = Grid(root, "Finish", Cell);
        Fill(finish, system.collisionSprites[0], -20, 0, 20, 1);
        Fill(finish, fireworksMark, 0, 4, 0, 4);
        Fill(finish, system.separator, 0, 11, 0, 11);
        system.levels[0].arcadeEnd = finish;
        var fireworks = Sprite(root, "Fireworks");
        var anim = fireworks.gameObject.AddComponent<JumperFireworks>();
        anim.sprRen = fireworks;
        anim.spriteAnimInfo = new[] { new Utils.SpriteAnimInfo { spr = Blank("burst0"), time = 0.1f }, new Utils.SpriteAnimInfo { spr = Blank("burst1"), time = 0.1f } };
        fireworks.gameObject.SetActive(false);
        system.objectReplace = system.objectReplace.Append(new Utils.ObjectReplace { sprite = fireworksMark, obj = fireworks.gameObject }).ToArray();
        return root;
    }

    public static GameObject Create(string name)
    {
        var game = GamePrefab(name, 0, 2);
        var root = game.gameObject;
        var system = root.AddComponent<JumperSystem>();
        system.cam = game.cam;

        Sprite ledge = Blank("ledge"), block = Blank("block"), wall = Blank("wall"), walkerMark = Blank("walkerMark");
        system.separator = Blank("separator");
        system.collisionSprites = List(ledge);
        system.collision2Sprites = List(block, wall);
        system.target = Grid(root, "Target", Cell);
        system.targetCollision = Solid(Grid(root, "Collision", Cell), 6);
        system.targetCollision2 = Solid(Grid(root, "Collision2", Cell), 4);
        system.objectBase = Child(root, "Objects");

        // Sections: the floor between two walls with a walker and a block up to the right; a ledge on the left with a
        // walker; a ledge on the right.
        var source = Grid(root, "Source", Cell);
        Fill(source, ledge, -20, 0, 20, 1);
        Fill(source, wall, -20, 2, -20, 4);
        Fill(source, wall, 20, 2, 20, 4);
        Fill(source, walkerMark, 14, 2, 14, 2);
        Fill(source, block, 6, 10, 8, 11);
        Fill(source, system.separator, 0, 12, 0, 12);
        Fill(source, ledge, -15, 17, -3, 18);
        Fill(source, walkerMark, -6, 19, -6, 19);
        Fill(source, system.separator, 0, 24, 0, 24);
        Fill(source, ledge, 3, 29, 15, 30);
        Fill(source, system.separator, 0, 36, 0, 36);
        var sky = Child(root, "Sky");
        Sprite(sky, "Cloud").gameObject.SetActive(false);
        system.levels = new[] { new JumperSystem.JumperLevel { source = source, source2 = source, arcadeEnd = source, skyObjects = sky.transform } };

        var walker = Child<JumperEnemyWalker>(root, "Walker", 0, 0, 9);
        walker.boxColl = walker.gameObject.AddComponent<BoxCollider2D>();
        walker.boxColl.size = new Vector2(0.6f, 0.6f);
        walker.gameObject.SetActive(false);
        system.objectReplace = new[] { new Utils.ObjectReplace { sprite = walkerMark, obj = walker.gameObject } };

        var body = Child(root, "Bunny", 0, 0.7f);
        var player = body.AddComponent<JumperPlayer>();
        system.player = player;
        player.sprRen = body.AddComponent<SpriteRenderer>();
        player.collision = Child(body, "Collision", 0, 0.3f).transform;
        player.collV = player.collision.gameObject.AddComponent<BoxCollider2D>();
        player.collV.size = new Vector2(0.3f, 0.6f);
        player.coll = player.collision.gameObject.AddComponent<BoxCollider2D>();
        player.coll.size = new Vector2(0.5f, 0.4f);
        player.playerHurt = Sprite(root, "Hurt").transform;
        player.playerHurt.gameObject.SetActive(false);
        player.bunLeft = Blanks("bunLeft", 3);
        player.bunUp = Blanks("bunUp", 3);
        player.spriteAnimInfo = new Utils.SpriteAnimInfo[5];
        for (int i = 0; i < 5; i++) player.spriteAnimInfo[i] = new Utils.SpriteAnimInfo { spr = Blank("bounce" + i), time = 0.05f };
        player.destructableBlock = block;
        player.destroyParticle = Blank("particle");
        player.jumpSFX = Clip("jump");
        player.electricute = Clip("electricute");
        player.breakBlock = Clip("break");
        return root;
    }

    static string Shows(Game game)
    {
        Vector3 p = game.GetComponent<JumperSystem>().player.transform.position;
        return $"x={p.x:0.0} y={p.y:0.0} lives={MainArcadeSystem.numLives}";
    }
}

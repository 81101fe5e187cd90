// The ArenaShooter Gamepack: a walled room whose level map holds a slime (in a corridor below the player), a portal,
// a key and a locked door, copied into the collision map and replaced by their objects when the game starts; the
// player walks and shoots in eight directions.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class ArenaShooterPack
{
    public static void Register()
    {
        Registry.Game("ArenaShooter", 2, Create("ArenaShooter"), Shows);
        Registry.Prefab("Gamepacks/ArenaShooter_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "ArenaShooter", arcadePrefabName = "ArenaShooter_Arcade", topScore = 2000, gameplayLevel = 20,
            pregameTransition = "", progression = ""
        });
    }

    // The arcade form: the Gamepack in the GeneralArcade frame, one timed level in its room (gameLevelIdx picks the
    // level map, param1 the sections); nothing in the game finishes it, so its timer's end is the game's end.
    static GameObject Arcade()
    {
        var root = Create("ArenaShooter_Arcade");
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(),
            new GeneralArcade.Level { levelName = "ARENA", gameLevelIdx = 0, param1 = 1, timer = 10 });
        frame.startingLives = 0;
        frame.gameOverOnNoLives = false;
        return root;
    }

    public static GameObject Create(string name)
    {
        var game = GamePrefab(name);
        var root = game.gameObject;
        var sys = root.AddComponent<ArenaShooterSystem>();
        sys.game = game;
        sys.cam = game.cam;
        sys.objectBase = Child(root, "Objects");

        // The room: walls (tiles, and their solid boxes) around cells -6..6 x -4..4, a door in the left wall.
        Sprite wall = Blank("wall"), slime = Blank("slime"), portal = Blank("portal"), key = Blank("key");
        sys.keyDoor1 = Blank("door1");
        sys.keyDoor2 = Blank("door2");
        var level = Tiles(root, "Level0", wall, -7, -5, 7, 5);
        for (int x = -6; x <= 6; x++)
            for (int y = -4; y <= 4; y++)
                level.SetTile(new Vector3Int(x, y, 0), null);
        level.SetTile(new Vector3Int(-7, 0, 0), Tile(sys.keyDoor1));
        level.SetTile(new Vector3Int(-7, -1, 0), Tile(sys.keyDoor2));
        Fill(level, wall, -2, -4, -2, -1);
        Fill(level, wall, 0, -4, 0, -1);
        level.SetTile(new Vector3Int(-1, -4, 0), Tile(slime));
        level.SetTile(new Vector3Int(4, 3, 0), Tile(portal));
        level.SetTile(new Vector3Int(-4, 0, 0), Tile(key));
        sys.levels = new[] { level };
        sys.targetCollision = Tiles(root, "Collision");
        Box(root, "WallTop", 0, 5.5f, 15, 1, 6);
        Box(root, "WallBottom", 0, -4.5f, 15, 1, 6);
        Box(root, "WallRight", 7.5f, 0.5f, 1, 11, 6);
        Box(root, "WallLeft", -6.5f, 0.5f, 1, 11, 6);

        var slimeObj = Sprite(root, "Slime", 0, 0, 9).gameObject;
        slimeObj.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        var slimeEnemy = slimeObj.AddComponent<ArenaShooterSlime>();
        slimeEnemy.system = sys;
        slimeObj.SetActive(false);
        var portalObj = Sprite(root, "Portal", 0, 0, 9).gameObject;
        portalObj.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        var portalEnemy = portalObj.AddComponent<ArenaShooterPortal>();
        portalEnemy.system = sys;
        portalEnemy.slime = slimeEnemy;
        portalObj.SetActive(false);
        var keyObj = Sprite(root, "Key", 0, 0, 7).gameObject;
        keyObj.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        keyObj.AddComponent<ArenaShooterKey>().system = sys;
        keyObj.SetActive(false);
        sys.objectReplace = new[]
        {
            new Utils.ObjectReplace { sprite = slime, obj = slimeObj },
            new Utils.ObjectReplace { sprite = portal, obj = portalObj },
            new Utils.ObjectReplace { sprite = key, obj = keyObj },
        };

        // The player: one walking animation per facing (side, up, down, diagonal up, diagonal down), a shot for each.
        sys.player = Child(root, "Player", -0.5f, 0.5f);
        sys.playerRen = Child<SpriteRenderer>(sys.player, "Sprite");
        sys.playerColl = sys.player.AddComponent<BoxCollider2D>();
        sys.playerColl.size = new Vector2(0.8f, 0.8f);
        string[] facings = { "Side", "Up", "Down", "DiagUp", "DiagDown" };
        Vector3[] shots = { new Vector3(5, 0), new Vector3(0, 5), new Vector3(0, -5), new Vector3(4, 4), new Vector3(4, -4) };
        sys.playerAnims = facings.Select(f =>
        {
            var anim = Sprite(sys.player, "Walk" + f).gameObject.AddComponent<SpriteAnimation>();
            anim.spr = Blanks("walk" + f, 2);
            anim.gameObject.SetActive(false);
            return anim;
        }).ToArray();
        sys.playerShoots = Blanks("shoot", 5);
        sys.playerBullets = Enumerable.Range(0, 5).Select(i =>
        {
            var bullet = Sprite(root, "Bullet" + facings[i]).gameObject.AddComponent<ArenaShooterBullet>();
            bullet.vel = shots[i];
            bullet.gameObject.SetActive(false);
            return bullet;
        }).ToArray();
        sys.shootSource = Child(sys.player, "ShootSource");
        sys.playerShootHead = Sprite(sys.player, "ShootHead");
        sys.playerKeyHUD = Child(root, "KeyHUD");
        sys.playerKeyPlusHUD = Child(root, "KeyPlusHUD");
        sys.playerKeyHUD.SetActive(false);
        sys.playerKeyPlusHUD.SetActive(false);
        sys.keyPos = Child(root, "KeyPos");
        sys.enemyDestroy = Clip("enemyDestroy");
        sys.shoot = Clip("shoot");
        sys.keyGet = Clip("keyGet");
        sys.doorOpen = Clip("doorOpen");
        sys.enemyShoot = Clip("enemyShoot");
        return root;
    }

    // The room's slimes and portals, the key carried, the door's tiles left, and the player's cell.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<ArenaShooterSystem>();
        var objects = sys.objectBase.transform.Cast<Transform>().ToList();
        int slimes = objects.Count(t => t.GetComponent<ArenaShooterSlime>() != null);
        int portals = objects.Count(t => t.GetComponent<ArenaShooterPortal>() != null);
        int door = 0;
        foreach (var cell in new[] { new Vector3Int(-7, 0, 0), new Vector3Int(-7, -1, 0) })
            if (sys.targetCollision.GetTile<Tile>(cell) != null) door++;
        Vector3Int at = sys.targetCollision.WorldToCell(sys.player.transform.position);
        return $"slimes={slimes} portals={portals} key={(sys.playerKeyHUD.activeSelf ? 1 : 0)} door={door} at={at.x},{at.y} shots=" + objects.Count(t => t.GetComponent<ArenaShooterBullet>() != null);
    }
}

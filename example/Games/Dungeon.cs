// Dungeon: rooms of enemies on a map of rooms, a boss in the end room. Its Gamepack (main session), its arcade form
// (Dungeon_Arcade: the GeneralArcade frame, whose level asks for a gem to open the door to the boss, whose death ends
// the level) and its boss form (Bosspacks/DungeonBoss1: DungeonEnemyBoss1 in a single room), built as their prefabs
// would hold them.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class DungeonPack
{
    /// <summary>
    /// Tiles are two thirds of a world unit. A 20 x 14 cell room therefore spans about 13.33 x 9.33
    /// units, and Shows divides the camera's offset by these spans to get the room index.
    /// </summary>
    const float Cell = 2f / 3f;

    public static void Register()
    {
        // The main game is built by the same Create as the boss form, with boss left false, and
        // Shows supplies its state text.
        Registry.Game("Dungeon", 1, Create("Dungeon", false), Shows);
        // The arcade entry below names this prefab by the last part of this path,
        // "Dungeon_Arcade".
        Registry.Prefab("Gamepacks/Dungeon_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Dungeon", arcadePrefabName = "Dungeon_Arcade", topScore = 2000, gameplayLevel = 20, pregameTransition = "", progression = "3Lives"
        });
        // The boss form is the same build with boss set to true. Its Shows is registered
        // separately under its own name, because it is not registered through Registry.Game.
        Registry.Prefab("Bosspacks/DungeonBoss1", Create("DungeonBoss1", true));
        Registry.Shows("DungeonBoss1", Shows);
    }

    // The map: the start room with a room beside it, rooms up a corridor, the end room at its top (boss form: the start
    // room alone). A room
    // is 20 x 14 cells; its sections are cut from the source maps by the separator; a tile whose sprite an
    // objectReplace names becomes that object in the room.
    public static GameObject Create(string name, bool boss)
    {
        // The point (6.7, 10.1) is the room's centre in this build. The player starts there, the
        // up and down doors share its x, the left and right doors share its y, and Shows subtracts
        // it before dividing by the room size.
        var game = GamePrefab(name, 6.7f, 10.1f);
        game.isBossBattle = boss;
        var root = game.gameObject;
        var system = root.AddComponent<DungeonSystem>();
        system.game = game;
        system.cam = game.cam;
        system.objectBase = Child(root, "Objects");
        system.separator = Blank("separator");
        system.mapStart = Blank("mapStart");
        system.mapEnd = Blank("mapEnd");
        system.ground1Sprites = new[] { Blank("ground1") };
        system.ground2Sprites = new[] { Blank("ground2") };
        // The order matters: Shows treats any object whose sprite is doorSprites[0], the closed
        // door, as a shut door.
        system.doorSprites = new[] { Blank("doorClosed"), Blank("doorOpen"), Blank("doorGems") };
        var wall = Blank("wall");
        // The wall sprite is the only collision sprite. Rooms also places it on each room's first
        // and last bottom cell.
        system.collisionSprites = List(wall);
        system.DoorsCloseOrOpen = Clip("doors");
        system.PlayerinDangerArcade = Clip("danger");

        system.target = Grid(root, "Target", Cell);
        system.targetCollision = Grid(root, "TargetCollision", Cell);
        system.map = Grid(root, "Map", Cell);
        // Cell (0,0) of the map is the start room. In the boss form it is the only map tile.
        system.map.SetTile(new Vector3Int(0, 0, 0), Tile(system.mapStart));
        if (!boss)
        {
            // This fills the corridor of rooms from row 1 to row 5 in column 0. The next line
            // places the side room at (1,0), and the end room sits above the corridor at (0,6).
            Fill(system.map, Blank("room"), 0, 1, 0, 5);
            system.map.SetTile(new Vector3Int(1, 0, 0), Tile(Blank("room")));
            system.map.SetTile(new Vector3Int(0, 6, 0), Tile(system.mapEnd));
        }
        // The doors are stored in the order up, down, left, right. They sit 3.5 units above and
        // below the centre and 5.4 units to its left and right.
        system.doors = new[]
        {
            Sprite(root, "DoorUp", 6.7f, 13.6f).gameObject, Sprite(root, "DoorDown", 6.7f, 6.6f).gameObject,
            Sprite(root, "DoorLeft", 1.3f, 10.1f).gameObject, Sprite(root, "DoorRight", 12.1f, 10.1f).gameObject
        };

        // The pieces, as inactive templates: gems, the heart, the enemies and their shots, the end-room bosses.
        var templates = Hidden(Child(root, "Templates"));
        // Each piece is a sprite on the given layer with a 0.6 x 0.6 box collider. Enemies and
        // shots use layer 9, and gems and the heart use layer 7. Shows counts layer 9 objects as
        // enemies unless they carry a projectile component.
        GameObject Piece(string name, int layer)
        {
            var piece = Sprite(templates, name, 0, 0, layer).gameObject;
            piece.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
            return piece;
        }
        // Each call makes a separate Puff template, so every enemy gets its own onDestroy object.
        GameObject Puff() => Sprite(templates, "Puff").gameObject;
        GameObject Gem(string name, int score)
        {
            var gem = Piece(name, 7);
            gem.AddComponent<Collectable>().collectScore = score;
            return gem;
        }
        // This single shot template is handed to the shooter and the bat boss as a component, and
        // to the spider as a GameObject. Changing it changes all three.
        var shot = Piece("EnemyShot", 9).AddComponent<DungeonEnemyProjectile>();
        shot.speed = 5;
        // T is added to a fresh layer 9 piece, so every enemy built here has the 0.6 collider and
        // a sprite.
        T Enemy<T>(string name) where T : Component, new() => Piece(name, 9).AddComponent<T>();
        var shooter = Enemy<DungeonShooter>("Shooter");
        shooter.onDestroy = Puff();
        shooter.score = 100;
        shooter.projectile = shot;
        shooter.shootAudio = Clip("shoot");
        var blob = Enemy<DungeonEnemyBlob>("Blob");
        blob.onDestroy = Puff();
        blob.score = 100;
        var mouse = Enemy<DungeonEnemyMouse>("Mouse");
        mouse.onDestroy = Puff();
        mouse.score = 150;
        mouse.animationFrames = Blanks("mouse", 9);
        var mud = Enemy<DungeonEnemyMud>("Mud");
        mud.onDestroy = Puff();
        mud.score = 200;
        // Mud takes 2 hit points. The three end-room bosses take 4 each.
        mud.numHP = 2;
        // ren points at the SpriteRenderer the piece already has, not at a new one.
        mud.ren = mud.GetComponent<SpriteRenderer>();
        var bat = Enemy<DungeonEnemyBat>("Bat");
        bat.onDestroy = Puff();
        bat.score = 150;
        bat.anim = bat.gameObject.AddComponent<SpriteAnimation>();
        bat.anim.spr = Blanks("bat", 2);
        var batBoss = Enemy<DungeonBatBoss>("BatBoss");
        batBoss.onDestroy = Puff();
        batBoss.score = 1000;
        batBoss.projectile = shot;
        batBoss.ren = batBoss.GetComponent<SpriteRenderer>();
        batBoss.numHP = 4;
        var slimeBoss = Enemy<DungeonSlimeBoss>("SlimeBoss");
        slimeBoss.onDestroy = Puff();
        slimeBoss.score = 1000;
        slimeBoss.ren = slimeBoss.GetComponent<SpriteRenderer>();
        slimeBoss.slimeSprites = Blanks("slime", 2);
        // The slime boss's smallSlime is the blob template itself, so any change made to the blob
        // also reaches it.
        slimeBoss.smallSlime = blob.gameObject;
        slimeBoss.numHP = 4;
        var spider = Enemy<DungeonSpiderBoss>("SpiderBoss");
        spider.onDestroy = Puff();
        spider.score = 1000;
        spider.ren = spider.GetComponent<SpriteRenderer>();
        // The two legs are child renderers that take the two leg sprites. The body collider is a
        // separate child 0.5 units below the head on layer 9, while the head keeps the piece's own
        // collider.
        spider.legs = new[] { Child<SpriteRenderer>(spider.gameObject, "Leg0"), Child<SpriteRenderer>(spider.gameObject, "Leg1") };
        spider.legSprites = Blanks("leg", 2);
        spider.projectile = shot.gameObject;
        spider.headCollider = spider.GetComponent<BoxCollider2D>();
        spider.bodyCollider = Child<BoxCollider2D>(spider.gameObject, "Body", 0, -0.5f, 9);
        spider.shadow = Child(spider.gameObject, "Shadow");
        spider.eye = Child(spider.gameObject, "Eye", 0, 0.3f);
        spider.shootAudio = Clip("spiderShoot");
        spider.numHP = 4;
        // The heart is a gem worth 0. It is not in objectReplace, so no map marker places it. The
        // system receives it directly.
        system.heartObject = Gem("Heart", 0);

        // The order here sets the order of objectReplace. Each object's name becomes its marker
        // sprite through Blank(obj.name).
        var replace = new[]
        {
            Gem("GemBlue", 50), Gem("GemGreen", 150), shooter.gameObject, blob.gameObject, mouse.gameObject, mud.gameObject,
            bat.gameObject, batBoss.gameObject, slimeBoss.gameObject, spider.gameObject
        };
        system.objectReplace = replace.Select(obj => new Utils.ObjectReplace { sprite = Blank(obj.name), obj = obj }).ToArray();
        // Marker looks up an object by reference with First. It throws for any object that is not
        // in objectReplace, such as the heart, so only these ten objects can be placed by markers.
        Sprite Marker(GameObject obj) => system.objectReplace.First(r => r.obj == obj).sprite;

        // The rooms: a wall on the first cell marks each room's bottom row; objects stand in the middle column.
        Tilemap Rooms(string name, params GameObject[][] rooms)
        {
            var map = Tiles(root, name);
            // Rooms sit 21 columns apart: 20 cells of room plus one separator column. For example,
            // room 1 has x0 = 21, walls at 21 and 40, and its separator at 20.
            for (int r = 0; r < rooms.Length; r++)
            {
                int x0 = r * 21;
                map.SetTile(new Vector3Int(x0, 0, 0), Tile(wall));
                map.SetTile(new Vector3Int(x0 + 19, 0, 0), Tile(wall));
                if (r > 0) map.SetTile(new Vector3Int(x0 - 1, 0, 0), Tile(system.separator));
                // The markers of room r go on row 17, starting at column x0 + 9. The third room's
                // three objects land on columns 51, 52 and 53.
                for (int i = 0; i < rooms[r].Length; i++)
                    map.SetTile(new Vector3Int(x0 + 9 + i, 17, 0), Tile(Marker(rooms[r][i])));
            }
            return map;
        }
        // The boss form passes a single empty GameObject[], which fills the params array as one
        // element. Its source is therefore one walled room with no markers. The main form has
        // three rooms holding 1, 2 and 3 objects.
        var sourceMap = boss
            ? Rooms("Source", new GameObject[0])
            : Rooms("Source", new[] { shooter.gameObject }, new[] { blob.gameObject, mouse.gameObject }, new[] { mud.gameObject, bat.gameObject, shooter.gameObject });
        system.sources = new[] { sourceMap };
        // The main form keeps a parallel source with one boss per room: the bat, the slime and the
        // spider. In the boss form the only entry is null.
        system.bosssources = new[] { boss ? null : Rooms("BossSource", new[] { batBoss.gameObject }, new[] { slimeBoss.gameObject }, new[] { spider.gameObject }) };
        // The boss form's fight is placed directly under the objects root, not through a marker.
        if (boss) Boss1(system.objectBase, templates);

        // The harder levels add a blob to the second room.
        var gen = Child<TilemapDifficultyGen>(root, "DifficultyGen");
        gen.target = sourceMap;
        var hard = Tiles(gen.gameObject, "Hard");
        // Column 33 is x0 21 of the second room plus 12. This lies past its two markers at 30 and
        // 31, on the same row 17. In the boss form the Hard map stays empty.
        if (!boss) hard.SetTile(new Vector3Int(21 + 12, 17, 0), Tile(Marker(blob.gameObject)));
        // Index 0 is the empty Easy map and index 1 is Hard, both applied to sourceMap.
        gen.difficultyMaps = new[] { Tiles(gen.gameObject, "Easy"), hard };
        system.difficultyGens = new[] { gen };

        var counter = Child(root, "GemCounter");
        system.gemCounterArcade = Child<Score>(counter, "Count");
        system.gemCounterArcade.digit = Child<SpriteRenderer>(system.gemCounterArcade.gameObject, "Digit");
        // The gem counter is wired up but starts inactive.
        counter.SetActive(false);

        // The player is built last because Player needs the finished system. The game also
        // receives its GameObject.
        system.player = Player(root, system);
        game.player = system.player.gameObject;
        return root;
    }

    // The arcade form: the player is the frame's to spawn for each level.
    static GameObject Arcade()
    {
        // The arcade form is the main build with a single level. The frame's playerBase is the
        // player Create already made.
        var root = Create("Dungeon_Arcade", false);
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(),
            new GeneralArcade.Level { levelName = "DUNGEON", gameLevelIdx = 0, param1 = 1 });
        frame.playerBase = root.GetComponent<DungeonSystem>().player.gameObject;
        return root;
    }

    static DungeonPlayer Player(GameObject root, DungeonSystem system)
    {
        var player = Child<DungeonPlayer>(root, "Player", 6.7f, 10.1f);
        player.system = system;
        player.sprRen = player.gameObject.AddComponent<SpriteRenderer>();
        player.boxColl = player.gameObject.AddComponent<BoxCollider2D>();
        player.boxColl.size = new Vector2(0.5f, 0.5f);
        player.idleV = Blank("idleV");
        player.idleVD = Blank("idleVD");
        player.idleH = Blank("idleH");
        // Each walk direction gets its own 2-frame SpriteAnimation on the player. All of them
        // start disabled.
        SpriteAnimation Walk(string name)
        {
            var walk = player.gameObject.AddComponent<SpriteAnimation>();
            walk.spr = Blanks(name, 2);
            walk.enabled = false;
            return walk;
        }
        player.walkH = Walk("walkH");
        player.walkV = Walk("walkV");
        player.walkVD = Walk("walkVD");
        player.punchH = Blanks("punchH", 2);
        player.punchVU = Blanks("punchVU", 2);
        player.punchVD = Blanks("punchVD", 2);
        player.punch = Clip("punch");
        player.punchHit = Clip("punchHit");
        player.hurt = Clip("hurt");
        // The punch is a separate template that shares the player's punchHit clip.
        var projectile = Hidden(Sprite(root, "Punch").gameObject);
        projectile.AddComponent<DungeonProjectile>().punchHit = player.punchHit;
        player.projectile = projectile;
        return player;
    }

    // The boss of the boss fight: it jumps onto the player, and in panic shoots from its eyes.
    static void Boss1(GameObject objects, GameObject templates)
    {
        // The boss stands 1.9 units above the centre on layer 9, so Shows counts it among the
        // enemies. Its 1.2 collider is twice the size of a piece's.
        var boss = Child<DungeonEnemyBoss1>(objects, "Boss1", 6.7f, 12f, 9);
        boss.gameObject.AddComponent<SpriteRenderer>();
        boss.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.2f);
        // The shadow is a sibling under the objects root, not a child of the boss, so it does not
        // follow the boss's transform on its own.
        boss.shadow = Child(objects, "Boss1Shadow", 6.7f, 11.3f);
        boss.idle = Blank("boss1Idle");
        boss.jumpUp = Blank("boss1Jump");
        boss.eyesFlash = Blank("boss1Eyes");
        boss.shakeSFX = Clip("shake");
        boss.eyes = new[] { Child(boss.gameObject, "EyeL", -0.3f, 0.3f), Child(boss.gameObject, "EyeR", 0.3f, 0.3f) };
        boss.laserShootAudio = Clip("laser");
        boss.laserShootObject = Sprite(templates, "Laser", 0, 0, 9).gameObject;
        boss.laserShootObject.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
        // The laser template carries HShooterEnemyBullet, which Shows excludes from the enemy
        // count.
        boss.laserShootObject.AddComponent<HShooterEnemyBullet>();
    }

    // The room the camera shows, the enemies left in it, whether its doors are shut, and the player's place.
    static string Shows(Game game)
    {
        var system = game.GetComponent<DungeonSystem>();
        // The method returns an empty string until both the system and its player exist.
        if (system == null || system.player == null) return "";
        Vector3 cam = system.cam.transform.position - game.transform.position;
        var objects = system.objectBase.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
        int enemies = objects.Count(t => t.gameObject.layer == 9 && t.GetComponent<DungeonEnemyProjectile>() == null && t.GetComponent<HShooterEnemyBullet>() == null);
        bool shut = objects.Any(t => t.GetComponent<SpriteRenderer>()?.sprite == system.doorSprites[0]);
        Vector3 p = system.player.transform.position - game.transform.position;
        // The room index is the offset from the centre divided by the room span. A camera at x =
        // 6.7 + 13.33 gives room 1, and one at y = 10.1 - 9.33 gives room -1. The enemy count and
        // the shut test look only at the active direct children of objectBase.
        return $"room={Mathf.Round((cam.x - 6.7f) / (20 * Cell))},{Mathf.Round((cam.y - 10.1f) / (14 * Cell))} enemies={enemies}" +
               (shut ? " doors=shut" : "") + (system.player.IsHurt() ? " hurt" : "") + $" x={p.x:0} y={p.y:0}";
    }
}

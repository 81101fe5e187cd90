// The world map: WorldMapManager with its HUD (HUDManager: coins, the level's name and hi-score, the closer that wipes
// the screen before a level) and two worlds (WorldMap), the one the hub's pipe names shown. A world's levels stand on
// points joined by paths that open as levels are finished: the home (a room walked by a DungeonPlayer, whose
// controller starts the standalone level PlatformerLevel), sessions of one game, and a boss fight: a session of Dungeon
// and Boss1Game in the first world, sessions of Breakout and Asteroids and Boss2Game in the second, which the first
// world's ticket machine (or the hub) sells. Its intro, boss intro and outros are cut scenes.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class WorldMapScene
{
    public static WorldMapManager Manager;

    public static void Register() => Registry.Scene("WorldMap", () => Create(), Shows);

    public static WorldMapManager Create()
    {
        var root = new GameObject("WorldMap");
        root.SetActive(false);
        var manager = Manager = root.AddComponent<WorldMapManager>();
        manager.cam = Child<Camera>(root, "Camera").transform;
        manager.music = Child<AudioSource>(root, "Music");
        manager.pauseMenu = PauseMenu(root);
        manager.medals = Blanks("medal", 3);
        manager.hudManager = Hud(root, manager);

        var world1 = World(root, manager, 0, "Boss1Game", Level("Dungeon", "DUNGEON", 0.05f));
        var world2 = World(root, manager, 1, "Boss2Game", Level("Breakout", "BREAKOUT", 1), Level("Asteroids", "ASTEROIDS", 1));
        manager.worldData = new[] { new WorldMapManager.WorldData { map = world1 }, new WorldMapManager.WorldData { map = world2 } };
        manager.hudManager.player = world1.playerMap;

        // The first world's home holds a ticket machine that sells the next world.
        var ticketMachine = Box(world1.homeScene, "TicketMachine", 0, -2.5f, 1, 0.5f, 7).gameObject.AddComponent<PurchaseWorldTrigger>();
        ticketMachine.cost = 10;
        ticketMachine.worldNo = 1;
        ticketMachine.score = Child<Score>(ticketMachine.gameObject, "Cost");
        ticketMachine.score.digit = Child<SpriteRenderer>(ticketMachine.score.gameObject, "Digit");
        ticketMachine.score.permanent = true;

        root.SetActive(true);
        return manager;
    }

    // A level of a world: a session of one game.
    static WorldMap.LevelData Level(string game, string displayName, float scoringScale) => new WorldMap.LevelData
    {
        entryName = game, displayName = displayName,
        gameplayEntries = new GameList.GameplayEntries
        {
            maingameList = new[] { game }, racingList = new string[0], numGames = 1, numIterations = 1,
            timeBetweenMin = 5, timeBetweenMax = 5, scoringScale = scoringScale, deterministic = true
        }
    };

    // A world: its home, then its levels, then its boss fight, on points two apart along a path that opens as each is
    // finished; the home and the cut scenes as the first world has them.
    static WorldMap World(GameObject root, WorldMapManager manager, int worldNo, string bossFight, params WorldMap.LevelData[] levels)
    {
        var map = Child<WorldMap>(root, "World" + (worldNo + 1));
        map.manager = manager;
        map.worldMapNo = worldNo;
        var water = Blanks("water", 3);
        map.spriteAnims = new[] { new WorldMap.SpriteAnim { sprites = water } };
        map.overMaps = new[] { Tiles(map.gameObject, "Over", water[0], -1, -1, 2 * levels.Length + 3, 1) };
        map.moveAudio = Clip("move");
        map.doorAudio = Clip("door");

        var home = new WorldMap.LevelData { entryName = "home", displayName = "HOME" };
        var boss = new WorldMap.LevelData { entryName = bossFight, displayName = "BOSS" };
        map.levelData = levels.Prepend(home).Append(boss).ToArray();
        var points = map.levelData.Select((level, i) => Child(map.gameObject, i == 0 ? "HomePoint" : level == boss ? "BossPoint" : "Level" + i + "Point", 2 * i, 0)).ToArray();
        for (int i = 0; i < points.Length; i++)
        {
            map.levelData[i].pointPairs = i + 1 < points.Length ? new[] { points[i], points[i + 1] } : new[] { points[i] };
            if (i + 1 < points.Length) map.levelData[i].mapPathData = Path(map, i == 0 ? "PathHome" : "Path" + i, 2 * i + 1);
        }
        map.playerMap = Sprite(map.gameObject, "PlayerMap", 0, 0.25f).gameObject;

        // The home: the robot and the door speak, the controller starts the standalone level, the door opens the map
        // once that level is done.
        map.homeScene = Child(map.gameObject, "Home");
        var player = Child<DungeonPlayer>(map.homeScene, "Player", 0, -1);
        player.sprRen = player.gameObject.AddComponent<SpriteRenderer>();
        player.boxColl = player.gameObject.AddComponent<BoxCollider2D>();
        player.idleV = Blank("idleV");
        player.idleVD = Blank("idleVD");
        player.idleH = Blank("idleH");
        player.walkH = Walk(player, "walkH");
        player.walkV = Walk(player, "walkV");
        player.walkVD = Walk(player, "walkVD");
        player.worldBounds = new Vector4(-4, -3, 4, 3);
        map.player = player.gameObject;
        map.robot = Sprite(map.homeScene, "Robot", -3, 1.5f).gameObject;
        map.door = Sprite(map.homeScene, "Door", 3, 1.5f).gameObject;
        map.controller = Sprite(map.homeScene, "Controller", 0, 2).gameObject;
        map.textBox = Text(map.gameObject, "TextBox");
        map.textBox.gameObject.SetActive(false);
        map.robotText = "Play the game on the controller!";
        map.doorText = "Finish the game first.";
        map.letsGoText = "Let's go!";
        map.standaloneGamename = "PlatformerLevel";

        map.introScene = Child(map.gameObject, "Intro");
        Cut(map.introScene, Say(map.introScene, "Welcome to the world map!"), Off(map.introScene));
        map.bossIntro = Child(map.gameObject, "BossIntro");
        Cut(map.bossIntro, Say(map.bossIntro, "Boss"), Entry(CutScene.CutSceneType.SwitchToScene, param: bossFight));
        map.bossOuttroLong = Child(map.gameObject, "BossOuttroLong");
        Cut(map.bossOuttroLong, Say(map.bossOuttroLong, "BossBeaten"), Off(map.bossOuttroLong));
        map.bossOuttroShort = Child(map.gameObject, "BossOuttroShort");
        Cut(map.bossOuttroShort, Say(map.bossOuttroShort, "BossBeaten"), Off(map.bossOuttroShort));
        map.bossFailed = Child(map.gameObject, "BossFailed");
        Cut(map.bossFailed, Say(map.bossFailed, "Try again!"), Off(map.bossFailed));
        map.postGameHole = Hidden(Sprite(map.gameObject, "PostGameHole", 2 * points.Length - 1, -1).gameObject);
        map.postGameHole2 = Hidden(Sprite(map.gameObject, "PostGameHole2", 2 * points.Length - 1, 1).gameObject);
        return map;
    }

    // The HUD: coin and ticket marks on its tilemap, the closer's corners on another.
    static HUDManager Hud(GameObject root, WorldMapManager manager)
    {
        var hud = MainMenuScene.Hud(root, 0, 0, new Vector3Int(22, 1, 0), new Vector3Int(0, 3, 0), new Vector3Int(3, 0, 0));
        hud.cam = manager.cam;
        hud.pauseMenu = manager.pauseMenu;
        hud.music = manager.music;
        hud.gameProgression = Child<GameProgression>(hud.gameObject, "GameProgression");
        return hud;
    }

    static GameObject Path(WorldMap map, string name, float x)
    {
        var path = Hidden(Sprite(map.gameObject, name, x, 0).gameObject);
        return path;
    }

    static SpriteAnimation Walk(DungeonPlayer player, string name)
    {
        var walk = player.gameObject.AddComponent<SpriteAnimation>();
        walk.spr = Blanks(name, 2);
        walk.enabled = false;
        return walk;
    }

    static CutScene.CutSceneEntry Off(GameObject scene) => Entry(CutScene.CutSceneType.DisableObject, scene);

    // The HUD's text (level name, hi-score, level, coins), the home or the map with where the player stands, the text
    // box and the cut scene playing, the medals on the map; nothing of the map while a standalone level is played.
    static string Shows()
    {
        if (Manager == null) return "";
        if (!Manager.cam.gameObject.activeSelf) return Paused(Manager.pauseMenu).Trim();
        var map = Manager.worldData[WorldMapManager.worldNo].map;
        var hud = Manager.hudManager;
        string Row(int y) => string.Join(" ", Read(hud.HUD, 1, y, 70).Split(' ', System.StringSplitOptions.RemoveEmptyEntries));
        string s = $"hud=\"{Row(2)}\" \"{Row(1)}\" \"{Row(0)}\"";
        if (map.homeScene.activeSelf)
            s += $" home x={map.player.transform.position.x:0} y={map.player.transform.position.y:0}";
        else if (map.playerMap.activeSelf)
            s += $" map x={map.playerMap.transform.position.x:0}";
        if (map.textBox.gameObject.activeSelf) s += $" text=\"{map.textBox.text}\"";
        foreach (var scene in new[] { map.introScene, map.bossIntro, map.bossOuttroLong, map.bossOuttroShort, map.bossFailed })
            if (scene.activeSelf)
            {
                var text = scene.transform.Find("Text");
                s += " " + scene.name + (text.gameObject.activeSelf ? $" text=\"{text.GetComponent<TextBox>().text}\"" : "");
            }
        var over = map.overMaps[0];
        int medals = 0;
        foreach (Vector3Int cell in map.levelData.Select(level => over.WorldToCell(level.pointPairs[0].transform.position)))
            if (Manager.medals.Contains(over.GetTile<Tile>(cell)?.sprite)) medals++;
        return s + $" medals={medals}" + (map.postGameHole.activeSelf ? " hole" : "") + Paused(Manager.pauseMenu);
    }
}

// The PipeMaze micro-game's prefab (lay pipe pieces): PipeMazeSystem over the rooms that GenerateTilemaps lays out
// from the start room and the repeated room, each closed by a wall with a pipe through it and a PipeDoor above that
// opens once the water runs through the wall's pipe; GameBuilder scatters the bonus tiles over the repeated room.
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;
using Dir = PipeMazeSystem.Direction;

public static class PipeMazePack
{
    public static void Register()
    {
        Registry.Game("PipeMaze", 8, Create("PipeMaze", false), Shows, "Puzzle");
        Registry.Prefab("Gamepacks/PipeMaze_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "PipeMaze", arcadePrefabName = "PipeMaze_Arcade", topScore = 5000, gameplayLevel = 20, pregameTransition = "", progression = ""
        });
    }

    // The arcade form: the GeneralArcade frame with one timed level (no lives: the time running out ends it), whose
    // room after the start room has the finish pipe in its wall: the water reaching it finishes the level.
    static GameObject Arcade()
    {
        var root = Create("PipeMaze_Arcade", true);
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(), new GeneralArcade.Level { levelName = "PIPES", timer = 60 });
        frame.gameOverOnNoLives = false;
        return root;
    }

    const float Cell = 2f / 3;

    static GameObject Create(string name, bool arcade)
    {
        var game = GamePrefab(name, Cell, 0);
        var root = game.gameObject;
        Sprite floor = Blank("floor"), wall = Blank("wall"), mark = Blank("doorMark"), separator = Blank("separator");
        Sprite pipeRight = Blank("pipeRight"), pipeFinish = Blank("pipeFinish");

        // The start room (x -4 to 3, the start pipe at its left, a bonus tile on the start pipe's row) and the room
        // that repeats (x 0 to 7), rows -1 to 2; in the arcade form that room's wall holds the finish pipe.
        var start = Room(root, "StartRoom", -4, floor, wall, pipeRight, mark, separator);
        var room = Room(root, "Room", 0, floor, wall, arcade ? pipeFinish : pipeRight, mark, separator);

        var builder = root.AddComponent<GameBuilder>();
        builder.InitOnStart = true;
        builder.tilemaps = new[] { room };
        builder.buildCommandByLevels = new GameBuilder.BuildCommandByLevel[0];

        var gen = root.AddComponent<GenerateTilemaps>();
        gen.game = game;
        gen.camera = game.cam;
        gen.separator = separator;
        // PipeMazeSystem.Start generates the map; generated on Start as well, every door would register twice.
        gen.GenMapOnStart = false;
        gen.sectionList = new[]
        {
            new GenerateTilemaps.SectionData { sourceMap = start, numSections = 1 },
            new GenerateTilemaps.SectionData { sourceMap = room, numSections = 100 },
        };
        var main = Grid(root, "Main", Cell);
        gen.targetData = new[] { new GenerateTilemaps.TargetData { destMap = main, targetSprites = new Sprite[0] } };

        // The system on the root (the arcade frame sends it SetupArcadeGame there): the cursor's cell (x, y) is at
        // the root's position + ((x + 1) * Cell, y * Cell), so the map lies half a cell right and down.
        main.transform.localPosition = new Vector3(Cell / 2, -Cell / 2, 0);
        var sys = root.AddComponent<PipeMazeSystem>();
        sys.game = game;
        sys.gameBuilder = builder;
        sys.genTilemaps = gen;
        sys.mainTilemap = main;
        sys.hudTilemap = Grid(root, "Hud", Cell);
        sys.arrow = Blank("arrow");
        sys.hudTilemap.SetTile(new Vector3Int(-4, 4, 0), Tile(sys.arrow));
        sys.startPipe = Blank("startPipe");
        sys.trash = Blank("trash");
        sys.pipeRight = pipeRight;
        start.SetTile(new Vector3Int(-4, 0, 0), Tile(sys.startPipe));
        start.SetTile(new Vector3Int(-3, 2, 0), Tile(sys.trash)); // the trash in each room's top left corner
        room.SetTile(new Vector3Int(1, 2, 0), Tile(sys.trash));
        sys.pipeFinish = pipeFinish;
        sys.neutral = Blank("neutral");
        sys.destroyBlock = Blank("destroyBlock");
        sys.scoreA = Blank("scoreA");
        sys.scoreB = Blank("scoreB");
        sys.scoreC = Blank("scoreC");
        start.SetTile(new Vector3Int(0, 0, 0), Tile(sys.scoreA));
        builder.sprites = new[] { sys.scoreA, sys.scoreB, sys.scoreC };
        builder.buildCommandOnStart = new[]
        {
            new GameBuilder.BuildCommandInfo
            {
                command = GameBuilder.BuildCommand.RandomTiles, indexes = new[] { 0, 0, 1, 2 },
                valuesi = new[] { 2, -1, 5, 4 }, valuesf = new[] { 0.06f, 0.04f, 0.02f },
            },
        };

        sys.pipeData = new[]
        {
            Pipe(0, Dir.Left, Dir.Top), Pipe(1, Dir.Left, Dir.Bottom), Pipe(2, Dir.Bottom, Dir.Right), Pipe(3, Dir.Top, Dir.Right),
            Pipe(4, Dir.Top, Dir.Bottom), Pipe(5, Dir.Left, Dir.Right, Dir.Top, Dir.Bottom),
            Pipe(6, Dir.Top, Dir.Bottom, Dir.Left, Dir.Right), Pipe(7, Dir.Left, Dir.Right),
        };
        sys.goThrough = List(floor, sys.neutral, sys.trash, sys.scoreA, sys.scoreB, sys.scoreC);
        foreach (var pipe in sys.pipeData)
        {
            sys.goThrough.Add(pipe.spr);
            sys.goThrough.Add(pipe.filled);
        }
        sys.arcadeBonusTimes = new[] { 10, 8, 6 };

        sys.player = Sprite(root, "Cursor").transform;
        sys.pipePlaceObject = Sprite(sys.player.gameObject, "Place");
        sys.nextCursor = Sprite(root, "Next").transform;
        sys.discardPiece = Sprite(root, "Discard");
        sys.discardPiece.gameObject.SetActive(false);
        sys.waterR = Sprite(root, "WaterR").gameObject;
        sys.waterL = Sprite(root, "WaterL").gameObject;
        sys.waterU = Sprite(root, "WaterU").gameObject;
        sys.waterD = Sprite(root, "WaterD").gameObject;
        sys.select = Clip("select");
        sys.place = Clip("place");
        sys.trashsfx = Clip("trash");
        sys.destroyAudio = Clip("destroy");
        sys.success = Clip("success");
        sys.openDoor = Clip("openDoor");
        sys.closeDoor = Clip("closeDoor");

        var door = Piece(root, "Door").AddComponent<PipeDoor>();
        door.mazeSystem = sys;
        door.topArea = Blank("doorTop");
        door.bottomArea = Blank("doorBottom");
        door.clear = Blank("doorClear");
        sys.goThrough.Add(door.clear);
        gen.objectReplace = new[] { new Utils.ObjectReplace { sprite = mark, obj = door.gameObject } };
        return root;
    }

    // A room of floor from x0 + 1 to x0 + 6, rows -1 to 2, closed on the right by a wall with the pipe through it (or
    // the finish pipe) on row 0 and the door's mark on row 2 (the door covers rows 2 and 1), then the separator.
    static Tilemap Room(GameObject root, string name, int x0, Sprite floor, Sprite wall, Sprite pipe, Sprite mark, Sprite separator)
    {
        var map = Tiles(root, name, floor, x0 + 1, -1, x0 + 6, 2);
        map.SetTile(new Vector3Int(x0 + 7, -1, 0), Tile(wall));
        map.SetTile(new Vector3Int(x0 + 7, 0, 0), Tile(pipe));
        map.SetTile(new Vector3Int(x0 + 7, 2, 0), Tile(mark));
        map.SetTile(new Vector3Int(x0 + 8, 0, 0), Tile(separator));
        return map;
    }

    static PipeMazeSystem.PipeData Pipe(int i, Dir aIn, Dir aOut, Dir bIn = Dir.None, Dir bOut = Dir.None) => new PipeMazeSystem.PipeData
    {
        spr = Blank("pipe" + i), filled = Blank("filled" + i), cursor = Blank("cursor" + i),
        dirAIn = aIn, dirAOut = aOut, dirBIn = bIn, dirBOut = bOut,
    };

    // The cursor's cell, the next pieces (the piece to lay first), the pipes the water has run through the walls, and
    // the map's rows 2 to -1 from the camera's left: a digit an empty pipe piece, a letter (A-H) one with water in it,
    // . floor, # wall, S the start pipe, = the pipe through a wall, > the finish pipe, D a closed door, _ an open one,
    // t the trash, a b c the bonus tiles (200, 400, 800), o a used one, w where the water stands, - nothing.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<PipeMazeSystem>();
        var map = sys.mainTilemap;
        Vector3Int at = map.WorldToCell(sys.player.position), cam = map.WorldToCell(game.cam.transform.position);
        GameObject water = sys.waterR.activeSelf ? sys.waterR : sys.waterL.activeSelf ? sys.waterL :
            sys.waterU.activeSelf ? sys.waterU : sys.waterD.activeSelf ? sys.waterD : null;
        Vector3Int wet = water == null ? new Vector3Int(int.MinValue, 0, 0) : map.WorldToCell(water.transform.position);
        string next = "", rows = "";
        for (int x = 0; x < 8; x++)
        {
            Sprite s = sys.hudTilemap.GetTile<Tile>(new Vector3Int(-3 + x, 4, 0))?.sprite;
            int i = System.Array.FindIndex(sys.pipeData, p => p.spr == s || p.cursor == s);
            next += i < 0 ? '-' : (char)('0' + i);
        }
        for (int y = 2; y >= -1; y--)
        {
            for (int x = cam.x - 6; x <= cam.x + 6; x++)
                rows += new Vector3Int(x, y, 0) == wet ? 'w' : Char(sys, map.GetTile<Tile>(new Vector3Int(x, y, 0))?.sprite);
            rows += y > -1 ? "/" : "";
        }
        return $"cursor={at.x},{at.y} next={next} through={sys.GetPipeNo()} map={rows}";
    }

    static char Char(PipeMazeSystem sys, Sprite s)
    {
        if (s == null) return '-';
        int pipe = System.Array.FindIndex(sys.pipeData, p => p.spr == s), full = System.Array.FindIndex(sys.pipeData, p => p.filled == s);
        if (pipe >= 0) return (char)('0' + pipe);
        if (full >= 0) return (char)('A' + full);
        if (s == sys.startPipe) return 'S';
        if (s == sys.pipeRight) return '=';
        if (s == sys.pipeFinish) return '>';
        if (s == sys.trash) return 't';
        if (s == sys.scoreA) return 'a';
        if (s == sys.scoreB) return 'b';
        if (s == sys.scoreC) return 'c';
        if (s == sys.neutral) return 'o';
        if (s.name.StartsWith("door")) return s.name == "doorClear" ? '_' : 'D';
        return s.name == "floor" ? '.' : '#';
    }
}

// The BoostMan micro-game's prefab: rooms of 20 x 15 cells that the system joins into corridors and shafts from the
// shapes of its section maps (each map a row of variants ended by a separator column; a side is open where its wall
// has a gap), the start room with a floating enemy and spikes, a door, a breakable block and a head enemy further on,
// and the player with its states and boost lights.
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class BoostManPack
{
    const float Cell = 2f / 3f;

    public static void Register() => Registry.Game("BoostMan", 6, Prefab(), Shows);

    static Sprite wall, separator;

    // Variant v of a room shape: walls round it with a gap where a side is open (three cells at the floor on the left
    // and right, two in the middle at the top and bottom).
    static void Room(Tilemap map, int v, bool left, bool right, bool top, bool bottom)
    {
        int x0 = v * 21;
        for (int x = 0; x < 20; x++)
        {
            bool middle = x == 9 || x == 10;
            if (!(bottom && middle)) map.SetTile(new Vector3Int(x0 + x, 0, 0), Tile(wall));
            if (!(top && middle)) map.SetTile(new Vector3Int(x0 + x, 14, 0), Tile(wall));
        }
        for (int y = 1; y < 14; y++)
        {
            if (!(left && y <= 3)) map.SetTile(new Vector3Int(x0, y, 0), Tile(wall));
            if (!(right && y <= 3)) map.SetTile(new Vector3Int(x0 + 19, y, 0), Tile(wall));
        }
        map.SetTile(new Vector3Int(x0 + 20, 0, 0), Tile(separator));
    }

    static Tilemap Shapes(GameObject parent, string name, int variants, bool left, bool right, bool top, bool bottom)
    {
        var map = Grid(parent, name, Cell);
        for (int v = 0; v < variants; v++) Room(map, v, left, right, top, bottom);
        return map;
    }

    static T Enemy<T>(GameObject parent, BoostManSystem sys, string name) where T : BoostManEnemy, new()
    {
        var enemy = Piece(parent, name, 9, 0.5f, 0.5f).AddComponent<T>();
        enemy.sys = sys;
        enemy.enemyColl = enemy.GetComponent<BoxCollider2D>();
        enemy.particle = Blank(name + "Bit");
        return enemy;
    }

    static GameObject Prefab()
    {
        var game = GamePrefab("BoostMan");
        var root = game.gameObject;
        var sys = root.AddComponent<BoostManSystem>();
        sys.game = game;
        wall = Blank("Wall");
        separator = sys.separator = Blank("Separator");
        sys.breakableBlock = Blank("Breakable");
        sys.spikeBlock = Blank("Spike");
        sys.noCollisionSprites = List(Blank("Lamp"));
        sys.blockDestroyParticleSprite = Blank("BlockBit");
        sys.playerDeadParticleSprite = Blank("PlayerBit");
        sys.target = Grid(root, "Target", Cell);
        sys.targetAnim = Grid(root, "TargetAnim", Cell);
        sys.targetCollision = Solid(Grid(root, "Walls", Cell), 6);
        sys.animPairs = new Utils.SpriteAnimPairs[0];
        sys.boost = Clip("boost");
        sys.enemyDestroy = Clip("enemy");
        sys.doorOpen = Clip("open");
        sys.doorClose = Clip("close");
        sys.playerHurt = Clip("hurt");
        sys.playerDeath = Clip("death");

        var body = Child(root, "Player", 3 * Cell + Cell / 2, 1 * Cell + 0.3f, 10);
        sys.player = body.transform;
        sys.playerColl = body.AddComponent<BoxCollider2D>();
        sys.playerColl.size = new Vector2(0.6f, 0.6f);
        sys.playerStates = new GameObject[7];
        for (int i = 0; i < 7; i++) sys.playerStates[i] = Sprite(body, "State" + i).gameObject;
        sys.walkAnim = sys.playerStates[0].AddComponent<SpriteAnimation>();
        sys.walkAnim.spr = Blanks("walk", 2);
        sys.playerBoosts = new[] { Sprite(body, "Boost0").gameObject, Sprite(body, "Boost1").gameObject };

        // The pieces that the rooms' object tiles become.
        var floater = Enemy<BoostManFloatEnemy>(root, sys, "Floater");
        var head = Enemy<BoostManHeadEnemy>(root, sys, "Head");
        var door = Piece(root, "Door").AddComponent<BoostManDoor>();
        door.sys = sys;
        door.door = Box(door.gameObject, "Shutter", 0, Cell, Cell, 3 * Cell, 6).transform;
        var pieces = new[] { floater.gameObject, head.gameObject, door.gameObject };
        sys.objectReplace = new Utils.ObjectReplace[pieces.Length];
        for (int i = 0; i < pieces.Length; i++)
            sys.objectReplace[i] = new Utils.ObjectReplace { sprite = Blank(pieces[i].name + "Tile"), obj = pieces[i] };

        // The start room (variant 0: a floating enemy ahead of the player, spikes in the floor beyond it, a lamp) and
        // two plain rooms beside it.
        sys.StartingArea = Shapes(root, "Start", 3, true, true, false, false);
        sys.StartingArea.SetTile(new Vector3Int(8, 1, 0), Tile(sys.objectReplace[0].sprite));
        Fill(sys.StartingArea, sys.spikeBlock, 14, 0, 15, 0);
        sys.StartingArea.SetTile(new Vector3Int(5, 10, 0), Tile(sys.noCollisionSprites[0]));

        var s = new BoostManSystem.Section();
        s.HLeftSideOpen = Shapes(root, "HLeftSideOpen", 1, true, true, false, false);
        s.HLeftSideClosed = Shapes(root, "HLeftSideClosed", 1, false, true, false, false);
        s.HRightSideOpen = Shapes(root, "HRightSideOpen", 1, true, true, false, false);
        s.HRightSideClosed = Shapes(root, "HRightSideClosed", 1, true, false, false, false);
        // Corridor middles: one with a door and a breakable block, one with a head enemy.
        s.HMiddle = Shapes(root, "HMiddle", 2, true, true, false, false);
        s.HMiddle.SetTile(new Vector3Int(5, 1, 0), Tile(sys.objectReplace[2].sprite));
        Fill(s.HMiddle, sys.breakableBlock, 12, 1, 12, 3);
        s.HMiddle.SetTile(new Vector3Int(21 + 10, 6, 0), Tile(sys.objectReplace[1].sprite));
        s.VTopSideClosed = Shapes(root, "VTopSideClosed", 1, false, false, false, true);
        s.VBottomSideClosed = Shapes(root, "VBottomSideClosed", 1, false, false, true, false);
        s.VLeftSideOpen = Shapes(root, "VLeftSideOpen", 1, true, false, true, true);
        s.VRightSideOpen = Shapes(root, "VRightSideOpen", 1, false, true, true, true);
        s.VBothSidesOpen = Shapes(root, "VBothSidesOpen", 1, true, true, true, true);
        s.VMiddle = Shapes(root, "VMiddle", 2, false, false, true, true);
        sys.Sections = new[] { s };
        return root;
    }

    // What the screen shows: where the player is in the start room's cells, the boosts it has left, and its death.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<BoostManSystem>();
        Vector3Int at = sys.targetCollision.WorldToCell(sys.player.position);
        int boosts = System.Array.FindAll(sys.playerBoosts, b => b.activeSelf).Length;
        return $"x={at.x} y={at.y} boosts={boosts}" + (sys.player.gameObject.activeSelf ? "" : " dead");
    }
}

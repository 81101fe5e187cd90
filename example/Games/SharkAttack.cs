// The SharkAttack micro-game's prefab: the diver (its eight swimming directions), the shark below, the bubbles, and
// the two source tilemaps whose rooms (split by the separator tile) the system stacks upwards into its target
// tilemap: a start room, a room of green gems, a room with an urchin, and a room of water weed and a gem. Object tiles
// become the gems and hazards of objectReplace; eels and sawfish swim in from its templates.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class SharkAttackPack
{
    public static void Register() => Registry.Game("SharkAttack", 8, Create(), Shows);

    static GameObject Create()
    {
        var system = GamePack<SharkAttackSystem>("SharkAttack");
        var root = system.gameObject;
        system.cam = root.GetComponent<Game>().cam;
        system.separator = Blank("separator");
        system.target = Child<Tilemap>(root, "Target");
        system.targetCollision = Child<Tilemap>(root, "Collision");
        system.targetCollision2 = Child<Tilemap>(root, "Collision2");
        system.collisionSprites = List();
        system.collision2Sprites = List();
        system.objectBase = Child(root, "Objects");
        system.explode = Clip("explode");
        system.swimStroke = Clip("swimStroke");
        system.death = Clip("death");

        var diver = Child(root, "Diver", 0.5f, -2.2f);
        system.player = diver.transform;
        system.playerColl = diver.AddComponent<BoxCollider2D>();
        system.playerColl.size = new Vector2(0.5f, 0.5f);
        system.playerDirs = Enumerable.Range(0, 8).Select(i =>
        {
            var ren = Sprite(diver, "Dir" + i);
            ren.gameObject.AddComponent<SpriteAnimation>().spr = Blanks("swim" + i + "_", 3);
            return ren.gameObject;
        }).ToArray();
        system.shark = Box(root, "Shark", 0.5f, -6, 1, 0.5f, 9).transform;
        system.bubbleBase = Child(root, "Bubbles").transform;
        system.bubble = Hidden(Sprite(root, "Bubble").gameObject);

        var gem = Piece(root, "Gem-Green", 7);
        gem.AddComponent<Collectable>().collectScore = 50;
        system.redGem = Piece(root, "Gem-Red", 7);
        system.redGem.AddComponent<Collectable>().collectScore = 500;
        var urchin = Piece(root, "Urchin", 9).AddComponent<SharkChaseUrchin>();
        urchin.sys = system;
        system.eel = Piece(root, "Eel", 9);
        var eel = system.eel.AddComponent<SharkChaseEel>();
        eel.sys = system;
        eel.ren = system.eel.GetComponent<SpriteRenderer>();
        eel.eel = eel.ren.sprite;
        eel.shock = Blank("shock");
        system.sawfish = Piece(root, "Sawfish", 9);
        system.objectReplace = new[]
        {
            new Utils.ObjectReplace { sprite = Blank("gemTile"), obj = gem },
            new Utils.ObjectReplace { sprite = Blank("urchinTile"), obj = urchin.gameObject }
        };
        system.source = Rooms(system, "Source");
        system.source2 = Rooms(system, "Source2");
        return root;
    }

    // Four rooms, each closed by a separator tile: the start (rows -5 to -1), gems (1 to 8), an urchin and a gem
    // (10 to 17), water weed and a gem (19 to 26).
    static Tilemap Rooms(SharkAttackSystem system, string name)
    {
        var map = Tiles(system.gameObject, name, Blank("sand"), -4, -5, 4, -5);
        Sprite gem = system.objectReplace[0].sprite, urchin = system.objectReplace[1].sprite;
        foreach (int row in new[] { 0, 9, 18, 27 }) map.SetTile(new Vector3Int(-4, row, 0), Tile(system.separator));
        foreach (var (x, y) in new[] { (0, 3), (0, 5), (0, 7), (0, 15), (0, 22) }) map.SetTile(new Vector3Int(x, y, 0), Tile(gem));
        map.SetTile(new Vector3Int(0, 12, 0), Tile(urchin));
        map.SetTile(new Vector3Int(-4, 19, 0), Tile(Blank("weed")));
        return map;
    }

    // How high the view has climbed, where the diver is and which way it faces (a hit spins it round all eight).
    static string Shows(Game game)
    {
        var system = game.GetComponent<SharkAttackSystem>();
        int facing = System.Array.FindIndex(system.playerDirs, d => d.activeSelf);
        return $"height={system.cam.transform.localPosition.y:0.0} diver={system.player.localPosition.x:0.0},{system.player.localPosition.y:0.0} facing={facing}";
    }
}

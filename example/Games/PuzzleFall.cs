// The PuzzleFall micro-game's prefab: the platform character at the bottom of a well eight blocks wide, where pieces of
// blocks (layer 6) fall row by row; the well's walls come in rooms cut from the source map, with a coin in one.
using UnityEngine;
using static Build;

public static class PuzzleFallPack
{
    public static void Register() => Registry.Game("PuzzleFall", 6, Create(), Shows, "Puzzle");

    static GameObject Create()
    {
        var game = GamePrefab("PuzzleFall", 5.333f, 4);
        var root = game.gameObject;
        var sys = root.AddComponent<PuzzleFallSystem>();
        sys.cam = game.cam;

        // three rooms of wall, 16 cells wide and 6 high, each ended by a separator at its side; a coin in the second
        sys.separator = Blank("separator");
        var wall = Blank("wall");
        var coin = Blank("coinTile");
        sys.source = Grid(root, "Source", 2f / 3);
        sys.target = Grid(root, "Target", 2f / 3);
        for (int room = 0; room < 3; room++)
        {
            Fill(sys.source, wall, -1, room * 7, -1, room * 7 + 5);
            Fill(sys.source, wall, 16, room * 7, 16, room * 7 + 5);
            sys.source.SetTile(new Vector3Int(17, room * 7 + 6, 0), Tile(sys.separator));
        }
        sys.source.SetTile(new Vector3Int(8, 10, 0), Tile(coin));
        var coinObj = Box(root, "Coin", 0, 0, 0.5f, 0.5f, 7).gameObject;
        coinObj.AddComponent<Collectable>().collectScore = 100;
        coinObj.SetActive(false);
        sys.objectReplace = new[] { new Utils.ObjectReplace { sprite = coin, obj = coinObj } };
        sys.objectBase = Child(root, "Objects");

        sys.blocks = new[] { Piece(root, "BlockA", 6, 4f / 3), Piece(root, "BlockB", 6, 4f / 3) };
        sys.shadowBlock = Hidden(Sprite(root, "Shadow").gameObject);
        sys.blockPosStart = Child(root, "BlockStart", 2f / 3, 2f / 3);

        Box(root, "Ground", 5.333f, -2, 14, 4, 6);
        Box(root, "WallL", -1, 10, 2, 24, 6);
        Box(root, "WallR", 11.667f, 10, 2, 24, 6);
        sys.character = PlatformerPack.Character(root, game);
        sys.character.transform.localPosition = new Vector3(5.333f, 0, 0);
        sys.character.checkSquished = true;
        game.player = sys.character.gameObject;
        sys.playerDead = Sprite(root, "PlayerDead").transform;
        sys.playerDead.gameObject.SetActive(false);
        sys.gotHit = Clip("gotHit");
        return root;
    }

    // How far the camera has climbed (a row of blocks each), where the character stands, and squished while it is
    // gone.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<PuzzleFallSystem>();
        Vector3 p = sys.character.transform.position - game.transform.position;
        int climbed = Mathf.FloorToInt((sys.cam.transform.position.y - game.transform.position.y - 4) * 0.75f);
        return $"climbed={climbed} x={Mathf.RoundToInt(p.x)} y={Mathf.RoundToInt(p.y)}" +
               (sys.character.gameObject.activeSelf ? "" : " squished");
    }
}

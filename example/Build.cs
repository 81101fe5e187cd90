// The shared helpers of the builders: blank placeholders for the art and sound, and the objects, colliders and tiles
// that scenes and prefabs hold.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public static class Build
{
    public static Sprite Blank(string name) => new Sprite { name = name };

    public static Sprite[] Blanks(string prefix, int count)
    {
        var sprites = new Sprite[count];
        for (int i = 0; i < count; i++) sprites[i] = Blank(prefix + i);
        return sprites;
    }

    public static AudioClip Clip(string name) => new AudioClip { name = name };

    public static GameObject Child(GameObject parent, string name, float x = 0, float y = 0, int layer = 0)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    public static T Child<T>(GameObject parent, string name, float x = 0, float y = 0, int layer = 0) where T : Component, new() =>
        Child(parent, name, x, y, layer).AddComponent<T>();

    // An object that starts hidden (a screen, a template, a sign shown later).
    public static GameObject Hidden(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    // The pause menu (hidden until paused): its resume and quit choices, the cursor beside the one chosen.
    public static PauseMenu PauseMenu(GameObject parent)
    {
        var menu = Child<PauseMenu>(parent, "PauseMenu");
        menu.cursors = new[] { Sprite(menu.gameObject, "ResumeCursor", -2, 0.5f).gameObject, Sprite(menu.gameObject, "QuitCursor", -2, -0.5f).gameObject };
        Hidden(menu.gameObject);
        return menu;
    }

    // What the pause menu shows: nothing, or the choice the cursor is at.
    public static string Paused(PauseMenu menu) => menu.gameObject.activeSelf ? " paused=" + (menu.cursors[1].activeSelf ? "quit" : "resume") : "";

    public static BoxCollider2D Box(GameObject parent, string name, float x, float y, float w, float h, int layer)
    {
        var box = Child<BoxCollider2D>(parent, name, x, y, layer);
        box.size = new Vector2(w, h);
        return box;
    }

    // A sprite with its renderer, as most pieces of a prefab are.
    public static SpriteRenderer Sprite(GameObject parent, string name, float x = 0, float y = 0, int layer = 0)
    {
        var ren = Child<SpriteRenderer>(parent, name, x, y, layer);
        ren.sprite = Blank(name);
        return ren;
    }

    // A template that the game spawns: an inactive sprite, with a box where it sits on a layer or where a size is
    // given: w x h (h = w when left out; 0.5 when neither is given).
    public static GameObject Piece(GameObject parent, string name, int layer = 0, float w = 0, float h = 0)
    {
        var ren = Sprite(parent, name, 0, 0, layer);
        ren.gameObject.SetActive(false);
        if (layer != 0 || w > 0)
            ren.gameObject.AddComponent<BoxCollider2D>().size = w > 0 ? new Vector2(w, h > 0 ? h : w) : new Vector2(0.5f, 0.5f);
        return ren.gameObject;
    }

    // A collectable template on the collectables' layer, its score shown where it is picked up.
    public static Collectable Pickup(GameObject parent, string name, int score, float w = 0.5f, float h = 0.5f)
    {
        var collectable = Piece(parent, name, 7, w, h).AddComponent<Collectable>();
        collectable.collectScore = score;
        collectable.spawnScore = true;
        return collectable;
    }

    // A dialogue box: the typewriter TextBox over its label.
    public static TextBox Text(GameObject parent, string name)
    {
        var label = Child<TMPro.TextMeshProUGUI>(parent, name);
        return label.gameObject.AddComponent<TextBox>();
    }

    // A cut scene on an inactive object: it plays its entries when the object is enabled.
    public static CutScene Cut(GameObject obj, params CutScene.CutSceneEntry[] entries)
    {
        var cut = obj.AddComponent<CutScene>();
        cut.entries = entries;
        obj.SetActive(false);
        return cut;
    }

    public static CutScene.CutSceneEntry Entry(CutScene.CutSceneType type, GameObject obj = null, string param = null, float time = 0) =>
        new CutScene.CutSceneEntry { cutsceneType = type, objToEnable = obj, paramStr = param, time = time };

    // A cut scene's text, in a text box "Text" of its own under the cut scene's object.
    public static CutScene.CutSceneEntry Say(GameObject scene, string text)
    {
        var box = Text(scene, "Text");
        box.gameObject.SetActive(false);
        return Entry(CutScene.CutSceneType.TextBox, box.gameObject, text);
    }

    public static Tile Tile(Sprite sprite) => new Tile { sprite = sprite };

    // A tilemap with the sprite laid on every cell of the rectangle (x0, y0) - (x1, y1), both ends included.
    public static Tilemap Tiles(GameObject parent, string name, Sprite sprite = null, int x0 = 0, int y0 = 0, int x1 = -1, int y1 = -1)
    {
        var map = Child<Tilemap>(parent, name);
        Fill(map, sprite, x0, y0, x1, y1);
        return map;
    }

    // A tilemap of square cells of the given size, as the scene's grid holds it.
    public static Tilemap Grid(GameObject parent, string name, float cell)
    {
        var map = Child<Tilemap>(parent, name);
        map.cellSize = new Vector3(cell, cell, 0);
        return map;
    }

    // A micro-game's prefab: its root's Game with the music and the camera (at x, y).
    public static Game GamePrefab(string name, float camX = 0, float camY = 0)
    {
        var game = EngineHost.Prefab(name).AddComponent<Game>();
        game.bgm = Child<AudioSource>(game.gameObject, "Music");
        game.cam = Child<Camera>(game.gameObject, "Camera", camX, camY);
        return game;
    }

    public static void Fill(Tilemap map, Sprite sprite, int x0, int y0, int x1, int y1)
    {
        for (int x = x0; x <= x1; x++)
            for (int y = y0; y <= y1; y++)
                map.SetTile(new Vector3Int(x, y, 0), Tile(sprite));
    }

    // The text that the game's tile fonts (InputManager's numbers and letters) write on a row of the tilemap.
    public static string Read(Tilemap map, int x, int y, int length)
    {
        var im = InputManager.Instance;
        string text = "";
        for (int i = 0; i < length; i++)
        {
            Sprite s = map.GetTile<Tile>(new Vector3Int(x + i, y, 0))?.sprite;
            int n = System.Array.IndexOf(im.numbers, s), nt = System.Array.IndexOf(im.numbersTransparent, s);
            int l = System.Array.IndexOf(im.letters, s), lt = System.Array.IndexOf(im.lettersTransparent, s);
            text += n >= 0 || nt >= 0 ? (char)('0' + System.Math.Max(n, nt)) : l >= 0 ? (char)('Z' - l) : lt >= 0 ? (char)('A' + lt) : ' ';
        }
        return text;
    }

    // A micro-game's prefab with the game's system on its root.
    public static T GamePack<T>(string name) where T : Component, new() => GamePrefab(name).gameObject.AddComponent<T>();

    public static List<Sprite> List(params Sprite[] sprites) => new List<Sprite>(sprites);

    // A row of UI images, name0 to name(n-1), as a HUD's digits are.
    public static Image[] Images(GameObject parent, string name, int n) =>
        Enumerable.Range(0, n).Select(i => Child<Image>(parent, name + i)).ToArray();

    // The same text, without the blanks around it.
    public static string Text(Tilemap map, int x, int y, int length) => Read(map, x, y, length).Trim();

    // A tilemap whose tiles are solid on the layer, as a scene's tilemap with its TilemapCollider2D.
    public static Tilemap Solid(Tilemap map, int layer)
    {
        map.gameObject.layer = layer;
        map.gameObject.AddComponent<TilemapCollider2D>();
        return map;
    }
}

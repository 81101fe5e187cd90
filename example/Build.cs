// The shared helpers of the builders: blank placeholders for the art and sound, and the objects, colliders and tiles
// that scenes and prefabs hold.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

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

    // An inactive piece of a prefab (a shot, an enemy, an item) with its sprite and, when size > 0, its square box: the
    // code clones it where it spawns one.
    public static GameObject Piece(GameObject parent, string name, int layer = 0, float size = 0)
    {
        var go = Sprite(parent, name, 0, 0, layer).gameObject;
        if (size > 0) go.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
        go.SetActive(false);
        return go;
    }

    public static Tile Tile(Sprite sprite) => new Tile { sprite = sprite };

    // A tilemap with the sprite laid on every cell of the rectangle (x0, y0) - (x1, y1), both ends included.
    public static Tilemap Tiles(GameObject parent, string name, Sprite sprite = null, int x0 = 0, int y0 = 0, int x1 = -1, int y1 = -1)
    {
        var map = Child<Tilemap>(parent, name);
        Fill(map, sprite, x0, y0, x1, y1);
        return map;
    }

    public static void Fill(Tilemap map, Sprite sprite, int x0, int y0, int x1, int y1)
    {
        for (int x = x0; x <= x1; x++)
            for (int y = y0; y <= y1; y++)
                map.SetTile(new Vector3Int(x, y, 0), Tile(sprite));
    }

    public static List<Sprite> List(params Sprite[] sprites) => new List<Sprite>(sprites);
}

// The Caterpillar micro-game's prefab: CaterpillarSystem, one map of fruits (Collectables, layer 7) and the door that
// shows the fruits still to eat. No other part of that game is in the code.
using UnityEngine;
using static Build;

public static class CaterpillarPack
{
    public static void Register() => Registry.Game("Caterpillar", 5, Create(), Shows, "Puzzle");

    static GameObject Create()
    {
        var game = GamePrefab("Caterpillar");
        var root = game.gameObject;
        var sys = root.AddComponent<CaterpillarSystem>();
        sys.game = game;
        sys.success = Clip("success");
        var map = Child(root, "Map");
        sys.maps = new[] { map.transform };
        for (int i = 0; i < 3; i++)
        {
            var fruit = Box(map, "Fruit", i * 2 - 2, 1, 0.5f, 0.5f, 7).gameObject;
            fruit.AddComponent<SpriteRenderer>().sprite = Blank("fruit");
            fruit.AddComponent<Collectable>().collectScore = 50;
        }
        var door = Sprite(root, "Door", 4, 0).gameObject.AddComponent<CaterpillarDoor>();
        door.system = sys;
        door.score = Child<Score>(door.gameObject, "Count");
        door.score.permanent = true;
        door.score.setOnStart = false;
        door.score.digit = Sprite(door.score.gameObject, "Digit");
        return root;
    }

    // The fruits left, and the door's count (gone once it opens).
    static string Shows(Game game)
    {
        int fruits = 0;
        foreach (Transform t in game.GetComponent<CaterpillarSystem>().maps[0]) fruits++;
        var door = game.transform.Find("Door");
        return $"fruits={fruits} door=" + (door == null ? "open" : door.GetComponent<CaterpillarDoor>().score.score.ToString());
    }
}

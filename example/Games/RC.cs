// The RC race's prefab: four remote-control cars (the player's and three rivals) on a track laid, each run, from square
// areas of 12 by 12 cells: the start, straights (with gems, boost pads or dirt on them), left and right turns (whose
// marks tell the rivals where to turn) and the end, with grass around them that the cars bounce off. The player steers
// with the direction and drives with the button; the last run is a dash up to the finish line.
using UnityEngine;
using static Build;

public static class RCPack
{
    public static void Register() => Registry.Game("Race_RC", 6, Create(), GeneralRacingPack.Shows, "Racing");

    const float Cell = 2f / 3f;

    static GameObject Create()
    {
        var racer = GeneralRacingPack.Create<RacingRC>("Race_RC");
        var root = racer.gameObject;
        racer.blankRoadSpr = Blank("road");
        racer.boostSpr = Blank("boostMark");
        racer.blueGemSpr = Blank("blueGemMark");
        racer.greenGemSpr = Blank("greenGemMark");
        racer.dirtSpr = Blank("dirtMark");
        racer.blueGem = Pickup(root, "BlueGem", 100).gameObject;
        racer.greenGem = Pickup(root, "GreenGem", 200).gameObject;
        racer.boost = Mark(root, "Boost");
        racer.dirt = Mark(root, "Dirt");

        racer.startArea = Area(root, "Start", racer);
        racer.startArea.SetActive(true);
        racer.upArea = Area(root, "Up", racer);
        racer.upArea.SetActive(true);
        racer.startAreaBelow = Area(root, "StartBelow", racer);
        racer.turnLeft = Area(root, "TurnLeftArea", racer);
        Box(racer.turnLeft, "TurnLeft", 0, 0, 0.5f, 0.5f, 8);
        racer.turnRight = Area(root, "TurnRightArea", racer);
        Box(racer.turnRight, "TurnRight", 0, 0, 0.5f, 0.5f, 8);
        racer.endArea = Area(root, "End", racer);
        var grass = Area(root, "Grass", racer);
        Box(grass, "Bank", 0, 0, 12 * Cell, 12 * Cell, 6);
        racer.grassArea = new[] { grass };
        racer.gemAreas = new[] { Area(root, "Gems0", racer, racer.blueGemSpr, racer.greenGemSpr), Area(root, "Gems1", racer, racer.greenGemSpr, racer.blueGemSpr) };
        racer.boostAreas = new[] { Area(root, "BoostPad", racer, racer.boostSpr) };
        racer.dirtAreas = new[] { Area(root, "DirtPatch", racer, racer.dirtSpr) };
        racer.finalArea = Child(root, "FinalArea");
        Box(racer.finalArea, "Finish", 0, 6, 12 * Cell, 0.5f, 8);

        racer.player.layer = 10;
        racer.player.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        racer.carObjs = new[] { racer.player, Car(root, "Rival0", -1.5f), Car(root, "Rival1", 1.5f), Car(root, "Rival2", 3) };
        racer.playerSpr = Blanks("car", 8);
        racer.enemySpr = Blanks("rivalCar", 8);
        racer.bikeEngine = Child<AudioSource>(root, "Engine");
        racer.wallHit = Clip("wallHit");
        racer.boostSFX = Clip("boost");
        return root;
    }

    // An area of the track: a tilemap of 12 by 12 cells around its centre, with the given marks (a gem, a boost pad, a
    // patch of dirt) on the road in its middle column, which the race turns into their objects.
    static GameObject Area(GameObject root, string name, RacingRC racer, params Sprite[] marks)
    {
        var map = Grid(root, name, Cell);
        Fill(map, racer.blankRoadSpr, -1, -6, 0, 5);
        for (int i = 0; i < marks.Length; i++) Fill(map, marks[i], -1 + i, -2 + 3 * i, -1 + i, -2 + 3 * i);
        map.gameObject.SetActive(false);
        return map.gameObject;
    }

    // A boost pad or a patch of dirt, which the cars drive over (layer 8).
    static GameObject Mark(GameObject root, string name)
    {
        var mark = Hidden(Box(root, name, 0, 0, Cell, Cell, 8).gameObject);
        return mark;
    }

    static GameObject Car(GameObject root, string name, float x)
    {
        var car = Box(root, name, x, 0, 0.5f, 0.5f, 10).gameObject;
        car.AddComponent<SpriteRenderer>().sprite = Blank(name);
        return car;
    }
}

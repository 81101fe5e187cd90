// The Bike race's prefab (the main session's racing lane): the player's bike in the second of four lanes, three rival
// bikes in the others, the start light, and the points of the three runs: the start of the first, the start and end
// of the middle one, the start of the last and its finish line. The coins, boost arrows, ice and bombs are templates
// that the race lays along its course.
using UnityEngine;
using static Build;

public static class BikePack
{
    public static void Register() => Registry.Game("Race_Bike", 1, Create(), Shows, "Racing");

    static GameObject Create()
    {
        var root = EngineHost.Prefab("Race_Bike");
        var game = root.AddComponent<BikeGame>();
        var bike = root.AddComponent<Bike>();
        game.bike = bike;
        bike.bikeGame = game;
        game.bgm = Child<AudioSource>(root, "Music");
        game.cam = Child<Camera>(root, "Camera", 2.6666f, 0);
        bike.bikeCamera = game.cam;
        game.toEnableForSubGame = new[] { Child(root, "Subgame0"), Child(root, "Subgame1"), Child(root, "Subgame2") };
        game.musicEnableForSubGame = new AudioClip[0];
        game.fastMusicEnableForSubGame = new AudioClip[0];
        game.spriteReplaceForSubGame = new Utils.SpriteReplacePairList[0];

        // Lanes from the top: rival 0 at y 1, the player at 0, rivals 1 and 2 at -1 and -2.
        bike.player = Rider(root, "Player", 0);
        bike.playerRen = bike.player.transform.GetChild(0).GetComponent<SpriteRenderer>();
        bike.bikeTurnSprites = Blanks("bikeTurn", 3);
        bike.enemies = new[] { Rider(root, "Rival0", 1), Rider(root, "Rival1", -1), Rider(root, "Rival2", -2) };
        bike.points = new[]
        {
            Child(root, "Start", 0, 0).transform, Child(root, "MidStart", 200, 0).transform, Child(root, "MidEnd", 330, 0).transform,
            Child(root, "LastStart", 400, 0).transform, Child(root, "FinishTop", 410, 2).transform, Child(root, "FinishBottom", 410, -3).transform
        };
        bike.jumpCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));

        bike.signal = Sprite(root, "Signal", 0, 2);
        bike.signal.sprite = Blank("off");
        bike.signalSprites = new[] { Blank("red1"), Blank("red2"), Blank("red3"), Blank("go") };
        bike.trophyHUD = Child(root, "TrophyHUD", -4, 3);
        bike.cheerStands = Child(root, "CheerStands", 410, 3);
        bike.bikeEngine = Child<AudioSource>(root, "Engine");
        bike.music = Child<AudioSource>(root, "RaceMusic");
        bike.signal1 = Clip("signal1");
        bike.signal2 = Clip("signal2");
        bike.cheer = Clip("cheer");
        bike.speedBoostSFX = Clip("speedBoost");

        bike.collectable1 = Pickup(root, "Coin", 100).gameObject;
        bike.collectable2 = Pickup(root, "BigCoin", 200).gameObject;
        bike.collectable3 = Pickup(root, "Arrow", 500).gameObject;
        bike.speedBoost = Pad(root, "SpeedBoost");
        bike.bouncePad = Pad(root, "BouncePad");
        bike.bouncePad.AddComponent<SpriteAnimation>().spr = Blanks("bounce", 2);
        bike.iceBlock = Pad(root, "IceBlock");
        bike.bomb = Pad(root, "Bomb");
        var blast = bike.bomb.AddComponent<SpriteAnimation>();
        blast.spr = Blanks("blast", 3);
        blast.enabled = false;
        bike.smoke = Hidden(Sprite(root, "Smoke").gameObject);
        return root;
    }

    // A bike: its object in the lane, with the sprite that shakes as its first child.
    static GameObject Rider(GameObject root, string name, float y)
    {
        var rider = Child(root, name, 0, y);
        Sprite(rider, name + "Sprite");
        return rider;
    }

    // A pad on the road that the bike rides over (boost arrow, bounce pad, ice, bomb): it sounds when touched.
    static GameObject Pad(GameObject root, string name)
    {
        var pad = Piece(root, name, 7);
        pad.AddComponent<AudioSource>();
        return pad;
    }

    // The start light, and the player's bike: how far along the course and in which lane (0 the top).
    static string Shows(Game game)
    {
        var bike = ((BikeGame)game).bike;
        Vector3 p = bike.player.transform.position - game.transform.position;
        return $"light={(bike.signal.sprite == null ? "off" : bike.signal.sprite.name)} x={Mathf.RoundToInt(p.x)} lane={1 - Mathf.RoundToInt(p.y)}";
    }
}

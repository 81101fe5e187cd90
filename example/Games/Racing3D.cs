// The 3D race's prefab: the player's car seen from behind on a road drawn as 128 lines from the horizon down (each
// line's sprite from two sets, which alternate to show the speed), curving with the turns; trees, turn signs, rival
// cars and green gems come up the road as sprites placed on its lines. The button accelerates, left/right steer; a gem
// in the car's lane gives 250, a rival or a sign in it crashes the car. The last run ends past the finish flags.
using UnityEngine;
using static Build;

public static class Racing3DPack
{
    public static void Register() => Registry.Game("Race_3D", 7, Create(), Shows, "Racing");

    static GameObject Create()
    {
        var racer = GeneralRacingPack.Create<Racing3D>("Race_3D");
        var root = racer.gameObject;
        racer.maxSpeed = 20;
        racer.player.transform.localPosition = new Vector3(0, -4.5f, 0);
        racer.playerRen = racer.player.GetComponent<SpriteRenderer>();
        racer.playerSpr = new[] { Blank("car"), Blank("carTurn"), Blank("carCrash") };
        racer.playerRen.sprite = racer.playerSpr[0];
        racer.crash1 = Sprite(racer.player, "Crash1").gameObject;
        racer.crash2 = Sprite(racer.player, "Crash2").gameObject;
        racer.crash1.SetActive(false);
        racer.crash2.SetActive(false);
        racer.bikeEngine = Child<AudioSource>(root, "Engine");
        racer.crash = Clip("crash");
        racer.gemAudio = Clip("gem");

        racer.spriteLines = Blanks("roadLine", 256);
        racer.line = Sprite(root, "Line");
        racer.distanceCurve = new AnimationCurve(new Keyframe(0, 0.2f), new Keyframe(1, 1));
        racer.turnCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 3));
        racer.obstacle = Sprite(root, "Obstacle");
        racer.obstacle.gameObject.SetActive(false);
        racer.enemies = Blanks("rival", 3);
        racer.trees = Blanks("tree", 3);
        racer.turnSign = Blanks("turnSign", 3);
        racer.finishFlag = Blanks("finishFlag", 3);
        racer.gemBlue = Blanks("gemBlue", 3);
        racer.gemGreen = Blanks("gemGreen", 3);
        racer.backgroundBase = Child(root, "Background", 0, 1);
        racer.background = Sprite(racer.backgroundBase, "Hills").gameObject;
        return root;
    }

    // The start light (until it is passed), the car's sprite (straight, turning, crashed) and the score's source.
    static string Shows(Game game)
    {
        var racer = (Racing3D)((RacingGame)game).racing;
        return $"light={(racer.signal == null ? "passed" : racer.signal.sprite.name)} car={racer.playerRen.sprite?.name}" +
               (racer.crash1.activeSelf ? " crashed" : "");
    }
}

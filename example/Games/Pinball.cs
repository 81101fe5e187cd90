// The Pinball micro-game's prefab: a walled table with the spring's lane on the right, two flippers over the drain,
// a bumper on the left wall, the score targets, the orbs, switches and slots, and the ball that the system spawns
// from its template.
using System.Linq;
using UnityEngine;
using static Build;

public static class PinballPack
{
    public static void Register() => Registry.Game("Pinball", 2, Create(), Shows);

    static GameObject Create()
    {
        // GamePack returns the system component; its sibling Game is looked up and stored in the
        // system's game field.
        var system = GamePack<PinballSystem>("Pinball");
        var root = system.gameObject;
        var game = system.GetComponent<Game>();
        system.game = game;

        Box(root, "WallL", -1.95f, 0, 0.4f, 12, 6);
        Box(root, "WallR", 2.9f, 0, 0.4f, 12, 6);
        Box(root, "Top", 0, 5.2f, 6, 0.4f, 6);
        Box(root, "Corner", 2.75f, 4.75f, 0.5f, 0.5f, 6);
        Box(root, "LaneWall", 1.8f, -1.25f, 0.1f, 6.5f, 6);
        // The separator at x 1.85 sits just right of the lane wall, and the fall line at y -5 lies
        // below the flippers' hinges at y -3.8.
        system.leftRightSeparate = Child(root, "Separate", 1.85f, 0);
        system.fallLine = Child(root, "FallLine", 0, -5);
        // Four spring sprites share one point in the lane at y -4; x 2.45 falls between the lane
        // wall at 1.8 and the right wall at 2.9.
        system.springs = Enumerable.Range(0, 4).Select(i => Sprite(root, "Spring" + i, 2.45f, -4).gameObject).ToArray();

        // The hinges mirror each other at x ±1.73, and toTip has the opposite sign, so both
        // flippers reach toward the centre.
        system.paddleLeft = Flipper(root, "PaddleLeft", -1.73f, 0.66f);
        system.paddleRight = Flipper(root, "PaddleRight", 1.73f, -0.66f);

        var bumper = Box(root, "Bumper", -1.7f, 1.6f, 0.2f, 0.3f, 6).gameObject;
        bumper.AddComponent<SpriteRenderer>();
        bumper.AddComponent<PinballBumper>();
        var flash = bumper.AddComponent<SpriteAnimation>();
        // The flash component gets its two frames but starts disabled.
        flash.spr = Blanks("bumper", 2);
        flash.enabled = false;
        Target(root, "Score100", -1.6f, 0.5f);
        Target(root, "Score200", 1f, 3.6f);
        system.orbsAndSwitcheSprites = Blanks("orbSwitch", 4);
        system.orbsLeft = new[] { Target(root, "Dot", -1.5f, 4.5f), Target(root, "Dot", -1f, 4.5f) };
        system.orbsRight = new[] { Target(root, "Dot", 1f, 4.5f), Target(root, "Dot", 1.5f, 4.5f) };
        system.switches = new[] { Target(root, "Button", -0.4f, 4.6f), Target(root, "Button", 0.4f, 4.6f) };
        system.slotSprites = Blanks("slot", 6);
        system.slots = new[] { Target(root, "Slot", -1.6f, -1.5f), Target(root, "Slot", 1.6f, -1.5f), Target(root, "Slot", -1.6f, 2.5f) };
        // Orbs start on frame 0 of the four orb-and-switch sprites and switches on frame 2; slot i
        // starts on slot sprite i, using the first three of six.
        foreach (var orb in system.orbsLeft.Concat(system.orbsRight)) orb.sprite = system.orbsAndSwitcheSprites[0];
        foreach (var button in system.switches) button.sprite = system.orbsAndSwitcheSprites[2];
        for (int i = 0; i < 3; i++) system.slots[i].sprite = system.slotSprites[i];
        system.scores = new GameObject[0];

        // The ball starts in the spring's lane as a third-unit square on layer 10, while the
        // table's boxes use layer 6.
        var ball = Box(root, "Ball", 2.45f, -2.4f, 1f / 3, 1f / 3, 10).gameObject;
        ball.AddComponent<SpriteRenderer>();
        system.ball = ball.AddComponent<PinballBall>();
        system.ball.sys = system;
        // Deactivated, so the ball stays an unused template in the prefab.
        ball.SetActive(false);

        system.paddle = Clip("paddle");
        system.bumper = Clip("bumper");
        system.spring = Clip("spring");
        system.springBump = Clip("springBump");
        system.slot = Clip("slot");
        system.orb = Clip("orb");
        system.slotDone = Clip("slotDone");
        system.orbDone = Clip("orbDone");
        system.scoreGet = Clip("scoreGet");
        return root;
    }

    // The flipper's three frames at its hinge, from down (sloping to the drain) to up, each of six steps with the
    // collider that the ball knows by name.
    static GameObject[] Flipper(GameObject root, string name, float hinge, float toTip) =>
        Enumerable.Range(0, 3).Select(i =>
        {
            var frame = Child(root, name + "Frame" + i, hinge, -3.8f);
            for (int step = 0; step < 6; step++)
                Box(frame, name, toTip * (step * 2 + 1) / 6, (i - 1) * 0.06f * step, 0.23f, 0.2f, 6);
            return frame;
        }).ToArray();

    static SpriteRenderer Target(GameObject root, string name, float x, float y)
    {
        // Each target is a 0.3-unit square box whose renderer starts with a blank sprite named
        // after it; returning the renderer lets callers swap that sprite.
        var target = Box(root, name, x, y, 0.3f, 0.3f, 6).gameObject.AddComponent<SpriteRenderer>();
        target.sprite = Blank(name);
        return target;
    }

    // Where the ball is, and the flippers down (_) or up (/ \).
    static string Shows(Game game)
    {
        var system = game.GetComponent<PinballSystem>();
        // With no ball in play, the summary is an empty string.
        if (system.balls == null || system.balls.Count == 0) return "";
        // Only the first ball in the list is reported.
        Vector3 p = system.balls[0].transform.localPosition;
        // Frame 0 active means that flipper is down.
        string flippers = (system.paddleLeft[0].activeSelf ? "_" : "/") + (system.paddleRight[0].activeSelf ? "_" : "\\");
        // Positions print with one decimal, so x -1.73 shows as -1.7.
        return $"ball={p.x:0.0},{p.y:0.0} flippers={flippers}";
    }
}

using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The racing games, each in the racing lane of a main session: the race runs before, between and after the rounds of
// the session's other game, and its last lap ends the session.
public class RacingTests : GameTest
{
    // A seeded session of a test game and the race, three rounds as the hub hands them on.
    static void Race(string race, int timeBetween)
    {
        MicroGame("Coins");
        MainGameScene.Hand(new[] { "Coins", race }, 3, timeBetween);
        // Deterministic dealing with value 2 makes the session's random choices repeat between
        // runs.
        MainGameSystem.gameplayListData.deterministic = true;
        MainGameSystem.deterministicValue = 2;
        SceneManager.LoadScene("MainGame");
        Frames(1);
    }

    // A seeded arcade run of the race, as the hall's cabinet hands it on.
    static void Arcade(string race)
    {
        PlayArcade(race, 1);
        Frames(1);
    }

    // Advances frames until the race is on screen and the condition holds; returns the frames advanced.
    static int Until<T>(System.Func<T, bool> condition, int maxFrames = 2000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            // Looked up each frame: the racer may not exist yet, or may be replaced between
            // rounds.
            var racer = EngineHost.Live<T>().FirstOrDefault();
            // Returns the number of frames waited before the condition first held.
            if (racer != null && condition(racer)) return i;
            Frames(1);
        }
        // Throws rather than returning, so a missed condition fails the test right there.
        throw new Xunit.Sdk.XunitException("not reached in " + maxFrames + " frames");
    }

    [Fact]
    public void BikeScoresTheStartTheCoinsItRidesOverAndTheFinishOfTheLastRunWhichEndsTheSession()
    {
        Race("Race_Bike", 10);
        Until<Bike>(b => b.signal.sprite.name == "go");
        var bike = EngineHost.Live<Bike>().Single();
        // The press at go scores the start's 500.
        Type("button");
        Assert.Equal(500, MainGameSystem.score);
        Type("button", "button", "button", "button", "down", "stop", "button", "button", "button");
        Assert.Equal(-2, Mathf.RoundToInt(bike.player.transform.localPosition.y));
        Assert.True(MainGameSystem.score > 500);

        // The last run: the bike rides by itself, and the finish line's 1000 comes when the player's bike crosses it,
        // not the rivals that start ahead.
        Until<Bike>(b => b.player.transform.localPosition.x >= 400, 4000);
        // Taken once the bike is past x = 400, so the next rise in score is the finish line.
        long before = MainGameSystem.score;
        int frames = Until<Bike>(b => MainGameSystem.score > before);
        Assert.Equal(before + 1000, MainGameSystem.score);
        // The score comes as the player's bike crosses x ≈ 410, while a rival is already past it.
        Assert.InRange(bike.player.transform.localPosition.x, 410f, 410.3f);
        Assert.Contains(bike.enemies, e => e.transform.localPosition.x > 410);

        // frames counts on from the crossing; the session must reach EndGame within 540 frames of
        // it.
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name == "MainGame"; i++, frames++) Frames(1);
        Assert.True(frames < 540);
        Assert.Equal("EndGame", SceneManager.GetActiveScene().name);
        // The results record the session's score under the race's name.
        Assert.Equal(MainGameSystem.score, InputManager.Instance.lastScoreTracker["Race_Bike"]);
    }

    // The last run of a GeneralRacing race, on screen with the finish course: crossing the finish scores 1000 and the
    // race ends the session itself, four seconds later, with the race's score reported to the results.
    static void FinishLastRun(string race, int maxFrames)
    {
        // The finish course's tilemap is shown only on the last run.
        Until<RacingGame>(g => g.racing.endTilemap.gameObject.activeSelf, 5000);
        long before = MainGameSystem.score;
        int frames = Until<RacingGame>(g => MainGameSystem.score > before, maxFrames);
        Assert.Equal(before + 1000, MainGameSystem.score);
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name == "MainGame"; i++, frames++) Frames(1);
        Assert.Equal("EndGame", SceneManager.GetActiveScene().name);
        // At least 240 frames, the four seconds at 60 frames a second, and at most the crossing's
        // wait plus 250.
        Assert.InRange(frames, 240, maxFrames + 250);
        Assert.Equal(MainGameSystem.score, InputManager.Instance.lastScoreTracker[race]);
    }

    [Fact]
    public void WaterShotsBreakTheRockAheadAndTheLastRunEndsAtTheFinish()
    {
        Race("Race_Water", 10);
        Until<RacingGame>(g => g.racing.signal.sprite.name == "go");
        var water = EngineHost.Live<WaterRacing>().Single();
        // The rock with the lowest y under Spawn Parent is taken as the one ahead.
        var rock = water.transform.Find("Spawn Parent").Cast<Transform>().Where(t => t.name.StartsWith("Rock")).OrderBy(t => t.position.y).First();
        var boat = water.player.transform;
        var toRock = new Vector2(Mathf.Sign(rock.position.x - boat.position.x), 0);
        host.handler.OnMove(EngineHost.Input(toRock));
        while (Mathf.Abs(rock.position.x - boat.position.x) > 0.05f) Frames(1);
        Type("stop");
        // Up to 20 shots; a destroyed rock compares equal to null.
        for (int i = 0; i < 20 && rock != null; i++) Type("button");
        Assert.True(rock == null);
        // Breaking the rock leaves the boat in play and scores at least 100.
        Assert.True(water.player.activeSelf);
        Assert.True(MainGameSystem.score >= 100);

        FinishLastRun("Race_Water", 400);
    }

    [Fact]
    public void SkateboardJumpsOnTheButtonAndATireKnocksTheSkaterOffUntilTheStreetIsBelow()
    {
        Race("Race_Skateboard", 10);
        Until<RacingGame>(g => g.racing.signal.sprite.name == "go");
        var skater = EngineHost.Live<SkateboardRacing>().Single();
        // A tire knocks the skater off: the player hides and dogLose shows.
        Until<SkateboardRacing>(s => !s.player.activeSelf, 200);
        Assert.True(skater.dogLose.activeSelf);
        int frames = Until<SkateboardRacing>(s => s.player.activeSelf, 200);
        // Back after 85 to 95 frames, once the street is below, with dogLose hidden again.
        Assert.InRange(frames, 85, 95);
        Assert.False(skater.dogLose.activeSelf);
        Type("button");
        // Above 0.8 right after the press means a jump.
        Assert.True(skater.player.transform.localPosition.y > 0.8f);

        FinishLastRun("Race_Skateboard", 400);
    }

    [Fact]
    public void SkiScoresTheGatePassedCrashesOnAHazardAndLaysTheMiddleRunsRoomsWithoutRepeatingOne()
    {
        Race("Race_Ski", 10);
        Until<RacingGame>(g => g.racing.signal.sprite.name == "go");
        var skier = EngineHost.Live<SkiRacing>().Single();
        // Dropping below y = -4.5 passes the gate, for its 100.
        Until<SkiRacing>(s => s.player.transform.localPosition.y < -4.5f);
        Assert.Equal(100, MainGameSystem.score);
        // A crash costs no points.
        Until<SkiRacing>(s => s.playerCrash.activeSelf, 200);
        Assert.Equal(100, MainGameSystem.score);

        // The middle run: rooms of flags and of obstacles in turn below the start room (at cell row -10); the room of
        // obstacles with the tree (at its bottom row, cell x -2) is never laid twice in a row.
        Until<SkiRacing>(s => s.target.cellBounds.yMin <= -64, 3000);
        // Rooms run 12 rows apart from -16 to -64; a tile at x = -2 in a room's bottom row marks
        // the tree room.
        var trees = new[] { -16, -28, -40, -52, -64 }.Select(y => skier.target.GetTile<UnityEngine.Tilemaps.Tile>(new Vector3Int(-2, y, 0)) != null).ToArray();
        // The rows must alternate from whichever comes first, so a tree room is never followed by
        // another.
        Assert.Equal(new[] { trees[0], !trees[0], trees[0], !trees[0], trees[0] }, trees);

        FinishLastRun("Race_Ski", 400);
    }

    // Arcade: one run down the arcade slope; its gate scores 100, the finish 1000, and the skier's stop ends the level.
    [Fact]
    public void SkiInArcadeScoresTheGateAndTheFinishAndItsStopEndsTheLevel()
    {
        Arcade("Race_Ski");
        // Stop right after the start, then down to run through the gate.
        Type("wait 60", "button", "wait 10", "stop", "down");
        Until<SkiRacing>(s => s.player.transform.localPosition.y < -4.5f, 600);
        Assert.Equal(100, MainGameSystem.score);
        Until<GeneralArcade>(a => a.levelCompleteScreen.activeSelf, 900);
        // 1100 = 100 for the gate + 1000 for the finish.
        Assert.Equal(1100, MainGameSystem.score);
        // The run costs no life.
        Assert.Equal(3, MainArcadeSystem.numLives);
    }

    // Arcade: two stretches of road; crossing the midpoint scores 50 a second left and a life, crossing the finish
    // 10000, and the bike's stop ends the level.
    [Fact]
    public void SpeedBikeInArcadeScoresTheMidpointAndTheFinishAndItsStopEndsTheLevel()
    {
        Arcade("Race_SpeedBike");
        Type("wait 60", "button", "wait 10", "stop");
        // The finish tilemap shows once the midpoint is crossed, so the score read then is the
        // midpoint's.
        Until<SpeedBikeRacing>(b => b.arcadeFinishTilemap.gameObject.activeSelf, 1200);
        long midpoint = MainGameSystem.score;
        // The midpoint's extra life: four lives.
        Assert.Equal(4, MainArcadeSystem.numLives);
        Until<GeneralArcade>(a => a.levelCompleteScreen.activeSelf, 1200);
        // 21 seconds left at the midpoint: 21 × 50 = 1050.
        Assert.Equal(21 * 50, midpoint);
        Assert.Equal(midpoint + 10000, MainGameSystem.score);
    }

    // Holds up or down until the player is in the lane of the given height, then lets go.
    void ToLane(GameObject player, float y)
    {
        // One direction from the sign of the gap, with up to 60 frames to get within 0.1.
        host.handler.OnMove(EngineHost.Input(new Vector2(0, Mathf.Sign(y - player.transform.position.y))));
        for (int i = 0; i < 60 && Mathf.Abs(player.transform.position.y - y) > 0.1f; i++) Frames(1);
        Type("stop");
    }

    [Fact]
    public void SpeedBikeJumpsFromTheRampBeforeAHoleForFourHundred()
    {
        Race("Race_SpeedBike", 10);
        // Once the hole shows, the ramp before it is on the road too.
        Until<SpeedBikeRacing>(s => s.hole.gameObject.activeSelf, 2000);
        var bike = EngineHost.Live<SpeedBikeRacing>().Single();
        var ramp = bike.GetSpawnParent().transform.Cast<Transform>().Single(t => t.name == "Ramp");
        ToLane(bike.player, ramp.position.y);
        // The button is held through the approach and the jump and let go after.
        host.handler.OnButton(EngineHost.Input(true));
        // Waits until the ramp is within 0.6 of the bike's x, then 15 frames for the jump's 400.
        Until<SpeedBikeRacing>(s => ramp.position.x < s.player.transform.position.x + 0.6f, 300);
        long before = MainGameSystem.score;
        Frames(15);
        Assert.Equal(before + 400, MainGameSystem.score);
        // The vehicle is still above 0.3, in the air.
        Assert.True(bike.playerVehicleBase.transform.localPosition.y > 0.3f);
        host.handler.OnButton(EngineHost.Input(false));

        FinishLastRun("Race_SpeedBike", 600);
    }

    [Fact]
    public void RCDrivesUpTheTrackOnTheButtonCollectingTheGemsOnItAndTheLastRunIsADashToTheFinish()
    {
        Race("Race_RC", 10);
        Until<RacingGame>(g => g.racing.signal.sprite.name == "go");
        var rc = EngineHost.Live<RacingRC>().Single();
        // Holding the button drives the car up the track.
        host.handler.OnButton(EngineHost.Input(true));
        Frames(150);
        // After 150 frames the car is 8 to 12 up with no gem yet; 250 frames later it is past 35
        // with 600.
        Assert.InRange(rc.player.transform.position.y, 8f, 12f);
        Assert.Equal(0, MainGameSystem.score);
        Frames(250);
        Assert.True(rc.player.transform.position.y > 35);
        Assert.Equal(600, MainGameSystem.score);
        host.handler.OnButton(EngineHost.Input(false));

        FinishLastRun("Race_RC", 400);
    }

    // Steers the 3D car towards the nearest piece on the road whose sprite has the given name, until the condition holds.
    // Steering moves the road under the car: right shifts the road (and the pieces on it) right.
    void DriveAt(Racing3D racer, string sprite, System.Func<bool> condition)
    {
        var road = racer.transform.Find("Spawn Parent");
        for (int i = 0; i < 600 && !condition(); i++)
        {
            // The nearest piece is the visible one of that sprite with the lowest y.
            var piece = road.Cast<Transform>().Select(t => t.GetComponent<SpriteRenderer>()).Where(r => r != null && r.enabled && r.sprite.name.StartsWith(sprite))
                .OrderBy(r => r.transform.position.y).FirstOrDefault();
            float dx = piece == null ? 0 : piece.transform.position.x - racer.player.transform.position.x;
            // Steering is inverted, since the road moves under the car: a piece to the right (dx >
            // 0) calls for left. Within 0.3, no steering.
            host.handler.OnMove(EngineHost.Input(new Vector2(Mathf.Abs(dx) < 0.3f ? 0 : -Mathf.Sign(dx), 0)));
            Frames(1);
        }
        host.handler.OnMove(EngineHost.Input(Vector2.zero));
        // Fails if 600 frames pass without the condition holding.
        Assert.True(condition());
    }

    [Fact]
    public void Racing3DScoresTheGreenGemInTheCarsLaneAndARivalInItCrashesTheCar()
    {
        Race("Race_3D", 10);
        Until<RacingGame>(g => g.racing.signal.sprite.name == "go");
        var racer = EngineHost.Live<Racing3D>().Single();
        host.handler.OnButton(EngineHost.Input(true));
        DriveAt(racer, "gemGreen", () => MainGameSystem.score > 0);
        // A green gem is worth 250.
        Assert.Equal(250, MainGameSystem.score);
        DriveAt(racer, "rival", () => racer.crash1.activeSelf);
        // Running into a rival shows the crash and the crashed car's sprite.
        Assert.Equal("carCrash", racer.playerRen.sprite.name);
        host.handler.OnButton(EngineHost.Input(false));

        FinishLastRun("Race_3D", 600);
    }

    // The template has no finish of its own: its last run holds the session, which waits for a race to end.
    [Fact]
    public void RacingTemplateCollectsTheCoinOnTheStartOnceTheRaceIsOnAndItsLastRunHoldsTheSession()
    {
        Race("Race_Template", 6);
        // Nothing at red3: the coin on the start counts only once the signal is go.
        Until<RacingGame>(g => g.racing.signal.sprite.name == "red3");
        Assert.Equal(0, MainGameSystem.score);
        Until<RacingGame>(g => g.racing.signal.sprite.name == "go");
        Frames(1);
        // One frame after go the coin's 100 is in.
        Assert.Equal(100, MainGameSystem.score);

        Until<RacingGame>(g => g.racing.endTilemap.gameObject.activeSelf, 3000);
        // 900 frames, 15 seconds at 60 a second, after the finish course shows, and the session is
        // still in MainGame with the race running.
        Frames(900);
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.Single(EngineHost.Live<RacingTemplate>());
    }

    // So it is out of the progression: the daily challenge (level 10, as the hub's) deals it on no day of the year.
    [Fact]
    public void NoDayOfTheDailyChallengeDealsTheRacingTemplate()
    {
        var progression = new GameObject("Progression").AddComponent<GameProgression>();
        for (int day = 9497; day < 9862; day++) // 2026
        {
            // 365 consecutive day numbers, each dealt at level 10.
            progression.GetChallengeGameList(out string racing, day, 10);
            Assert.NotEqual("Race_Template", racing);
        }
    }
}

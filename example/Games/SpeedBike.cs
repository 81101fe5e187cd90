// The SpeedBike race's prefab: the player's hover bike speeds right along a road that scrolls past the camera, moving
// freely in a band of three lanes (up/down, left/right), the button boosting. Gems and blocks flash in at the right in
// a lane, then come at the player; rival bikes race the first run, cars come in the middle run, and ramps come before a
// hole across the road: a ramp jumps the bike over it (400), the hole without one crashes it. The last run ends at the
// finish line that scrolls in.
using UnityEngine;
using static Build;

public static class SpeedBikePack
{
    public static void Register()
    {
        Registry.Game("Race_SpeedBike", 5, Create("Race_SpeedBike"), GeneralRacingPack.Shows, "Racing");
        Registry.Prefab("Gamepacks/Race_SpeedBike_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Race_SpeedBike", arcadePrefabName = "Race_SpeedBike_Arcade", topScore = 15000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
    }

    // The arcade form: the race in the GeneralArcade frame, two stretches of the road, gems then a block, each ended by
    // a checkpoint line (layer 5) that scrolls in from the right: the midpoint, then the finish.
    static GameObject Arcade()
    {
        var root = Create("Race_SpeedBike_Arcade");
        var racer = root.GetComponent<SpeedBikeRacing>();
        racer.arcadeMidPointTilemap = Box(root, "ArcadeMidPoint", 0, 0, 0.5f, 3, 5).transform;
        racer.arcadeFinishTilemap = Box(root, "ArcadeFinish", 0, 0, 0.5f, 3, 5).transform;
        racer.levels = new[]
        {
            new SpeedBikeRacing.ArcadeLevel { gameTime = 30, obstacles = new[] { new SpeedBikeRacing.ArcadeObstacle { type = SpeedBikeRacing.ObstacleType.Gems } } },
            new SpeedBikeRacing.ArcadeLevel { gameTime = 30, obstacles = new[] { new SpeedBikeRacing.ArcadeObstacle { type = SpeedBikeRacing.ObstacleType.Block } } },
        };
        racer.generalArcade = MainArcadeScene.Frame(root, racer.game, new GeneralArcade.Level { levelName = "SPEED BIKE", timer = 30 });
        return root;
    }

    static GameObject Create(string name)
    {
        var racer = GeneralRacingPack.Create<SpeedBikeRacing>(name);
        var root = racer.gameObject;
        racer.hlimit = 4;
        racer.vlimit = 1;
        racer.vlimitUp = 1;
        racer.yRandStart = -2f / 3f;
        racer.player.transform.localPosition = new Vector3(-1, 0, 0);
        var vehicle = Bike(racer.player);
        racer.playerVehicleBase = vehicle;
        racer.vehicleOrigin = Child(racer.player, "VehicleOrigin").transform;
        racer.playerFlame = vehicle.transform.Find("Flame").gameObject;
        racer.playerVehicleNeutral = Sprite(vehicle, "Neutral").gameObject;
        racer.playerVehicleUp = Sprite(vehicle, "Up").gameObject;
        racer.playerVehicleDown = Sprite(vehicle, "Down").gameObject;
        racer.playerShadow = Sprite(racer.player, "Shadow").gameObject;
        racer.playerCrash = Hidden(Sprite(racer.player, "Crash").gameObject);
        racer.playerSprites = Blanks("speedBike", 3);
        var rival0 = Child(root, "Rival0", -1, 2f / 3f);
        var rival1 = Child(root, "Rival1", -1, -2f / 3f);
        Bike(rival0);
        Bike(rival1);
        racer.enemies = new[] { rival0, rival1 };

        racer.collectable1 = Pickup(root, "BigGem", 500).gameObject;
        racer.collectable2 = Pickup(root, "Gem", 100).gameObject;
        racer.spawnObjectObstacle = Piece(root, "Block", 9);
        racer.spawnObjectRamp = Piece(root, "Ramp", 6);
        racer.spawnObjectSpike = Piece(root, "Spike", 9);
        racer.enemyPrefab = Piece(root, "Car", 9);
        racer.hole = Box(root, "Hole", 0, 0, 1, 2.5f, 4).transform;
        racer.hole2 = Box(root, "Hole2", 0, 0, 1, 2.5f, 4).transform;
        racer.hole2.gameObject.SetActive(false);
        racer.holeOrigin = Child(root, "HoleOrigin", 11, 0).transform;
        racer.explodeObj = Hidden(Sprite(root, "Explosion").gameObject);
        racer.endPosition = Child(root, "Finish", 10, 0).transform;
        racer.startEndPosition = Child(root, "FinishStart", 10, 0).transform;
        racer.turn = Clip("turn");
        racer.destroy = Clip("destroy");
        racer.flagGet = Clip("flagGet");
        racer.boost = Clip("boost");
        racer.jump = Clip("jump");
        racer.checkPointSFX = Clip("checkPoint");
        return root;
    }

    // A bike: its "vehicle" that bobs (with the exhaust "Flame").
    static GameObject Bike(GameObject rider)
    {
        var vehicle = Child(rider, "vehicle");
        Sprite(vehicle, "Flame");
        return vehicle;
    }
}

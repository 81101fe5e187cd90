// The TruckMaze micro-game's prefab: the system builds the town itself (roads, buildings, water around it, a bag on
// every road, boosts on the long roads of the second town, enemy trucks); the prefab holds the tile sprites of its
// three towns (one a game, in turn as the game is played again), the truck, the pickups, the boosts, the missiles and
// the dog as templates. Its arcade form (TruckMaze_Arcade) plays in the GeneralArcade frame; its boss form
// (Bosspacks/TruckMaze) is a small town with the boss's truck.
using UnityEngine;
using static Build;

public static class TruckMazePack
{
    public static void Register()
    {
        Registry.Game("TruckMaze", 10, Prefab("TruckMaze"), Shows);
        Registry.Prefab("Gamepacks/TruckMaze_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "TruckMaze", arcadePrefabName = "TruckMaze_Arcade", topScore = 2000, gameplayLevel = 20,
            pregameTransition = "", progression = "3Lives"
        });
        Registry.Prefab("Bosspacks/TruckMaze", Boss());
    }

    // The boss form: the system builds a small town with stars on its dead ends and the boss's truck, which flees the
    // truck made invincible by a star and whose crash then takes the boss's HP (else the player's); in its panic it
    // fires missiles at the truck.
    static GameObject Boss()
    {
        var root = Prefab("TruckMaze_Boss");
        var sys = root.GetComponent<TruckMazeSystem>();
        sys.IsBossBattle = sys.game.isBossBattle = true;
        return root;
    }

    // Pieces are small beside the truck: only those on the road it drives are met.
    static GameObject Bag(GameObject parent, string name, int score, string message = null)
    {
        var bag = Pickup(parent, name, score, 0.3f, 0.3f);
        bag.message = message;
        return bag.gameObject;
    }

    static GameObject Prefab(string name)
    {
        var game = GamePrefab(name);
        var root = game.gameObject;
        var sys = root.AddComponent<TruckMazeSystem>();
        sys.game = game;
        sys.cam = game.cam;
        game.toEnableForSubGame = new[] { Child(root, "Town0"), Child(root, "Town1"), Child(root, "Town2") };
        game.spriteReplaceForSubGame = new Utils.SpriteReplacePairList[0];
        game.musicEnableForSubGame = new AudioClip[0];
        game.fastMusicEnableForSubGame = new AudioClip[0];

        sys.source = Grid(root, "Town", 2f / 3f);
        sys.sourceAnim = Grid(root, "TownAnim", 2f / 3f);
        sys.roads = Blanks("road", 8);
        sys.water = Blanks("water", 2);
        sys.buildingsSubgame0 = Blanks("house", 3);
        sys.buildingsSubgame1 = Blanks("shop", 3);
        sys.buildingsSubgame2 = Blanks("crate", 3);

        sys.playerRen = Sprite(root, "Truck", 0, 0, 10);
        sys.player = sys.playerRen.transform;
        sys.playerTruck = Blanks("truck", 12);
        sys.enemyTruck = Blanks("enemyTruck", 9);
        sys.enemy = Piece(root, "EnemyTruck", 9, 0.3f);
        sys.collisionExplosion = Piece(root, "Crash");
        sys.explosion = Piece(root, "Explosion");
        sys.baseCollectable = Child(root, "Pickups").transform;

        // The bag on each road is what the arcade's quota counts; a star makes the truck invincible (Collectable.message).
        sys.collectable = Bag(root, "Truck-Collectable", 10);
        sys.bigCollectable = Bag(root, "BigBag", 100);
        sys.giantCollectable = Bag(root, "GiantBag", 500);
        sys.starCollectable = Bag(root, "Star", 100, "Invincible");
        sys.pinballStarCollectable = Bag(root, "PinballStar", 100, "Invincible");
        sys.boostH = Piece(root, "BoostH", 7, 0.3f);
        sys.boostV = Piece(root, "BoostV", 7, 0.3f);
        sys.dog = Piece(root, "Dog");

        sys.missileLeft = Piece(root, "MissileLeft");
        sys.missileRight = Piece(root, "MissileRight");
        sys.missileUp = Piece(root, "MissileUp");
        sys.missileDown = Piece(root, "MissileDown");
        sys.missileWarning = Piece(root, "Warning");
        var missile = Piece(root, "BossMissile").AddComponent<Boss2Missile>();
        missile.cam = game.cam;
        missile.truckMaze = sys;
        missile.sprRen = missile.GetComponent<SpriteRenderer>();
        missile.targetReticule = Child(missile.gameObject, "Target").transform;
        missile.explosion = Piece(missile.gameObject, "Blast");
        sys.BossMissle = missile;
        sys.MissileShootSFX = Clip("missile");
        sys.WarningDing = Clip("warning");
        sys.BoostSFX = Clip("boost");
        sys.PinballBounceSFX = Clip("bounce");
        sys.destroySFX = Clip("destroy");
        return root;
    }

    // The arcade form: a small first town whose quota of bags ends the level, in 30 seconds; the truck is the frame's
    // player, which the system takes over.
    static GameObject Arcade()
    {
        var root = Prefab("TruckMaze_Arcade");
        var sys = root.GetComponent<TruckMazeSystem>();
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(),
            new GeneralArcade.Level { levelName = "TOWN 1", gameLevelIdx = 0, param1 = 8, param2 = 5, timer = 30 });
        frame.playerBase = sys.playerRen.gameObject;
        frame.QuantityFinishesGame = true;
        return root;
    }

    // What the screen shows: the truck's place in the town, and its crash while it lasts.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<TruckMazeSystem>();
        Vector3Int at = sys.source.WorldToCell(sys.player.position);
        return $"x={at.x} y={at.y}" + (System.Array.IndexOf(sys.playerTruck, sys.playerRen.sprite) >= 6 ? " crash" : "");
    }
}

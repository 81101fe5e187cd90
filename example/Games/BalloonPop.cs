// The BalloonPop Gamepack: the player flies in a framed sky and shoots sideways at animals that rise on balloons (two
// balloons, then one, then they fall) and shoot back, and at the weather: a sun that crosses the sky and falling stars.
using UnityEngine;
using static Build;

public static class BalloonPopPack
{
    /// <summary>
    /// Create takes no name, so the one prefab is always called "BalloonPop".
    /// </summary>
    public static void Register() => Registry.Game("BalloonPop", 4, Create(), Shows);

    public static GameObject Create()
    {
        var game = GamePrefab("BalloonPop");
        var root = game.gameObject;
        var sys = root.AddComponent<BalloonPopSystem>();
        sys.game = game;
        // The two corners at (-5.5, 4) and (5.5, -4) bound a sky 11 units wide and 8 high.
        sys.topLeft = Child(root, "TopLeft", -5.5f, 4).transform;
        sys.bottomRight = Child(root, "BottomRight", 5.5f, -4).transform;
        sys.objectBase = Child(root, "Objects");
        sys.originParallax = Child(root, "Parallax").transform;
        // Empty arrays give no parallax layers while keeping the fields non-null.
        sys.parallax = new Transform[0];
        sys.parallaxSpeed = new float[0];
        sys.hurtSFX = Clip("hurt");
        sys.playerShoot = Clip("shoot");
        sys.playerGotHurt = Clip("gotHurt");
        sys.balloonPop = Clip("pop");
        sys.balloonEnemyFall = Clip("fall");
        sys.weatherEnemyHurt = Clip("weatherHurt");
        sys.weatherEnemyDestroy = Clip("weatherDestroy");

        // The player's renderer starts at (0, -2), and its transform serves as the player's
        // transform.
        sys.playerRen = Sprite(root, "Player", 0, -2);
        sys.player = sys.playerRen.transform;
        // Shots leave 0.4 units to the right of the player.
        sys.playerShootPoint = Child(sys.player.gameObject, "ShootPoint", 0.4f, 0);
        sys.playerBullet = Piece(root, "Bullet", 0);
        sys.playerBullet.AddComponent<BalloonPopBullet>();

        var shot = Piece(root, "AnimalShot", 9);
        shot.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
        // fromPlayer is false here, which marks this bullet as the animal's.
        shot.AddComponent<BalloonPopBullet>().fromPlayer = false;
        var animal = Piece(root, "BalloonDog", 9);
        animal.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 1.2f);
        var dog = animal.AddComponent<BalloonPopBalloonEnemy>();
        dog.system = sys;
        dog.flySpeedScalar = 0.5f;
        dog.shootTime = 3;
        dog.bullet = shot;
        dog.shootPoint = Child(animal, "ShootPoint", 0.3f, 0);
        dog.fallingReaction = Blank("falling");
        // The balloons go from two, to one, to none; only the first starts active, and NoBalloon
        // is a bare child with no sprite.
        dog.balloons = new[] { Sprite(animal, "TwoBalloons", 0, 0.6f).gameObject, Sprite(animal, "OneBalloon", 0, 0.6f).gameObject, Child(animal, "NoBalloon") };
        dog.balloons[1].SetActive(false);
        dog.balloons[2].SetActive(false);
        sys.balloonAnimals = new[] { animal };

        var sun = Weather(root, "Sun", BalloonPopWeatherEnemy.EnemyType.Sun, sys, 1);
        var star = Weather(root, "Star", BalloonPopWeatherEnemy.EnemyType.Star, sys, 0.4f);
        // Only the star's HP and score are set here; the sun keeps its component's defaults.
        star.numHP = 1;
        star.score = 100;
        sys.weatherEnemies = new[] { sun.gameObject, star.gameObject };
        // The counts match weatherEnemies index by index: one sun and three stars.
        sys.weatherEnemiesNumSpawn = new[] { 1, 3 };
        return root;
    }


    /// <summary>
    /// Each weather enemy is an inactive template on layer 9, given a square box of the given size
    /// and tied back to the system.
    /// </summary>
    static BalloonPopWeatherEnemy Weather(GameObject root, string name, BalloonPopWeatherEnemy.EnemyType type, BalloonPopSystem sys, float size)
    {
        var go = Piece(root, name, 9);
        go.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
        var enemy = go.AddComponent<BalloonPopWeatherEnemy>();
        enemy.enemyType = type;
        enemy.system = sys;
        return enemy;
    }

    // The animals and the weather in the sky, and the player's place.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<BalloonPopSystem>();
        int animals = 0, weather = 0;
        // Only direct children of the objects' base are counted.
        foreach (Transform t in sys.objectBase.transform)
        {
            if (t.GetComponent<BalloonPopBalloonEnemy>() != null) animals++;
            if (t.GetComponent<BalloonPopWeatherEnemy>() != null) weather++;
        }
        Vector3 p = sys.player.position;
        // The position is rounded to whole units, so the starting place (0, -2) shows as x=0 y=-2.
        return $"animals={animals} weather={weather} x={Mathf.RoundToInt(p.x)} y={Mathf.RoundToInt(p.y)}";
    }
}

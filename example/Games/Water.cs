// The Water race's prefab: the player's boat rides up the river, shooting ahead; the first runs lay rocks (which the
// shots break up) and coins over a grid ahead of the start, and the last run ends at the finish line above.
using UnityEngine;
using static Build;

public static class WaterPack
{
    public static void Register() => Registry.Game("Race_Water", 2, Create(), GeneralRacingPack.Shows, "Racing");

    static GameObject Create()
    {
        var racer = GeneralRacingPack.Create<WaterRacing>("Race_Water");
        var root = racer.gameObject;
        racer.hlimit = 4;
        racer.vlimit = 4;

        var rock = Piece(root, "Rock", 9);
        var enemy = rock.AddComponent<HShooterEnemy>();
        enemy.score = 100;
        enemy.ren = rock.GetComponent<SpriteRenderer>();
        enemy.destroyPrefab = Hidden(Sprite(root, "RockBreak").gameObject);
        enemy.destroyAudio = Clip("rockBreak");
        racer.spawnObjects = new[]
        {
            new Utils.SpawnObjects { obj = rock, weight = 0.05f },
            new Utils.SpawnObjects { obj = Pickup(root, "Coin", 100).gameObject, weight = 0.05f },
        };
        racer.spawnBounds0 = new Utils.RectBounds { xMin = -5, xMax = 5, yMin = 3, yMax = 40 };
        racer.spawnBounds1 = new Utils.RectBounds { xMin = -5, xMax = 5, yMin = 2, yMax = 50 };

        var shot = Sprite(root, "Shot");
        racer.bullet = shot.gameObject.AddComponent<HShooterBullet>();
        racer.bullet.vel = new Vector3(0, 10, 0);
        shot.gameObject.SetActive(false);
        racer.explodeObj = Hidden(Sprite(root, "Explosion").gameObject);
        racer.endPosition = Child(root, "Finish", 0, 12).transform;
        racer.shoot = Clip("shoot");
        racer.destroy = Clip("destroy");
        racer.cheer = Clip("cheer");
        return root;
    }
}

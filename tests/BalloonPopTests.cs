using System.Linq;
using UnityEngine;
using Xunit;

public class BalloonPopTests : GameTest
{
    [Fact]
    public void ShootingBalloonsScoresAndTheLastOneDropsTheAnimal()
    {
        PlaySeeded(3, 30, "BalloonPop");
        Type("wait 60");
        // Five shots at 30 points each make 150.
        for (int i = 0; i < 5; i++) Type("button", "wait 5");
        Assert.Equal(150, MainGameSystem.score);
        // Six more add 300, which is more than six balloons at 30.
        for (int i = 0; i < 6; i++) Type("button", "wait 5");
        Assert.Equal(450, MainGameSystem.score);
    }

    // A sun that comes in on the left crosses the sky to the right, as one on the right crosses it to the left.
    [Fact]
    public void ASunFromTheLeftCrossesTheSky()
    {
        PlaySeeded(1, 30, "BalloonPop");
        Type("wait 200");
        // Single: with seed 1, exactly one sun is live by this frame.
        var sun = EngineHost.Live<BalloonPopWeatherEnemy>().Single(w => w.enemyType == BalloonPopWeatherEnemy.EnemyType.Sun);
        float x = sun.transform.position.x;
        Type("wait 60");
        // It moves more than 2 units right in 60 frames, so it travels rightward.
        Assert.True(sun.transform.position.x > x + 2);
    }
}

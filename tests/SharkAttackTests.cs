using System.Linq;
using UnityEngine;
using Xunit;

public class SharkAttackTests : GameTest
{
    // A session with a fixed seed, so that the rooms stacked above are known: the diver strokes upwards through them,
    // collecting green gems (50) and, once it is high enough, the red one that replaces a green gem (500).
    [Fact]
    public void StrokingUpwardsCollectsTheGemsAndARedOneOnTheWay()
    {
        PlaySeeded(0, 40, "SharkAttack");
        Frames(150);
        var system = EngineHost.Live<SharkAttackSystem>().Single();

        // Forty-five strokes, five frames apart, carry the diver up past the red gem.
        for (int i = 0; i < 45; i++) Type("button", "wait 5");

        Assert.True(system.cam.transform.position.y > 30);
        Assert.True(MainGameSystem.score >= 500);
        // Gems are worth 50 or 500, so the score stays a multiple of 50.
        Assert.Equal(0, MainGameSystem.score % 50);
    }
}

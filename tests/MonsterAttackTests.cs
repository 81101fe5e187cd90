/*
 * Plays MonsterAttack by typed input and checks the score, the burned count in the host's state,
 * and the lives, which are compared with the count read before play.
 */
using Xunit;

public class MonsterAttackTests : GameTest
{
    [Fact]
    public void FireBurnsTheTownAndDestroysTanksAndAHitCostsALife()
    {
        PlaySeeded(3, 30, "MonsterAttack");
        int lives = MainArcadeSystem.numLives;
        Type("wait 60", "right", "button", "button", "up", "button", "button");
        Assert.Equal(500, MainGameSystem.score);
        Assert.Contains("burned=0", Host.State());

        Type("left", "button");
        Assert.Equal(700, MainGameSystem.score);
        Assert.Contains("burned=4", Host.State());
        // Scoring so far has cost no life.
        Assert.Equal(lives, MainArcadeSystem.numLives);

        Type("button", "down");
        Assert.Equal(lives - 1, MainArcadeSystem.numLives);
    }
}

using Xunit;

// The Platformer's boss form (Bosspacks/Boss2Platformer) in the boss fight, played by typed input.
public class PlatformerBossTests : GameTest
{
    [Fact]
    public void AStompOnTheRollingBossCostsItHp()
    {
        MainGameSystem.returnGameScene = "MainMenu";
        // returnGameScene is set before the fight is created. The inputs then bring the player
        // down onto the rolling boss once.
        var fight = Boss1GameScene.Create("Boss1Game", 30, "Boss2Platformer");
        Type("wait 90", "right", "right", "wait 15", "button", "wait 30");
        Assert.Equal(15, BossGameSystem.enemyHP); // 30 less a stomp's 15
        Assert.Equal(300, BossGameSystem.playerHP);
        UnityEngine.Object.Destroy(fight.gameObject); // the fight leaves no BossGameSystem.Instance behind
        Frames(1);
    }
}

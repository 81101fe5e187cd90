using System.Linq;
using UnityEngine;
using Xunit;

public class WreckingTests : GameTest
{
    [Fact]
    public void APunchWrecksTheBlockAndItsChainAndTheWallRefills()
    {
        PlaySession(20, "Wrecking");
        Frames(150);
        var blocks = EngineHost.Live<WreckingSystem>().Single().blockObject.transform;
        Assert.Equal(36, blocks.childCount);

        Type("button", "wait 60");

        Assert.True(MainGameSystem.score >= 50);
        // Wrecking points come in steps of five.
        Assert.Equal(0, MainGameSystem.score % 5);
        Type("wait 60");
        Assert.Equal(36, blocks.childCount);
    }

    // The arcade form: the first wall's quota is 100 points in one go; the punches that wreck blocks take it down to
    // nothing, the level is complete and the second wall follows.
    [Fact]
    public void InArcadeMeetingTheQuotaCompletesTheLevel()
    {
        PlayArcade("Wrecking");
        Type("wait 30", "button", "wait 260");
        Assert.Contains("lives=3 arcade=play level=WALL_1 timer=0 left=100", Host.State());

        bool complete = false;
        for (int i = 0; i < 10 && Host.State().Contains("level=WALL_1"); i++)
        {
            Type("button", "wait 60");
            // Accumulated with |= because the complete state passes once the next wall loads.
            complete |= Host.State().Contains("arcade=level complete level=WALL_1");
        }
        Assert.True(complete);
        Type("wait 600");
        Assert.Contains("level=WALL_2", Host.State());
    }

    // The boss form as a boss battle loads it (Bosspacks/Wrecking): no wall, the spider roaming over the player; a
    // punch that meets it takes 75 off the boss's HP.
    [Fact]
    public void APunchThatMeetsTheSpiderLowersTheBossHP()
    {
        BossGameSystem.enemyHP = 100;
        Object.Instantiate(Resources.Load<GameObject>("Bosspacks/Wrecking")).GetComponent<Game>().SetSeed(1);
        var system = EngineHost.Live<WreckingSystem>().Single();
        for (int i = 0; i < 100 && BossGameSystem.enemyHP == 100; i++)
        {
            // Steers so the point two-thirds of a unit above the player moves toward the spider: x
            // is corrected first, then y, each with a 0.5 dead zone, otherwise stop.
            Vector3 to = system.bossPos.position - system.player.position - new Vector3(0, 2f / 3, 0);
            Type(Mathf.Abs(to.x) > 0.5f ? (to.x > 0 ? "right" : "left") : Mathf.Abs(to.y) > 0.5f ? (to.y > 0 ? "up" : "down") : "stop", "button");
        }
        // The loop stops at the first HP change, so exactly one hit lands: 100 - 75 = 25.
        Assert.Equal(25, BossGameSystem.enemyHP);
    }
}

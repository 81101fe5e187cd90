using UnityEngine.SceneManagement;
using Xunit;

public class BossTests : GameTest
{
    public BossTests()
    {
        WorldMapManager.returningFromGame = false;
    }

    // Punches the boss whenever a boss game is on screen and the player is not hurt, until the fight is over.
    internal static void Fight(Host host, bool punch)
    {
        for (int i = 0; i < 400 && Scene == "Boss1Game"; i++)
        {
            string state = Host.State();
            foreach (int frames in host.Command(punch && state.Contains("game=") && !state.Contains("hurt") ? "button" : "wait 10"))
                Frames(frames);
            if (punch) Frames(5);
        }
    }

    // The first visit plays the intro, whose blast-off leads into the fight; punching the boss to no HP wins it: the
    // outro plays, the boss is beaten in the save and the player levels up; the next visit goes straight to the fight.
    [Fact]
    public void TheFirstVisitPlaysTheIntroAWinMarksTheBossBeatenAndTheNextVisitSkipsIt()
    {
        SceneManager.LoadScene("Boss1");
        Frames(120);
        Assert.StartsWith("scene=Boss1 intro text=\"A boss is waiting for you. Good luck!\"", Host.State());
        Type("button", "wait 260");
        Assert.Equal("Boss1Game", Scene);

        Fight(host, true);
        Frames(1);
        Assert.StartsWith("scene=Boss1 outtrolong", Host.State());
        Assert.Equal(0, BossGameSystem.enemyHP);
        var data = host.save.GetSaveData();
        Assert.Contains("Boss1Game", data.bossesBeaten);
        Assert.Equal(10000, data.unlockNextScore);
        Assert.Equal(4, data.arcadeCoins);
        Type("wait 100", "button", "wait 10");
        Assert.Equal("MainMenu", Scene);

        SceneManager.LoadScene("Boss1");
        Frames(2);
        Assert.Equal("Boss1Game", Scene);
    }

    [Fact]
    public void ALostFightShowsTheFailScreen()
    {
        SceneManager.LoadScene("Boss1");
        Type("wait 120", "button", "wait 260");
        Fight(host, false);
        Frames(1);
        Assert.StartsWith("scene=Boss1 bossfail", Host.State());
        Assert.Empty(host.save.GetSaveData().bossesBeaten);
        Type("wait 150");
        Assert.Equal("MainMenu", Scene);
    }

    // The post-game boss: past its intro, the ball beats the virus through the stages, the bombs go off, and the
    // outro leads to Boss4Intro.
    [Fact]
    public void ThePostGameBossFightLeadsToBoss4Intro()
    {
        SceneManager.LoadScene("PostGameBoss");
        Type("wait 60");
        Assert.Equal("scene=PostGameBoss BossIntro text=\"You went too far! Beat me at my own game!\"", Host.State());
        bool bombs = false;
        for (int i = 0; i < 40 && Scene == "PostGameBoss"; i++)
        {
            Type("button", "wait 40");
            bombs |= Host.State().Contains("bombs=");
        }
        Assert.True(bombs);
        Assert.Equal("Boss4Intro", Scene);
    }
}

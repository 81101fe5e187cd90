using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BossTests : GameTest
{
    public BossTests()
    {
        // The flag is static, so it is cleared for each test to make the Boss1 load a first visit.
        WorldMapManager.returningFromGame = false;
    }

    // Punches the boss whenever a boss game is on screen and the player is not hurt, until the fight is over.
    internal static void Fight(Host host, bool punch)
    {
        // Bounded at 400 rounds, so a fight that never ends fails the test instead of hanging it.
        for (int i = 0; i < 400 && Scene == "Boss1Game"; i++)
        {
            string state = Host.State();
            // A punch is sent only while a boss game shows in the state and the player is not
            // hurt; otherwise it waits 10 frames.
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
        // The win sets the next level's target to 10000 and leaves 4 coins.
        Assert.Equal(10000, data.unlockNextScore);
        Assert.Equal(4, data.arcadeCoins);
        Type("wait 100", "button", "wait 10");
        Assert.Equal("MainMenu", Scene);

        SceneManager.LoadScene("Boss1");
        // Two frames are enough, because a beaten boss skips its intro.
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

    // Types the lines into the RPG's fight in the final boss's first form, which switches to Asteroids and back: each
    // line once the RPG is on screen with time for it left, each wait counted in frames of the RPG on screen.
    internal static void PlayRPG(Host host, params string[] lines)
    {
        bool OnScreen() => Host.State().Contains("game=RPG_Boss") && !Host.State().Contains("static");
        foreach (string line in lines)
        {
            if (line.StartsWith("wait"))
            {
                // The count falls only on frames where the RPG is on screen, so frames spent in
                // Asteroids or static do not count. It never ends if the RPG never returns.
                for (int n = int.Parse(line.Substring(5)); n > 0; n -= OnScreen() ? 1 : 0) Frames(1);
                continue;
            }
            while (line != "stop" && !(OnScreen() && BossGameSystem.roundTimeRemain > 2)) Frames(1);
            foreach (int frames in host.Command(line)) Frames(frames);
        }
    }

    // The letters of what the hub's character has said since the hub loaded.
    static string MomSays() => new string(MainMenuScene.Current.mom.transform.Cast<Transform>()
        .Select(t => t.GetComponent<SpriteRenderer>()?.sprite?.name).Where(n => n != null && n.StartsWith("smallLetter"))
        .Select(n => (char)('A' + int.Parse(n.Substring("smallLetter".Length)))).ToArray());

    // A boss stage dealt by the player's progression: the banked score raises the level to the one that unlocks
    // Boss_Boss1, and the character announces it; the session pipe loads the stage, whose won fight returns to the
    // hub, where the character speaks of the beaten boss, and the boss's 10000 raise the level to the next game.
    [Fact]
    public void TheLevelThatUnlocksABossStageSendsTheSessionPipeToItAndTheHubShowsItBeaten()
    {
        var data = host.save.GetSaveData();
        // From indices 2 and a target of 10000, the hub levels up to 4.
        data.unlockIndex = data.levelUpIndex = 2;
        data.unlockNextScore = 10000;
        SceneManager.LoadScene("MainMenu");
        Type("wait 300");
        Assert.Contains("level=4 next=10000", Host.State());
        Assert.Equal("Boss_Boss1", InputManager.Instance.GetUnlockedLevelName());
        Assert.EndsWith("ABOSSISWAITINGFORYOUGOODLUCK", MomSays());

        // Walks into the session pipe.
        Type("left", "stop", "button", "wait 200");
        Assert.Equal("scene=Boss1 intro text=\"A boss is waiting for you. Good luck!\"", Host.State());
        Type("button", "wait 260");
        Fight(host, true);
        Type("wait 100", "button", "wait 10");
        Assert.Equal("MainMenu", Scene);
        Frames(10);
        Assert.StartsWith("YOUBEATTHEBOSSAMAZING", MomSays());
        // data is the same save object read earlier, so it shows the win.
        Assert.Equal(new[] { "Boss1Game" }, data.bossesBeaten);
        Type("wait 300");
        Assert.Contains("level=5", Host.State());
        Assert.EndsWith("ANEWGAMEISUNLOCKED", MomSays());
    }

    // After the third boss, the level that unlocks the last stage turns the character evil (her usual self gone),
    // and the session pipe loads the final boss's stage, whose intro flies off into the post-game boss.
    [Fact]
    public void AfterThreeBossesTheCharacterTurnsEvilAndThePipeLeadsToThePostGameBoss()
    {
        var data = host.save.GetSaveData();
        // Indices of 9 with three bosses beaten level the hub up to 11.
        data.unlockIndex = data.levelUpIndex = 9;
        data.unlockNextScore = 10000;
        data.bossesBeaten = new System.Collections.Generic.List<string> { "Boss1Game", "Boss2Game", "Boss3Game" };
        SceneManager.LoadScene("MainMenu");
        Type("wait 300");
        Assert.Contains("level=11", Host.State());
        Assert.Contains("mom=evil", Host.State());

        Type("left", "stop", "button", "wait 200");
        Assert.Equal("scene=Boss4 intro text=\"A boss is waiting for you. Good luck!\"", Host.State());
        Type("button", "wait 260");
        Assert.Equal("PostGameBoss", Scene);
    }

    // The final boss's second form (as its stage, Boss4, and the first form's end leave the fight), near its end:
    // the last hits load FinalBossFinal, whose text leads back to the stage, which marks the boss beaten and returns to
    // the hub, where the character speaks of it.
    [Fact]
    public void TheFinalBossSecondFormsEndLeadsThroughFinalBossFinalBackToTheHub()
    {
        SceneManager.LoadScene("Boss4");
        Frames(2);
        // Set after Boss4 loads and before the second form loads, so the second form starts in its
        // final form.
        BossGameSystem.isFinalForm = true;
        SceneManager.LoadScene("FinalBossGame");
        Frames(2);
        Assert.Equal(900, BossGameSystem.enemyHP);
        // Lowered from 900 so that a few hits end the fight.
        BossGameSystem.enemyHP = 30;
        // Bounded at 500 rounds. It waits through static, shoots right in Asteroids, and otherwise
        // plays the RPG's moves.
        for (int i = 0; i < 500 && Scene == "FinalBossGame"; i++)
        {
            string state = Host.State();
            if (state.Contains("static")) Frames(10);
            else if (state.Contains("game=Asteroids")) Type("right", "button", "wait 5");
            else Type("down", "stop", "button");
        }
        Assert.Equal("FinalBossFinal", Scene);
        Type("wait 200");
        Assert.Equal("scene=FinalBossFinal text=\"The arcade is free again. Thank you!\"", Host.State());
        Type("button", "wait 10");
        Assert.StartsWith("scene=Boss4 outtrolong", Host.State());
        Assert.Contains("PostGameBoss", host.save.GetSaveData().bossesBeaten);
        Type("wait 100", "button", "wait 20");
        Assert.StartsWith("YOUBEATTHEBOSSAMAZING", MomSays());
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
            // Kept once seen, since the bombs show in the state only for a while.
            bombs |= Host.State().Contains("bombs=");
        }
        Assert.True(bombs);
        Assert.Equal("Boss4Intro", Scene);
    }
}

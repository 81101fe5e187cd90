using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ArcadeTests : GameTest
{
    static string[] Shots(int n) => Enumerable.Range(0, n).SelectMany(i => new[] { "button", "wait 10" }).ToArray();

    static string Scene => SceneManager.GetActiveScene().name;

    [Fact]
    public void AnArcadeRunGoesFromLevelToLevelThenEndsInTheResults()
    {
        MainArcadeScene.Hand("ShootingGallery");
        SceneManager.LoadScene("MainArcade");
        Type("wait 30", "button", "wait 200", "up", "stop");
        var frame = EngineHost.Live<GeneralArcade>().Single();
        Assert.Equal("ROUND 1", frame.levelName.text);

        Type(Shots(16));
        Type("wait 600");
        Assert.Equal("ROUND 2", frame.levelName.text);
        Assert.True(MainGameSystem.score >= 300);
        long score = MainGameSystem.score;

        Type("wait 1100");
        Assert.True(frame.gameOver.activeSelf);
        Type("wait 300");
        Assert.Equal("EndGameArcade", Scene);
        Assert.Equal(score, MainGameSystem.score);
    }

    [Fact]
    public void TheResultsPutTheScoreInTheTableWithTheInitialsAndSaveIt()
    {
        MainArcadeScene.Hand("ShootingGallery");
        MainGameSystem.score = 1700;
        SceneManager.LoadScene("EndGameArcade");
        Type("wait 5", "down", "stop", "button", "wait 10", "button", "wait 10", "button", "wait 10");
        Assert.Equal("table=2000:ACE,1833:BOB,1700:CAA*,1666:CAT,1500:DAN,1333:EVE,1166:FOX,1000:GUS", Registry.ShowScene(Scene));

        Type("button", "wait 5");
        Assert.Equal("ArcadeMode", Scene);
        EngineHost.Reset();
        var save = new GameObject("SaveSystem").AddComponent<SaveSystem>().GetSaveData();
        Assert.Equal(1700, save.totalScore);
        Assert.Equal(1700, save.arcadeHighScores["ShootingGallery"]);
        Assert.Equal("CAA", save.initialData);
        Assert.Equal(new[] { 2000, 1833, 1700 }, save.arcadeScoreData["ShootingGallery"].Take(3).Select(r => r.score));
    }
}

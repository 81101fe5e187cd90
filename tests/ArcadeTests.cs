/*
 * Xunit tests that drive the arcade scenes by loading a scene, feeding it timed input through Type
 * and checking the text that Registry.ShowScene gives for the scene, along with the save data.
 * OpenHall and Arcade set up the state before a run: which cabinets are owned, and which other
 * arcades come before or after the ShootingGallery in InputManager's catalogue. Tests that check
 * saving call EngineHost.Reset and read a fresh SaveSystem afterwards, so the asserted values come
 * from what was saved and not from the live object.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ArcadeTests : GameTest
{
    /// <summary>
    /// This is a property, so each use reads the hall's text again and shows its state at that
    /// moment.
    /// </summary>
    static string Hall => Registry.ShowScene("ArcadeMode");

    /// <summary>
    /// The cabinets to own are named before the scene loads, and five frames then run before the
    /// test sends any input.
    /// </summary>
    static void OpenHall(params string[] owned)
    {
        ArcadeModeScene.Own(owned);
        SceneManager.LoadScene("ArcadeMode");
        Frames(5);
    }

    // Another arcade in the catalogue, at that place: its top score counts towards the next one's unlock.
    static void Arcade(int place, int topScore)
    {
        var im = InputManager.Instance;
        // Insert shifts the entries at and after place one step on, so place 0 puts Other ahead of
        // every arcade already listed.
        im.arcadeData.Insert(place, new InputManager.ArcadeData { gameName = "Other", arcadePrefabName = "Other", topScore = topScore });
        // The icon entry has the same gameName as the catalogue entry, and blank objects stand for
        // its cabinet and its two screens.
        im.gameIcons = im.gameIcons.Append(new InputManager.GameIcons
        {
            gameName = "Other", arcade = Build.Blank("OtherArcade"), arcadeScreen1 = Build.Blank("other1"), arcadeScreen2 = Build.Blank("other2")
        }).ToArray();
    }

    [Fact]
    public void TheHallStartsAnOwnedCabinetsGameButNotALockedOne()
    {
        Arcade(0, 1000);
        SaveSystem.Instance.GetSaveData().totalScore = 400;
        OpenHall("ShootingGallery");
        Type("right", "wait 20", "stop", "button", "wait 60");
        // Other at place 0 has a top score of 1000 and the total is 400, so 1000 - 400 leaves 600
        // to go.
        Assert.Contains("next=600 ", Hall);
        Assert.Contains("x=2 cabinet@2=ShootingGallery,locked cabinet@4=Other ", Hall);
        Assert.Equal("ArcadeMode", Scene);

        // Once the total reaches Other's 1000, the same walk and press leave the hall for
        // MainArcade with the cabinet's game.
        SaveSystem.Instance.GetSaveData().totalScore = 1000;
        OpenHall("ShootingGallery");
        Type("right", "wait 20", "stop", "button", "wait 60");
        Assert.Equal("MainArcade", Scene);
        Assert.Equal("ShootingGallery_Arcade", EngineHost.Live<Game>().Single().name);
    }

    [Fact]
    public void BuyingACabinetSpendsTheSavesCoinsAndOwnsItLockedUntilItsTurn()
    {
        Arcade(0, 1000);
        SaveSystem.Instance.GetSaveData().arcadeCoins = 30;
        OpenHall();
        Assert.Contains("next=1000 coins=30 x=-2 cabinet@2=Other sale@6=ShootingGallery", Hall);

        Type("right", "wait 65", "stop", "button", "wait 30");
        // The coins drop from 30 to 5, so the cabinet cost 25, and it now stands owned but locked
        // at 4.
        Assert.Contains("coins=5 x=6 cabinet@2=Other cabinet@4=ShootingGallery,locked ", Hall);
        Assert.DoesNotContain("sale@6=ShootingGallery", Hall);
        EngineHost.Reset();
        var save = new GameObject("SaveSystem").AddComponent<SaveSystem>().GetSaveData();
        Assert.Equal(new[] { "Other", "ShootingGallery" }, save.arcadesBought);
        Assert.Equal(5, save.arcadeCoins);
    }

    // The hall's cabinet hands the run on; its levels follow one another; the results come, then the hall again, the
    // player at the cabinet, the score added to the total, and the cabinet's leaderboard holding it.
    [Fact]
    public void ARunFromTheHallGoesFromLevelToLevelToTheResultsAndBackToTheCabinet()
    {
        // Other goes at place 1, after the ShootingGallery, and its top score of 0 leaves
        // next=2000 with no total yet.
        Arcade(1, 0);
        OpenHall();
        Assert.Contains("next=2000 ", Hall);
        Type("right", "wait 20", "stop", "button", "wait 60");
        Type("wait 30", "button", "wait 260");
        var frame = EngineHost.Live<GeneralArcade>().Single();
        Assert.Equal("ROUND 1", frame.levelName.text);

        Type(Shots(16));
        Type("wait 600");
        Assert.Equal("ROUND 2", frame.levelName.text);
        long score = MainGameSystem.score;
        Assert.True(score >= 300);

        Type("wait 1100");
        Assert.True(frame.gameOver.activeSelf);
        Type("wait 300");
        Assert.Equal("EndGameArcade", Scene);
        // The loop presses up to four times and stops as soon as the results screen has left.
        for (int i = 0; i < 4 && Scene == "EndGameArcade"; i++) Type("button", "wait 10");
        Assert.Equal("ArcadeMode", Scene);
        Type("wait 60");
        // The hall shows the run's score and the rest of the threshold: a score of 300, for
        // example, gives next=1700.
        Assert.Contains($"score={score} next={2000 - score} coins=0 x=2 cabinet@2=ShootingGallery,help", Hall);

        Type("up", "stop", "wait 10");
        Assert.Contains($"leaderboard=YOU 1 {score}", Hall);
    }

    [Fact]
    public void TheResultsPutTheScoreInTheTableWithTheInitialsAndSaveIt()
    {
        MainArcadeScene.Hand("ShootingGallery");
        MainGameSystem.score = 1700;
        SceneManager.LoadScene("EndGameArcade");
        Type("wait 5", "down", "stop", "button", "wait 10", "button", "wait 10", "button", "wait 10");
        // The new score of 1700 goes third, between 1833 and 1666, marked with a star, and the
        // table still holds eight entries.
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

    // The cabinet's game here is a plain micro-game: its coin scores, and its last life is lost as its game would.
    [Fact]
    public void TheCabinetTakesACoinPlaysToGameOverPutsTheScoreInItsTableAndPlaysAgain()
    {
        SaveSystem.Instance.GetSaveData().arcadeCoins = 2;
        // Each coin collected is worth 750 here, so a single pickup sets the score asserted below.
        MicroGame("Coins").transform.Find("Coin").GetComponent<Collectable>().collectScore = 750;
        ArcadeScene.Create("Coins");
        Frames(2);
        Assert.Equal("screen=title coins=02 score=000000", Registry.ShowScene("Arcade"));

        Type("button", "wait 30");
        Assert.Equal("screen=play coins=01 score=000000 lives=3", Registry.ShowScene("Arcade"));
        var game = EngineHost.Live<Game>().Single();
        game.transform.Find("Coin").GetComponent<Collectable>().Collect(new GameObject("Character"));
        // With no lives left, the next frames end the game just as losing the last life would.
        MainArcadeSystem.numLives = 0;
        Type("wait 60");
        Assert.Equal("screen=game-over YOU_WON_7 coins=01 score=000750", Registry.ShowScene("Arcade"));

        Type("wait 150");
        // The 750 falls between 800 and 700, so it lands fourth, which is index 3 of the saved
        // highScores.
        Assert.StartsWith("screen=hiscores 1000:ACE,900:BOB,800:CAT,750:AAA,700:DAN,", Registry.ShowScene("Arcade"));
        Assert.Equal(7, SaveSystem.Instance.GetSaveData().numTickets);
        Assert.Equal(750, SaveSystem.Instance.GetArcadeData(0).highScores[3]);

        Type("wait 300", "button", "wait 30");
        Assert.Equal("screen=play coins=00 score=000000 lives=3", Registry.ShowScene("Arcade"));
    }

    // The hall's coin-op cabinet opens the cabinet's scene, where a press with none of the save's coins does nothing
    // and one with a coin takes it and starts the game.
    [Fact]
    public void TheHallsCoinOpCabinetTakesOneOfTheSavesCoinsPerGame()
    {
        // The test keeps one save object and changes its coins between presses, so the cabinet
        // must read the coins at each press.
        var save = SaveSystem.Instance.GetSaveData();
        save.totalScore = 2000;
        OpenHall("CoinOp");
        Type("right", "wait 20", "stop", "button", "wait 60");
        Assert.Equal("Arcade", Scene);
        Type("button", "wait 30");
        // With none of the save's coins, the press leaves the cabinet on its title screen.
        Assert.Equal("screen=title coins=00 score=000000", Registry.ShowScene(Scene));

        save.arcadeCoins = 1;
        Type("button", "wait 30");
        Assert.StartsWith("screen=play coins=00 ", Registry.ShowScene(Scene));
        Assert.Equal(0, save.arcadeCoins);
    }

    [Fact]
    public void TheSlotMachineTakesACoinSpinsAndPaysWhatItsReelsShow()
    {
        OpenHall();
        Type("right", "wait 120", "stop", "up", "stop", "wait 30");
        Assert.Contains("x=10 ", Hall);
        Assert.Contains(" slots=", Hall);

        Type("button", "wait 60", "button", "wait 10", "button", "wait 10", "button", "wait 10");
        // The win is captured before any payout (paid=0); after 60 more frames, paid must match
        // it.
        var win = Regex.Match(Hall, "win=([0-9]+) paid=0");
        Assert.True(win.Success, Hall);
        Type("wait 60");
        Assert.Contains("paid=" + win.Groups[1].Value, Hall);
        Assert.True(MainGameSystem.score >= 15);
    }
}

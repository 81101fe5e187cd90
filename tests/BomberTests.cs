using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BomberTests : GameTest
{
    [Fact]
    public void AThrownBombBlastsTheBuildingsAroundItsTargetForTwentyFiveEach()
    {
        PlaySession(20, "Bomber");
        Frames(150);
        var town = EngineHost.Live<BomberSystem>().Single().source;
        // Counts the tiles named "building" in columns 0 to 7 and rows -4 to 4, a grid of 8 by 9
        // cells.
        int buildings() => Enumerable.Range(0, 8).SelectMany(x => Enumerable.Range(-4, 9).Select(y => town.GetTile<UnityEngine.Tilemaps.Tile>(new Vector3Int(x, y, 0))))
            .Count(t => t.sprite != null && t.sprite.name == "building");
        int before = buildings();

        Type("button", "wait 40");

        Assert.True(MainGameSystem.score > 0);
        // Each blasted building scores 25, so a score of 75 means 3 fewer buildings.
        Assert.Equal(before - MainGameSystem.score / 25, buildings());
    }

    // The arcade form, seeded: the first town holds one enemy left to blast, which the bombs thrown from where the truck
    // stands miss; each hit on the truck costs a life, and the last life lost ends the game.
    [Fact]
    public void InArcadeTheLastLifeLostEndsTheGame()
    {
        PlayArcade("Bomber");
        Type("wait 30");
        // Seeded once the game is live, so the town and the misses come out the same each run.
        EngineHost.Live<Game>().Single().SetSeed(2);
        Type("button", "wait 260");
        Assert.Contains("lives=3 arcade=play level=TOWN_1 timer=0 left=1", Host.State());

        bool gameOver = false;
        // At most 20 throws; the loop stops early once the arcade scene is left.
        for (int i = 0; i < 20 && SceneManager.GetActiveScene().name == "MainArcade"; i++)
        {
            Type("button", "wait 150");
            // The flag is kept once it is seen, because the scene may move on before a later round
            // reads the state.
            gameOver |= Host.State().Contains("lives=0 arcade=game over level=TOWN_1 timer=0 left=1");
        }
        Assert.True(gameOver);
    }

    // The boss form as a boss battle loads it (Bosspacks/Bomber): the boss drives at the truck, and a bomb whose
    // blast meets it lowers its HP by 25. The game is seeded so that its random town lies as in the run before.
    [Fact]
    public void ABlastOnTheBossLowersItsHP()
    {
        BossGameSystem.enemyHP = 100;
        Object.Instantiate(Resources.Load<GameObject>("Bosspacks/Bomber")).GetComponent<Game>().SetSeed(2);
        Type("wait 60", "button", "wait 60");
        Assert.Equal(75, BossGameSystem.enemyHP);
    }
}

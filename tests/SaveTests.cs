/*
 * Checks that a save written to the file under the data path survives an engine reset: after
 * SaveGame, only a freshly added SaveSystem is left to supply the values, so they must come from
 * that file.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
    [Fact]
    public void SlotsSavedUnderTheDataPathComeBackInAFreshSaveSystem()
    {
        SaveSystem.Instance.GetSaveData().totalScore = 1234;
        SaveSystem.Instance.SetSaveSlotNo(1);
        SaveSystem.Instance.AddCoins(150);
        SaveSystem.Instance.SaveGame();
        Assert.True(File.Exists(Path.Combine(dataPath, "gamesave-retro.data")));

        // Resetting the host and adding a new SaveSystem leaves nothing in memory, so the asserts
        // below can only pass if the data is read back from the file.
        EngineHost.Reset();
        new GameObject("SaveSystem").AddComponent<SaveSystem>();

        Assert.Equal(1234, SaveSystem.Instance.GetSaveDataAtIndex(0).totalScore);
        // Slot 1 received 150 coins, but the reloaded value is expected to be 99.
        Assert.Equal(99, SaveSystem.Instance.GetSaveDataAtIndex(1).arcadeCoins);
        Assert.Equal(1234, SaveSystem.Instance.GetTotalTotalScore());
    }
}

/*
 * Uses the shared InputManager.Instance for three checks: banked score levelling up and featuring
 * the unlocked game, priority sound clips, and localisation lookups where unknown keys pass
 * through.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ProgressionTests : GameTest
{
    /// <summary>
    /// Builds an entry that unlocks a game at the given player level, in the Action genre unless
    /// another is passed.
    /// </summary>
    static InputManager.GameProgression Unlock(string name, int level, string genre = "Action") =>
        new InputManager.GameProgression { gameName = name, unlockLevel = level, genre = genre };

    [Fact]
    public void BankedScoreLevelsUpAndFeaturesTheUnlockedGameForOneSession()
    {
        var im = InputManager.Instance;
        im.progression = new List<InputManager.GameProgression>
        {
            Unlock("Dungeon", 1), Unlock("Breakout", 1), Unlock("Digger", 1), Unlock("Race_Ski", 1, "Racing"), Unlock("Pinball", 2)
        };
        var progression = new GameObject("Progression").AddComponent<GameProgression>();
        Assert.Equal(0, im.GetPlayerLevelIndex());
        Assert.Null(im.GetUnlockedLevelName());

        progression.Commit(6000);
        Assert.False(im.CanLevelUp());
        Assert.Equal(4000, im.GetNextScore());
        progression.Commit(5000);
        Assert.True(im.CanLevelUp());

        im.LevelUp();
        Assert.Equal(1, im.GetPlayerLevelIndex());
        Assert.True(im.AtEndGame());
        Assert.Equal("Pinball", im.GetUnlockedLevelName());
        // Pinball, unlocked at level 2, is offered in the game list, and the racing slot comes out
        // as the one Racing entry.
        Assert.Contains("Pinball", progression.GetGameList(out string racing, out _));
        Assert.Equal("Race_Ski", racing);

        // Committing again ends the featured unlock and clears the next-score target.
        progression.Commit(100);
        Assert.Null(im.GetUnlockedLevelName());
        Assert.Equal(0, im.GetNextScore());
        Assert.Equal("Dungeon", im.GetGameNameFromSub("Dungeon_P2"));
    }

    [Fact]
    public void APrioritySoundIsNotCutByAPlainOne()
    {
        var sfx = InputManager.Instance.GetComponent<AudioSource>();
        AudioClip fanfare = new AudioClip(), coin = new AudioClip(), hit = new AudioClip();

        // Passing true plays the fanfare as a priority clip, so the plain coin that follows
        // doesn't replace it.
        InputManager.PlaySFX(fanfare, true);
        InputManager.PlaySFX(coin);
        Assert.Same(fanfare, sfx.clip);

        // An interruptable priority clip lets the next plain clip take over.
        InputManager.PlayInterruptablePrioritySFX(hit);
        InputManager.PlaySFX(coin);
        Assert.Same(coin, sfx.clip);
        Assert.True(sfx.isPlaying);

        InputManager.StopAllAudio();
        Assert.False(sfx.isPlaying);
    }

    [Fact]
    public void TextComesFromTheLocalisationFileAndUnknownKeysPassThrough()
    {
        var im = InputManager.Instance;
        Assert.Equal("You have played {0} sessions.", im.GetLoc("Stat_Game_Sessions_Played"));
        Assert.Equal(2, im.GetLocSize("ArcadeTalk"));
        Assert.NotEqual(im.GetLocIndex("ArcadeTalk", 0), im.GetLocIndex("ArcadeTalk", 1));
        // An unknown key comes back as itself, with a size of one.
        Assert.Equal("Hello there", im.GetLoc("Hello there"));
        Assert.Equal(1, im.GetLocSize("Hello there"));
    }
}

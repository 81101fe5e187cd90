/*
 * Drives one clickable toggle whose behaviour depends on its DisableType: excluding or
 * always-including a game room, muting sound effects or music, opening a challenge leaderboard, or
 * buying an arcade cabinet. Start picks the first icon from the save data, and Toggled treats the
 * current sprite as the state, moving star to enabled, enabled to star, disabled or purchase, and
 * disabled back to enabled. Presses are ignored until a 0.1 second cooldown, counted down in
 * Update, has run out. Room changes go through the shared DisableIconsLeft and DisableRoom
 * objects.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
public class DisableToggle : Toggle
{
    public enum DisableType
    {
        DisableRoom, SFX, Music, DailyChallengeLeaderboard , ChallengeLeaderboard, BuyArcade
    }
    public string gameName;
    public string leaderboardName;
    public Sprite enableIcon;
    public Sprite disableIcon;
    public Sprite starIcon;
    public SpriteRenderer ren;
    public DisableRoom room;
    public AudioClip disabledAudio;
    public AudioClip enabledAudio;
    public DisableType disableType;
    public AudioMixer mixer;
    public ChallengeModes challengeMode;
    public ArcadeSaleInst saleInst;

    public DisableIconsLeft iconsLeft;
    /// <summary>
    /// Seconds left before another press is accepted; it starts at 0, so the first press works.
    /// </summary>
    float toggleTimer;
    SaveSystem.GameData save;
    // Start is called before the first frame update
    void Start()
    {
        save = SaveSystem.Instance.GetSaveData();
        // Leaderboard and BuyArcade types are not handled here and keep the sprite assigned in the
        // scene.
        switch (disableType)
        {
            // If a game is in both lists, always-included wins over blacklisted.
            case DisableType.DisableRoom:
                if (save.alwaysIncluded.Contains(gameName))
                {
                    ren.sprite = starIcon;
                }
                else if (save.blackListed.Contains(gameName))
                {
                    ren.sprite = disableIcon;
                }
                else
                {
                    ren.sprite = enableIcon;
                }
                break;
            case DisableType.SFX:
                ren.sprite = !save.sfxDisabled ? ren.sprite = enableIcon : ren.sprite = disableIcon;
                break;
            case DisableType.Music:
                ren.sprite = !save.musicDisabled ? ren.sprite = enableIcon : ren.sprite = disableIcon;
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        toggleTimer -= Time.deltaTime;
    }

    public override void Toggled()
    {
        
        // Debounce: a press that comes within 0.1 seconds of the last handled press is dropped.
        if (toggleTimer <= 0)
        {
            base.Toggled();
            if (disableType == DisableType.DailyChallengeLeaderboard)
            {
                InputManager.PlaySFX(enabledAudio, true);
                challengeMode.Displayleaderboard(MainGameSystem.GetDailyLeaderboardName(challengeMode.GetDeterministicValue()), 0);
                toggleTimer = 0.1f;

            }
            else if (disableType == DisableType.ChallengeLeaderboard)
            {
                InputManager.PlaySFX(enabledAudio, true);
                challengeMode.Displayleaderboard(leaderboardName, 0);
                toggleTimer = 0.1f;
            }
            else
            {
                save = SaveSystem.Instance.GetSaveData();
                // The icon itself is the toggle state, so ren.sprite must be one of the three icon
                // fields for anything to happen in this branch.
                if (ren.sprite == starIcon)
                {
                    // Only DisableRoom leaves the star state. Leaving it replaces the whole
                    // always-included list, so every starred game is cleared, not just this one,
                    // and the star is handed back to the icon counter and the room.
                    if (disableType == DisableType.DisableRoom)
                    {
                        ren.sprite = enableIcon;
                        save.alwaysIncluded = new List<string>();
                        iconsLeft.Restart();
                        room.ResetStar();
                        room.SetDirty();
                        InputManager.PlaySFX(disabledAudio, true);
                    }
                }
                else if (ren.sprite == enableIcon)
                {
                    switch (disableType)
                    {
                        case DisableType.DisableRoom:
                            // A pending star from DisableIconsLeft takes priority: the room
                            // becomes always included instead of disabled, and the counter goes
                            // back to showing disables.
                            if (iconsLeft.HasStar())
                            {
                                save.alwaysIncluded.Add(gameName);
                                ren.sprite = starIcon;
                                iconsLeft.Restart();
                                room.SetDirty();
                                InputManager.PlaySFX(enabledAudio, true);
                            }
                            else if (InputManager.Instance.GetNoDisables() - save.blackListed.Count > 0)
                            {
                                ren.sprite = disableIcon;
                                save.blackListed.Add(gameName);
                                // Steam stat errors are swallowed, so the local blacklist change
                                // still applies.
                                try
                                {
                                    SteamUserStats.SetStat("disable_" + gameName, 1);
                                    SteamUserStats.StoreStats();
                                }
                                catch (Exception)
                                {

                                }
                                InputManager.PlaySFX(disabledAudio, true);
                                room.SetDirty();
                            }
                            break;
                        case DisableType.SFX:
                            ren.sprite = disableIcon;
                            save.sfxDisabled = true;
                            // -80 is the lowest mixer decibel level, which mutes whatever this
                            // parameter drives; re-enabling sets it back to 0.
                            mixer.SetFloat("SFXVolume", -80);
                            InputManager.PlaySFX(disabledAudio, true);
                            break;
                        case DisableType.Music:
                            ren.sprite = disableIcon;
                            save.musicDisabled = true;
                            mixer.SetFloat("MusicVolume", -80);
                            InputManager.PlaySFX(disabledAudio, true);
                            break;
                        case DisableType.BuyArcade:
                            // The icon is not changed here; ArcadeSaleInst switches its own sale
                            // and sold-out objects.
                            saleInst.Buy(enabledAudio, disabledAudio);
                            break;
                    }
                }
                else if (ren.sprite == disableIcon)
                {
                    switch (disableType)
                    {
                        case DisableType.DisableRoom:
                            {
                                // If the game is not in the blacklist, nothing is removed, yet the
                                // icon below still flips to enabled.
                                if (save.blackListed.Contains(gameName))
                                {
                                    save.blackListed.Remove(gameName);
                                    InputManager.PlaySFX(enabledAudio, true);
                                    room.SetDirty();
                                    try
                                    {
                                        SteamUserStats.SetStat("disable_" + gameName, 0);
                                        SteamUserStats.StoreStats();
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }

                            }
                            break;
                        case DisableType.SFX:
                            mixer.SetFloat("SFXVolume", 0);
                            save.sfxDisabled = false;
                            InputManager.PlaySFX(enabledAudio, true);
                            break;
                        case DisableType.Music:
                            mixer.SetFloat("MusicVolume", 0);
                            save.musicDisabled = false;
                            InputManager.PlaySFX(enabledAudio, true);
                            break;
                    }
                    // This runs for every type that reaches the disabled branch, so the icon
                    // returns to enabled even when nothing else changed.
                    ren.sprite = enableIcon;
                }
            }
            toggleTimer = 0.1f;
        }
        
    }
}

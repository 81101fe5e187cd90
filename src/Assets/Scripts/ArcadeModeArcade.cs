using System.Collections.Generic;
using UnityEngine;

// The arcade-mode cabinet of the hub: what the HUD shows of it and where the player stands at it.
// In the arcade hall the arcades unlock one after another: each needs the save's total score to reach the top scores
// of the arcades before it added up, and an unlocked arcade is the save's own cabinet; a cabinet bought before its
// turn stays locked. The HUD shows the score still needed for the next one (nextExpValue). Back from a game, the
// player stands at the cabinet they played and its leaderboard gets the new score.
public class ArcadeModeArcade : MonoBehaviour
{
    public static int nextExpValue;
    public static bool atArcadePos;
    public static Vector3 playerPos;

    public MainMenuArcade arcade;
    public Transform player;
    public ChallengeModes challengeMode;
    public MomSpeakTrigger speak;

    void Start()
    {
        SaveSystem.GameData save = SaveSystem.Instance.GetSaveData();
        if (save.arcadesBought == null)
            save.arcadesBought = new List<string>();
        long unlockScore = 0;
        int numUnlocked = 0;
        foreach (InputManager.ArcadeData data in InputManager.Instance.arcadeData)
        {
            if (save.totalScore >= unlockScore)
            {
                numUnlocked++;
                if (!save.arcadesBought.Contains(data.gameName))
                    save.arcadesBought.Add(data.gameName);
            }
            unlockScore += data.topScore;
        }
        if (numUnlocked > save.lastNoArcadeUnlocked)
        {
            if (save.lastNoArcadeUnlocked > 0)
                speak.arcadeModeCelebrate = true;
            save.lastNoArcadeUnlocked = numUnlocked;
        }
        arcade.SpawnOwnedArcades();
        arcade.SpawnSellingArcades();

        if (atArcadePos)
        {
            atArcadePos = false;
            player.position = playerPos;
            challengeMode.UpdateLeaderboardSubmission();
        }
    }

    void Update()
    {
        SaveSystem.GameData save = SaveSystem.Instance.GetSaveData();
        long unlockScore = 0;
        nextExpValue = 0;
        foreach (InputManager.ArcadeData data in InputManager.Instance.arcadeData)
        {
            if (save.totalScore < unlockScore)
            {
                if (nextExpValue == 0)
                    nextExpValue = (int)(unlockScore - save.totalScore);
                foreach (Transform t in arcade.transform)
                {
                    ArcadePlayInst inst = t.GetComponent<ArcadePlayInst>();
                    if (inst != null && inst.GetLeaderboardName() == "arcade_" + data.gameName)
                        inst.Lock();
                }
            }
            unlockScore += data.topScore;
        }
    }
}

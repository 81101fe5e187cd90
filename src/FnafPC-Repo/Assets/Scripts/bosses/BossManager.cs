/*
 * Handles the scene around a boss fight, using WorldMapManager.returningFromGame to tell arrival
 * from return. On arrival it records this scene as the return scene, then either jumps straight
 * into the boss scene if this boss was already beaten or shows the intro. On return it reads
 * BossGameSystem.enemyHP: a living enemy shows the failure screen, and a win plays an outro and
 * writes progress and rewards to the save data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BossManager : MonoBehaviour
{
    public string bossScene = "Boss1Game";
    public GameObject intro;

    public GameObject outtroLong;
    public GameObject outtroShort;
    public GameObject bossFail;
    public GameProgression gameProgression;
    public AudioSource music;
    public AudioClip winMusic;

    void Start()
    {
        // Older save data may lack the list; it must exist before Contains is called.
        if(SaveSystem.Instance.gameData.bossesBeaten == null){
            SaveSystem.Instance.gameData.bossesBeaten = new List<string>();
        }

        string sceneName = SceneManager.GetActiveScene().name;
        bool skipIntro = SaveSystem.Instance.gameData.bossesBeaten.Contains(bossScene);
        if (!WorldMapManager.returningFromGame)
        {
            MainGameSystem.returnGameScene = sceneName;
            WorldMapManager.returningFromGame = true;

            if (skipIntro)
            {
                SceneManager.LoadScene(bossScene);
            }
            else
            {
                intro.SetActive(true);
            }
        }
        else
        {
            WorldMapManager.returningFromGame = false;
            // Any fight in which the enemy still has HP counts as a loss, including running out of
            // player HP.
            if (BossGameSystem.enemyHP > 0)
            {
                bossFail.SetActive(true);
            }
            else
            {
                MainGameSystem.trophyValue = 2;
                if (skipIntro)
                {
                    outtroShort.SetActive(true);
                }
                else
                {
                    outtroLong.SetActive(true);
                }

                SaveSystem.Instance.GetSaveData().levelUpIndex = SaveSystem.Instance.GetSaveData().unlockIndex;
                if (!SaveSystem.Instance.gameData.bossesBeaten.Contains(bossScene))
                {
                    SaveSystem.Instance.gameData.bossesBeaten.Add(bossScene);
                }

                SaveSystem.Instance.GetSaveData().lastBossDefeated = true;
                // Event index follows bosses beaten, so the first win gives 0.
                SaveSystem.Instance.gameData.nextEventIdx = SaveSystem.Instance.gameData.bossesBeaten.Count - 1;
                SaveSystem.Instance.gameData.timeToNextEvent = 1;
                
                var saveData = SaveSystem.Instance.GetSaveData();
                saveData.gamesSinceBonus += 1;
                saveData.numSessionsPlayed += 1;
                
                SaveSystem.Instance.GetSaveData().levelUpIndex = SaveSystem.Instance.GetSaveData().unlockIndex;

                int toAdd = 10000;
                saveData.unlockNextScore += toAdd;
                saveData.totalScore += toAdd;

                int before = saveData.arcadeCoins;
                // Coins are capped at 99, and extraCoins records the actual gain, e.g. 97 becomes
                // 99 and reports 2.
                saveData.arcadeCoins = Mathf.Min(saveData.arcadeCoins + 4,99);
                MainGameSystem.extraCoins = saveData.arcadeCoins - before;
                MainGameSystem.rewardCoins = true;

                SaveSystem.Instance.SaveGame();
            }
        }
        
    }

    void Update()
    {
        
    }

    /// <summary>
    /// Plays the win clip once, with looping turned off.
    /// </summary>
    public void PlayFinishMusic(){
        music.Stop();
        music.clip = winMusic;
        music.loop = false;
        music.Play();
    }

    public void StartMusic(){
        music.Play();
    }
    public void StopMusic(){
        music.Stop();
    }
}

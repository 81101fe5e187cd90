/*
 * A menu pipe that, once a character collects it, sends that character up the pipe and acts one
 * second later. It then either hands the character to the multiplayer menu, loads a named scene,
 * or builds a minigame playlist and loads MainGame. inPipeChar acts as a lock so only one
 * character enters at a time, until ClearCharacterInPipe releases it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

public class MainMenuCollectable : Collectable
{
    public GameProgression gameProgression;
    public GameList playList;
    public GameList.GameplayEntries gameplayListData;
    /// <summary>
    /// -1 leaves WorldMapManager's world and level selection untouched.
    /// </summary>
    public int worldNo = -1;
    public string sceneToLoad;

    public bool isDailyChallenge;

    public bool saveOnEnter;

	public MPMainMenu multiPlayer;

    /// <summary>
    /// The one-second delay armed by Collect, counted down in Update.
    /// </summary>
    float timer;

    PlatformerCharacter inPipeChar;
    
    public void ClearCharacterInPipe()
    {
        inPipeChar = null;
    }


    public override void Collect(GameObject character)
    {

		// can only go in one pipe at a time
		if (inPipeChar == null)
		{
            character.GetComponent<PlatformerCharacter>().GoUpPipe(transform.position.x);
            inPipeChar = character.GetComponent<PlatformerCharacter>();
            timer = 1.0f;
		}
		// Runs on every collect, even while the pipe is already taken, and passes the character
		// already in the pipe rather than the new one.
		if (multiPlayer != null)
		{
			multiPlayer.StartPipe(inPipeChar, this);
		}
    }

    void Update()
    {
        // The delay fires once, when timer crosses zero. The multiplayer menu takes priority, then
        // sceneToLoad, then the playlist.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                if (saveOnEnter)
                {
                    SaveSystem.Instance.SaveGame();
                }
                Debug.Log("LOAD");
				if (multiPlayer != null)
				{
					multiPlayer.InPipe(inPipeChar, this);
				}
				else if (!string.IsNullOrEmpty(sceneToLoad))
                {
                    // A non-negative worldNo selects that world and resets the level to 0 before
                    // the scene loads.
                    if (worldNo >= 0)
                    {
                        WorldMapManager.worldNo = worldNo;
                        WorldMapManager.levelNo = 0;
                    }
                    SceneManager.LoadScene(sceneToLoad);
                }
                else if (playList != null)
                {
                    StartGame();
                }
            }
        }
    }

    /// <summary>
    /// Takes the game list from gameProgression. If the first entry contains Boss_ or Long_, that
    /// scene is loaded directly with the prefix removed, so "Boss_X" loads scene "X".
    /// </summary>
    void StartGame()
    {
        string launch;
        string bonus;

        string[] list = gameProgression.GetGameList(out launch, out bonus, -1, false);
        // long and Boss games are special - trigger them on their own
        if (list[0].Contains("Boss_"))
        {
            SceneManager.LoadScene(list[0].Replace("Boss_", ""));
            return;
        }
        if (list[0].Contains("Long_"))
        {
            SceneManager.LoadScene(list[0].Replace("Long_", ""));
            return;
        }

        SaveSystem.GameData gameData = SaveSystem.Instance.GetSaveData();
        // The first alwaysIncluded entry is forced in. If its name contains race_ in any case, it
        // replaces the launch race. Otherwise it overwrites a random slot unless it is already
        // listed, so the list length does not change.
        if (gameData.alwaysIncluded != null && gameData.alwaysIncluded.Count > 0)
        {
            if (gameData.alwaysIncluded[0].ToLower().Contains("race_"))
            {
                launch = gameData.alwaysIncluded[0];
            }
            else
            {
                List<string> mgList = new List<string>(list);
                if (!mgList.Contains(gameData.alwaysIncluded[0]))
                {
                    int rand = Random.Range(0, mgList.Count);
                    {
                        mgList[rand] = gameData.alwaysIncluded[0];
                    }
                    list = mgList.ToArray();
                }
            }
        }

        Debug.Log("Launch: " + launch + " Bonus: " + bonus);
        // Builds a non-deterministic playlist of every listed game over 3 iterations, with a fixed
        // 10 between games and the launch entry as the only race. Play returns to MainMenu with
        // coins and progression scoring on.
        GameList.GameplayEntries listData = new GameList.GameplayEntries();
        listData.deterministic = false;
        listData.maingameList = new string[list.Length];
        for (int i = 0; i < list.Length; i++)
        {
            listData.maingameList[i] = list[i];
            Debug.Log("Game: " + list[i]);
        }
        listData.racingList = new string[1];
        listData.racingList[0] = launch;
        listData.numGames = list.Length;
        listData.numIterations = 3;
        listData.scoringScale = 1.0f;
        listData.timeBetweenMax = 10;
        listData.timeBetweenMin = 10;
        MainGameSystem.gameplayListData = listData;
        MainGameSystem.returnGameScene = "MainMenu";
        MainGameSystem.rewardCoins = true;
        MainGameSystem.progressionScore = true;
        MainGameSystem.isDailyChallenge = isDailyChallenge;
        SceneManager.LoadScene("MainGame");
    }

}

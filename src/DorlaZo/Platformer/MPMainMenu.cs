/*
 * Runs a local multiplayer lobby on the main menu. While the mode is on, Update spawns one prefab
 * character every half second for the lowest active input slot that has none, gives each character
 * a PlayerNo marker, and destroys extra characters whose slot goes inactive. Standing in the left
 * and right pipes fills leftChar and rightChar. Once both are set, InPipe writes their player
 * numbers to InputManager and arms a half-second timer whose expiry builds a game list and loads
 * the MainGameMP scene. Pressing down leaves a pipe and cancels that timer. Start rebuilds the
 * lobby from InputManager.screenToPlayerNoMP when it holds at least two players, then clears that
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MPMainMenu : MonoBehaviour
{
    /// <summary>
    /// Markers created by SpawnPNo, one per character; each is matched back to its character
    /// through its player transform when that character is removed.
    /// </summary>
    private List <PlayerNo> attachedPNo = new List<PlayerNo>();

    /// <summary>
    /// Every character in the lobby, including mainCharacter once StartMode runs; Update looks
    /// slots up here to decide what to spawn or remove.
    /// </summary>
    private List <PlatformerCharacter> charList = new List<PlatformerCharacter>();
    public Speak speak;
    public GameProgression gameProgression;
    public PlatformerCharacter mainCharacter;
    public PlatformerCharacter prefabCharacter;
    /// <summary>
    /// Counts down between spawns; Update spawns at most one character each time it drops below
    /// zero.
    /// </summary>
    float playerSpawnTimer;

    bool modeOn;
    public GameObject spawnPosition;

    public GameObject leftPipeIn;
    public GameObject rightPipeIn;
    public MainMenuCollectable leftPipeColl;
    public MainMenuCollectable rightPipeColl;

    public GameObject LSSpawn;
    public GameObject RSSpawn;

    /// <summary>
    /// Level indices passed to GetGameList are clamped to maxLevel - 1, which is 29 with this
    /// value.
    /// </summary>
    public static int maxLevel = 30;
    public PlayerNo pNo;

    /// <summary>
    /// Set to 1 second when a character drops out of a pipe; Update acts on it at 0.5 and again at
    /// 0.
    /// </summary>
    float leftRecoveryTimer;
    float rightRecoveryTimer;
    
    /// <summary>
    /// Seconds until StartGame runs; it only counts while above zero, so 0 means no start is
    /// pending.
    /// </summary>
    float startTimer;

    /// <summary>
    /// Characters currently sitting in each pipe, set by InPipe and cleared by EndMode or the
    /// recovery timers.
    /// </summary>
    PlatformerCharacter leftChar;
    PlatformerCharacter rightChar;

    void Start()
    {
        // InPipe leaves a list of two or more entries behind before loading the game, so this path
        // rebuilds the lobby with those players.
        if (InputManager.Instance.screenToPlayerNoMP != null && InputManager.Instance.screenToPlayerNoMP.Count > 1)
        {
            StartMode();
            // mainCharacter already took the lowest active slot in StartMode, so only the other
            // listed players get new characters.
            for (int i = 0; i < InputManager.Instance.screenToPlayerNoMP.Count; i++)
            {
                if (mainCharacter.playerNo != InputManager.Instance.screenToPlayerNoMP[i])
                {
                    SpawnCharacter(InputManager.Instance.screenToPlayerNoMP[i]);
                }
            }
            // Entry 0 is the left pipe's player and entry 1 the right's, as InPipe wrote them;
            // SetChar can also move mainCharacter, since it is in charList.
            SetChar(InputManager.Instance.screenToPlayerNoMP[0], LSSpawn);
            SetChar(InputManager.Instance.screenToPlayerNoMP[1], RSSpawn);
        }
        // Cleared so that a later load of this scene does not rebuild the lobby again.
        InputManager.Instance.screenToPlayerNoMP = null;
    }

    /// <summary>
    /// Moves every character with the given player number to the target's x and y, with z forced to
    /// 0; does nothing if none matches.
    /// </summary>
    private void SetChar(int playerNo, GameObject target)
    {
        foreach (PlatformerCharacter c in charList)
        {
            if (c.playerNo == playerNo)
            {
                Vector3 pos = target.transform.position;
                pos.z = 0f;
                c.transform.position = pos;
            }
        }
    }
    
    private void SpawnPNo(PlatformerCharacter c)
    {
        PlayerNo player = Instantiate(pNo);
        player.gameObject.SetActive(true);
        player.player = c.transform;
        // Passes the zero-based slot plus one, so slot 0 is given 1.
        player.SetPlayerNo(c.playerNo+1);
        attachedPNo.Add(player);
    }

    public void StartMode()
    {
        speak.SetText("MP_Tut");
        charList.Add(mainCharacter);
        // One entry per input slot, true where the slot is active.
        List <bool> aList = InputManager.Instance.GetPlayerActiveList();
        // Falls back to slot 0 when no slot is active; otherwise the loop takes the lowest active
        // slot.
        mainCharacter.playerNo = 0;
        for (int i = 0; i < aList.Count; i++)
        {
            if (aList[i])
            {
                mainCharacter.playerNo = i;
                break;
            }
        }
        modeOn = true;
        // Delays the first extra spawn by half a second.
        playerSpawnTimer = 0.5f;
        SpawnPNo(mainCharacter);
    }

    /// <summary>
    /// Destroys every spawned character and marker and resets the pipes and timers; mainCharacter
    /// survives with playerNo -1, so it matches no slot.
    /// </summary>
    public void EndMode()
    {
        modeOn = false;
        for (int i = 0; i < charList.Count; i++)
        {
            if (charList[i] != mainCharacter)
            {
                Destroy(charList[i].gameObject);
            }
        }
        charList = new List<PlatformerCharacter>();
        mainCharacter.playerNo = -1;
        leftPipeColl.ClearCharacterInPipe();
        rightPipeColl.ClearCharacterInPipe();
        leftPipeIn.SetActive(false);
        rightPipeIn.SetActive(false);
        startTimer = 0;
        leftChar = null;
        rightChar = null;

        if (attachedPNo.Count > 0)
        {
            foreach(PlayerNo i in attachedPNo)
            {
                Destroy(i.gameObject);
            }
            attachedPNo = new List<PlayerNo>();
        }
    }

    void Update()
    {
        if (modeOn)
        {
            if (leftPipeIn.activeSelf)
            {
                // A stick pushed down past halfway (y below -0.5) makes the character drop out of
                // the left pipe.
                if (InputManager.Instance.GetMovement(leftChar.playerNo).y < -0.5f)
                {
                    leftChar.FinishPipe();
                    leftChar.ExitDownPipe(leftChar.transform.position.x, -1.5f);
                    leftPipeIn.SetActive(false);
                    leftPipeColl.gameObject.SetActive(false);
                    
                    // Cancels any pending game start, since a pipe is now empty.
                    startTimer = 0;
                    leftRecoveryTimer = 1;
                }
            }

            if (rightPipeIn.activeSelf)
            {
                if (InputManager.Instance.GetMovement(rightChar.playerNo).y < -0.5f)
                {
                    rightChar.FinishPipe();
                    rightChar.ExitDownPipe(rightChar.transform.position.x, -1.5f);
                    rightPipeIn.SetActive(false);
                    rightPipeColl.gameObject.SetActive(false);
                    startTimer = 0;
                    rightRecoveryTimer = 1;
                }
            }
            

            // Recovery runs for one second. The frame it crosses 0.5, the character is released
            // and leftChar cleared; the frame it reaches 0, the pipe collectable is reset and
            // shown again. With 0.3 s frames it goes 1, 0.7, 0.4 (release), 0.1, -0.2 (collectable
            // back), and the outer check then stops it.
            if (leftRecoveryTimer > 0)
            {
                float preTimer = leftRecoveryTimer;
                leftRecoveryTimer -= Time.deltaTime;
                if (preTimer > 0.5f && leftRecoveryTimer <= 0.5f)
                {
                    leftChar.FinishPipe();
                    leftChar = null;
                }
                if (leftRecoveryTimer <= 0)
                {
                    leftPipeColl.ClearCharacterInPipe();
                    leftPipeColl.gameObject.SetActive(true);
                }
            }

            if (rightRecoveryTimer > 0)
            {
                float preTimer = rightRecoveryTimer;
                rightRecoveryTimer -= Time.deltaTime;
                if (preTimer > 0.5f && rightRecoveryTimer <= 0.5f)
                {
                    rightChar.FinishPipe();
                    rightChar = null;
                }
                if (rightRecoveryTimer <= 0)
                {
                    rightPipeColl.ClearCharacterInPipe();
                    rightPipeColl.gameObject.SetActive(true);
                }
            }

            // Removal pass: for each inactive slot, the first non-main character with that number
            // leaves charList, and its marker is found by transform and destroyed with it.
            // mainCharacter is never removed here.
            List <bool> aList = InputManager.Instance.GetPlayerActiveList();
            for (int i = 0; i < aList.Count; i++)
            {
                if (!aList[i])
                {
                    PlatformerCharacter removeChar = null;
                    for (int j = 0; j < charList.Count && removeChar == null; j++)
                    {
                        if (charList[j].playerNo == i && charList[j] != mainCharacter)
                        {
                            removeChar = charList[j];
                            
                        }
                    }
                    if (removeChar != null)
                    {
                        charList.Remove(removeChar);
                        if (removeChar != null)
                        {
                            PlayerNo o = null;
                            foreach(PlayerNo p in attachedPNo)
                            {
                                if (p.player == removeChar.transform)
                                {
                                    o = p;
                                }
                            }
                            if (o != null)
                            {
                                attachedPNo.Remove(o);
                                Destroy(o.gameObject);
                                
                            }
                            Destroy(removeChar.gameObject);
                        }
                    }
                    
                }
                
            }

            // Once the timer is below zero it stays there until a spawn happens, so a newly active
            // slot gets its character on the next frame.
            playerSpawnTimer -= Time.deltaTime;
            if (playerSpawnTimer < 0)
            {
                int newNo = -1;
                // Picks the lowest active slot without a character. With slots [true, true, false,
                // true] and characters for 0 and 1, newNo becomes 3.
                for (int i = 0; i < aList.Count; i++)
                {
                    if (aList[i])
                    {
                        bool alreadySpawned = false;
                        for (int j = 0; j < charList.Count; j++)
                        {
                            if (charList[j].playerNo == i)
                            {
                                alreadySpawned = true;
                            }
                        }
                        if (!alreadySpawned && newNo == -1)
                        {
                            newNo = i;
                        }
                    }
                }

                if (newNo >= 0)
                {
                    SpawnCharacter(newNo);
                    playerSpawnTimer = 0.5f;
                }
            }

            // StartGame runs once, on the frame the timer drops to or below zero.
            if (startTimer > 0)
            {
                startTimer -= Time.deltaTime;

                if (startTimer <= 0)
                {
                    StartGame();
                }
            }
        }
    }

    /// <summary>
    /// Places the new character at spawnPosition with z forced to 0, registers it in charList and
    /// gives it a marker.
    /// </summary>
    private GameObject SpawnCharacter(int playerNo)
    {
        PlatformerCharacter newCharacter = Instantiate(prefabCharacter);
        Vector3 pos = spawnPosition.transform.position;
        pos.z = 0;
        newCharacter.transform.position = pos;
        newCharacter.gameObject.SetActive(true);
        newCharacter.playerNo = playerNo;
        charList.Add(newCharacter);

        SpawnPNo(newCharacter);

        return newCharacter.gameObject;
    }

    public void StartPipe(PlatformerCharacter character, MainMenuCollectable coll)
    {

    }

    /// <summary>
    /// The pipe side comes from the collectable's object name containing "Left" or "Right".
    /// </summary>
    public void InPipe(PlatformerCharacter character, MainMenuCollectable coll)
    {
        if (coll.name.Contains("Left"))
        {
            leftPipeIn.SetActive(true);
            leftChar = character;
        }
        if (coll.name.Contains("Right"))
        {
            rightPipeIn.SetActive(true);
            rightChar = character;
        }

        // With both pipes occupied, this records the left and right player numbers, builds the
        // two-entry list that Start reads when this scene loads again, and arms the half-second
        // start.
        if (leftChar != null && rightChar != null)
        {
            startTimer = 0.5f;
            InputManager.Instance.leftControlNo = leftChar.playerNo;
            InputManager.Instance.rightControlNo = rightChar.playerNo;
            InputManager.Instance.screenToPlayerNoMP = new List <int>();
            InputManager.Instance.screenToPlayerNoMP.Add(InputManager.Instance.leftControlNo);
            InputManager.Instance.screenToPlayerNoMP.Add(InputManager.Instance.rightControlNo);
        }
    }

    private void StartGame()
    {
        string racingGame;
        string standardGame;
        // With maxLevel 30, a stored level index of 40 becomes 29.
        int levelIndex = Mathf.Min(InputManager.Instance.GetPlayerLevelIndex(), maxLevel-1);
        string[] gameList = gameProgression.GetGameList(out racingGame, out standardGame, levelIndex, true);

        // A list led by a "Boss_" or "Long_" game ends here without loading a scene.
        if (gameList[0].Contains("Boss_"))
        {
            return;
        }
        if (gameList[0].Contains("Long_"))
        {
            return;
        }

        SaveSystem.GameData data = SaveSystem.Instance.GetSaveData();

        // Only the first always-included entry is used.
        if (data.alwaysIncluded != null && data.alwaysIncluded.Count > 0)
        {
            
            // The check ignores case, and a racing entry takes the racing slot instead of a main
            // slot.
            if (data.alwaysIncluded[0].ToLower().Contains("race_"))
            {
                racingGame = data.alwaysIncluded[0];
            }
            else
            {
                // Replace a game with the selected always included game!
                List <string> tempList = new List<string>(gameList);
                if (!tempList.Contains(data.alwaysIncluded[0]))
                {
                    // Random.Range with ints excludes the upper bound, so any index from 0 to
                    // Count - 1 may be overwritten.
                    int gameToReplace = Random.Range(0, tempList.Count);
                    tempList[gameToReplace] = data.alwaysIncluded[0];
                    gameList = tempList.ToArray();
                }
            }
        }

        // Entries are non-deterministic, use every game in the list, run three iterations and keep
        // a fixed 10 second gap between games.
        GameList.GameplayEntries altMainMenu = new GameList.GameplayEntries();
        altMainMenu.deterministic = false;

        altMainMenu.maingameList = new string[gameList.Length];
        for (int i = 0; i < gameList.Length; i++)
        {
            altMainMenu.maingameList[i] = gameList[i];
            Debug.Log("Game: " + gameList[i]);
        }

        altMainMenu.racingList = new string[1];
        altMainMenu.racingList[0] = racingGame;

        altMainMenu.numGames = gameList.Length;
        altMainMenu.numIterations = 3;
        altMainMenu.scoringScale  = 1f;
        altMainMenu.timeBetweenMax = 10;
        altMainMenu.timeBetweenMin = 10;

        
        // These are static fields, so they outlast the scene load below; the return scene is
        // MainMenu, coins are rewarded and progression score is off.
        MainGameSystem.gameplayListData = altMainMenu;
        MainGameSystem.returnGameScene = "MainMenu";
        MainGameSystem.rewardCoins = true;
        MainGameSystem.progressionScore = false;


        

        SceneManager.LoadScene("MainGameMP");
    }
}

/*
 * An in-world arcade cabinet the player walks up to. Initialize picks its sprites and finished
 * marker for the named game, and Update checks the player's distance every frame. Near the cabinet
 * it shows help and blocks jumping; a button press fills static arcade-session settings, adds one
 * to a Steam play stat, starts the HUD closer and loads the target scene once the closer ends,
 * while pushing up opens the game's leaderboard. buttonHeld and two timers keep one press, or a
 * leaderboard closing, from setting off another action.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Steamworks;
public class ArcadePlayInst : MonoBehaviour
{
    public SpriteRenderer arcadeUnit;
    public SpriteAnimation screen;
    public MainMenuArcade arcade;
    public GameObject help;
    public GameObject star;
    public GameObject finished;
    public Transform player;
    private float playDelay = 0f;
    public AudioClip start;
    private string gameName;
    public string returnScene = "MainMenu";
    public ChallengeModes challengeMode;
    public GameObject locked;
    /// <summary>
    /// Starts true so input must first be released before the cabinet reacts.
    /// </summary>
    bool buttonHeld = true;
    private bool jumpDisabled;
    private float leaderboardReenterTimer;
    private float leaderboardShownTimer;
    private PlatformerCharacter platChar;
    bool waitForClosure;
    string sceneName;
    /// <summary>
    /// Must run before Update, which uses platChar. Names match without regard to case, and if
    /// several icons match, the last one's sprites stay. A null gameName skips all sprite and
    /// marker setup.
    /// </summary>
    public void Initialize(string gameName)
    {
        platChar = player.GetComponent<PlatformerCharacter>();
        this.gameName = gameName;
        SaveSystem.GameData save = SaveSystem.Instance.GetSaveData();
        if (gameName != null)
        {
            bool found = false;
            foreach (InputManager.GameIcons icon in InputManager.Instance.gameIcons)
            {
                if (gameName.ToLower() == icon.gameName.ToLower())
                {
                    arcadeUnit.sprite = icon.arcade;
                    screen.spr[0] = icon.arcadeScreen1;
                    screen.spr[1] = icon.arcadeScreen2;
                    found = true;
                }
            }

            if (!found)
                Debug.LogError("NOT FOUND: " + gameName);
            star.SetActive(false);

            if (save.arcadesBeaten != null && save.arcadesBeaten.Contains(gameName))
            {
                if (finished != null)
                {
                    finished.SetActive(true);
                }
            }
        }
    }




    public void Lock()
    {
        locked.SetActive(true);
    }
    public string GetLeaderboardName()
    {
        return "arcade_" + gameName;
    }
    void Update()
    {
        // After a game is started, Update only waits for the closer; clearing sceneName makes
        // LoadScene run just once.
        if (waitForClosure)
        {
            if (HUDManager.instance.IsCloserEnded())
            {
                if (!string.IsNullOrEmpty(sceneName))
                {
                    SceneManager.LoadScene(sceneName);
                    sceneName = "";
                }
            }
            return;
        }

        // A locked cabinet ignores the player entirely.
        if (locked != null && locked.gameObject.activeSelf)
            return;

        leaderboardShownTimer -= Time.deltaTime;
        leaderboardReenterTimer -= Time.deltaTime;

        // The timers are refilled each frame the leaderboard is open, so after it closes the
        // button is ignored for 0.25 s and up for 0.5 s, and buttonHeld forces a release first.
        if (challengeMode.IsLeaderboardShown())
        {
            leaderboardShownTimer = 0.25f;
            leaderboardReenterTimer = 0.5f;
            buttonHeld = true;
        }
        Vector3 diff = player.transform.position - transform.position;
        // The player counts as at the cabinet within 0.66666 units horizontally and 2 units
        // vertically.
        if (Mathf.Abs(diff.x) < 0.66666f && Mathf.Abs(diff.y) < 2)
        {
            help.SetActive(true);
            // Jumping is blocked so the button starts the game instead of making the player jump.
            platChar.DisableJump = true;
            jumpDisabled = true;
            if (!buttonHeld)
            {
                if (InputManager.Instance.GetButton() && leaderboardShownTimer < 0)
                {
                    InputManager.PlaySFX(start, false);

                    // set the gameplay ideal
                    GameList.GameplayEntries gameplayLevels = new GameList.GameplayEntries();
                    gameplayLevels.deterministic = false;
                    gameplayLevels.maingameList = new string[1];
                    gameplayLevels.maingameList[0] = gameName;
                    gameplayLevels.racingList = new string[0];
                    gameplayLevels.numGames = 1;
                    gameplayLevels.numIterations = 3;
                    gameplayLevels.scoringScale = 1;
                    gameplayLevels.timeBetweenMax = 10;
                    gameplayLevels.timeBetweenMin = 10;

                    // Used when no arcadeData entry matches; the index passed on is level - 1, so
                    // 15 becomes 14.
                    int level = 15;

                    string prefabName = null;
                    // A matching entry also sets the static arcadeData; with several matches, the
                    // last one wins.
                    foreach (InputManager.ArcadeData data in InputManager.Instance.arcadeData)
                    {
                        if (gameName.ToLower() == data.gameName.ToLower())
                        {
                            level = data.gameplayLevel;
                            prefabName = data.arcadePrefabName;
                            MainArcadeSystem.arcadeData = data;
                        }
                    }

                    InputManager.Instance.SetGameplayLevelIndex(level - 1);
                    MainArcadeSystem.gameplayListData = gameplayLevels;
                    MainArcadeSystem.returnGameScene = returnScene;
                    MainGameSystem.returnGameScene = returnScene;
                    MainArcadeSystem.rewardCoins = true;
                    MainArcadeSystem.progressionScore = false;

                    ChallengeModes.challengeLeaderboardName = GetLeaderboardName();
                    buttonHeld = true;

                    // Steam errors are swallowed so a failing stat call cannot stop the game from
                    // launching.
                    try
                    {
                        string stat = "arcade_played_" + gameName;
                        int timesPlayed = 0;
                        SteamUserStats.GetStat(stat, out timesPlayed);
                        SteamUserStats.SetStat(stat, timesPlayed + 1);
                        SteamUserStats.StoreStats();
                    }
                    catch (Exception)
                    {

                    }

                    // Only a cabinet with a locked object records that the player stood here and
                    // where.
                    if (locked != null)
                    {
                        ArcadeModeArcade.atArcadePos = true;
                        ArcadeModeArcade.playerPos = player.transform.position;
                    }
                    player.GetComponent<PlatformerCharacter>().enabled = false;

                    HUDManager.instance.StartCloser();

                    // For example "scene:Foo" loads Foo; a null or other prefab name loads
                    // MainArcade. Replace removes every "scene:" in the string.
                    if (prefabName != null && prefabName.StartsWith("scene:"))
                    {
                        string scene = prefabName.Replace("scene:", "");
                        sceneName = scene;
                    }
                    else
                        sceneName = "MainArcade";

                    waitForClosure = true;


                    return;
                }
                else if (InputManager.Instance.GetMovement().y > 0.5f && leaderboardReenterTimer <= 0)
                {
                    challengeMode.Displayleaderboard(GetLeaderboardName(), 0);
                    leaderboardReenterTimer = 1.5f;
                    buttonHeld = true;
                    return;
                }
            }
            else if (Mathf.Abs(InputManager.Instance.GetMovement().y) < 0.2f && !InputManager.Instance.GetButton())
            {
                buttonHeld = false;
                return;
            }

        }
        else
        {
            // Jumping is restored only if this cabinet blocked it, so leaving does not undo
            // another cabinet's block.
            if (jumpDisabled)
            {
                platChar.DisableJump = false;
                jumpDisabled = false;
            }
            help.SetActive(false);
        }

    }
}

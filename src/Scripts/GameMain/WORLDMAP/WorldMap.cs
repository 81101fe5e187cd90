/*
 * Runs a world map screen. Start reads the world's save data and applies any results from a level
 * just left: trophies, high score, coins and boss outcome. It also clones each overlay tilemap
 * twice with swapped sprites and stamps medal tiles on completed levels. Update cycles those
 * overlays, pays pending coins, reveals paths, moves the marker along links and fills the HUD,
 * then calls StartLevel once the closer transition ends. StartLevel hands state to the next scene
 * through static fields on WorldMapManager and MainGameSystem, and Start reads them back on
 * return.
 */
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public class WorldMap : InputListener
{
    /// <summary>
    /// pointPairs lists linked map nodes as consecutive pairs (0-1, 2-3, ...), so its length must
    /// be even. Element 0 is the level's own node, and the marker must be within 0.33 units of it
    /// for the HUD, a button press or StartLevel to pick this level.
    /// </summary>
    [Serializable]
    public class LevelData
    {
        public GameObject[] pointPairs;
        public GameObject mapPathData;
        public string entryName;
        public string displayName;
        public GameList.GameplayEntries gameplayEntries;
    }

    /// <summary>
    /// sprites[0] is the sprite looked up in the overlay tilemaps; sprites[1] and sprites[2]
    /// replace it in the two copies, so each entry needs at least three sprites.
    /// </summary>
    [Serializable]
    public class SpriteAnim
    {
        public Sprite[] sprites;
    }

    public Tilemap[] overMaps;
    public LevelData[] levelData;
    public SpriteAnim[] spriteAnims;

    /// <summary>
    /// Index-aligned with overMaps: instMaps0 holds the original overlays, and instMaps1 and
    /// instMaps2 hold their sprite-swapped copies.
    /// </summary>
    private List<GameObject> instMaps0;
    private List<GameObject> instMaps1;
    private List<GameObject> instMaps2;
    private float mapTimer;
    private int mapIdx;

    public WorldMapManager manager;
    public GameObject playerMap;
    public int worldMapNo;

    public GameObject homeScene;
    public GameObject introScene;

    public GameObject player;
    public GameObject controller;
    public GameObject robot;
    public GameObject door;
    public TextBox textBox;
    public AudioClip doorAudio;
    public AudioClip moveAudio;
    public string robotText;
    public string doorText;
    public string letsGoText;

    public string standaloneGamename;

    private SaveSystem.WorldData wData;

    private GameObject currentPoint;
    private GameObject targetPoint;
    /// <summary>
    /// A move is in progress while targetPoint is set, and pointLerp then runs from 0 to 1 between
    /// currentPoint and targetPoint.
    /// </summary>
    private float pointLerp;

    /// <summary>
    /// Seconds since the scene began, counted only in unpaused frames; ButtonPressed ignores
    /// presses until it reaches 0.5.
    /// </summary>
    private float ignoreButtonPress;

    /// <summary>
    /// Coins for a repeat boss win, paid out in Update once no cutscene is active.
    /// </summary>
    private int pendingCoins;

    /// <summary>
    /// Set when a level node is chosen; it keeps IsPaused true until the HUD closer ends and
    /// StartLevel runs.
    /// </summary>
    private bool closer;

    public GameObject bossIntro;
    public GameObject bossOuttroShort;
    public GameObject bossOuttroLong;
    public GameObject bossFailed;

    public GameObject postGameHole;
    public GameObject postGameHole2;

    private bool cleared;

    private void Awake()
    {
        homeScene.SetActive(false);
        introScene.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        if (SaveSystem.Instance != null)
        {
            wData = SaveSystem.Instance.GetWorldData(worldMapNo);
        }

        if (wData != null && wData.worldCompleted != 0)
        {
            postGameHole.SetActive(true);
            postGameHole2.SetActive(true);
        }

        // Do stuff from previous levels
        if (WorldMapManager.returningFromGame)
        {
            WorldMapManager.returningFromGame = false;

            playerMap.transform.position = WorldMapManager.mapPlayerPosition;

            int numGotTrophies = MainGameSystem.trophyValue;

            if (SaveSystem.Instance != null)
            {
                bool dosave = false;

                // Only improvements are stored: a level saved with 1 trophy and replayed for 3
                // becomes 3, while a replay for 0 leaves it at 1. The save runs once, and only if
                // something changed.
                if (wData.GetComplete(WorldMapManager.levelNo) < numGotTrophies)
                {
                    wData.SetComplete(WorldMapManager.levelNo, numGotTrophies);
                    dosave = true;
                }

                long score = (int)MainGameSystem.score;
                if (wData.GetScore(WorldMapManager.levelNo) < score)
                {
                    wData.SetScore(WorldMapManager.levelNo, score);
                    dosave = true;
                }

                // Coins are granted for every trophy earned on each return, whether or not the
                // stored count improved.
                if (numGotTrophies > 0)
                {
                    SaveSystem.Instance.AddCoins(numGotTrophies);
                    manager.IncrementCoinsShow(numGotTrophies, playerMap.transform);
                    dosave = true;
                }

                if (dosave)
                {
                    SaveSystem.Instance.SaveGame();
                }
            }

            if (BossGameSystem.fromBossSystem)
            {
                BossGameSystem.fromBossSystem = false;
                // Enemy HP is checked before player HP, so a result where both reached zero counts
                // as a win. The first win plays the long outro, marks the world completed and pays
                // 3 coins now. Later wins play the short outro and defer the 3 coins to Update.
                if (BossGameSystem.enemyHP <= 0)
                {
                    if (wData.worldCompleted == 0)
                    {
                        // Long one
                        PlayBossOuttroLong();
                        wData.worldCompleted = 1;
                        SaveSystem.Instance.AddCoins(3);
                        SaveSystem.Instance.SaveGame();
                    }
                    else
                    {
                        // Short one
                        PlayBossOuttroShort();
                        pendingCoins = 3;
                    }
                }
                else if (BossGameSystem.playerHP <= 0)
                {
                    PlayBossFailedOuttro();
                }
            }
        }

        instMaps0 = new List<GameObject>();
        instMaps1 = new List<GameObject>();
        instMaps2 = new List<GameObject>();

        // Each overlay gets two inactive copies whose animated sprites are swapped for frames 1
        // and 2, giving three versions that Update alternates between.
        for (int i = 0; i < overMaps.Length; i++)
        {
            GameObject g1 = GameObject.Instantiate(overMaps[i].gameObject, overMaps[i].transform.parent);
            GameObject g2 = GameObject.Instantiate(overMaps[i].gameObject, overMaps[i].transform.parent);

            Tilemap t1 = g1.GetComponent<Tilemap>();
            Tilemap t2 = g2.GetComponent<Tilemap>();

            for (int a = 0; a < spriteAnims.Length; a++)
            {
                Utils.ReplaceSprites(t1, spriteAnims[a].sprites[0], spriteAnims[a].sprites[1]);
                Utils.ReplaceSprites(t2, spriteAnims[a].sprites[0], spriteAnims[a].sprites[2]);
            }

            t1.RefreshAllTiles();
            t2.RefreshAllTiles();

            instMaps0.Add(overMaps[i].gameObject);
            instMaps1.Add(g1);
            instMaps2.Add(g2);

            g1.SetActive(false);
            g2.SetActive(false);
        }

        // Registered for input here and removed again in OnDestroy.
        InputManager.Instance.listeners.Add(this);

        playerMap.SetActive(true);
        // The intro is shown, and the map marker hidden, when there is no save data or the intro
        // has not been watched.
        if (wData != null)
        {
            if (wData.watchedIntro == 0)
            {
                introScene.SetActive(true);
                playerMap.SetActive(false);
            }
        }
        else
        {
            introScene.SetActive(true);
            playerMap.SetActive(false);
        }

        // Find the current point
        for (int i = 0; i < levelData.Length; i++)
        {
            // currentPoint becomes the level node within 0.33 units of the marker; UpdateMove
            // needs it before any link can be followed.
            if ((levelData[i].pointPairs[0].transform.position - playerMap.transform.position).magnitude < 0.33f)
            {
                currentPoint = levelData[i].pointPairs[0];
            }

            // Completed levels other than the first get a medal tile, and so does the last level
            // once the world is completed. medalNo is the trophy count minus one, so 2 trophies
            // picks medals[1], while the last level always uses medals[2]. The tile goes into the
            // last overlay and both its copies, so it stays visible through the cycle.
            if ((wData.GetComplete(i) > 0 && i > 0) || (i == levelData.Length - 1 && wData.worldCompleted != 0))
            {
                // Place tiles
                int medalNo = wData.GetComplete(i) - 1;

                if (i == levelData.Length - 1) medalNo = 2;

                Tile newTile = (Tile)ScriptableObject.CreateInstance("Tile");
                newTile.sprite = manager.medals[medalNo];
                Vector3Int p = overMaps[overMaps.Length - 1].WorldToCell(levelData[i].pointPairs[0].transform.position);
                instMaps0[instMaps0.Count - 1].GetComponent<Tilemap>().SetTile(p, newTile);
                instMaps1[instMaps1.Count - 1].GetComponent<Tilemap>().SetTile(p, newTile);
                instMaps2[instMaps2.Count - 1].GetComponent<Tilemap>().SetTile(p, newTile);
            }
        }
    }

    /// <summary>
    /// Records the standalone game's score in level slot 0. The first completion also marks the
    /// intro watched and slot 0 complete, which unlocks the home door in ButtonPressed, and shows
    /// letsGoText with the player frozen.
    /// </summary>
    public void FinishStandaloneLevel()
    {
        long score = (int)MainGameSystem.score;
        if (wData.GetScore(0) < score)
        {
            wData.SetScore(0, score);
            SaveSystem.Instance.SaveGame();
        }

        if (wData.GetComplete(0) == 0)
        {
            wData.watchedIntro = 1;
            wData.SetComplete(0, 1);
            SaveSystem.Instance.SaveGame();

            textBox.gameObject.SetActive(true);
            textBox.text = letsGoText;
            textBox.SetText();
            player.GetComponent<DungeonPlayer>().enabled = false;
        }
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    private bool playerNear(GameObject obj)
    {
        return (obj.transform.position - player.transform.position).magnitude < 1.5f;
    }

    private bool IsPaused()
    {
        // True while any boss cutscene is active or the closer runs. Update then skips coins, path
        // reveals and movement, and ButtonPressed ignores input.
        if (bossIntro.activeSelf || bossOuttroLong.activeSelf ||
            bossOuttroShort.activeSelf || bossFailed.activeSelf || closer)
        {
            return true;
        }

        return false;
    }

    // Update is called once per frame
    void Update()
    {
        // Returning while the time scale is zero freezes the overlay timer, the button delay and
        // all map logic during the pause menu.
        if (Time.timeScale == 0)
        {
            return;
        }

        // Deal with over maps
        mapTimer -= Time.deltaTime;
        ignoreButtonPress += Time.deltaTime;

        // Every 0.5 seconds mapIdx steps 0, 1, 2, 3 and wraps, so the visible overlay goes
        // original, copy 1, copy 2, copy 1 and repeats every 2 seconds.
        if (mapTimer < 0)
        {
            // Switch over maps
            for (int i = 0; i < overMaps.Length; i++)
            {
                instMaps0[i].SetActive(mapIdx == 0);
                instMaps1[i].SetActive(mapIdx == 1 || mapIdx == 3);
                instMaps2[i].SetActive(mapIdx == 2);
            }

            mapIdx = (mapIdx + 1) % 4;
            mapTimer = 0.5f;
        }

        if (homeScene.activeSelf == false && IsPaused() == false)
        {
            // Dish out pending coins
            if (pendingCoins > 0)
            {
                SaveSystem.Instance.AddCoins(pendingCoins);
                manager.IncrementCoinsShow(pendingCoins, playerMap.transform);
                SaveSystem.Instance.SaveGame();
                pendingCoins = 0;
            }

            for (int i = 0; i < levelData.Length; i++)
            {
                // Handle path activation
                if (wData.GetComplete(i) > 0 && levelData[i].mapPathData != null)
                {
                    // A completed level's path object is revealed on the first unpaused frame and
                    // left alone afterwards.
                    if (levelData[i].mapPathData.activeSelf == false)
                    {
                        levelData[i].mapPathData.SetActive(true);
                    }
                }
            }

            UpdateMove();
        }

        bool nearAny = false;
        for (int i = 0; i < levelData.Length; i++)
        {
            // Near this one
            if ((levelData[i].pointPairs[0].transform.position - playerMap.transform.position).magnitude < 0.33f)
            {
                nearAny = true;
                // For worldMapNo 1 and level index 2 the label starts with 2-3, then the display
                // name; the last level shows no high score.
                manager.hudManager.SetLevelNameString((worldMapNo + 1).ToString() + "-" + (i + 1).ToString() + " " + levelData[i].displayName);

                if (i == levelData.Length - 1)
                {
                    manager.hudManager.SetHiScoreString("");
                }
                else
                {
                    manager.hudManager.SetHiScoreString("HI " + wData.GetScore(i).ToString());
                }
            }
        }

        if (nearAny == false)
        {
            manager.hudManager.SetLevelNameString("");
            manager.hudManager.SetHiScoreString("");
        }

        // Closer animation ended
        if (closer && manager.hudManager.IsCloserEnded())
        {
            StartLevel();
        }
    }

    /// <summary>
    /// During a move pointLerp grows by 2 per second, so each hop takes 0.5 seconds. The marker
    /// sits 0.25 units above the node, inside the 0.33 radius the node checks use. When idle, stick
    /// input above 0.5 is matched only against links of completed levels. A direction within about
    /// 26 degrees of a link (dot above 0.9) moves forward from its first node, and one opposite it
    /// (dot below -0.9) moves back from its second node.
    /// </summary>
    private void UpdateMove()
    {
        if (targetPoint != null)
        {
            pointLerp += Time.deltaTime * 2.0f;

            playerMap.transform.position = Vector3.Lerp(currentPoint.transform.position, targetPoint.transform.position, pointLerp) + new Vector3(0, 0.25f, 0);

            if (pointLerp >= 1.0f)
            {
                currentPoint = targetPoint;
                targetPoint = null;

                InputManager.PlaySFX(moveAudio);
            }
        }
        else
        {
            Vector2 movement = InputManager.Instance.movement;
            if (movement.magnitude > 0.5f)
            {
                for (int i = 0; i < levelData.Length; i++)
                {
                    // Pairs
                    if (levelData[i].pointPairs.Length > 1 && wData.GetComplete(i) > 0)
                    {
                        for (int j = 0; j < levelData[i].pointPairs.Length; j += 2)
                        {
                            if (levelData[i].pointPairs[j] == currentPoint)
                            {
                                if (Vector3.Dot(movement.normalized, (levelData[i].pointPairs[j + 1].transform.position - levelData[i].pointPairs[j].transform.position).normalized) > 0.9f)
                                {
                                    targetPoint = levelData[i].pointPairs[j + 1];
                                    pointLerp = 0.0f;
                                }
                            }

                            if (levelData[i].pointPairs[j + 1] == currentPoint)
                            {
                                if (Vector3.Dot(movement.normalized, (levelData[i].pointPairs[j + 1].transform.position - levelData[i].pointPairs[j].transform.position).normalized) < -0.9f)
                                {
                                    targetPoint = levelData[i].pointPairs[j];
                                    pointLerp = 0.0f;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public override void ButtonPressed()
    {
        base.ButtonPressed();

        // Presses in the first half second are dropped, as are presses during cutscenes, the
        // closer and the pause menu.
        if (ignoreButtonPress < 0.5f)
        {
            return;
        }

        if (IsPaused() || Time.timeScale == 0)
        {
            // Ignore button during animations and the pause menu
            return;
        }

        // In the home scene one press can do several things. It can open the robot or door text or
        // close a finished text box. With no text open and the player near the controller, it
        // switches to the standalone game.
        if (homeScene.activeSelf)
        {
            // Events with robot
            if (playerNear(robot) && textBox.gameObject.activeSelf == false)
            {
                textBox.gameObject.SetActive(true);
                textBox.text = robotText;
                textBox.SetText();
                player.GetComponent<DungeonPlayer>().enabled = false;
            }

            // Events with door
            if (playerNear(door) && textBox.gameObject.activeSelf == false)
            {
                // The door leads to the map only after level slot 0 is complete, which
                // FinishStandaloneLevel sets.
                if (wData.GetComplete(0) != 0)
                {
                    homeScene.SetActive(false);
                    InputManager.PlaySFX(doorAudio, true);

                    playerMap.SetActive(true);
                }
                else
                {
                    textBox.gameObject.SetActive(true);
                    textBox.text = doorText;
                    textBox.SetText();
                    player.GetComponent<DungeonPlayer>().enabled = false;
                }
            }

            if (textBox.gameObject.activeSelf && textBox.IsTextDone())
            {
                textBox.gameObject.SetActive(false);
                player.GetComponent<DungeonPlayer>().enabled = true;
            }
            else
            {
                if (textBox.gameObject.activeSelf == false && playerNear(controller))
                {
                    manager.SwitchToStandaloneGame(standaloneGamename);
                }
            }
        }
        else
        {
            // Switch to regular gameplay
            for (int i = 0; i < levelData.Length; i++)
            {
                // Near this one
                if ((levelData[i].pointPairs[0].transform.position - playerMap.transform.position).magnitude < 0.33f)
                {
                    // Starting the closer sets closer, which pauses the map until Update sees the
                    // HUD animation end and calls StartLevel.
                    manager.hudManager.StartCloser();
                    closer = true;
                }
            }
        }
    }

    private void StartLevel()
    {
        for (int i = 0; i < levelData.Length; i++)
        {
            // Near this one
            if ((levelData[i].pointPairs[0].transform.position - playerMap.transform.position).magnitude < 0.33f)
            {
                // The node named home opens the home scene instead of loading a level.
                if (levelData[i].entryName == "home")
                {
                    homeScene.SetActive(true);
                    manager.hudManager.ClearCloser();
                    closer = false;
                }
                else
                {
                    // Boss entries are matched by a case-insensitive boss in the name. The return
                    // state is stored before any load so Start can restore the marker and apply
                    // the boss result. The first visit to an uncompleted world plays the intro and
                    // saves that it was watched instead of loading.
                    if (levelData[i].entryName.ToLower().Contains("boss"))
                    {
                        WorldMapManager.levelNo = i;
                        MainGameSystem.returnGameScene = "WorldMap";

                        WorldMapManager.returningFromGame = true;
                        WorldMapManager.mapPlayerPosition = playerMap.transform.position;

                        Debug.Log(wData.watchedBossIntro + " " + wData.worldCompleted);

                        if (wData.watchedBossIntro == 0 && wData.worldCompleted == 0)
                        {
                            manager.hudManager.ClearCloser();
                            closer = false;
                            PlayBossIntro();

                            wData.watchedBossIntro = 1;
                            SaveSystem.Instance.SaveGame();
                        }
                        else
                        {
                            SceneManager.LoadScene(levelData[i].entryName);
                        }
                    }
                    else
                    {
                        // Load game
                        MainGameSystem.gameplayListData = levelData[i].gameplayEntries;
                        WorldMapManager.levelNo = i;
                        MainGameSystem.returnGameScene = "WorldMap";

                        // SceneManager.LoadScene switches scenes only at the end of the frame, so
                        // the return flags set after it are still in place when the map's Start
                        // runs again.
                        SceneManager.LoadScene("MainGame");

                        WorldMapManager.returningFromGame = true;
                        WorldMapManager.mapPlayerPosition = playerMap.transform.position;
                    }
                }
            }
        }
    }

    private void PlayBossIntro()
    {
        bossIntro.SetActive(true);
    }

    private void PlayBossOuttroShort()
    {
        bossOuttroShort.SetActive(true);
    }

    private void PlayBossOuttroLong()
    {
        bossOuttroLong.SetActive(true);
    }

    private void PlayBossFailedOuttro()
    {
        bossFailed.SetActive(true);
    }
}

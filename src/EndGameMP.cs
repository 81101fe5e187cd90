/*
 * Runs the two-player results screen. Start makes sure the screen-to-player mapping and both
 * players' per-game score dictionaries exist, gives both dictionaries the same game keys, and
 * records the score cells marked in the tilemap. Update ends the static after about a second and,
 * from half a second later, reveals one game row every 0.5 seconds with running totals coloured by
 * who leads. After the last row it plays music once, shows the winner or tie sprites, adds totals,
 * coins and win counts to the save data and saves, then blinks the result until both players press
 * their buttons and the return scene loads.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndGameMP : MonoBehaviour
{
    public AudioSource music;
    public AudioSource scoreTick;
    public AudioSource staticAudio;
    public Color color1;
    public Color color2;
    public UnityEngine.Tilemaps.Tilemap tileMap;
    public GameObject staticScreen;
    private float timer;
    /// <summary>
    /// Seconds until the next blink of the tilemap and the win or tie labels; blinking starts only
    /// after the music has begun.
    /// </summary>
    private float timer2;
    private bool toggle;
    private bool holdCheck;
    private bool musicPlayed;

    /// <summary>
    /// Starts at 0, so the first row is revealed right away, and then gains 0.5 seconds after each
    /// reveal.
    /// </summary>
    private float scoreTimer;
    /// <summary>
    /// Index of the next game row to reveal; reaching the per-game dictionary's count triggers the
    /// final results.
    /// </summary>
    private int scoreIdx;
    private float scoreCounter;

    public UnityEngine.Tilemaps.Tilemap scoreTileMap;
    public Sprite scoreTileMapPos;
    public Sprite scoreTileMapBlank;

    public GameObject leftPlayer;
    public GameObject rightPlayer;
    public GameObject playerGoldA;
    public GameObject playerGoldB;
    public GameObject playerRejected;
    public GameObject winLeft;
    public GameObject winRight;
    public GameObject tie;
    public GameObject buttonLeft;
    public GameObject buttonRight;
    public SpriteRenderer gameIcon;
    public GameProgression gameProgression;
    public Vector3 iconOfs;

    /// <summary>
    /// Running totals as of the last revealed row; after all rows they decide the winner.
    /// </summary>
    private int totalLeft;
    private int totalRight;

    /// <summary>
    /// Tilemap cells that held the marker sprite; entries 2k and 2k+1 are row k's left and right
    /// cells, and the last two hold the totals.
    /// </summary>
    List<Utils.SpriteLocations> locations;

    void Start()
    {
        // With no mapping, the left screen maps to player 2 and the right to player 0, and each
        // player gets four games with a score of 5.
        if (InputManager.Instance.screenToPlayerNoMP == null)
        {
            InputManager.Instance.screenToPlayerNoMP = new List<int>();
            InputManager.Instance.screenToPlayerNoMP.Add(2);
            InputManager.Instance.screenToPlayerNoMP.Add(0);

            InputManager.Instance.lastScoreTrackerMP = new Dictionary<int, Dictionary<string, int>>();

            InputManager.Instance.lastScoreTrackerMP.Add(0, new Dictionary<string, int>());
            InputManager.Instance.lastScoreTrackerMP.Add(2, new Dictionary<string, int>());

            InputManager.Instance.lastScoreTrackerMP[0] = new Dictionary<string, int>();
            InputManager.Instance.lastScoreTrackerMP[2] = new Dictionary<string, int>();

            InputManager.Instance.lastScoreTrackerMP[0].Add("Race_Bike", 5);
            InputManager.Instance.lastScoreTrackerMP[0].Add("Platformer_Easy", 5);
            InputManager.Instance.lastScoreTrackerMP[0].Add("PuzzleThreeInARow", 5);
            InputManager.Instance.lastScoreTrackerMP[0].Add("HShooter_Easy", 5);

            InputManager.Instance.lastScoreTrackerMP[2].Add("Race_Bike", 5);
            InputManager.Instance.lastScoreTrackerMP[2].Add("Platformer_Easy", 5);
            InputManager.Instance.lastScoreTrackerMP[2].Add("PuzzleThreeInARow", 5);
            InputManager.Instance.lastScoreTrackerMP[2].Add("HShooter_Easy", 5);

        }


        // The left and right screen slots hold player numbers, which are used as keys into
        // lastScoreTrackerMP and as GetButton arguments.
        int left = InputManager.Instance.screenToPlayerNoMP[0];
        int right = InputManager.Instance.screenToPlayerNoMP[1];
        
        if (InputManager.Instance.lastScoreTrackerMP == null)
        {
            InputManager.Instance.lastScoreTrackerMP = new Dictionary<int, Dictionary<string, int>>();
        }

        if (!InputManager.Instance.lastScoreTrackerMP.ContainsKey(left))
        {
            InputManager.Instance.lastScoreTrackerMP.Add(left, new Dictionary<string, int>());
        }

        if (!InputManager.Instance.lastScoreTrackerMP.ContainsKey(right))
        {
            InputManager.Instance.lastScoreTrackerMP.Add(right, new Dictionary<string, int>());
        }

        // Copies any missing game key into the other player's dictionary with a score of 0, so the
        // lookup by the left player's keys in Update always finds an entry.
        foreach (var value in InputManager.Instance.lastScoreTrackerMP[left])
        {
            if (!InputManager.Instance.lastScoreTrackerMP[right].ContainsKey(value.Key))
            {
                InputManager.Instance.lastScoreTrackerMP[right].Add(value.Key, 0);
            }
        }

        foreach (var value in InputManager.Instance.lastScoreTrackerMP[right])
        {
            if (!InputManager.Instance.lastScoreTrackerMP[left].ContainsKey(value.Key))
            {
                InputManager.Instance.lastScoreTrackerMP[left].Add(value.Key, 0);
            }
        }

        Time.timeScale = 1;
        timer = 5f;
        timer2 = 0.5f;
        staticScreen.SetActive(true);

        // Records where the marker sprites sit and then blanks them, so score text is drawn into
        // cells that start out empty.
        locations = Utils.FindSprites(scoreTileMap, scoreTileMapPos);
        Utils.ReplaceSprites(scoreTileMap, scoreTileMapPos, scoreTileMapBlank);

        for (int i = 0; i < locations.Count; i++)
        {
            Debug.Log(locations[i].x.ToString() + " " + locations[i].y.ToString());
        }
    }

    /// <summary>
    /// Picks the colour for myscore: the first colour when it trails, the second when it leads, and
    /// white on a tie.
    /// </summary>
    private Color GetColor(int myscore, int otherscore)
    {
        if (myscore<otherscore)
        {
            return new Color32(219, 65, 97, 255);
        }
        else if (myscore>otherscore)
        {
            return new Color32(154, 235, 0, 255);
        }

        return Color.white;
    }

    void Update()
    {
        // Clamped like in EndGame so a long frame cannot cut the static phase short; scoreTimer
        // below uses the unclamped delta.
        float d = Mathf.Min(0.1f, Time.deltaTime);
        timer-= d;
        if (timer<4)
        {
            staticScreen.SetActive(false);
            if (!musicPlayed)
            {
                staticAudio.Stop();
            }
        }

        if (timer<4 && !InputManager.Instance.buttonHeld)
        {
            holdCheck = true;
        }

        // Rows start appearing half a second after the static ends.
        if(timer<3.5f)
        {
            scoreTimer-= Time.deltaTime;
            if (scoreTimer<0)
            {
                int left= InputManager.Instance.screenToPlayerNoMP[0];
                int right= InputManager.Instance.screenToPlayerNoMP[1];

                // Once every row has been shown, the final results run once, guarded by
                // musicPlayed.
                if (scoreIdx>= InputManager.Instance.lastScoreTrackerMP[left].Count)
                {
                    if (!musicPlayed)
                    {
                        music.Play();
                        musicPlayed = true;
                        buttonLeft.SetActive(true);
                        buttonRight.SetActive(true);
                        leftPlayer.SetActive(false);
                        rightPlayer.SetActive(false);

                        SaveSystem.GameData save = SaveSystem.Instance.GetSaveData();
                        // Adds both players' totals to the saved total score.
                        save.totalScore += totalLeft+totalRight;

                        // Any exception from the Steam stats calls is caught and ignored, so coin
                        // rewards and the save below still happen.
                        try
                        {
                            SteamUserStats.SetStat("total_score", SaveSystem.Instance.GetTotalTotalScore());
                            SteamUserStats.StoreStats();
                        }
                        catch (System.Exception)
                        {
                        }

                        var arcade = save.arcadeCoins;
                        // Two-player games always award 5 coins, capped at 99; extraCoins holds
                        // the amount really added.
                        save.arcadeCoins = Mathf.Min(save.arcadeCoins + 5, 99);
                        MainGameSystem.extraCoins = save.arcadeCoins - arcade;
                        MainGameSystem.rewardCoins = true;

                        // The winner's position gets the gold sprite and the loser's the rejected
                        // sprite; a tie puts gold sprites on both sides and raises the tie count.
                        if (totalLeft> totalRight)
                        {
                            playerRejected.transform.position = rightPlayer.transform.position;
                            playerGoldA.transform.position = leftPlayer.transform.position;
                            playerRejected.SetActive(true);
                            playerGoldA.SetActive(true);
                            save.mpLeftSideWon++;
                        }
                        else if (totalLeft < totalRight)
                        {
                            playerRejected.transform.position = leftPlayer.transform.position;
                            playerGoldA.transform.position = rightPlayer.transform.position;
                            playerRejected.SetActive(true);
                            playerGoldA.SetActive(true);
                            save.mpRightSideWon++;
                        }
                        else
                        {
                            playerGoldB.transform.position = leftPlayer.transform.position;
                            playerGoldA.transform.position = rightPlayer.transform.position;
                            playerGoldB.SetActive(true);
                            playerGoldA.SetActive(true);
                            save.mpNumTies++;
                        }

                        SaveSystem.Instance.SaveGame();
                    }
                }
                else
                {
                    scoreTick.Play();

                    int totalLeftTmp=0;
                    int totalRightTmp = 0;

                    int scoreA = 0;
                    int scoreB = 0;
                    int curIdx = 0;
                    string gameA = "";
                    string gameB = "";

                    // Adds up the left player's scores for rows 0 through scoreIdx and takes row
                    // scoreIdx on its own; with scores 5, 3 and 7 and scoreIdx 1, the total is 8
                    // and scoreA is 3.
                    foreach (var values in InputManager.Instance.lastScoreTrackerMP[left])
                    {
                        if (curIdx <= scoreIdx)
                        {
                            totalLeftTmp += values.Value;
                        }
                        if (curIdx == scoreIdx)
                        {
                            scoreA += values.Value;
                            gameA = values.Key;
                        }
                        curIdx++;
                    }

                    curIdx = 0;
                    // Walks the left player's dictionary again and looks up the same key in the
                    // right player's dictionary, so both sides of a row always refer to the same
                    // game.
                    foreach (var values in InputManager.Instance.lastScoreTrackerMP[left])
                    {
                        int rightValue = InputManager.Instance.lastScoreTrackerMP[right][values.Key];
                        if (curIdx <= scoreIdx)
                        {
                            totalRightTmp += rightValue;
                        }
                        if (curIdx == scoreIdx)
                        {
                            scoreB += rightValue;
                            gameB = values.Key;
                        }
                        curIdx++;
                    }

                    // Only the first six rows get their own cells and icons; the totals further
                    // down are updated for every row.
                    if (scoreIdx<6)
                    {
                        Utils.OutputString(scoreTileMap, locations[scoreIdx * 2].x, locations[scoreIdx * 2].y, scoreA.ToString(), 8, GetColor(scoreA, scoreB));
                        Utils.OutputString(scoreTileMap, locations[scoreIdx * 2+1].x, locations[scoreIdx * 2+1].y, scoreB.ToString(), 8, GetColor(scoreB, scoreA));

                        // An icon is placed only when GetIcon returns a sprite; each one is a copy
                        // of gameIcon set at the cell's world position plus iconOfs.
                        var progressionIconLeft=gameProgression.GetIcon(gameA);
                        var progressionIconRight = gameProgression.GetIcon(gameB);

                        if (progressionIconLeft != null)
                        {
                            var i = Instantiate<SpriteRenderer>(gameIcon);
                            i.gameObject.SetActive(true);
                            i.sprite = progressionIconLeft;
                            i.transform.position = scoreTileMap.CellToWorld(new Vector3Int(locations[scoreIdx * 2].x, locations[scoreIdx * 2].y, 0)) + iconOfs;
                        }

                        if (progressionIconRight != null)
                        {
                            var i = Instantiate<SpriteRenderer>(gameIcon);
                            i.gameObject.SetActive(true);
                            i.sprite = progressionIconRight;
                            i.transform.position = scoreTileMap.CellToWorld(new Vector3Int(locations[scoreIdx * 2 + 1].x, locations[scoreIdx * 2 + 1].y, 0)) + iconOfs;
                        }
                    }

                    // The last two marker cells show the running totals, with each side coloured
                    // against the other.
                    Utils.OutputString(scoreTileMap, locations[locations.Count - 2].x, locations[locations.Count - 2].y, totalLeftTmp.ToString(), 8, GetColor(totalLeftTmp,totalRightTmp));
                    Utils.OutputString(scoreTileMap, locations[locations.Count - 1].x, locations[locations.Count - 1].y, totalRightTmp.ToString(), 8, GetColor(totalRightTmp, totalLeftTmp));
                    totalLeft = totalLeftTmp;
                    totalRight = totalRightTmp;
                }
                scoreIdx++;
                // Adding 0.5 rather than resetting keeps any overshoot, so rows stay about half a
                // second apart.
                scoreTimer += 0.5f;
            }
        }

        timer2 -= d;
        if (timer2<0 && musicPlayed)
        {
            tileMap.color = toggle? color1:color2;
            toggle = !toggle;
            timer2 = .5f;

            // The winner or tie label is shown only when toggle is false, so it blinks in step
            // with the tilemap colour.
            winLeft.SetActive(totalLeft > totalRight && !toggle);
            winRight.SetActive(totalLeft < totalRight && !toggle);
            tie.SetActive(totalLeft==totalRight && !toggle);
        }

        if (musicPlayed)
        {
            // Each side clears its own prompt by pressing the button of the player mapped to that
            // screen slot.
            if (buttonLeft.activeSelf && InputManager.Instance.GetButton(InputManager.Instance.screenToPlayerNoMP[0]))
            {
                buttonLeft.SetActive(false);
            }
            if (buttonRight.activeSelf && InputManager.Instance.GetButton(InputManager.Instance.screenToPlayerNoMP[1]))
            {
                buttonRight.SetActive(false);
            }

            // The return scene loads only after both prompts have been cleared.
            if (!buttonRight.activeSelf && !buttonLeft.activeSelf)
            {
                SceneManager.LoadScene(MainGameSystem.returnGameScene);
            }
        }
    }
}

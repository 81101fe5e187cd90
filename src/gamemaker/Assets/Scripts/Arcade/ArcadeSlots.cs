/*
 * Runs a three-reel slot machine as a state machine: a button press inserts a coin, a short delay
 * starts the crank animation, and once it finishes the reels spin until three more presses stop
 * them left to right. The last press scores the reels and shows the result for one second, after
 * which the tickets are added through InputManager and the machine waits for a coin again. Update
 * advances timers and reel symbols each frame and ends by drawing each reel's sprite, while
 * ButtonPressed handles the presses; pushing down while idle hands control back to the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using Steamworks;

public class ArcadeSlots : InputListener
{
    public enum State
    {
        WaitForCoin,
        InsertCoin,
        Cranking,
        WaitingForPress,
        Results
    }

    [System.Serializable]
    public class Slot
    {
        /// <summary>
        /// Symbol index from 0 to 4, used for slotSprites and the score tables.
        /// </summary>
        public int slotVal;
        /// <summary>
        /// Fraction of a symbol step left; falls by speed per second and wraps by adding 1.
        /// </summary>
        public float timer;
        public float speed;
    }

    public GameObjectAnimation slotAnim;
    public SpriteRenderer[] slotRen;
    public Sprite[] slotSprites;

    public GameObject instructions;
    public GameObject flash;

    public PlatformerCharacter player;
    public Tilemap winTilemap;

    public int[] scores1;
    public int[] scores2;
    public int[] scores3;

    public AudioClip coin;
    public AudioClip crank;
    public AudioClip select;
    public AudioClip win;
    public AudioClip winfast;
    public AudioClip invalid;

    public AudioSource spinning;

    State state;
    Slot[] slots = new Slot[3];
    float timer;
    /// <summary>
    /// Count of reels already stopped; reels at or after this index keep spinning.
    /// </summary>
    int idx;

    bool toSave;
    int numTickets;
    List<Utils.SpriteLocations> cursorPos;
    public Sprite cursor;

    // Start is called before the first frame update
    void Start()
    {
        // The first cursor sprite found marks where the won amount is written.
        cursorPos = Utils.FindSprites(winTilemap, cursor);

        state = State.WaitForCoin;
        for (int i = 0; i < 3; i++)
        {
            slots[i] = new Slot();
            slots[i].slotVal = Random.Range(0, 5);
            // Reels spin at 5, 10 and 15 symbols per second, left to right.
            slots[i].speed = 5 + i * 5;
        }

        InputManager.Instance.listeners.Add(this);
        instructions.SetActive(true);
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    private void OnDisable()
    {
        // Clearing the flag means a later disable does not save again.
        if (toSave)
        {
            SaveSystem.Instance.SaveGame();
            toSave = false;
        }
    }

    override public void ButtonPressed()
    {
        // Both checks run in turn, but this one moves to InsertCoin, not WaitingForPress, so one
        // press never does both.
        if (state == State.WaitForCoin)
        {
            state = State.InsertCoin;
            InputManager.PlaySFX(coin, true);
            instructions.SetActive(false);
            timer = 0;
        }
        if (state == State.WaitingForPress)
        {
            // The first two presses stop reels 0 and 1; the third scores while reel 2 still spins,
            // and that reel stops because the state leaves WaitingForPress.
            if (idx < 2)
            {
                idx++;
                InputManager.PlaySFX(select, true);
            } else
            {
                int finalScore = 0;
                int[] counts = new int[5];
                bool matched = false;
                for (int i = 0; i < 3; i++)
                {
                    counts[slots[i].slotVal]++;
                }
                // Each symbol pays by how many reels show it: reels 2, 2, 4 score scores2[2] +
                // scores1[4] and count as a match, while three different symbols add three scores1
                // entries with no match. Each table needs five entries.
                for (int i = 0; i < 5; i++)
                {
                    if (counts[i] == 1)
                    {
                        finalScore += scores1[i];
                    }
                    if (counts[i] == 2)
                    {
                        finalScore += scores2[i];
                        matched = true;
                    }
                    if (counts[i] == 3)
                    {
                        finalScore += scores3[i];
                        matched = true;
                    }
                }
                state = State.Results;
                timer = 0;
                Utils.OutputString(winTilemap, cursorPos[0].x, cursorPos[0].y, finalScore.ToString(), 10, Color.white);
                numTickets = finalScore;
                // The tilemap holding the amount is only shown for a nonzero win.
                if (finalScore > 0)
                {
                    winTilemap.gameObject.SetActive(true);
                }
                spinning.Stop();
                if (matched)
                {
                    // A faster win jingle plays when the game runs sped up.
                    if (Time.timeScale > 1.2f)
                    {
                        InputManager.PlaySFX(winfast, true);
                    }
                    else
                    {
                        InputManager.PlaySFX(win, true);
                    }
                }
                else
                {
                    InputManager.PlaySFX(select, true);
                }
            }
        }
    }

    void Update()
    {
        Vector2 move = InputManager.Instance.movement;

        // Scaled time counted in every state; each state change that relies on it resets it to 0.
        timer += Time.deltaTime;

        switch (state)
        {
            case State.WaitForCoin:
                // Pushing down while idle leaves the machine; returning here skips the sprite
                // refresh below.
                if (move.y < -0.5f)
                {
                    gameObject.SetActive(false);
                    player.gameObject.SetActive(true);
                    return;
                }
                break;
            case State.InsertCoin:
                if (timer > 0.25f)
                {
                    InputManager.PlaySFX(crank, true);
                    slotAnim.Restart();
                    state = State.Cranking;
                }
                break;
            case State.Cranking:
                if (slotAnim.IsFinished())
                {
                    state = State.WaitingForPress;
                    idx = 0;
                    spinning.Play();
                }
                break;
            case State.WaitingForPress:

                for (int i = 0; i < 3; i++)
                {
                    if (i >= idx)
                    {
                        // At 60 fps a speed-15 reel loses 0.25 per frame and moves one symbol
                        // every four frames; it never moves more than one symbol in a frame.
                        slots[i].timer -= Time.deltaTime * slots[i].speed;
                        if (slots[i].timer < 0)
                        {
                            slots[i].timer += 1;
                            slots[i].slotVal = ((slots[i].slotVal + 1) % 5);
                        }
                    }
                }

                break;
            case State.Results:

                flash.SetActive(Utils.AlternateWithinTimer(timer, 0.25f));

                // Tickets are paid once after a second of flashing, then the display resets for
                // the next coin.
                if (timer >= 1f)
                {
                    if (numTickets > 0)
                    {
                        InputManager.Instance.AddScore(gameObject, numTickets, false, false);
                        numTickets = 0;
                    }
                    instructions.SetActive(true);
                    state = State.WaitForCoin;
                    flash.SetActive(false);
                    winTilemap.gameObject.SetActive(false); 
                }

                break;
            default:
                break;

        }

        // Redrawn every frame so the sprites follow slotVal, including the random start values.
        for (int i = 0; i < 3; i++)
        {
            slotRen[i].sprite = slotSprites[slots[i].slotVal];
        }
    }
}

/*
 * Runs the opening of a race round: a short delay, a four-light countdown, then bonuses for how
 * quickly the player accelerates after the start. UpdateGenericRacingStart advances the State
 * machine one frame per call, with the frame time capped at 0.1 s. During the countdown it pauses
 * the arcade and stops the arcade timer, and it restores both on the start signal. ButtonPressed
 * reaches this object through InputManager's listener list between Awake and OnDestroy. The
 * iteration and final-lap flags decide whether a second bonus is paid and whether play may move
 * on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public class Racing : InputListener
{
    /// <summary>
    /// Only Delay, GetReady and Racing are handled in UpdateGenericRacingStart;
    /// ForcedProceedToNextGame waits for Done.
    /// </summary>
    public enum State
    {
        Delay,
        GetReady,
        Racing,
        Finish,
        Done
    }

    [System.Serializable]
    public class MiddlePaths
    {
        public Tilemap middleTilemap;
        public GameObject[,] middlePath;
    }

	public GameObject player;
    public SpriteRenderer signal;
    public Sprite[] signalSprites;

    //objects
    List<GameObject> objects = new List<GameObject>();

    public RacingGame racingGame;

    public Tilemap mainTilemap;
    public Tilemap endTilemap;

    public Camera bikeCamera;

    public GameObject cheerStands;

    public AudioClip signal1;
    public AudioClip signal2;
    public AudioClip cheer;

    public GameObject collectable1;
    public GameObject collectable2;

    public GameObject trophyHUD;

    public AudioSource music;

	int curPos = 1;
	int targetPos = 1;

	public SpriteRenderer playerRen;
    public Sprite[] turnSprites;

    float vel;
    float[] yPositions;

    public MiddlePaths[] middlePaths;

    protected State state;

    protected float m;
    protected float timer2;
    protected float timerHUD;
    protected float endTimer;

    protected int idx;
    protected bool started;

    protected int iterationNo;
    protected bool isFinalLap;

	protected bool scoreAwarded;
    protected bool scoreAwarded2;

    protected bool cheerPlayed;

    private void Awake()
    {
        idx = 0;
        m = 0.0f;

        InputManager.Instance.listeners.Add(this);
    }

    public GeneralArcade generalArcade;

	private void OnDestroy()
	{
        InputManager.Instance.listeners.Remove(this);
	}

    void AwardScore(int score)
    {
        InputManager.Instance.AddScore(player, score, true, false);
    }

    float moveLerp;

    protected float speedBoostVal;

    public void UpdateGenericRacingStart()
    {
        // The cap stops one long frame from skipping a whole phase; the HUD slide below uses the
        // raw frame time.
        float dt = Mathf.Min(0.1f, Time.deltaTime);

        if (state == State.Delay)
        {
            MainArcadeSystem.pauseArcade = true;

            if (MainGameSystem.Instance != null && MainGameSystem.Instance.isMultiplayer == true)
                trophyHUD.SetActive(false);

            m += dt;
            if (m >= 0.25f)
            {
                m = 0.0f;

                state = State.GetReady;
            }
        }
        else if (state == State.GetReady)
        {
            if (generalArcade != null)
            {
                // Turns the arcade timer off for the countdown only if it was counting; it is
                // turned back on when the race starts.
                if (generalArcade.arcadeBase.GetState() == ArcadeBase.FullArcadeState.GamePlayingTimerCountWithCounter)
                {
                    generalArcade.arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);
                }
            }

            MainArcadeSystem.pauseArcade = true;

            m += dt;
            // While the last light is lit, the trophy HUD slides right 0.25 * 4/3 (about 0.333)
            // every 0.025 s, about 13.3 units per second, at most one step per frame.
            if (idx == 3)
            {
                timerHUD -= Time.deltaTime;
                if (timerHUD < 0)
                {
                    trophyHUD.transform.position += new Vector3(0.25f * 4.0f / 3.0f, 0.0f, 0.0f);
                    timerHUD += 0.025f;
                }
            }

            // Every 0.75 s the next signal sprite is shown. Sprites 0 to 2 play signal1; sprite 3
            // brings idx to 4, which plays signal2 and starts the race about 3 s after GetReady
            // began.
            if (m >= 0.75f)
            {
                m = 0.0f;

                signal.sprite = signalSprites[idx];

                idx++;
                if (idx >= 4)
                {
                    trophyHUD.SetActive(false);

                    state = State.Racing;

                    InputManager.PlaySFX(signal2);

                    MainArcadeSystem.pauseArcade = false;

                    if (generalArcade != null)
                    {
                        generalArcade.arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingTimerCountWithCounter);
                    }
                }
                else
                {
                    InputManager.PlaySFX(signal1);
                }
            }

        }
        else if (state == State.Racing)
        {
            // m was reset to 0 when the race began, so here it measures the time since the start
            // signal.
            m += dt;
			
			speedBoostVal -= dt;
			// A button held from before the start counts only after 0.25 s. A press after the
			// start sets started and counts at once. When iterationNo is above 1, acceleration is
			// automatic.
			var accelerating = (started == true || m >= 0.25f) && InputManager.Instance.buttonHeld == true;

            if (iterationNo > 1)
                accelerating = true;

			// A one-time reaction bonus: 500 below 0.10 s, 250 below 0.25 s, otherwise 100.
			// Example: a press at m = 0.18 earns 250.
			if (scoreAwarded == false && accelerating == true)
            {
                if (m < 0.10f)
                {
                    AwardScore(500);
                }
                else if (m < 0.25f)
                {
                    AwardScore(250);
                }
                else
                {
                    AwardScore(100);
                }

                scoreAwarded = true;
            }

            // A second bonus for non-final iterations after the first, with looser limits of 0.5 s
            // and 1.5 s; scoreAwarded2 limits it to one payment.
            if (scoreAwarded2 == false && accelerating == true && iterationNo > 0 && isFinalLap == false)
            {
                if (m < 0.50f)
                {
                    AwardScore(500);
                }
                else if (m < 1.50f)
                {
                    AwardScore(250);
                }
                else
                {
                    AwardScore(100);
                }

                scoreAwarded2 = true;
            }

        }
    }

    public override void ButtonPressed()
    {
        // Presses outside Racing are ignored, so a press during the countdown does not count as a
        // start.
        if (state == State.Racing)
            started = true;
    }

    public virtual bool CanProceedToNextGame()
    {
        // Non-final laps may always move on; the final lap must first reach Done.
        return state == State.Done || isFinalLap == false;
    }

    public bool ForcedProceedToNextGame()
    {
        return state == State.Done;
    }

    /// <summary>
    /// Does nothing here; overrides may supply per-iteration setup.
    /// </summary>
    public virtual void SetupNextIteration(int iterationNo, bool final)
    {

    }

    /// <summary>
    /// Projects point onto the segment from origin to end and clamps the result to the segment's
    /// ends. Example: origin (0,0), end (4,0) and point (5,3) project to 5, which is clamped to 4,
    /// giving (4,0). When origin equals end, Normalize leaves a zero heading and the result is
    /// origin.
    /// </summary>
    public Vector2 FindNearestPointOnLine(Vector2 origin, Vector2 end, Vector2 point)
    {
        //Get heading
        Vector2 heading = (end - origin);
        float magnitudeMax = heading.magnitude;
        heading.Normalize();

        //Do projection from the point but clamp it
        Vector2 lhs = point - origin;
        float dotP =Vector2.Dot(lhs, heading);
        dotP = Mathf.Clamp(dotP, 0f, magnitudeMax);
        return origin + heading * dotP;
	}
}

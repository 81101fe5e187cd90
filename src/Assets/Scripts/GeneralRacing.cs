using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

/// <summary>
/// Subclass of Racing that runs the per-frame pickup and enemy checks, the finish-line celebration
/// and scene exit, and the tilemap and position reset at the start of each race iteration.
/// </summary>
public class GeneralRacing : Racing {

    GameObject playerObj;

    public Camera cam;

    public int StartDebugIndex;
    public bool IsArcadeOnDebug;

    public Tilemap[] MidTilemaps;

    /// <summary>
    /// The collectable check passes this doubled, so pickups on layer 7 are found in a box twice
    /// the size of the one used for enemies on layer 9.
    /// </summary>
    public Vector2 playerHitBox = new Vector2(0.15f, 0.15f);

    protected Vector3 playerOrigin;
    protected Vector3 camOrigin;
    protected bool finished;

    public RacingGame game;

    protected Tilemap curTilemap;

    protected GameObject spawnParent;

    protected float deathCooldown;

	public AudioSource audioSource;

	/// <summary>
	/// Records whether the clip now playing was started as priority; while it plays, non-priority
	/// requests are dropped.
	/// </summary>
	private bool prioritySound;

	private void Awake()
    {
        // Registers with the game in Awake so the game can reach this racing instance before any
        // Start runs.
        game.racing = this;

        spawnParent = new GameObject("Spawn Parent");
        spawnParent.transform.parent = transform;
    }

	// Start is called before the first frame update
	void Start()
    {
        
    }

    public bool IsArcadeMode()
    {
        return MainGameSystem.isArcadeMode;
    }

    public void PlaySFX(AudioClip clip, bool priority = false, float pitch = 1.0f)
    {
        // For example, while the priority cheer plays, a normal effect is ignored, but another
        // priority clip still interrupts it.
        if(prioritySound && audioSource.isPlaying && priority == false)
        {
            return;
        }

        audioSource.Stop();
		audioSource.clip = clip;
        audioSource.pitch = pitch;
		audioSource.Play();

        prioritySound = priority;
    }

    public void GenericStateUpdate()
    {
        // Caps the step at 0.1 s so a long frame cannot jump the finish timers forward.
        float dt = Mathf.Min(0.1f, Time.deltaTime);

        if (state == State.Racing)
        {
		

			if (finished == false && state == State.Racing && player.gameObject.activeSelf && !isFinalLap)
            {
                var collisions = Utils.FindCollisions(player.transform.position, playerHitBox * 2.0f, 7);

                foreach (var col in collisions)
                {
                    var collectable = col.gameObject.GetComponent<Collectable>();
                    if (collectable != null)
                    {
                        collectable.Collect(gameObject);
                    }
                }

                // Any overlap on layer 9 counts, and this repeats every frame while overlapping;
                // EnemyCollided does nothing here, so subclasses decide the reaction.
                var collisions2 = Utils.FindCollisions(player.transform.position, playerHitBox, 9);
                if (collisions2.Length > 0)
                {
                    EnemyCollided();
                }
            }

            if(deathCooldown > 0)
            {
                // Counts down with raw frame time, not the capped dt.
                deathCooldown -= Time.deltaTime;
			}

            if (finished == true)
            {
                if (music.isPlaying)
                    music.Stop();

                MainGameSystem.finished = true;
                endTimer += dt;
                timer2 += dt;
                // timer2 wraps every 0.5 s and the stands show for its first 0.25 s, so they blink
                // twice a second.
                if (timer2 >= 0.5f)
                    timer2 -= 0.5f;

                if (cheerStands != null)
                    cheerStands.SetActive(timer2 < 0.25f);

                // After 4 s of celebration, arcade mode only releases the arcade pause, while
                // normal play reports scores and loads the end scene.
                if (endTimer >= 4.0f)
                {
                    if(IsArcadeMode())
                    {
                        MainArcadeSystem.pauseArcade = false;
                    }
                    else
                    {   
                        if (MainGameSystem.Instance != null)
                        {
                            MainGameSystem.Instance.ReportScores();

                            if (MainGameSystem.Instance.isMultiplayer == true)
                            {
                                SceneManager.LoadScene("EndGameMP");
                                // Returns so the single-player end scene is not loaded as well.
                                return;
                            }
                        }
                        
                        SceneManager.LoadScene("EndGame");

                        
                    }
                }
            }

			else
			{
				// Outside arcade mode, the music follows the pause: stopped while time is frozen
				// and played again once time runs.
				if (MainGameSystem.isArcadeMode == false)
				{
					if (Time.timeScale == 0.0f)
					{
						if (music.isPlaying == true)
						{
							music.Stop();
						}
					}
					else
					{
						if (music.isPlaying == false)
						{
							music.Play();
						}
					}
				}
			}
		}
    }

    public virtual void EnemyCollided()
    {
        
    }

    public void SetCrossFinishLine()
    {
        finished = true;
    }

    public void FinishRound()
    {
        state = State.Done;
    }

    public override bool CanProceedToNextGame()
    {
        // True once the round is done, or at any point before the final lap.
        return state == State.Done || (isFinalLap == false);
    }

	private void Init()
	{
		playerNo = game.mpPlayerNo;
		playerOrigin = player.transform.position;

        Debug.Log("CAM ORIGIN: " + bikeCamera.transform.position.ToString() + " " + playerNo.ToString());

		camOrigin = bikeCamera.transform.position;
		state = State.GetReady;
	}

	public override void SetupNextIteration(int iterationNo, bool final)
    {
		Debug.Log("SETUP ITERATION " + iterationNo.ToString() + " " + final.ToString());

		// Init runs only on iteration 0, so the origins are taken from the scene layout before the
		// player has moved.
		if (iterationNo == 0)
        {
			Init();
		}

        if (cheerStands != null)
            cheerStands.SetActive(false);

        deathCooldown = 0;

        scoreAwarded = true;
        scoreAwarded2 = true;

        if (iterationNo == 0)
        {
            curTilemap = mainTilemap;
		}

        // Iteration 0 shows the main tilemap, middle iterations show one mid tilemap picked by
        // game.GetRandInt, and the final iteration shows the end tilemap.
        if (mainTilemap != null)
        {
            mainTilemap.gameObject.SetActive(iterationNo == 0);
            for (int i = 0; i < MidTilemaps.Length; i++)
            {
                MidTilemaps[i].gameObject.SetActive(false);
            }

            // With no mid tilemaps, curTilemap keeps its previous value.
            if (iterationNo > 0 && final == false && MidTilemaps.Length > 0)
            {
                int idx = game.GetRandInt(0, MidTilemaps.Length, iterationNo);
                curTilemap = MidTilemaps[idx];
                curTilemap.gameObject.SetActive(true);
            }

            endTilemap.gameObject.SetActive(final);
        }

		if (final == true)
		{
			curTilemap = endTilemap;
		}

        this.iterationNo = iterationNo;
        isFinalLap = final;

        // Later iterations skip the get-ready phase and hide the start signal; iteration 0 stays
        // in GetReady from Init.
        if (iterationNo > 0)
        {
            state = State.Racing;
            if (signal != null)
                signal.gameObject.SetActive(false);
        }

        player.transform.position = playerOrigin;
        bikeCamera.transform.position = camOrigin;

        // Subclass hook, run after the player and camera are back at their origins.
        InitializeRace(iterationNo, final);
    }

    public virtual void InitializeRace(int iterationNo, bool final)
    {

    }

    public void ProcessCrossFinishLine()
    {
        InputManager.Instance.AddScore(player.gameObject, 1000, true, false);
        SetCrossFinishLine();

        bool playSound = true;
        // In multiplayer the cheer plays only once across both games, and this game still marks
        // its own cheer as played.
        if (racingGame.otherGameMP != null)
        {
            if(racingGame.otherGameMP.CheerPlayed)
            {
                playSound = false;
            }

            racingGame.CheerPlayed = true;
        }

        if (playSound)
        {
            // Played as priority so ordinary effects cannot cut the cheer off.
            PlaySFX(cheer, true);
        }
    }

}

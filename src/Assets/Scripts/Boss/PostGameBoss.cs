/*
 * Runs a scripted boss fight built on a paddle-and-ball game. The player returns a ball toward a
 * virus, and each hit advances a state machine that plays cutscenes and dialogs between rounds.
 * Update scrolls the background, then uses systemTransition to crossfade two music tracks and an
 * overlay image. It then dispatches on state: the play states call PlayGameUpdate for the paddles
 * and ball, and UpdateFirstStage or UpdateSecondStage for hits. idx, timer, numVirusHit and momhit
 * are shared step counters, reset at state changes. The last stage makes the virus itself the ball
 * and releases two bomb waves before the outro loads the next scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PostGameBoss : InputListener
{
	public CutScene BossIntro;
	public CutScene CPUDamage;
	public CutScene DialogInterruptMom;
	public CutScene DialogInterruptBoss;
	public CutScene DialogInterruptBossLaugh;
	public CutScene DialogWentTooFarMom;
	public CutScene DialogWentOkayMom;
	public CutScene BossOuttro;

	public CutScene DebugIntro;

	public AudioSource BossMusic;
	public AudioSource BossMusic2;

	public AudioClip ping;
	public AudioClip bombSpawn;
	public AudioClip pingat;
	public AudioClip virusat;

	public enum State
	{
		BossIntroSequence,
		PlaySection8bit1,
		PlaySectionTo16bit1,
		PlaySection16bit1,
		PlaySectionTo3D1,
		PlaySection3D1,
		PlaySectionTo16bit2,
		PlaySection16bit2,
		PlaySectionTo8bit2,
		PlaySection8bit2,
		PlaySectionToAt1,
		PlaySectionAt1,
		PlaySectionTo8bit3,
		PlaySection8bit3,
		BossOuttroSequence
	};
	/// <summary>
	/// Update moves through BossIntroSequence, PlaySection8bit1, PlaySectionAt1, PlaySection16bit1,
	/// PlaySection8bit2 and BossOuttroSequence, in that order.
	/// </summary>
	State state;

	public GameObject virus;

	public GameObject playerPaddle;
	public GameObject robotPaddle;

	/// <summary>
	/// Every assignment scales this to length 7, so the ball's speed stays constant and only its
	/// direction changes.
	/// </summary>
	Vector3 ballVel;

	/// <summary>
	/// This is the object the ball logic moves; in the last stage it is reassigned to virus, so the
	/// virus itself then bounces.
	/// </summary>
	public GameObject ballBomb;
	public GameObject explosion;

	/// <summary>
	/// topPos gives the upper bound and the player paddle's x; bottomPos gives the lower bound and
	/// the right-hand wall x where the ball turns back.
	/// </summary>
	public GameObject topPos;
	public GameObject bottomPos;

	public Transform grid;
	Vector3 gridOrigin;
	bool musicPlaying;
	/// <summary>
	/// Crossfade value in [-1, 1]: negative shows the overlay and the enableOld objects, positive
	/// raises BossMusic2; stages ease it with MoveTowards at 1 unit per second.
	/// </summary>
	float systemTransition;
	float virusHurt;

	/// <summary>
	/// Records which side of zero was last handled, so enableOld is toggled once per crossing
	/// rather than every frame.
	/// </summary>
	bool transDir;

	/// <summary>
	/// Set to 1 on a hit and counted down only while the ball is inactive; below 0 the ball is
	/// served again.
	/// </summary>
	float bombRespawn;

	int numVirusHit;

	public GameObject[] enableOld;
	public GameObject oldDialog;

	public MeshRenderer camImage;

	public Transform oldBall;

	/// <summary>
	/// bombs and explosions are paired by index; PlaySection8bit2 uses bombs 0 to 4, and explosions
	/// needs at least as many entries as bombs.
	/// </summary>
	public GameObject[] bombs;
	public GameObject[] explosions;

	public AudioClip enemyHit;

	int idx;
	float timer;

	/// <summary>
	/// Raised when the ball bounces off the right-hand wall; PlaySection8bit2 clears it and waits
	/// for it before each bomb wave.
	/// </summary>
	bool momhit;

	public Speak speak;

	// Start is called before the first frame update
	void Start()
	{
		state = State.BossIntroSequence;
		BossIntro.gameObject.SetActive(true);

		gridOrigin = grid.transform.position;
	}

	void FinishBoss()
	{
		SceneManager.LoadScene("Boss4Intro");
	}

	// Update is called once per frame
	void Update()
	{
		// Gradually move the background
		grid.transform.position += new Vector3(1.0f, 1.0f, 0.0f) * Time.deltaTime;
		// The grid drifts 1 unit per second on both axes and jumps back by diff once x passes
		// gridOrigin.x + diff, so it never gets more than one step from its origin.
		float diff = 3.9999957f;
		if(grid.transform.position.x > gridOrigin.x + diff)
		{
			// Reset
			grid.transform.position -= new Vector3(diff, diff, 0.0f);
		}

		// React to music transition
		if(systemTransition < 0.0f)
		{
			// First system
			if(transDir)
			{
				// Activate new state
				for(int i = 0; i < enableOld.Length; i++)
				{
					enableOld[i].SetActive(true);
				}

				transDir = false;
			}

			// On this side the overlay alpha is the size of systemTransition, e.g. -0.4 gives 0.4,
			// and BossMusic fades by the same amount while BossMusic2 stays silent, so at -1 both
			// tracks are muted.
			camImage.material.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(-systemTransition));

			if(musicPlaying)
			{
				BossMusic.volume = 1.0f - Mathf.Clamp01(-systemTransition);
				BossMusic2.volume = 0.0f;
			}
		}
		else
		{
			// Second system
			if(transDir == false)
			{
				// Activate new state
				for(int i = 0; i < enableOld.Length; i++)
				{
					enableOld[i].SetActive(false);
				}

				// systemTransition starts at 0, which counts as this side, so on the first frame
				// enableOld is switched off and transDir becomes true.
				transDir = true;
			}

			camImage.material.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(systemTransition));

			if(musicPlaying)
			{
				// Linear crossfade, e.g. 0.25 gives BossMusic 0.75 and BossMusic2 0.25.
				BossMusic.volume = 1.0f - Mathf.Clamp01(systemTransition);
				BossMusic2.volume = Mathf.Clamp01(systemTransition);
			}
		}

		if(musicPlaying)
		{
			// Stay synchronized
			if(BossMusic.isPlaying == false &&
				systemTransition < 0.5f)
			{
				// When the dominant track (BossMusic below 0.5, BossMusic2 above) has stopped,
				// both restart together so they stay aligned; Stop before Play rewinds the other
				// one.
				BossMusic.Play();
				
				BossMusic2.Stop();
				BossMusic2.Play();
			}
			else if(BossMusic2.isPlaying == false &&
				systemTransition > 0.5f)
			{
				BossMusic2.Play();

				BossMusic.Stop();
				BossMusic.Play();
			}
		}

		// Update virus
		if(virusHurt > 0.0f)
		{
			virusHurt -= Time.deltaTime;
			// While virusHurt counts down from 1.5 after a hit, visibility follows
			// Utils.AlternateWithinTimer; afterwards the virus is shown steadily.
			virus.SetActive(Utils.AlternateWithinTimer(virusHurt, 0.05f));
		}
		else
		{
			virus.SetActive(true);
		}

		switch(state)
		{
			case State.BossIntroSequence:
			{
				// Finishing either BossIntro or DebugIntro starts both tracks together and serves
				// the first ball.
				if(BossIntro.IsDone() || DebugIntro.IsDone())
				{
					state = State.PlaySection8bit1;

					// Start music
					BossMusic.Play();
					BossMusic2.Play();
					musicPlaying = true;

					SetupGame();
				}
			}
			break;
			case State.PlaySection8bit1:
			{
				// Play pauses while CPUDamage is active and unfinished.
				if(CPUDamage.gameObject.activeSelf == false || CPUDamage.IsDone())
				{
					// Game update
					PlayGameUpdate();
					UpdateFirstStage();
				}
				// Hurt at the end
				if(bombRespawn < 0.5f)
				{
					// bombRespawn is 1 right after a hit and falls only while play runs, so the
					// cutscene starts about half a second after the hit; before any hit it is 0,
					// which also passes.
					if(idx == 0 && numVirusHit == 1)
					{
						idx++;
						
						CPUDamage.gameObject.SetActive(true);
					}
					if(idx == 1 && numVirusHit == 2)
					{
						idx = 0;
						numVirusHit = 0;
						state = State.PlaySectionAt1;
						CPUDamage.gameObject.SetActive(true);
					}
				}
			}
			break;
			case State.PlaySectionAt1:
			{
				// Game update
				if(oldDialog.activeSelf == false)
				{
					// Play halts while oldDialog is shown; holding the button closes it.
					PlayGameUpdate();
					UpdateFirstStage();
				}
				else if(InputManager.Instance.buttonHeld)
				{
					oldDialog.SetActive(false);
				}

				// Transition to new track
				systemTransition = Mathf.MoveTowards(systemTransition,
					-1.0f, Time.deltaTime);

				// Hurt at the end
				if(bombRespawn < 0.5f)
				{
					if(idx == 0 && numVirusHit == 1)
					{
						idx = 1;

						oldDialog.SetActive(true);
					}

					if(idx == 1 && numVirusHit == 2)
					{
						idx = 0;
						numVirusHit = 0;

						timer = 0.0f;

						// Two hits here, the first opening oldDialog, move play on; timer restarts
						// for the next state's dialog schedule.
						state = State.PlaySection16bit1;

						CPUDamage.gameObject.SetActive(true);
					}
				}
			}
			break;
			case State.PlaySection16bit1:
			{
				// Transition to new track
				systemTransition = Mathf.MoveTowards(systemTransition,
					1.0f, Time.deltaTime);

				// Game update
				if(speak.gameObject.activeSelf)
				{
					// timer keeps running, so the dialog opened at 2 seconds closes itself at 6
					// seconds unless a held button closes it first.
					if(timer >= 6.0f || InputManager.Instance.buttonHeld)
					{
						speak.gameObject.SetActive(false);
					}
				}
				else
				{
					PlayGameUpdate();
					UpdateFirstStage();
				}

				timer += Time.deltaTime;

				if(timer >= 2.0f)
				{
					if(idx == 0)
					{
						idx++;
						speak.gameObject.SetActive(true);
						speak.SetText("FBossS2_5");
					}
				}

				if(bombRespawn < 0.5f)
				{
					// Three hits are needed, and idx must already be 1, so the dialog has been
					// shown.
					if(idx == 1 && numVirusHit == 3)
					{
						idx = 0;
						numVirusHit = 0;

						timer = 0.0f;

						state = State.PlaySection8bit2;
						ballBomb = virus;
						// (1, 1) normalised to speed 7 is about (4.95, 4.95).
						ballVel = new Vector3(1.0f, 1.0f, 0.0f).normalized * 7.0f;
					}
				}
			}
			break;
			case State.PlaySection8bit2:
			{
				// Slowly transition around again
				systemTransition = Mathf.MoveTowards(systemTransition,
					0.0f, Time.deltaTime);

				// Game update
				if(DialogWentOkayMom.gameObject.activeSelf == false ||
					DialogWentOkayMom.IsDone())
				{
					// Play pauses while either dialog cutscene is active and unfinished.
					if(DialogInterruptBossLaugh.gameObject.activeSelf == false ||
						DialogInterruptBossLaugh.IsDone())
					{
						PlayGameUpdate();
						UpdateSecondStage();
					}
				}


				// idx steps: 0 waits 1 second and shows the laugh dialog; 1 waits for a wall
				// bounce and releases bombs 0 to 3; 2 waits until all four are inactive; 3 waits
				// for another bounce and releases bomb 4; 4 waits until it is gone, then stops the
				// music and starts the outro.
				timer += Time.deltaTime;

				// React to timer
				switch(idx)
				{
					case 0:
					{
						if(timer >= 1.0f)
						{
							DialogInterruptBossLaugh.gameObject.SetActive(true);
							idx++;
							timer = 0.0f;
							// Cleared so that only a bounce after this point releases the first
							// wave.
							momhit = false;
						}
					}
					break;
					case 1:
					{
						if(momhit)
						{
							for(int i = 0; i < 4; i++)
							{
								bombs[i].SetActive(true);
							}

							DialogWentOkayMom.gameObject.SetActive(true);

							idx = 2;
						}
					}
					break;
					case 2: // Wait for bounce
					{
						int numBounced = 0;
						for(int i = 0; i < 4; i++)
						{
							numBounced += (bombs[i].activeSelf == false) ? 1 : 0;
						}
						if(numBounced >= 4)
						{
							idx = 3;
							// Cleared again so that an earlier bounce cannot release bomb 4 at
							// once.
							momhit = false;

							InputManager.PlaySFX(bombSpawn);
						}
					}
					break;
					case 3: // Wait for momhit
					{
						if(momhit)
						{
							bombs[4].SetActive(true);
							idx = 4;
						}
					}
					break;
					case 4: // Wait for explosion
					{
						if(bombs[4].activeSelf == false)
						{
							state = State.BossOuttroSequence;

							musicPlaying = false;
							BossMusic.Stop();
							BossMusic2.Stop();

							timer = 0.0f;
							idx = 0;
						}
					}
					break;
				}
			}
			break;
			case State.BossOuttroSequence:
			{
				timer += Time.deltaTime;
				
				// React to timer
				switch(idx)
				{
					case 0:
					{
						if(timer >= 1.0f)
						{
							idx = 1;

							// After a 1-second pause the outro plays, and when it ends FinishBoss
							// loads the next scene.
							BossOuttro.gameObject.SetActive(true);
						}
					}
					break;
					case 1:
					{
						if(BossOuttro.IsDone())
						{
							FinishBoss();
						}
					}
					break;
				}
			}
			break;
		}

		// Update old ball
		Vector3 ofs = ballBomb.transform.position;
		// oldBall follows the ball snapped to a 0.0833325 by 0.04166625 grid; e.g. x 0.2 gives 0.2
		// / 0.0833325 ≈ 2.4, rounded to 2, so 0.166665.
		ofs.x = (Mathf.Round(ofs.x / 0.0833325f)) * 0.0833325f;
		ofs.y = (Mathf.Round(ofs.y / 0.04166625f)) * 0.04166625f;
		oldBall.transform.position = ofs;
	}

	void SetupGame()
	{
		ballBomb.SetActive(true);
		// Serves from 1.333 units left of the robot paddle, moving left; Random.Range(0, 2)
		// returns 0 or 1, so up or down is chosen evenly, and the velocity is about (-4.95,
		// ±4.95).
		ballBomb.transform.position = robotPaddle.transform.position +
			new Vector3(-1.333f, 0.0f, 0.0f);
		ballVel = new Vector3(-1.0f,
			(Random.Range(0, 2) > 0) ? -1.0f : 1.0f).normalized * 7.0f;
	}

	void UpdateFirstStage()
	{
		// Update ball
		if(ballBomb.activeSelf)
		{
			// A ball within 1 unit of the virus counts as a hit; the sound switches to virusat
			// once systemTransition is below -0.5.
			if((ballBomb.transform.position - virus.transform.position).magnitude < 1.0f)
			{
				explosion.transform.position = ballBomb.transform.position;
				ballBomb.SetActive(false);
				explosion.SetActive(true);
				explosion.GetComponent<SpriteAnimation>().Restart();

				InputManager.PlayNoiseSFX((systemTransition < -0.5f) ? virusat : enemyHit);

				bombRespawn = 1.0f;
				virusHurt = 1.5f;
				numVirusHit++;
			}
		}
		if(ballBomb.activeSelf == false)
		{
			bombRespawn -= Time.deltaTime;
			if(bombRespawn < 0.0f)
			{
				SetupGame();
			}
		}
	}

	void UpdateSecondStage()
	{
		for(int i = 0; i < bombs.Length; i++)
		{
			if(bombs[i].activeSelf)
			{
				// Same 1-unit test for each bomb; switching the bomb off is what the wave steps in
				// Update wait for.
				if((bombs[i].transform.position - virus.transform.position).magnitude < 1.0f)
				{
					explosions[i].transform.parent = bombs[i].transform.parent;
					explosions[i].SetActive(true);
					explosions[i].GetComponent<SpriteAnimation>().Restart();
					bombs[i].SetActive(false);

					InputManager.PlayNoiseSFX(enemyHit);

					virusHurt = 1.5f;
					numVirusHit++;
				}
			}
		}
	}

	void PlayGameUpdate()
	{
		Vector2 movement = InputManager.Instance.movement;

		// Update player paddle
		Vector3 ofs = playerPaddle.transform.position;
		if(movement.y < -0.5f)
		{
			// The paddle moves 8 units per second while the stick is past ±0.5, clamped between
			// the bottomPos and topPos heights.
			ofs.y = Mathf.Clamp(ofs.y - 8.0f * Time.deltaTime, bottomPos.transform.position.y, topPos.transform.position.y);
		}
		if(movement.y > 0.5f)
		{
			ofs.y = Mathf.Clamp(ofs.y + 8.0f * Time.deltaTime, bottomPos.transform.position.y, topPos.transform.position.y);
		}
		playerPaddle.transform.position = ofs;

		// Update opponent paddle
		ofs = robotPaddle.transform.position;
		if(movement.y < -0.5f)
		{
			ofs.y = Mathf.Clamp(ofs.y - 8.0f * Time.deltaTime, bottomPos.transform.position.y, topPos.transform.position.y);
		}
		if(movement.y > 0.5f)
		{
			ofs.y = Mathf.Clamp(ofs.y + 8.0f * Time.deltaTime, bottomPos.transform.position.y, topPos.transform.position.y);
		}
		// The robot paddle's height is then set to the ball's, so it always meets the ball.
		ofs.y = ballBomb.transform.position.y;
		robotPaddle.transform.position = ofs;

		// Update ball
		if(ballBomb.activeSelf)
		{
			// Move
			Vector3 pos = ballBomb.transform.position;
			pos += ballVel * Time.deltaTime;
			ballBomb.transform.position = pos;

			// Bounce top and bottom
			if(pos.y < bottomPos.transform.position.y - 0.7f)
			{
				// Abs rather than negation means a ball still past the limit next frame is not
				// flipped back; the limits sit 0.7 beyond the markers.
				ballVel.y = Mathf.Abs(ballVel.y);
				InputManager.PlaySFX((systemTransition < -0.5f) ? pingat : ping);
			}
			if(pos.y > topPos.transform.position.y + 0.7f)
			{
				ballVel.y = -Mathf.Abs(ballVel.y);
				InputManager.PlaySFX((systemTransition < -0.5f) ? pingat : ping);
			}

			// Bounce off opponent
			if(pos.x > bottomPos.transform.position.x)
			{
				ballVel.x = -Mathf.Abs(ballVel.x);
				InputManager.PlaySFX((systemTransition < -0.5f) ? pingat : ping);

				momhit = true;
			}
			// A player return needs the ball within 0.2 units left of topPos.x and within 1.3333
			// of the paddle vertically.
			if(pos.x < topPos.transform.position.x &&
				pos.x > topPos.transform.position.x - 0.2f &&
				Mathf.Abs(pos.y - playerPaddle.transform.position.y) < 1.3333f)
			{
				ballVel.x = Mathf.Abs(ballVel.x);
				// Offset and stick both steer. E.g. (-4.95, 4.95) striking 0.5 above centre with
				// no input becomes (4.95, 5.95), about (4.48, 5.38) at speed 7; |y| above 4 sets x
				// to 2, and renormalising gives about (2.44, 6.56).
				ballVel.y += (pos.y - playerPaddle.transform.position.y) * 2.0f +
					movement.y * 2.0f;
				ballVel = ballVel.normalized * 7.0f;

				if(Mathf.Abs(ballVel.y) > 4.0f)
				{
					ballVel.x = 2.0f;
					ballVel = ballVel.normalized * 7.0f;
				}

				InputManager.PlaySFX((systemTransition < -0.5f) ? pingat : ping);
			}
			// A ball 2 units past the player's x is a miss and is served again from the robot.
			if(pos.x < topPos.transform.position.x - 2.0f)
			{
				// default position
				SetupGame();
			}
		}
	}
}

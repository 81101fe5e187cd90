/*
 * Drives a platformer level's flow with an integer state. State 0 freezes time and shows the title
 * until a button press moves to 1. State 1 shows the ready screen for 1.5 seconds before
 * unfreezing and starting music, and 2 is play. Each frame redraws lives and a seven-digit score
 * into the HUD tilemap and checks whether the character stands on finishButton, which leads to
 * states 20 and 21. LostLife leads to the game-over states 30 and 31; both paths set
 * Game.GameFinished after a delay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class PlatformerSystem : InputListener
{
	public GameObject HUDBase;
	public Tilemap HUD;

	public bool useTextLife = true;

	public GameObject titleScreen;
	public GameObject readyScreen;
	public GameObject gameOverScreen;

	public Camera cam;

	private Vector3 origin;
	private Vector3 HUDBaseOrigin;

	private Game game;
	private int livesLeft = 3;
	/// <summary>
	/// 0 title, 1 ready, 2 playing, 20/21 finished, 30/31 game over.
	/// </summary>
	private int state;
	private float timer;

	public Sprite lifeLocation;
	public Sprite scoreLocation;
	public List<Utils.SpriteLocations> lifePos;
	public List<Utils.SpriteLocations> scorePos;

	public AudioClip finishMusic;
	public AudioClip gameOverMusic;

	public Sprite buttonPushed;

	public PlatformerCharacter character;

	public Transform finishButton;

	/// <summary>
	/// Music stays stopped until the ready sign finishes in Update.
	/// </summary>
	void Awake()
	{
		GetComponent<Game>().bgm.Stop();
	}

	// Start is called before the first frame update
	void Start()
	{
		origin = cam.transform.position;
		HUDBaseOrigin = HUDBase.transform.position;
		state = 0;
		// Registers for button input; OnDestroy removes the registration.
		InputManager.Instance.listeners.Add(this);

		MainGameSystem.score = 0;

		game = GetComponent<Game>();

		// Update writes at the first cell found for each marker sprite, so each marker must be
		// present in the HUD.
		lifePos = Utils.FindSprites(HUD, lifeLocation);
		scorePos = Utils.FindSprites(HUD, scoreLocation);

		Debug.Log(lifePos.Count);
		Debug.Log(scorePos.Count);
	}

	void OnDestroy()
	{
		InputManager.Instance.listeners.Remove(this);
	}

	public bool LostLife()
	{
		livesLeft--;

		// Checks for exactly 0, so only the call that reaches zero returns true and triggers game
		// over; gameOverMusic plays without looping.
		if(livesLeft == 0)
		{
			// Game over
			gameOverScreen.SetActive(true);
			state = 30;
			timer = 0.0f;

			GetComponent<Game>().bgm.Stop();
			GetComponent<Game>().bgm.loop = false;
			GetComponent<Game>().bgm.clip = gameOverMusic;
			GetComponent<Game>().bgm.Play();

			if(character != null)
			{
				character.enabled = false;
			}

			return true;
		}

		return false;
	}

	public override void ButtonPressedSystem()
	{
		base.ButtonPressed();

		// A press only matters on the title screen.
		if(state == 0)
		{
			// Exit title screen
			titleScreen.SetActive(false);
			readyScreen.SetActive(true);
			state = 1;
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Check if the pause menu is there
		if(game.pauseMenu != null &&
			game.pauseMenu.gameObject.activeSelf == true)
		{
			// The pause menu freezes the whole flow, including the HUD and timers.
			return;
		}

		// Unscaled time, because timeScale is 0 on the title screen.
		timer += Time.unscaledDeltaTime;

		if(useTextLife)
		{
			// Constantly update this life counter
			Utils.OutputString(HUD, lifePos[0].x, lifePos[0].y,
				livesLeft.ToString(), 1, Color.white);
		}
		else
		{
			// Constantly update this life counter
			for(int i = 0; i < 3; i++)
			{
				// Icon mode draws up to three lives and blanks the rest, e.g. 2 lives fill cells x
				// and x+1 and blank x+2.
				if(i < livesLeft)
				{
					Utils.ReplaceSprite(HUD,
						new Vector3Int(lifePos[0].x + i, lifePos[0].y, 0),
						lifeLocation);
				}
				else
				{
					Utils.ReplaceSprite(HUD,
						new Vector3Int(lifePos[0].x + i, lifePos[0].y, 0),
						InputManager.Instance.globalBlankSprite);
				}
			}
		}
		// Zero-padded to 7 digits, e.g. 1234 shows as 0001234.
		Utils.OutputString(HUD, scorePos[0].x, scorePos[0].y,
			MainGameSystem.score.ToString("0000000"), 7, Color.white);


		switch(state)
		{
			case 0:
			{
				// Straight away
				Time.timeScale = 0.0f;
				titleScreen.SetActive(true);
				timer = 0.0f;
			}
			break;
			case 1:
			{
				// Ready sign
				if(timer > 1.5f)
				{
					// Finished ready sign show
					Time.timeScale = 1.0f;
					state = 2;
					readyScreen.SetActive(false);
					

					// Play music
					GetComponent<Game>().bgm.enabled = true;
					GetComponent<Game>().bgm.Play();
				}
			}
			break;
			case 20: // finished
			{
				if(timer > 5.0f)
				{
					GetComponent<Game>().GameFinished = true;
					Debug.Log("FINISHED");
					state = 21;
				}
			}
			// The finished states return here, so the finish-button check below is skipped.
			return;
			case 21:
			{
			}
			return;
			case 30: // gameover
			{
				if(timer > 4.0f)
				{
					GetComponent<Game>().GameFinished = true;
					Debug.Log("FINISHED");
					state = 31;
				}
			}
			break;
			case 31:
			{
			}
			return;
		}

		if(finishButton != null)
		{
			Vector3 deltaPos = finishButton.position - character.transform.position;
			// deltaPos is button minus character, so |dy + 0.1| < 0.05 means the character is 0.05
			// to 0.15 units above the button; it must also be within 0.55 in x, with
			// GetJumpVelocity() at most 0.
			if(Mathf.Abs(deltaPos.x) < 0.55f &&
				Mathf.Abs(deltaPos.y + 0.1f) < 0.05f &&
				character.GetJumpVelocity() <= 0.0f)
			{
				// Completed level
				state = 20;
				timer = 0.0f;

				GetComponent<Game>().bgm.Stop();
				GetComponent<Game>().bgm.loop = false;
				GetComponent<Game>().bgm.clip = finishMusic;
				GetComponent<Game>().bgm.Play();

				// Lock player controls
				character.enabled = false;

				// Change button
				finishButton.GetComponent<SpriteRenderer>().sprite = buttonPushed;
			}
		}
	}

	/// <summary>
	/// Keeps the HUD at a fixed offset from the camera by adding the camera's movement since Start.
	/// </summary>
	void LateUpdate()
	{
		// Constantly update HUD position
		HUDBase.transform.position = cam.transform.position - origin + HUDBaseOrigin;
	}
}

/*
 * Runs a grid-based wall-wrecking minigame: the player steps around a 6 by 6 board and punches the
 * block in their cell, matching neighbours are wrecked in turn, and gaps are refilled by blocks
 * dropping in from above. Update drives each frame, calling UpdatePlayer (which also advances
 * falling blocks), UpdateEnemies and, in boss battles, UpdateBoss. Board state lives in two
 * 36-slot arrays: blocksInst for settled blocks and blocksFalling for blocks in motion. Each
 * StartWreck call raises blocksDestroyPending and each BlockDestroyed call lowers it, which
 * decides when CheckFalling may run. Reset needs game, fetched in Start, and SetupArcadeGame runs
 * it again after changing block variety and sub-game.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public class WreckingSystem : InputListener
{
	public Tilemap source;
	public Camera cam;
	public Transform player;
	public GameObject[] blocks;
	public GameObject[] corners;
	public GameObject starBlock;
	public GameObject bombHBlock;
	public GameObject bombVBlock;
	public GameObject blastBlock;
	public Transform target;
	public SpriteRenderer playerRen;
	public GameObject enemy;
	public BomberBomb bombPrefab;
	public AudioClip hitAudio;
	public AudioClip destroyAudio;
	public AudioClip explodeAudio;
	public AudioClip deathAudio;
	public GameObject fireball;
	public GameObject ghost;
	public GameObject bom;
	public GameObject blockObject;
	public GameObject smallCollectable;
	public GameObject bigCollectable;
	public Transform baseCollectable;
	public Vector3 bottomLeft, spacing;

	/// <summary>
	/// Grid cell of the player (columns and rows 0 to 5) and the cell being moved into; playX and
	/// playY only take the target values once a move finishes.
	/// </summary>
	private int playX = 0, playY = 0, playXTarget = 0, playYTarget = 0;
	/// <summary>
	/// Move progress, set to 1 by MoveTo and counted down to 0. Sideways moves drop it at 4 per
	/// second, a 0.25 s step; up and down moves hold it at 1 until their animation finishes.
	/// </summary>
	private float moveTrans = 0;
	private float invincible = 0;
	public Sprite playerIdle;
	public SpriteAnimation playerWalkAnimation;
	public SpriteAnimation playerPunchAnimation;
	public GameObjectAnimation playerUpAnimation;
	public GameObjectAnimation playerDownAnimation;
	public GameObject enemySpikeBall;
	public GameObject enemyIcicle;
	public GameObject[] cornerPositions;
	public GameObject playerDead;

	public AudioSource audioSource;
	public Sprite bombLeftRightBlock, bombUpDownBlock, powBlock;
	public Sprite[] explodeAnim;

	public Image[] uiImages;
	public GameObject mainQty, ratioQty;
	public Image[] ratioLeft, ratioRight;

	private MoveState moveState = MoveState.Right;
	private float moveTimer = 0;
	private float bombTimer = 0;
	private int scoreIncrease = 0;
	private bool bombpressed = false;
	private float moveLook;
	private bool falling = false;
	/// <summary>
	/// Number of 0.05 s steps taken by the current fall; four steps of 0.3333 move blocks 1.3333
	/// units, after which they are committed one row lower.
	/// </summary>
	private int fallIdx = 0;
	private float fallTimer = 0;
	/// <summary>
	/// Wrecks started but not yet reported through BlockDestroyed; falling is only checked from
	/// BlockDestroyed when this returns to zero.
	/// </summary>
	private int blocksDestroyPending = 0;
	private bool punching = false;
	/// <summary>
	/// Set when a punch ends, on Reset and while paused, and cleared only once the button is seen
	/// released, so holding the button does not repeat punches.
	/// </summary>
	private bool punchHeld = false;
	/// <summary>
	/// Buffers a fresh press made while moving or punching, so the punch starts as soon as the
	/// player is idle.
	/// </summary>
	private bool nextPunch = false;
	private Game game;
	private bool dead = false;
	private float playerDeadTimer;
	private float gameTimer = 0;
	/// <summary>
	/// Set when a match is wrecked with a score of 100 or more; the next refill may then place one
	/// star block.
	/// </summary>
	private bool spawnStarBlock;
	private int randIdx2;
	private int numSpawned = 0;
	private bool spawnedSpecialBlock;
	/// <summary>
	/// Counted down every frame. Special blocks in sub-games 1 and 2 can only spawn once it is
	/// below zero, and the blast block and a bom punch set it back to 5.
	/// </summary>
	private float specialBlockTimer;
	private int enemiesRemaining;
	private float startDelay;
	private long startScore;

	public class EnemyStorage
	{
		public int x;
		public int y;
		public SpriteRenderer ren;
		public MoveState move;
		public float trans;
		public float collisionTimer;
	}
	int[,] verifyMap = new int[129, 129];
	private List<BomberEnemy> bomberEnemies = new List<BomberEnemy>();
	/// <summary>
	/// Settled blocks indexed x + y * 6, for example cell (2, 3) is slot 20; a null slot is an
	/// empty cell.
	/// </summary>
	private GameObject[] blocksInst = new GameObject[36];
	/// <summary>
	/// Blocks in motion, with the same indexing. CheckFalling starts at row 1 and so never fills
	/// slots 0 to 5; AppendTopBlocks uses those slots for the new block entering each column above
	/// the top row.
	/// </summary>
	private GameObject[] blocksFalling = new GameObject[36];
	private bool prioritySound = false;
	/// <summary>
	/// Lanes used by the previous icicle or spike spawn, so the next one of that kind picks a
	/// different lane.
	/// </summary>
	private int lastIciclePos = -1;
	private int lastSpikePos = -1;
	private float enemySpawnTimer = 0;
	/// <summary>
	/// Alternates between 0 (spike balls) and 1 (icicles) on each sub-game 0 spawn.
	/// </summary>
	private int enemySpawnType = 0;
	private List<GameObject> enemies = new List<GameObject>();

	public enum MoveState
	{
		Up, Left, Right, Down
	}

	/// <summary>
	/// Number of ordinary block kinds drawn from blocks; SetupArcadeGame clamps it to 4 or 5.
	/// </summary>
	int maxBlocks = 4;
	private int curScore = 0;
	// Start is called before the first frame update
	void Start()
	{
		game = GetComponent<Game>();
		// playerNo selects which player's input InputManager is asked for.
		playerNo = game.mpPlayerNo;

		Reset();
	}

	public int spiderBossHPDeduct = 75;
	public int spiderPlayerHPDeduct = 50;

	public GeneralArcade.SetupGamePackage package { get; set; }

	public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
	{
		// Child objects whose names contain Score are removed before the arcade run.
		foreach (Transform t in transform)
		{
			if (t.name.Contains("Score"))
			{
				Destroy(t.gameObject);
			}
		}
		this.package = package;

		// Example: param1 of 7 gives 5 block kinds, and 2 gives 4.
		maxBlocks = Mathf.Clamp(package.param1, 4, 5);

		game.SetSubgame(package.levelIdx);

		// Reset is repeated so the board is rebuilt with the new maxBlocks and the sub-game just
		// selected.
		Reset();

		// Baseline for the score-goal mode, which subtracts each frame's score gain from the
		// quantity.
		startScore = MainGameSystem.score;

		ArcadeBase.Quantity = package.param3;
		//arcade pattern
		switch (package.param2)
		{
			case 0://wreck quantity
				package.generalArcade.additionalText1.text = "Destroy " + package.param3.ToString() + " Walls";
				mainQty.SetActive(true);
				ratioQty.SetActive(false);
				uiImages[0].enabled = false;
				uiImages[1].enabled = false;
				break;
			case 1://score in one go
				package.generalArcade.additionalText1.text = "Get " + package.param3.ToString() + " Points";
				mainQty.SetActive(true);
				ratioQty.SetActive(false);
				uiImages[0].enabled = true;
				uiImages[1].enabled = true;
				break;
			case 2://combo in one go
				package.generalArcade.additionalText1.text = "Get a chain of " + package.param3.ToString();
				mainQty.SetActive(false);
				ratioQty.SetActive(true);
				// The target chain is shown as two digits, tens then units; for example 23 shows 2
				// and 3.
				ratioRight[0].sprite = package.generalArcade.arcadeBase.scoreSprites[package.param3 / 10];
				ratioRight[1].sprite = package.generalArcade.arcadeBase.scoreSprites[package.param3 % 10];

				ratioLeft[0].sprite = package.generalArcade.arcadeBase.scoreSprites[0];
				ratioLeft[1].sprite = package.generalArcade.arcadeBase.scoreSprites[0];

				// In this mode Quantity holds the best chain reached so far, starting at 0 and
				// counting up toward param3.
				ArcadeBase.Quantity = 0;
				break;
		}
	}

	/// <summary>
	/// Clears blocks, falling blocks and enemies and returns the player to cell (2, 2) with 3 s of
	/// flashing. Outside boss battles it also fills all 36 cells with random ordinary blocks.
	/// </summary>
	private void Reset()
	{
		foreach (Transform t in blockObject.transform)
		{
			if (t != null)
			{
				Destroy(t.gameObject);
			}
		}
		foreach (GameObject g in enemies)
		{
			if (g != null)
			{
				Destroy(g);
			}
		}

		blocksDestroyPending = 0;

		for (int i = 0; i < blocksInst.Length; i++)
		{
			if (blocksInst[i] != null)
			{
				Destroy(blocksInst[i]);
			}
		}
		for (int i = 0; i < blocksFalling.Length; i++)
		{
			if (blocksFalling[i] != null)
			{
				Destroy(blocksFalling[i]);
			}
		}

		falling = false;
		spawnStarBlock = false;

		fallTimer = 0;
		fallIdx = 0;
		punchHeld = true;

		playerDeadTimer = 0;
		flashingTimer = 3;
		player.gameObject.SetActive(true);
		playerDead.SetActive(false);

		playerRen.sprite = playerIdle;
		playerUpAnimation.enabled = false;
		playerDownAnimation.enabled = false;
		playerDownAnimation.DisableAll();
		moveTrans = 0;
		dead = false;
		spawnedSpecialBlock = false;
		specialBlockTimer = 0;
		bom.SetActive(false);

		enemies = new List<GameObject>();
		moveState = MoveState.Right;

		playX = 2;
		playY = 2;

		player.position = GetPos(playX, playY);

		if (!game.isBossBattle)
		{
			for (int j = 0; j < 6; j++)
			{
				for (int i = 0; i < 6; i++)
				{
					blocksInst[i + j * 6] = Instantiate(blocks[game.GetRandInt(0, maxBlocks, -1)]);
					blocksInst[i + j * 6].transform.parent = blockObject.transform;
					blocksInst[i + j * 6].SetActive(true);
				}
			}
			UpdateBlockPositions();
		}

		// The first enemy comes after 3 s in sub-game 0 and after 5 s in the others.
		enemySpawnTimer = 3;
		if (game.subGameNo > 0)
		{
			enemySpawnTimer = 5;
		}
		numSpawned = 0;
	}

	/// <summary>
	/// A priority sound cannot be cut off by a non-priority sound while it is still playing; any
	/// other request stops the current clip and plays the new one.
	/// </summary>
	public void PlaySFX(AudioClip clip, bool priority)
	{
		if (prioritySound && audioSource.isPlaying && !priority)
		{
			return;
		}
		audioSource.Stop();
		audioSource.clip = clip;
		audioSource.Play();
		prioritySound = priority;
	}

	Vector3 bossDir = new Vector3(1, 1, 0);
	public Transform bossPos, bossBL, bossTR;
	public SpriteRenderer bossSpiderRen;
	private float spiderHurtTimer = 0;
	private float collisionTimer = 0;
	private float flashingTimer;
	/// <summary>
	/// The boss flickers while its 0.5 s hurt timer runs. It moves diagonally and flips each axis
	/// of bossDir when it passes the bossBL or bossTR corner, so it bounces inside that rectangle.
	/// </summary>
	private void UpdateBoss()
	{
		if (spiderHurtTimer > 0)
		{
			spiderHurtTimer -= Time.deltaTime;
			bossSpiderRen.enabled = Utils.AlternateWithinTimer(spiderHurtTimer, 0.05f);
		}
		else
		{
			bossSpiderRen.enabled = true;
		}

		float speed = 1.5f;
		if (BossGameSystem.Instance != null && BossGameSystem.Instance.IsBossMidPanic)
		{
			// Faster while IsBossMidPanic is set. Both axes of bossDir have size 1, so the actual
			// speed is about 1.41 times this value.
			speed = 2.5f;
		}

		bossPos.position += bossDir * Time.deltaTime * speed;
		if (bossPos.position.x < bossBL.position.x)
		{
			bossDir.x = 1;
		}
		if (bossPos.position.x > bossTR.position.x)
		{
			bossDir.x = -1;
		}
		if (bossPos.position.y < bossBL.position.y)
		{
			bossDir.y = 1;
		}
		if (bossPos.position.y > bossTR.position.y)
		{
			bossDir.y = -1;
		}


	}

	/// <summary>
	/// Destroys each enemy within 1.333 units of pos and adds 200 score for it. Destroy takes
	/// effect at the end of the frame, so the sprite swap still applies until then. Resetting
	/// numSpawned with a 5 s wait lets sub-games 1 and 2 spawn their fireballs or ghost again.
	/// </summary>
	public void Explode(Vector3 pos)
	{
		foreach (GameObject g in enemies)
		{
			if (g != null)
			{
				if ((g.transform.position - pos).magnitude < 1.333f)
				{
					InputManager.Instance.AddScore(g, 200, true, false);
					Destroy(g);
					if (g.GetComponent<SpriteRenderer>() != null)
					{
						g.GetComponent<SpriteRenderer>().sprite = ghost.GetComponent<SpriteRenderer>().sprite;
						numSpawned = 0;
						enemySpawnTimer = 5;
					}
				}
			}
		}
	}

	private void UpdateEnemies()
	{
		// The interval is added back rather than set, so time spent below zero carries into the
		// next wait.
		enemySpawnTimer -= Time.deltaTime;
		if (enemySpawnTimer < 0)
		{
			if (game.subGameNo == 0)
			{
				// Sub-game 0 spawns every 3 s, alternating spike balls and icicles.
				enemySpawnTimer += 3;

				switch (enemySpawnType)
				{
					case 0:
						int newIdx = GetNewEnemyPos(lastSpikePos);
						lastSpikePos = newIdx;

						// After 10 s of play, spike balls come in pairs, one entering from each
						// side in different lanes.
						if (gameTimer > 10)
						{
							int left = GetNewEnemyPos(lastSpikePos);
							lastSpikePos = left;

							// Spike balls start 4 units beyond the left or right column of their
							// row, and dir points them across the board.
							WreckingEnemySpike r = SpawnEnemy(GetPos(0, newIdx) + new Vector3(-3.9999957f, 0, 0), enemySpikeBall).GetComponent<WreckingEnemySpike>();
							r.dir = 1;
							enemies.Add(r.gameObject);
							r = SpawnEnemy(GetPos(5, left) + new Vector3(3.9999957f, 0, 0), enemySpikeBall).GetComponent<WreckingEnemySpike>();
							r.dir = -1;
							enemies.Add(r.gameObject);
						}
						else
						{
							if (game.GetRandInt(0, 2, randIdx2++) == 0)
							{
								WreckingEnemySpike s = SpawnEnemy(GetPos(0, newIdx) + new Vector3(-3.9999957f, 0, 0), enemySpikeBall).GetComponent<WreckingEnemySpike>();
								s.dir = 1;
								enemies.Add(s.gameObject);
							}
							else
							{
								WreckingEnemySpike s = SpawnEnemy(GetPos(5, newIdx) + new Vector3(3.9999957f, 0, 0), enemySpikeBall).GetComponent<WreckingEnemySpike>();
								s.dir = -1;
								enemies.Add(s.gameObject);
							}
						}
						break;
					case 1:
						newIdx = GetNewEnemyPos(lastIciclePos);
						lastIciclePos = newIdx;
						// Icicles start 2.65 units above the top row of their column; after 20 s a
						// second one falls in another column.
						GameObject o = SpawnEnemy(GetPos(newIdx, 5) + new Vector3(0, 2.65f, 0), enemyIcicle);
						enemies.Add(o);
						if (gameTimer > 20)
						{
							int second = GetNewEnemyPos(lastIciclePos);
							lastIciclePos = second;
							o = SpawnEnemy(GetPos(second, 5) + new Vector3(0, 2.65f, 0), enemyIcicle);
							enemies.Add(o);
						}
						break;
				}
				enemySpawnType = 1 - enemySpawnType;
			}
			if (game.subGameNo == 1)
			{
				// Sub-game 1 first sends two fireballs from the corner furthest from the player,
				// the second one faster by 1, then spike balls every 5 s.
				if (numSpawned < 2)
				{
					Vector3 pos = GetFurthestPos();

					GameObject o = Utils.Spawn(fireball, transform, pos);
					enemies.Add(o);

					if (numSpawned == 1)
					{
						o.GetComponent<WreckingFireball>().speed++;
					}
					numSpawned++;
					enemySpawnTimer += 5;
				}
				else
				{

					int newIdx = GetNewEnemyPos(lastSpikePos);
					lastSpikePos = newIdx;

					if (game.GetRandInt(0, 2, randIdx2++) == 0)
					{
						WreckingEnemySpike s = SpawnEnemy(GetPos(0, newIdx) + new Vector3(-3.9999957f, 0, 0), enemySpikeBall).GetComponent<WreckingEnemySpike>();
						s.dir = 1;
						enemies.Add(s.gameObject);
					}
					else
					{
						WreckingEnemySpike s = SpawnEnemy(GetPos(5, newIdx) + new Vector3(3.9999957f, 0, 0), enemySpikeBall).GetComponent<WreckingEnemySpike>();
						s.dir = -1;
						enemies.Add(s.gameObject);
					}
					enemySpawnTimer += 5;
				}
			}
			if (game.subGameNo == 2)
			{
				// Sub-game 2 sends a single ghost from the furthest corner, then an icicle every 5
				// s.
				if (numSpawned < 1)
				{
					Vector3 pos = GetFurthestPos();

					GameObject o = Utils.Spawn(ghost, transform, pos);
					enemies.Add(o);
					numSpawned++;
					enemySpawnTimer += 5;
				}
				else
				{
					int newIdx = GetNewEnemyPos(lastIciclePos);
					lastIciclePos = newIdx;
					GameObject o = SpawnEnemy(GetPos(newIdx, 5) + new Vector3(0, 2.65f, 0), enemyIcicle);
					enemies.Add(o);
					enemySpawnTimer += 5;
				}
			}
		}
	}

	/// <summary>
	/// Starts from the player's own position (distance 0) and keeps the corner marker furthest from
	/// the player; with no markers, the player position is returned.
	/// </summary>
	Vector3 GetFurthestPos()
	{
		Vector3 bestPos = player.transform.position;
		for (int i = 0; i < cornerPositions.Length; i++)
		{
			if ((cornerPositions[i].transform.position - player.transform.position).magnitude
				> (bestPos - player.transform.position).magnitude)
			{
				bestPos = cornerPositions[i].transform.position;
			}
		}
		return bestPos;
	}

	/// <summary>
	/// Draws a lane until it differs from oldPos; randIdx2 advances on every draw, rerolls
	/// included.
	/// </summary>
	private int GetNewEnemyPos(int oldPos)
	{
		int newPos = game.GetRandInt(0, 6, randIdx2++);
		while (newPos == oldPos)
		{
			newPos = game.GetRandInt(0, 6, randIdx2++);
		}
		return newPos;
	}

	private GameObject SpawnEnemy(Vector3 pos, GameObject obj)
	{
		GameObject o = Instantiate(obj, transform);
		o.SetActive(true);
		// Grid positions are made relative to the camera and raised by 0.66666, matching
		// UpdateBlockPositions, with z forced to 0.
		pos = pos + cam.transform.position + new Vector3(0, 0.66666f, 0);
		pos.z = 0;
		o.transform.position = pos;
		return o;
	}
	private void UpdateBlockPositions()
	{
		for (int i = 0; i < 6; i++)
		{
			for (int j = 0; j < 6; j++)
			{
				if (blocksInst[i + j * 6] != null)
				{
					Vector3 p = GetPos(i, j) + cam.transform.position + new Vector3(0, 0.66666f, 0);
					p.z = 0;
					blocksInst[i + j * 6].transform.position = p;
				}
			}
		}
	}

	/// <summary>
	/// Turns a cell into a local offset: (2, 3) gives bottomLeft + (2 * spacing.x, 3 * spacing.y).
	/// Callers add the camera position.
	/// </summary>
	private Vector3 GetPos(int x, int y)
	{
		return bottomLeft + new Vector3(spacing.x * x, spacing.y * y, 0);
	}

	/// <summary>
	/// Runs when the punch animation finishes. On the board it wrecks the block in the player's
	/// cell, or with the bom power active every block sharing that block's sprite. In boss battles
	/// it damages the boss if the player is within 1 unit of it.
	/// </summary>
	void Hit()
	{
		//Find block to hit
		if (!game.isBossBattle)
		{
			int idx = playX + playY * 6;
			if (blocksInst[idx] != null)
			{

				// This punch uses up the power. Blocks are wrecked with score 50, and CheckFalling
				// is called straight away rather than waiting for the pending count.
				if (bom.activeSelf)
				{
					specialBlockTimer = 5;
					PlaySFX(explodeAudio, true);
					bom.SetActive(false);
					SpriteRenderer ren = blocksInst[idx].GetComponent<SpriteRenderer>();
					Dictionary<int, GameObject> destroyOrder = new Dictionary<int, GameObject> { };
					for (int x = 0; x < 6; x++)
					{
						for (int y = 0; y < 6; y++)
						{
							int idx2 = x + y * 6;
							if (blocksInst[idx2] != null && blocksInst[idx2].GetComponent<SpriteRenderer>().sprite == ren.sprite)
							{
								// Keys are unique cell indices, so Add cannot collide. Each key is
								// turned back into a column (key % 6) and a row (key / 6); for
								// example 14 gives (2, 2).
								destroyOrder.Add(x + y * 6, blocksInst[idx2]);
							}
						}
					}
					foreach (KeyValuePair<int, GameObject> g in destroyOrder)
					{
						int key = g.Key;
						int kx = key % 6;
						int ky = key / 6;
						g.Value.GetComponent<WreckingBlock>().StartWreck(this, kx, ky, 50, null);
						blocksDestroyPending++;
						blocksInst[key] = null;
					}
					CheckFalling();
				}
				else
				{
					PlaySFX(hitAudio, true);
					blocksInst[idx].GetComponent<WreckingBlock>().StartWreck(this, playX, playY, 50, null);
					blocksInst[idx] = null;
					blocksDestroyPending++;
				}
				return;
			}
		}
		else
		{
			// Distance is measured from 0.6666 above the player's position to the boss.
			if ((player.transform.position + new Vector3(0, 0.6666f, 0) - bossPos.transform.position).magnitude < 1)
			{
				PlaySFX(hitAudio, true);
				spiderHurtTimer = 0.5f;

				BossGameSystem.enemyHP -= spiderBossHPDeduct;
			}
		}
	}

	/// <summary>
	/// Handles the end of one wreck at (x, y). It updates arcade goals, then wrecks orthogonal
	/// neighbours that match spr; for a bomb sprite it wrecks the row or column neighbours whatever
	/// their sprite. The counter rises for each neighbour started and drops once for this block, so
	/// CheckFalling waits until every started wreck has been reported.
	/// </summary>
	public void BlockDestroyed(int x, int y, Sprite spr, int score)
	{
		if (MainGameSystem.isArcadeMode)
		{
			switch (package.param2)
			{
				case 0:
					ArcadeBase.Quantity--;
					break;
				case 2:
					// Chain mode derives the chain from the score: score 50 gives 0 and 100 gives
					// 10. Quantity keeps the highest value, and scores of 1000 or more are
					// ignored.
					if (score < 1000)
						ArcadeBase.Quantity = Mathf.Max(ArcadeBase.Quantity, ((score - 50) / 5));
					break;
			}
		}
		// Wrecking the pow block arms the bom power for the next punch.
		if (spr == powBlock)
		{
			bom.SetActive(true);
		}
		bool destructionOccur = false;
		for (int i = 0; i < 6; i++)
		{
			for (int j = 0; j < 6; j++)
			{
				int idx = i + j * 6;
				// Manhattan distance 1 or less selects the cell and its four neighbours. The
				// wrecked cell itself was emptied when its wreck started.
				if (blocksInst[idx] != null && Mathf.Abs(x - i) + Mathf.Abs(y - j) <= 1)
				{
					SpriteRenderer ren = blocksInst[idx].GetComponent<SpriteRenderer>();
					if (spr == bombLeftRightBlock && y == j)
					{
						blocksInst[idx].GetComponent<WreckingBlock>().StartWreck(this, i, j, score, spr);
						blocksInst[idx] = null;
						blocksDestroyPending++;

						destructionOccur = true;
					}
					else if (spr == bombUpDownBlock && x == i)
					{
						blocksInst[idx].GetComponent<WreckingBlock>().StartWreck(this, i, j, score, spr);
						blocksInst[idx] = null;
						blocksDestroyPending++;

						destructionOccur = true;
					}
					else
					{
						if (ren.sprite == spr)
						{
							// A match made at score 100 or more allows a star block in the next
							// refill.
							if (score >= 100)
							{
								spawnStarBlock = true;
							}
							blocksInst[idx].GetComponent<WreckingBlock>().StartWreck(this, i, j, score, null);
							blocksInst[idx] = null;
							blocksDestroyPending++;

							destructionOccur = true;
						}
					}
				}
			}
		}
		// Balances the increment made when this block's wreck started.
		blocksDestroyPending--;
		if (blocksDestroyPending == 0)
		{
			CheckFalling();
		}

		if (destructionOccur)
		{
			PlaySFX(destroyAudio, false);
		}
	}

	/// <summary>
	/// Moves each block with an empty cell directly below into blocksFalling, then fills the top.
	/// Rows are scanned upward, so a block whose lower neighbour was just moved also moves, and a
	/// whole stack above a gap falls together. It does nothing during a fall or a boss battle;
	/// UpdateFalling calls it again after each one-row drop.
	/// </summary>
	private void CheckFalling()
	{
		if (falling || game.isBossBattle)
		{
			return;
		}
		for (int i = 0; i < 6; i++)
		{
			for (int j = 1; j < 6; j++)
			{
				int idx = i + j * 6;
				int idx2 = i + (j - 1) * 6;
				if (blocksInst[idx] != null && blocksInst[idx2] == null)
				{
					blocksFalling[idx] = blocksInst[idx];
					blocksInst[idx] = null;
				}
			}
		}
		AppendTopBlocks();
	}

	/// <summary>
	/// For each column with an empty cell, creates one block at row 6 in spawn slot i; a filled
	/// slot stops further spawns in that column this pass. Special blocks need a sub-game above 0,
	/// an expired specialBlockTimer and none already present. Otherwise a pending star block may be
	/// placed, or else a random ordinary block.
	/// </summary>
	private void AppendTopBlocks()
	{
		for (int i = 0; i < 6; i++)
		{
			for (int j = 0; j < 6; j++)
			{
				int idx = i + j * 6;
				if (blocksInst[idx] == null && blocksFalling[i] == null)
				{
					if (!spawnedSpecialBlock && specialBlockTimer < 0 && game.subGameNo > 0 && game.GetRandInt(0, 6, -1) == 3)
					{
						spawnedSpecialBlock = true;
						if (game.subGameNo == 1)
						{
							blocksFalling[i] = Instantiate(blastBlock);
							specialBlockTimer = 5;
						}
						else
						{
							blocksFalling[i] = Instantiate(game.GetRandInt(0, 2, -1) == 0 ? bombHBlock : bombVBlock);
						}
					}
					else if (spawnStarBlock && game.GetRandInt(0, 6, -1) == 3)
					{
						spawnStarBlock = false;
						blocksFalling[i] = Instantiate(starBlock);
					}
					else
					{
						blocksFalling[i] = Instantiate(blocks[game.GetRandInt(0, maxBlocks, -1)]);
					}
					blocksFalling[i].transform.parent = blockObject.transform;
					blocksFalling[i].SetActive(true);
					Vector3 p = GetPos(i, 6) + cam.transform.position + new Vector3(0, 0.66666f, 0);
					p.z = 0;
					blocksFalling[i].transform.position = p;
					// Setting falling lets UpdatePlayer drive UpdateFalling; zeroing fallTimer
					// makes the first step happen on the next frame.
					falling = true;
					fallTimer = 0;
					fallIdx = 0;

				}
			}
		}
	}

	/// <summary>
	/// Clears the flag that stops a second special block from spawning.
	/// </summary>
	public void ClearSpecialBlock()
	{
		spawnedSpecialBlock = false;
	}

	/// <summary>
	/// Every 0.05 s moves all falling blocks down by 0.3333. On the fourth step (0.2 s, 1.3333
	/// units), each block is committed one row lower and CheckFalling looks for the next drop.
	/// </summary>
	private void UpdateFalling()
	{
		if (game.isBossBattle)
		{
			return;
		}
		fallTimer -= Time.deltaTime;
		if (fallTimer < 0)
		{
			fallIdx++;
			for (int j = 0; j < 6; j++)
			{
				for (int i = 0; i < 6; i++)
				{
					int idx = i + j * 6;
					if (blocksFalling[idx] != null)
					{
						Vector3 p = blocksFalling[idx].transform.position;
						p.y -= 0.3333333f;
						blocksFalling[idx].transform.position = p;
					}
				}
			}
			fallTimer += 0.05f;
			if (fallIdx == 4)
			{
				falling = false;
				for (int j = 0; j < 6; j++)
				{
					for (int i = 0; i < 6; i++)
					{
						// Here j is the column and i the row. A block from row r lands in row r -
						// 1, and one from a spawn slot (row 0 of blocksFalling) lands in row 5,
						// index j + 30.
						int idx1 = j + i * 6;
						int idx2 = j + (i - 1) * 6;
						if (i == 0)
						{
							idx2 = j + (6) * 5;
						}
						if (blocksFalling[idx1] != null)
						{
							blocksInst[idx2] = blocksFalling[idx1];
							blocksFalling[idx1] = null;
						}
					}
				}
				CheckFalling();
			}
		}
	}

	void UpdateArcade()
	{
		switch (package.param2)
		{
			case 0://wreck quantity
				if (ArcadeBase.Quantity <= 0)
					MainArcadeSystem.arcadeSuccessFinish = true;
				break;
			case 1://score in one go
				// Example: with 500 still needed, a score rising from 1200 to 1350 leaves 350;
				// startScore then moves up so each gain counts once.
				ArcadeBase.Quantity -= (int)(MainGameSystem.score - startScore);
				startScore = MainGameSystem.score;

				if (ArcadeBase.Quantity <= 0)
					MainArcadeSystem.arcadeSuccessFinish = true;
				break;
			case 2:

				if(ArcadeBase.Quantity >= package.param3)
				{
					MainArcadeSystem.arcadeSuccessFinish = true;
				}

				// Capped at 99 so the value fits two digits; 123 would show 99.
				var clamped = Mathf.Min(ArcadeBase.Quantity, 99);

				ratioLeft[0].sprite = package.generalArcade.arcadeBase.scoreSprites[clamped/10];
				ratioLeft[1].sprite = package.generalArcade.arcadeBase.scoreSprites[clamped%10];
				break;
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Arcade goals are checked even while paused.
		if (MainGameSystem.isArcadeMode && package != null)
		{
			UpdateArcade();
		}

		if (Time.timeScale == 0)
		{
			// A button held through the pause does not punch on resume.
			punchHeld = true;
			return;
		}

		specialBlockTimer -= Time.deltaTime;
		gameTimer += Time.deltaTime;
		UpdatePlayer();
		UpdateEnemies();
		if (game.isBossBattle)
		{
			UpdateBoss();
		}
	}

	/// <summary>
	/// Runs, in order: falls, the death fall and respawn, movement interpolation, punch and move
	/// input, collectables and, when not flashing, hazard contact.
	/// </summary>
	private void UpdatePlayer()
	{
		if (falling)
		{
			UpdateFalling();
		}

		if (dead)
		{
			player.gameObject.SetActive(false);
			playerDead.SetActive(true);
			// The dead sprite falls with its speed growing by 10 units per second each second.
			// After 2 s the player reappears in the same cell with 3 s of flashing.
			playerDead.transform.position += new Vector3(0, -playerDeadTimer * 10 * Time.deltaTime, 0);
			playerDeadTimer += Time.deltaTime;
			if (playerDeadTimer > 2)
			{
				flashingTimer = 3;
				player.gameObject.SetActive(true);
				playerDead.SetActive(false);

				playerRen.sprite = playerIdle;
				playerUpAnimation.enabled = false;
				playerDownAnimation.enabled = false;
				playerDownAnimation.DisableAll();
				moveTrans = 0;
				dead = false;
			}
			return;
		}
		Vector3 newPos = GetPos(playX, playY);
		Vector3 newRen = newPos;
		bool spriteEnableState = true;
		if (moveTrans > 0)
		{
			moveTrans -= Time.deltaTime * 4;
			Vector3 oldPos = GetPos(playXTarget, playYTarget);
			switch (moveState)
			{
				case MoveState.Up:
					// Vertical moves hold moveTrans at 1 until the climb or drop animation ends,
					// and hide the player sprite in the meantime.
					moveTrans = playerUpAnimation.IsFinished() ? 0 : 1;
					spriteEnableState = false;
					break;
				case MoveState.Down:
					newPos = oldPos;
					moveTrans = playerDownAnimation.IsFinished() ? 0 : 1;
					spriteEnableState = false;
					break;
				case MoveState.Left:
					player.transform.localScale = new Vector3(-1, 1, 1);
					playerWalkAnimation.enabled = true;
					// oldPos is the target cell here, so at moveTrans 1 the player stands on the
					// current cell and at 0 on the target.
					newPos = Vector3.Lerp(oldPos, newPos, moveTrans);
					break;
				case MoveState.Right:
					player.transform.localScale = new Vector3(1, 1, 1);
					playerWalkAnimation.enabled = true;
					newPos = Vector3.Lerp(oldPos, newPos, moveTrans);
					break;
			}

			// newRen is the point used for hazard checks.
			newRen = Vector3.Lerp(oldPos, newPos, moveTrans);
			if (moveTrans <= 0)
			{
				playerRen.sprite = playerIdle;
				// Move complete: the target becomes the current cell.
				playX = playXTarget;
				playY = playYTarget;
				playerUpAnimation.DisableAll();
				playerUpAnimation.enabled = false;
				playerDownAnimation.enabled = false;
				spriteEnableState = true;

				newPos = oldPos;
			}
		}

		newPos = cam.transform.position + newPos;
		newPos.z = 0;
		player.transform.position = newPos;

		newRen = cam.transform.position + newRen;
		newRen.z = 0;

		if (punching)
		{
			if (playerPunchAnimation.IsFinished())
			{
				Hit();
				punching = false;
				playerRen.sprite = playerIdle;
				playerPunchAnimation.enabled = false;
				punchHeld = true;
			}
		}
		// Input is read only when no move, collision or punch is in progress; otherwise a new
		// press is buffered in nextPunch.
		if (moveTrans <= 0 && collisionTimer <= 0 && !punching)
		{
			if (InputManager.Instance.GetButton(playerNo) || nextPunch)
			{
				if (!punchHeld)
				{
					punching = true;
					playerWalkAnimation.enabled = false;
					playerPunchAnimation.enabled = true;
					playerPunchAnimation.Restart();
				}
			}
			else
			{
				punchHeld = false;
			}
			nextPunch = false;
			if (!punching)
			{
				Vector2 inp = InputManager.Instance.GetMovement(playerNo);
				bool success = false;
				// Directions are tried in the order left, right, down, up, and only the first
				// in-bounds one is taken.
				if (inp.x < -0.5f && !success)
				{
					success = MoveTo(-1, 0, MoveState.Left);
				}
				if (inp.x > 0.5f && !success)
				{
					success = MoveTo(1, 0, MoveState.Right);
				}
				if (inp.y < -0.5f && !success)
				{
					success = MoveTo(0, -1, MoveState.Down);
				}
				if (inp.y > 0.5f && !success)
				{
					success = MoveTo(0, 1, MoveState.Up);
				}
				if (success)
				{
					switch (moveState)
					{
						case MoveState.Up:
							playerUpAnimation.enabled = true;
							playerUpAnimation.Restart();
							spriteEnableState = false;
							break;
						case MoveState.Down:
							playerDownAnimation.enabled = true;
							playerDownAnimation.Restart();
							// A downward move snaps the player to the lower cell at once, and the
							// drop animation shows the way down.
							Vector3 targetPos = GetPos(playXTarget, playYTarget);
							targetPos = cam.transform.position + targetPos;
							targetPos.z = 0;
							player.transform.position = targetPos;
							spriteEnableState = false;
							break;
					}
				}
				else
				{
					playerRen.sprite = playerIdle;
					playerWalkAnimation.enabled = false;
				}
			}
		}
		else
		{
			if (InputManager.Instance.GetButton(playerNo))
			{
				if (!punchHeld)
				{
					nextPunch = true;
				}
			}
		}
		if (invincible > 0)
		{
			invincible -= Time.deltaTime;
		}
		if (collisionTimer > 0)
		{
			collisionTimer -= Time.deltaTime;
			invincible = 0;
			if (collisionTimer <= 0)
			{
				flashingTimer = 2;
				collisionTimer = 0;
			}
		}

		if (moveTrans > 0 && collisionTimer <= 0)
		{
			moveTimer -= Time.deltaTime * 1;
			if (moveTimer < 0)
			{
				moveTimer += 0.1f;
			}
		}

		// Anything on physics layer 7 within a 0.5 box around the player is collected.
		Collider2D[] col = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.5f, 0.5f), 0, 1 << 7);
		foreach (Collider2D c in col)
		{
			Collectable collect = c.gameObject.GetComponent<Collectable>();
			if (collect != null)
			{
				collect.Collect(gameObject);
			}
		}

		// While flashing, the player blinks every 0.05 s, and the return skips the hazard check
		// below, so no hit can land.
		if(flashingTimer > 0)
		{
			player.GetComponent<SpriteRenderer>().enabled = Utils.AlternateWithinTimer(flashingTimer, 0.05f) && spriteEnableState;
			playerDownAnimation.SetSpriteEnableStateAll(Utils.AlternateWithinTimer(flashingTimer, 0.05f));
			flashingTimer -= Time.deltaTime;
			return;
		}
		else
		{
			player.GetComponent<SpriteRenderer>().enabled = spriteEnableState;
			playerDownAnimation.SetSpriteEnableStateAll(true);
		}

		// Hazards on layer 9 are tested with a 0.333 box around the interpolated position, raised
		// by 0.66666 to match the board offset.
		Collider2D[] cols2 = Physics2D.OverlapBoxAll(newRen + new Vector3(0, 0.66666f, 0), new Vector2(0.333f, 0.333f), 0, 1 << 9);
		foreach (Collider2D c in cols2)
		{
			if (c.gameObject != null)
			{
				if (!dead)
				{
					PlaySFX(deathAudio, true);
				}
				dead = true;
				playerDeadTimer = 0;
				playerDead.transform.position = player.transform.position;
				// Each overlapping hazard collider takes boss-fight HP and an arcade life; the
				// death sound plays only for the first.
				BossGameSystem.playerHP -= spiderPlayerHPDeduct;
				MainArcadeSystem.numLives--;
			}
		}
	}

	/// <summary>
	/// Starts a one-cell move if the target stays within columns and rows 0 to 5. It returns false
	/// at an edge so the caller can try the next direction.
	/// </summary>
	private bool MoveTo(int xs, int ys, MoveState ms)
	{
		if (playX + xs >= 0 && playY + ys >= 0 && playX + xs <= 5 && playY + ys <= 5)
		{
			moveTrans = 1;
			playXTarget = playX + xs;
			playYTarget = playY + ys;
			moveState = ms;
			return true;
		}
		return false;
	}
	/// <summary>
	/// Gives 5 s of invincibility; scoreIncrease restarts at 0 only when none was active.
	/// </summary>
	public void Invincible()
	{
		if (invincible <= 0)
		{
			scoreIncrease = 0;
		}
		invincible = 5;
	}
}

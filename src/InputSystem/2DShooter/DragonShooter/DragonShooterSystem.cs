/*
 * Builds an upward-scrolling shooter level out of tilemap sections and runs the player's flight,
 * firing and power-ups. Init hides the level's source tilemaps, cuts them into sections and lays
 * the first one onto target. Each Update then moves the player and camera up, and once the top
 * edge y comes into view, SetupRoom appends another section and advances y. Other objects call
 * SpawnExplosion, SpawnEnemyFire and CheckSpawnItem, and everything spawned is parented under
 * objectBase so Init can clear it. In arcade mode SetupArcadeGame fixes the level and section
 * count before Init, and rooms past that count come from arcadeEnd.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class DragonShooterSystem : MonoBehaviour
{
	[System.Serializable]
	public class DragonShooterLevel
	{
		public Tilemap source;

		public Tilemap source2;

		public Tilemap arcadeEnd;
	}

	public DragonShooterLevel[] levels;

	public Transform bulletBase;

	public Tilemap target;

	public Utils.ObjectAndTileReplace[] objectReplace;

	public Sprite separator;

	public AudioClip shoot;

	private int startY;

	private int x;

	/// <summary>
	/// Tile row where the next section is copied; it is the top of the built map and grows by each
	/// section's height.
	/// </summary>
	private int y;

	private int x2;

	private List<Utils.SectionData> sections;

	private List<Utils.SectionData> sections2;

	private List<Utils.SectionData> finishArea;
	private Tilemap finishAreaSource;

	/// <summary>
	/// Number of sections laid so far; only SetupArcadeGame resets it, Init does not.
	/// </summary>
	private int roomIdx;

	public GameObject objectBase;

	public GameObject explosion;

	public GameObject enemyFire;

	public GameObject doubleShot;

	public GameObject tripleShot;

	public GameObject greenGem;

	public List<Sprite> collisionSprites;

	public List<Sprite> collision2Sprites;

	public Camera cam;

	public DragonShooterBullet[] playerBullets;

	private Game game;

	private int prevIdx = -1;

	private GameObject skyBase;

	private int skyObjectY;

	private Tilemap source;

	private Tilemap source2;

	private Tilemap arcadeEnd;

	private int numShots = 1;

	public GameObject player;

	public SpriteRenderer playerRen;

	private Vector3 playerOrigin;

	private Vector3 camOrigin;

	public List<Sprite> buildings;

	public Sprite crate;

	public Sprite grass;

	public Sprite concrete;

	private GameObject extraShot;

	public AudioClip destroyObject;

	public AudioClip itemCollect;

	public AudioClip dragonHurt;

	private GeneralArcade.SetupGamePackage package;

	private int numSectionsLeft;

	private float vSpeed;

	/// <summary>
	/// Keeps firing possible for 0.1 s after a press, so a tap that lands during the cooldown still
	/// fires once the cooldown runs out.
	/// </summary>
	private float buttonHeldTimer;

	private float cooldown;

	/// <summary>
	/// Seconds left of the 2 s hurt state: above 1 the player is slowed and cannot fire, above 0 it
	/// flickers.
	/// </summary>
	private float hurtCooldown;

	private int spawnIdx;

	private int checkSpawnIdx;

	private void Start()
	{
		game = GetComponent<Game>();
		playerOrigin = player.transform.position;
		camOrigin = cam.transform.position;
		Init();
	}

	public void Init()
	{
		// Bullets, items and the objects placed by tile replacement are all children of
		// objectBase, so destroying them resets the level's runtime objects.
		if (objectBase != null)
		{
			foreach (Transform item in objectBase.transform)
			{
				Object.Destroy(item.gameObject);
			}
		}
		target.ClearAllTiles();
		// levels is indexed by the current subgame, so SetSubgame has to run before Init for the
		// right level to load.
		source = levels[game.subGameNo].source;
		source2 = levels[game.subGameNo].source2;
		arcadeEnd = levels[game.subGameNo].arcadeEnd;
		source.gameObject.SetActive(value: false);
		source2.gameObject.SetActive(value: false);
		target.gameObject.SetActive(value: true);
		skyBase = new GameObject("SkyBase");
		skyBase.transform.parent = base.transform;
		skyBase.transform.localPosition = Vector3.zero;
		// Sections are split at the separator sprite; startY from the first source sets the first
		// copy row, and the second source's start row is discarded.
		sections = Utils.BreakupTilemapVUp(source, separator, out startY);
		sections2 = Utils.BreakupTilemapVUp(source2, separator, out var _);
		y = startY;
		x = source.cellBounds.xMin;
		x2 = source2.cellBounds.xMin;
		skyObjectY = y + 5;
		numShots = 1;
		SetupRoom();
	}

	public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
	{
		this.package = package;
		game.SetSubgame(package.levelIdx);
		numSectionsLeft = package.param1;
		roomIdx = 0;
		Init();
		// The finish-area sections are cached and cut again only when arcadeEnd is a different
		// tilemap from the one they were built from.
		if (finishArea == null || finishAreaSource != arcadeEnd)
		{
			finishAreaSource = arcadeEnd;
			arcadeEnd.gameObject.SetActive(value: false);
			finishArea = Utils.BreakupTilemapVUp(arcadeEnd, separator, out var _);
		}
	}

	private void SetupRoom()
	{
		List<Utils.SectionData> currSectionList = sections;
		Tilemap source = this.source;
		int xToCopy = x;
		int randIdx = 0;
		// Rooms 4 and later, the fifth onward, come from the second source and are copied at that
		// source's left edge.
		if (roomIdx > 3)
		{
			currSectionList = sections2;
			source = source2;
			xToCopy = x2;
		}
		// Example: with param1 = 5, rooms 0 to 5 use the normal sections and room 6 onward uses
		// arcadeEnd, copied at the current xToCopy.
		if (MainGameSystem.isArcadeMode && numSectionsLeft > 0 && roomIdx > numSectionsLeft)
		{
			currSectionList = finishArea;
			source = arcadeEnd;
		}
		// The first room always uses section 0; later rooms draw from index 1 up and reroll a
		// repeat of prevIdx only when more than two sections exist.
		if (roomIdx > 0 && currSectionList.Count > 1)
		{
			do
			{
				randIdx = game.GetRandInt(1, currSectionList.Count);
			}
			while (randIdx == prevIdx && currSectionList.Count > 2);
		}
		prevIdx = randIdx;
		List<Sprite> spriteList = Utils.GetSpriteList(objectReplace);
		List<Sprite> destinationTileList = new List<Sprite>();
		Utils.CopyTilemapV(source, currSectionList, randIdx, target, xToCopy, y, null, destinationTileList, null, true);
		Utils.ReplaceObjectsVSetTile(source, target, currSectionList, randIdx, objectReplace, xToCopy, y, objectBase.transform, spriteList, null, null);
		// Example: a section spanning rows 10 to 22 moves y up by 12, the row where the next one
		// starts.
		y += currSectionList[randIdx].max - currSectionList[randIdx].min;
		roomIdx++;
	}

	private void Update()
	{
		UpdatePlayer();
		// Tests the cell at the level's horizontal middle on row y; a new section is added once
		// that cell is on screen, at most one per frame.
		if (Utils.WithinScreen(cam, target, (source.cellBounds.xMin + source.cellBounds.xMax) / 2, y))
		{
			SetupRoom();
		}
	}

	private void UpdatePlayer()
	{
		Vector2 movement = InputManager.Instance.GetMovement(game.mpPlayerNo);
		if (movement.y > 0.5f)
		{
			vSpeed = 8f;
		}
		else if (movement.y < -0.5f)
		{
			vSpeed = 1f;
		}
		else
		{
			vSpeed = 3f;
		}
		hurtCooldown -= Time.deltaTime;
		if (hurtCooldown > 0f)
		{
			if (hurtCooldown > 1f)
			{
				vSpeed = 1f;
			}
			playerRen.enabled = Utils.AlternateWithinTimer(hurtCooldown, 0.05f);
		}
		else
		{
			playerRen.enabled = true;
		}
		Vector3 camPos = cam.transform.position;
		Vector3 playerPos = player.transform.position;
		float xRange = 7.5f;
		float xSpeed = 9f;
		if (hurtCooldown > 1f)
		{
			xSpeed = 4f;
		}
		playerPos.x = Mathf.Clamp(playerPos.x + movement.x * xSpeed * Time.deltaTime, playerOrigin.x - xRange, playerOrigin.x + xRange);
		// The camera follows a quarter of the player's sideways offset: a player 4 units right of
		// its origin puts the camera 1 unit right of its own.
		camPos.x = camOrigin.x + (playerPos.x - playerOrigin.x) * 0.25f;
		// The camera and player climb by the same amount, so the player holds its screen height
		// while the map scrolls past.
		camPos.y += vSpeed * Time.deltaTime;
		playerPos.y += vSpeed * Time.deltaTime;
		player.transform.position = playerPos;
		cam.transform.position = camPos;
		int playerNo = game.mpPlayerNo;
		cooldown -= Time.deltaTime;
		buttonHeldTimer -= Time.deltaTime;
		if (InputManager.Instance.GetButton(playerNo) || buttonHeldTimer > 0f)
		{
			if (InputManager.Instance.GetButton(playerNo))
			{
				buttonHeldTimer = 0.1f;
			}
			// Bullets add vSpeed to their upward speed so they outrun the climb. Only one numShots
			// branch matches, and more shots mean a longer cooldown (0.1, 0.15 or 0.2 s).
			if (cooldown < 0f && hurtCooldown < 1f)
			{
				InputManager.PlaySFX(shoot);
				if (numShots == 3)
				{
					SpawnBullet(playerBullets[0], new Vector3(0f, vSpeed + 8f));
					SpawnBullet(playerBullets[1], new Vector3(-2f, vSpeed + 6f, 0f));
					SpawnBullet(playerBullets[2], new Vector3(2f, vSpeed + 6f, 0f));
					cooldown = 0.2f;
				}
				if (numShots == 2)
				{
					SpawnBullet(playerBullets[1], new Vector3(-1f, vSpeed + 6f, 0f));
					SpawnBullet(playerBullets[2], new Vector3(1f, vSpeed + 6f, 0f));
					cooldown = 0.15f;
				}
				if (numShots == 1)
				{
					SpawnBullet(playerBullets[0], new Vector3(0f, vSpeed + 8f));
					cooldown = 0.1f;
				}
			}
		}
		// A hit starts the 2 s hurt state and drops the weapon to a single shot; the hurtCooldown
		// check keeps a hit from restarting that state.
		if (Utils.FindCollisions(player.transform.position, new Vector2(0.15f, 0.15f), 9).Length != 0 && hurtCooldown <= 0f)
		{
			hurtCooldown = 2f;
			numShots = 1;
			InputManager.PlaySFX(dragonHurt, true);
		}
		// Collectable components are collected. A name containing Double or Triple sets the shot
		// count, destroys the pickup and ends the scan, so only one upgrade applies per frame.
		Collider2D[] cols = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.5f, 0.5f), 0f, 128);
		for (int i = 0; i < cols.Length; i++)
		{
			Collectable collectable = cols[i].gameObject.GetComponent<Collectable>();
			if (collectable != null)
			{
				collectable.Collect(base.gameObject);
			}
			if (cols[i].gameObject.name.Contains("Double"))
			{
				numShots = 2;
				Object.Destroy(cols[i].gameObject);
				InputManager.PlayNoiseSFX(itemCollect);
				break;
			}
			if (cols[i].gameObject.name.Contains("Triple"))
			{
				numShots = 3;
				Object.Destroy(cols[i].gameObject);
				InputManager.PlayNoiseSFX(itemCollect);
				break;
			}
		}
	}

	private void SpawnBullet(DragonShooterBullet bullet, Vector3 vel)
	{
		DragonShooterBullet dragonShooterBullet = Object.Instantiate(bullet, bulletBase.transform.position, base.transform.rotation, objectBase.transform);
		dragonShooterBullet.vel = vel;
		dragonShooterBullet.gameObject.SetActive(value: true);
	}

	public void SpawnExplosion(Vector3 pos)
	{
		Utils.Spawn(explosion, objectBase.transform, pos);
	}

	public void SpawnEnemyFire(Vector3 origin, float speed = 3f)
	{
		GameObject obj = Utils.Spawn(enemyFire, objectBase.transform, origin);
		obj.GetComponent<DragonShooterBullet>().vel = (player.transform.position - obj.transform.position).normalized * speed;
	}

	public void CheckSpawnItem(Vector3 pos)
	{
		// An item spawns only when the roll from 0 to 12 returns 0; checkSpawnIdx is passed as a
		// per-call counter.
		if (game.GetRandInt(0, 12, checkSpawnIdx++) == 0)
		{
			SpawnItem(pos);
		}
	}

	public void SpawnItem(Vector3 pos)
	{
		int extraShotSpawned = 0;
		bool canSpawnShot = true;
		// An upgrade still in play blocks another one. If it has dropped more than 8 units below
		// the camera, it is destroyed and the slot is freed. A collected, destroyed upgrade
		// already compares as null.
		if (extraShot != null)
		{
			if (extraShot.transform.position.y < cam.transform.position.y - 8f)
			{
				Object.Destroy(extraShot);
				extraShot = null;
			}
			else
			{
				canSpawnShot = false;
			}
		}
		GameObject prefab = greenGem;
		// A roll of 1 offers an upgrade: a double shot when holding one shot, or a triple shot
		// when holding two and a second roll also gives 1. Otherwise the green gem stays.
		if (game.GetRandInt(0, 4, spawnIdx++) == 1 && canSpawnShot)
		{
			if (numShots == 1)
			{
				prefab = doubleShot;
				extraShotSpawned = 1;
			}
			if (numShots == 2 && game.GetRandInt(0, 4, spawnIdx++) == 1)
			{
				prefab = tripleShot;
				extraShotSpawned = 1;
			}
		}
		GameObject obj = Utils.Spawn(prefab, objectBase.transform, pos);
		if (extraShotSpawned != 0)
		{
			extraShot = obj;
		}
	}

	public void DragonDestroyed()
	{
	}
}

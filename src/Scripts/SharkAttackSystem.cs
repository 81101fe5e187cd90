/*
 * Runs an upward-scrolling swimming minigame in which the world is built from stacked tilemap
 * sections, the camera follows the player upward and a shark chases from below. Start splits two
 * source tilemaps into vertical sections, and SetupRoom stamps one section above the last each
 * time the top of the built area comes on screen. Each frame Update moves the player first, then
 * the shark once the camera has risen past 2 units, then adds rooms and cycles the bubbles.
 * deathTimer and flashTimer form a shared hurt state: the player's controls stop while it runs,
 * and the shark backs off.
 */
using UnityEngine.Tilemaps;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using static Utils;
public class SharkAttackSystem : MonoBehaviour
{
	public Tilemap source;
	public Tilemap source2;
	public Tilemap target;
	public Tilemap targetCollision;
	public Tilemap targetCollision2;
	public ObjectReplace[] objectReplace;
	public Sprite separator;
	List<SectionData> sections;
	List<SectionData> sections2;
	public GameObject objectBase;
	public List<Sprite> collisionSprites;
	public List<Sprite> collision2Sprites;
	public Camera cam;
	public Transform player;
	public Transform shark;
	public GameObject bubble;
	public Transform bubbleBase;
	public BoxCollider2D playerColl;
	public GameObject eel, sawfish;
	public GameObject redGem;
	public int randIdx { get; set; }
	public int randIdx2 { get; set; }
	public int randEelIdx { get; set; }
	public int randSawFishIdx { get; set; }

	public float bubbleXDist = 4;
	public float bubbleYDist = 2;

	int startY;
	int x;
	int y;
	int x2;
	int roomIdx;
	int prevIdx = -1;
	List<GameObject> bubbles;
	int nextRedGem;
	int redGemRandIdx;

	float buttonVel;
	bool buttonHeld;

	Vector3 playerVel;
	Vector3 dir = new Vector3(0, 1, 0);

	int animNo;
	float animTimer;

	/// <summary>
	/// Facing vectors indexed 0 to 7, starting straight up and turning counterclockwise in 45
	/// degree steps. UpdatePlayerDir uses the same index to pick the active object in playerDirs.
	/// </summary>
	Vector3[] playerVec = { new Vector3(0, 1, 0), new Vector3(-1, 1, 0), new Vector3(-1, 0, 0), new Vector3(-1, -1, 0), new Vector3(0, -1, 0), new Vector3(1, -1, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) };
	public GameObject[] playerDirs;
	int dirVal;

	float totalDist;
	float spawnDist;
	float distBeforeSpawn;

	float deathTimer;
	float flashTimer;

	int deathSpiral;
	float deathSpiralTimer;
	public AudioClip explode, swimStroke, death;
	float sharkXVel;


	public Game game
	{
		get;
		set;
	}

	void Start()
	{
		game = GetComponent<Game>();
		source.gameObject.SetActive(false);
		source2.gameObject.SetActive(false);
		target.gameObject.SetActive(true);
		targetCollision.gameObject.SetActive(true);
		targetCollision2.gameObject.SetActive(true);
		sections = Utils.BreakupTilemapVUp(source, separator, out startY);
		sections2 = Utils.BreakupTilemapVUp(source2, separator, out _);
		y = startY;
		x = source.cellBounds.xMin;
		x2 = source2.cellBounds.xMin;

		// The first red gem becomes due once the built height passes startY + 30. Each swap after
		// that moves the threshold up by 25.
		nextRedGem = y + 30;
		SetupRoom();
		UpdatePlayerDir(0);

		int bubbleCount = 10;
		bubbles = new List<GameObject>();
		List<float> xPositions = new List<float>();
		for (int i = 0; i < bubbleCount; i++)
		{
			// Spreads the 10 bubble x positions evenly from -bubbleXDist to +bubbleXDist, so with
			// the default 4 the step is 8/9, about 0.89.
			xPositions.Add(Mathf.Lerp(-bubbleXDist, bubbleXDist, (float)i / (bubbleCount-1)));
		}
		// Shuffles the x positions by swapping each slot with a random slot from itself onward, so
		// each evenly spread height below gets a random column.
		for (int i = 0; i < xPositions.Count-1; i++)
		{
			int rand = game.GetRandInt(i, xPositions.Count, -1);
			float temp = xPositions[i];
			xPositions[i] = xPositions[rand];
			xPositions[rand] = temp;
		}
		for (int i = 0; i < bubbleCount; i++)
		{
			GameObject spawn = Utils.Spawn(bubble, bubbleBase, bubbleBase.transform.position);
			float dist = Mathf.Lerp(-bubbleYDist, bubbleYDist, (float)i / (bubbleCount-1));
			spawn.transform.localPosition = new Vector3(xPositions[i], dist, 0);
			bubbles.Add(spawn);
		}

		// Sets the camera rise needed before the first enemy spawns. UpdatePlayer shortens this
		// gap after each spawn.
		distBeforeSpawn = 8;
		spawnDist = distBeforeSpawn;
	}

	void SetupRoom()
	{
		List<SectionData> placed = sections;
		Tilemap sourceInstance = source;
		int placedX = x;
		int idx = 0;
		// Rooms 0 to 4 come from source and later rooms from source2. Room 0 always uses section
		// 0, and later rooms pick from section 1 upward.
		if (roomIdx > 4)
		{
			placed = sections2;
			sourceInstance = source2;
			placedX = x2;
		}

		if (roomIdx > 0)
		{
			// Retries up to 1000 times for an index that differs from the previous room's. prevIdx
			// is shared across both section lists.
			int attempts = 0;
			do
			{
				idx = game.GetRandInt(1, placed.Count,-1);
				attempts++;
			} while (idx == prevIdx && attempts <= 1000);
		}
		prevIdx = idx;

		List<Sprite> replaceSpr = Utils.GetSpriteList(objectReplace); 
		List<Sprite> allCheckSprs = new List<Sprite>(); allCheckSprs.AddRange(replaceSpr); allCheckSprs.AddRange(collisionSprites); allCheckSprs.AddRange(collision2Sprites);
		// The first copy passes the combined replace and collision sprite list and the second
		// passes only collisionSprites, so the two target layers receive different tile subsets of
		// the same section.
		Utils.CopyTilemapV(sourceInstance, placed, idx, target, placedX, y, null, allCheckSprs);
		Utils.CopyTilemapV(sourceInstance, placed, idx, targetCollision, placedX, y, collisionSprites, null);
		var spawned = Utils.ReplaceObjectsV(sourceInstance, target, placed, idx, objectReplace, placedX, y, objectBase.transform, replaceSpr);
		// Moves the build height up by the section's height, so the next room sits directly above
		// this one.
		y += placed[idx].max - placed[idx].min;

		// Picks up to 1000 random spawned objects, looking for one whose name contains
		// "Gem-Green", and swaps it for a red gem. Setting count to 100000 ends the loop. If no
		// green gem is found, nextRedGem is unchanged, so the next room tries again.
		if (y > nextRedGem)
		{
			int count = 0;
			while (count < 1000)
			{
				int rand = game.GetRandInt(0, spawned.Count,redGemRandIdx++);
				count++;
				if (spawned[rand].name.Contains("Gem-Green"))
				{
					nextRedGem += 25;
					count = 100000;
					Utils.Spawn(redGem, objectBase.transform, spawned[rand].transform.position);
					Destroy(spawned[rand]);
				}
			}
		} 

		roomIdx++;
	}

	bool IsClear(Vector3Int v)
	{
		// Scans an 8 by 6 block of cells around v (x from -4 to 3, y from -3 to 2) on all three
		// target layers. Any tile in that block means the area is not clear.
		for (int x = -4; x < 4; x++)
		{
			for (int y = -3; y < 3; y++)
			{
				if (targetCollision.GetTile<Tile>(new Vector3Int(v.x + x, v.y + y, 0)) != null)
				{
					return false;
				}
				if (targetCollision2.GetTile<Tile>(new Vector3Int(v.x + x, v.y + y, 0)) != null)
				{
					return false;
				}
				if (target.GetTile<Tile>(new Vector3Int(v.x + x, v.y + y, 0)) != null)
				{
					return false;
				}
			}
		}
		return true;
	}

	void UpdatePlayerDir(int dir)
	{
		for (int i = 0; i < playerDirs.Length; i++)
		{
			playerDirs[i].SetActive(i == dir);
		}
		this.dir = playerVec[dir];
		dirVal = dir;
	}

	void Update()
	{
		UpdatePlayer();
		if (totalDist > 2) UpdateShark();
		// Adds at most one room per frame while the current build height, taken at the source's
		// middle column, is within the camera view.
		if (Utils.WithinScreen(cam, target, (source.cellBounds.xMin + source.cellBounds.xMax) / 2, y)) {
			SetupRoom();
		}
		for (int i = 0; i < bubbles.Count; i++)
		{
			var temp = bubbles[i].transform.localPosition;
			temp.y += Time.deltaTime * 4;
			// Wraps a bubble from above +bubbleYDist down by the full 2 * bubbleYDist span, which
			// keeps the spacing between bubbles.
			if (temp.y > bubbleYDist)
			{
				temp.y -= bubbleYDist * 2;
			}
			bubbles[i].transform.localPosition = temp;
		}
	}

	void UpdatePlayer()
	{
		// While hurt, the player spins through the 8 facings, one step every 0.075 s, starting
		// from the facing held when hit. After 1.5 s the facing resets to up and a 2 s flash
		// begins. The early return skips movement, camera scrolling and collisions.
		if (deathTimer > 0)
		{
			UpdatePlayerDir(deathSpiral % 8);
			deathSpiralTimer -= Time.deltaTime;
			deathTimer -= Time.deltaTime;
			if (deathSpiralTimer < 0)
			{
				deathSpiralTimer += 0.075f;
				deathSpiral++;
			}
			if (deathTimer < 0)
			{
				UpdatePlayerDir(0);
				flashTimer = 2;
			}
			return;
		}
		else
		{
			Vector2 movement = InputManager.Instance.GetMovement(game.mpPlayerNo);
			// Each axis must pass 0.5 to count. With neutral input the last facing is kept.
			if (movement.x < -0.5f)
			{
				if (movement.y < -0.5f)
				{
					UpdatePlayerDir(3);
				}
				else if (movement.y > 0.5f)
				{
					UpdatePlayerDir(1);
				}
				else
				{
					UpdatePlayerDir(2);
				}
			}
			else if (movement.x > 0.5f)
			{
				if (movement.y < -0.5f)
				{
					UpdatePlayerDir(5);
				}
				else if (movement.y > 0.5f)
				{
					UpdatePlayerDir(7);
				}
				else
				{
					UpdatePlayerDir(6);
				}
			}
			else
			{
				if (movement.y < -0.5f)
				{
					UpdatePlayerDir(4);
				}
				else if (movement.y > 0.5f)
				{
					UpdatePlayerDir(0);
				}
			}
			if (Utils.ButtonPressedThisFrame(game.mpPlayerNo, ref buttonHeld))
			{
				// Each new press adds a 0.4 impulse along the facing, and the result is capped at
				// length 1. For example, three straight-up presses give 0.4, then 0.8, then 1.0. A
				// diagonal facing vector has length √2, so one diagonal press adds about 0.57.
				playerVel += dir * 0.4f;
				if (playerVel.magnitude > 1) playerVel = playerVel.normalized;
				animNo = 0;
				animTimer = 0.1f;
				
				InputManager.PlaySFX(swimStroke);
			}
		}
		var spr = playerDirs[dirVal].GetComponent<SpriteRenderer>();
		spr.sprite = playerDirs[dirVal].GetComponent<SpriteAnimation>().spr[animNo];
		Utils.ProcessFlashTimer(ref flashTimer, spr, 0.05f);
		if (animTimer > 0 && animNo < 2)
		{
			animTimer -= Time.deltaTime;
			if (animTimer <= 0)
			{
				animNo++;
				animTimer = 0.1f;
			}
		}

		// Works in camera-relative space. Horizontal position is clamped to ±4.65, and any
		// velocity pushing past that edge is zeroed.
		var pos = player.transform.position - cam.transform.position;
		float camBounds = 4.65f;
		if (pos.x < -camBounds)
		{
			pos.x = -camBounds;
			if (playerVel.x < 0) playerVel.x = 0;
		}
		if (pos.x > camBounds)
		{
			pos.x = camBounds;
			if (playerVel.x > 0) playerVel.x = 0;
		}

		// A negative GetDist result is taken as overlap on that side. The player is shifted out by
		// that amount, and velocity toward the wall is cleared, but only if the player was moving
		// into it.
		float dist = Utils.GetDist(new Vector3(0, -0.66666f, 0), player.transform, playerColl, 64, 2);
		if (dist < 0 && playerVel.y < 0)
		{
			player.transform.position += new Vector3(0, -dist, 0);
			playerVel.y = 0;
		}
		dist = Utils.GetDist(new Vector3(0, 0.66666f, 0), player.transform, playerColl, 64, 2);
		if (dist < 0 && playerVel.y > 0)
		{
			player.transform.position += new Vector3(0, dist, 0);
			playerVel.y = 0;
		}
		dist = Utils.GetDist(new Vector3(-0.66666f, 0, 0), player.transform, playerColl, 64, 2);
		if (dist < 0 && playerVel.x < 0)
		{
			player.transform.position += new Vector3(-dist, 0, 0);
			playerVel.x = 0;
		}
		dist = Utils.GetDist(new Vector3(0.66666f, 0, 0), player.transform, playerColl, 64, 2);
		if (dist < 0 && playerVel.x > 0)
		{
			player.transform.position += new Vector3(dist, 0, 0);
			playerVel.x = 0;
		}

		if (pos.y < -2.2f)
		{
			// Eases the player back up toward -2.2 at a speed proportional to the gap. For
			// example, from -3.2 at 60 fps the player moves about 0.025 in one frame.
			pos.y = Mathf.MoveTowards(pos.y, -2.2f, (-2.2f - pos.y) * Time.deltaTime * 1.5f);
		}
		player.transform.position = pos + cam.transform.position;
		// When the player rises above -1 relative to the camera, the camera moves up by the
		// overshoot. That same amount is added to totalDist and taken from spawnDist.
		if (pos.y > -1)
		{
			cam.transform.position -= new Vector3(0, -1 - pos.y, 0);
			totalDist -= (-1 - pos.y);
			spawnDist += (-1 - pos.y);
		}

		var overlap = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.15f, 0.15f), 0, 512);
		// Any hazard overlap while not flashing hurts the player, and overlapped spikes also start
		// their animation and explosion sound.
		if (overlap.Length > 0 && flashTimer <= 0)
		{
			for (int i = 0; i < overlap.Length; i++)
			{
				if (overlap[i].name.Contains("Spike"))
				{
					overlap[i].GetComponent<SpriteAnimation>().enabled = true;
					InputManager.PlayNoiseSFX(explode);
				}
			}
			PlayerHurt();
		}
		var collection = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.25f, 0.25f), 0, 128);
		foreach(var col in collection)
		{
			Collectable c = col.gameObject.GetComponent<Collectable>();
			if (c != null)
			{
				c.Collect(gameObject);
			}
		}

		if (spawnDist < 0)
		{
			// The gap between spawns shrinks by 2.5% per spawn, with a floor of 0.5 (8, then 7.8,
			// then 7.605). Each enemy appears 10 units above the camera. Eels are offset 0 to 12
			// units to the right, and sawfish 0 to 12 units to the left.
			spawnDist += distBeforeSpawn;
			distBeforeSpawn = Mathf.Max(0.5f, distBeforeSpawn * 0.975f);
			GameObject toSpawn = eel;
			var pos2 = cam.transform.position + new Vector3(0, 10, 0);
			pos2.z = 0;
			if (game.GetRandInt(0, 2, randIdx2++) == 0)
			{
				pos2 += new Vector3(game.GetRandFloat(0, 12, randIdx2++), 0, 0);
			}
			else
			{
				toSpawn = sawfish;
				pos2 += new Vector3(game.GetRandFloat(-12, 0, randIdx2++), 0, 0);
			}
			Utils.Spawn(toSpawn, objectBase.transform, pos2);
		}
		// Velocity decays by 0.5 per second, and each unit of velocity moves the player 4 units
		// per second.
		playerVel = Vector3.MoveTowards(playerVel, Vector3.zero, Time.deltaTime * 0.5f);
		if (playerVel.magnitude > 0)
		{
			player.transform.position += playerVel * Time.deltaTime * 4f;
		}
		buttonVel -= Time.deltaTime;
	}

	void PlayerHurt()
	{
		deathTimer = 1.5f;
		// The hurt spin starts from the current facing.
		deathSpiral = dirVal;
		deathSpiralTimer = 0.1f;
		InputManager.PlaySFX(death, true);
	}

	void UpdateShark()
	{
		// While the player is hurt or flashing, the shark sinks at 2 units per second.
		if (deathTimer > 0 || flashTimer > 0)
		{
			shark.transform.position -= Vector3.up * Time.deltaTime*2;
			return;
		}
		float yDist = player.transform.position.y - shark.transform.position.y;
		float xDist = player.transform.position.x - shark.transform.position.x;
		sharkXVel = Mathf.MoveTowards(sharkXVel, Mathf.Clamp(xDist, -1, 1), Time.deltaTime);

		var pos = shark.transform.position;
		// Horizontal velocity eases toward the clamped x gap at 1 per second. That velocity is
		// scaled by 5 when the player is more than 2 units above the shark, and by 1.5 otherwise.
		float xSpeed = yDist > 2 ? 5: 1.5f;
		pos.x += sharkXVel * Time.deltaTime * xSpeed;
		// Vertical speed follows the gap. With the player 3 units above, the shark rises at 4
		// units per second. With the player 1 unit below, it descends at 3 units per second.
		if (yDist < 0)
		{
			pos.y += (yDist * 2 - 1) * Time.deltaTime;
		}
		else
		{
			pos.y += (yDist + 1) * Time.deltaTime;
		}
		
		shark.transform.position = pos;
	}
}

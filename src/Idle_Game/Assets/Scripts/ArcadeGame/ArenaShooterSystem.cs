/*
 * Runs a top-down tile shooter. Init puts the player and camera back at their start, destroys
 * everything spawned under objectBase, and copies the level chosen by game.subGameNo into the
 * targetCollision tilemap, where object tiles become spawned objects. Each frame UpdatePlayer
 * reads input and moves the player by cast distances against walls. It then switches walk
 * animations, fires bullets, runs the hurt blink, picks up keys, touches barrels, opens key doors
 * and recenters the camera. Enemies claim tilemap cells in the enemies dictionary, which
 * IsSpaceFree checks along with wall tiles.
 */
using System.Collections.Generic;
using static GeneralArcade;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public class ArenaShooterSystem : MonoBehaviour {

	int prevIdx = -1;
	/// <summary>
	/// Aim index into playerShoots and playerBullets, matching playerAnims: 0 sideways, 1 up, 2
	/// down, 3 diagonal up, 4 diagonal down. Starts at 2, facing down.
	/// </summary>
	int curIdx = 2;
    public Tilemap[] levels;
	public Tilemap targetCollision;
	public Utils.ObjectReplace[] objectReplace;
	public Game game;
	public GameObject objectBase;
	public Camera cam;

	int startY;
	int x;
	int y;
	int x2;
	int roomIdx;
	int numKeys;

	Tilemap source;
	public GameObject player;
	public SpriteRenderer playerRen;
	Vector3 playerOrigin;
	Vector3 camOrigin;
	GameObject extraShot;
	public SpriteRenderer playerShootHead;

	public BoxCollider2D playerColl;
	/// <summary>
	/// Occupancy keyed by tilemap cell, so at most one object holds a cell.
	/// </summary>
	public Dictionary<Vector3Int,GameObject> enemies = new Dictionary<Vector3Int, GameObject>();
	public SpriteAnimation[] playerAnims;
	public Sprite[] playerShoots;
	public ArenaShooterBullet[] playerBullets;

	public GameObject shootSource;
	public GameObject playerKeyHUD;
	public GameObject playerKeyPlusHUD;

	public Sprite keyDoor1;
	public Sprite keyDoor2;
	public GameObject keyPos;

	public AudioClip enemyDestroy;
	public AudioClip shoot;
	public AudioClip keyGet;
	public AudioClip doorOpen;
	public AudioClip enemyShoot;

	SetupGamePackage package;
	int numSectionsLeft;
	
	void Start() {
		playerOrigin = player.transform.position;
		camOrigin = cam.transform.position;
		Init();
	}
	public void Init() {
		player.transform.position = playerOrigin;
		cam.transform.position = camOrigin;

		curAnim = playerAnims[2];
		curIdx = 2;
		numKeys = 0;
		playerRen.sprite = curAnim.spr[0];

		enemies = new Dictionary<Vector3Int, GameObject>();

		//clear all spawned objects
		if(objectBase != null) {
			// Destroy is deferred to the end of the frame, so removing children while iterating
			// the transform does not disturb the loop.
			foreach(Transform t in objectBase.transform) {
				Destroy(t.gameObject);
			}
		}

		//inactive all of the level structures for cleanup
		for(int i = 0; i < levels.Length; i++) {
			levels[i].gameObject.SetActive(false);
		}
		targetCollision.ClearAllTiles();
		// The chosen level stays inactive and only its tiles are copied into targetCollision, so
		// doors removed in ConsumeDoor change only the copy.
		source = levels[game.subGameNo];
		source.gameObject.SetActive(false);
		targetCollision.gameObject.SetActive(true);

		SetupRoom();
	}

	public void UnRegisterEnemy(GameObject obj) {
		// Uses the object's current cell, so it must still be in the cell it was registered under
		// or the entry remains.
		Vector3Int v = targetCollision.WorldToCell(obj.transform.position);
		if(enemies.ContainsKey(v)) {
			enemies.Remove(v);
		}
	}

	/// <summary>
	/// Returns false and keeps the existing entry when the cell is taken; the first object
	/// registered at a cell keeps it.
	/// </summary>
	public bool RegisterEnemy(GameObject obj) {
		Vector3Int v = targetCollision.WorldToCell(obj.transform.position);
		if(enemies.ContainsKey(v)) {
			return false;
		} else {
			enemies.Add(v, obj);
			return true;
		}
	}

	/// <summary>
	/// Free only when no enemy is registered there and targetCollision has no tile, door tiles
	/// included until consumed.
	/// </summary>
	public bool IsSpaceFree(Vector3Int pos) {
		if(enemies.ContainsKey(pos)) {
			return false;
		}
		if(targetCollision.GetTile<Tile>(pos) != null) {
			return false;
		}
		return true;
	}
	
	public void SetupArcadeGame(SetupGamePackage package) {
		this.package = package;
		// Must run before Init, which picks the level from game.subGameNo.
		game.SetSubgame(package.levelIdx);
		numSectionsLeft = package.param1; //number of section switches before game end.
		roomIdx = 0;
		Init();
	}
	
	void SetupRoom() {
		List<Sprite> sprList = Utils.GetSpriteList(objectReplace);
		Utils.CopyTilemap(source, targetCollision, null, sprList);
		List<GameObject> list = Utils.ReplaceObjects( source, targetCollision, objectReplace, objectBase.transform, sprList);
		print(list.Count);
	}
	float hurtCooldown;
	
	void Update() {
		UpdatePlayer();
	}
	
	bool lastButton = false;
	SpriteAnimation curAnim;
	float bulletCooldown;
	
	void UpdatePlayer() {
		Vector2 mv = InputManager.Instance.GetMovement(game.mpPlayerNo);

		hurtCooldown -= Time.deltaTime;
		if(hurtCooldown > 0) {
			playerRen.enabled = Utils.AlternateWithinTimer(hurtCooldown, 0.05f);
		} else {
			playerRen.enabled = true;
		}
		
		// Each cast measures open distance on one side against layer mask 64 (layer 6); above zero
		// means that side is open this frame.
		float distLeft = CheckCast(new Vector3(-0.6666f, 0, 0), player.transform, playerColl, 64);
		float distRight = CheckCast(new Vector3(0.6666f, 0, 0), player.transform, playerColl, 64);
		float distDown = CheckCast(new Vector3(0, -0.6666f, 0), player.transform, playerColl, 64);
		float distUp = CheckCast(new Vector3(0, 0.6666f, 0), player.transform, playerColl, 64);

		SpriteAnimation newAnim = null;
		int spIdx = -1;
		float facing = 0;
		// 4 units per second; diagonals scale each axis by 1/sqrt2, e.g. at 60 fps each axis moves
		// about 0.047 instead of 0.067.
		float speed = 4 * Time.deltaTime;
		float diagonal = 1 / Mathf.Sqrt(2);
		// Straight moves need the other axis under 0.5, so they never overlap the diagonal cases,
		// which need both axes past 0.5.
		if(mv.x > 0.5f && Mathf.Abs(mv.y) < 0.5f && distRight > 0) {
			player.transform.position += new Vector3(1, 0, 0) * speed;
			newAnim = playerAnims[0];
			spIdx = 0;
			facing = 1;
		}
		if(mv.x < -0.5f && Mathf.Abs(mv.y) < 0.5f && distLeft > 0) {
			player.transform.position += new Vector3(-1, 0, 0) * speed;
			newAnim = playerAnims[0];
			spIdx = 0;
			facing = -1;
		}

		if(mv.y > 0.5f && Mathf.Abs(mv.x) < 0.5f && distUp > 0) {
			player.transform.position += new Vector3(0, 1, 0) * speed;
			newAnim = playerAnims[1];
			spIdx = 1;
			facing = 1;
		}
		if(mv.y < -0.5f && Mathf.Abs(mv.x) < 0.5f && distDown > 0) {
			player.transform.position += new Vector3(0, -1, 0) * speed;
			newAnim = playerAnims[2];
			spIdx = 2;
			facing = 1;
		}

		if(mv.x > 0.5f && mv.y > 0.5f) {
			// A diagonal slides along a wall: each axis moves only if its side is open, and the
			// diagonal animation is used while either side is.
			if(distRight > 0 || distUp > 0) {
				if(distRight > 0)
					player.transform.position += new Vector3(1, 0, 0) * speed * diagonal; 
				if(distUp > 0)
					player.transform.position += new Vector3(0, 1, 0) * speed * diagonal; 
				newAnim = playerAnims[3];
				spIdx = 3;
				facing = 1;
			}
		}
		if(mv.x < -0.5f && mv.y > 0.5f) {
			if(distLeft > 0 || distUp > 0) {
				if(distLeft > 0)
					player.transform.position += new Vector3(-1, 0, 0) * speed * diagonal; 
				if(distUp > 0)
					player.transform.position += new Vector3(0, 1, 0) * speed * diagonal; 
				newAnim = playerAnims[3];
				spIdx = 3;
				facing = -1;
			}
		}

		if(mv.x > 0.5f && mv.y < -0.5f) {
			if(distRight > 0 || distDown > 0) {
				if(distRight > 0)
					player.transform.position += new Vector3(1, 0, 0) * speed * diagonal; 
				if(distDown > 0)
					player.transform.position += new Vector3(0, -1, 0) * speed * diagonal; 
				newAnim = playerAnims[4];
				spIdx = 4;
				facing = 1;
			}
		}
		if(mv.x < -0.5f && mv.y < -0.5f) {
			if(distLeft > 0 || distDown > 0) {
				if(distLeft > 0)
					player.transform.position += new Vector3(-1, 0, 0) * speed * diagonal; 
				if(distDown > 0)
					player.transform.position += new Vector3(0, -1, 0) * speed * diagonal; 
				newAnim = playerAnims[4];
				spIdx = 4;
				facing = -1;
			}
		}

		bulletCooldown -= Time.deltaTime;

		int no = game.mpPlayerNo;
		// Aim, facing and animation change only while fire is released, so holding fire locks the
		// shot direction while the player keeps moving.
		if(InputManager.Instance.GetButton(no) == false) {
			if(curIdx != spIdx && spIdx >= 0) {
				curIdx = spIdx;
			}
			if(Mathf.Abs(facing) > 0.5f) {
				player.transform.localScale = new Vector3(facing, 1, 1);
			}

			// With no input newAnim is null: the old animation is hidden but stays curAnim, so the
			// idle sprite below still comes from the last direction.
			if(newAnim != curAnim) {
				curAnim.gameObject.SetActive(false);
			}
			if(newAnim != null) {
				curAnim = newAnim;
				curAnim.gameObject.SetActive(true);
			}
		}
		
		// Shooting is blocked for the first second after a hit, because hurtCooldown starts at 2.
		if(InputManager.Instance.GetButton(no) == true && hurtCooldown < 1) {
			playerShootHead.gameObject.SetActive(Utils.AlternateWithinTimer(hurtCooldown, 0.05f));
			playerShootHead.sprite = playerShoots[curIdx];
			if(bulletCooldown < 0) {
				InputManager.PlaySFX(shoot, false);
				ArenaShooterBullet bullet = Instantiate(playerBullets[curIdx], objectBase.transform);
				bullet.gameObject.SetActive(true);
				// The prefab velocity is mirrored to the facing, doubled, and input times 3 is
				// added, e.g. prefab (1,0), facing left, input (-1,0) gives (-2,0)+(-3,0) =
				// (-5,0).
				bullet.vel.x *= player.transform.localScale.x;
				bullet.vel *= 2;
				bullet.vel += new Vector3(mv.x, mv.y, 0) * 3;
				bullet.transform.position = shootSource.transform.position;
				bullet.transform.localScale = player.transform.localScale;
				bulletCooldown = 0.15f;
			}
		} else {
			playerShootHead.gameObject.SetActive(false);
		}

		// While moving, the chosen animation plays; when idle it is hidden and playerRen shows its
		// first frame.
		if(mv.magnitude > 0.5f) {
			curAnim.gameObject.SetActive(true);
		} else {
			if(curAnim != null) {
				curAnim.gameObject.SetActive(false);
				playerRen.sprite = curAnim.spr[0];
			}
		}
		
		Utils.ButtonPressedThisFrame(no, ref lastButton);

		//check enemy bullet collision or breakables

		if(Utils.FindCollisions(player.transform.position, new Vector2(0.1f, 0.1f), 9).Length > 0) {
			// Only an expired timer is restarted, so further overlap while blinking changes
			// nothing.
			if(hurtCooldown <= 0) {
				hurtCooldown = 2;
			}
		}

		//pick up keys
		var cols = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.5f, 0.5f), 0, 1 << 7);
		for(int i = 0; i < cols.Length; i++) {
			Collectable c = cols[i].gameObject.GetComponent<Collectable>();
			if(c != null) {
				c.Collect(gameObject);
			}
			// The key's cell is dropped from enemies so it reads free again, then the key is
			// destroyed and counted.
			if(cols[i].gameObject.name.Contains("Key")) {
				Vector3Int v = targetCollision.WorldToCell(cols[i].transform.position);
				if(enemies.ContainsKey(v))
					enemies.Remove(v);
				Destroy(cols[i].gameObject);
				numKeys++;
				InputManager.PlaySFX(keyGet, true);
			}
			
		}
		var barrelHits = Physics2D.OverlapBoxAll(player.transform.position + new Vector3(0, -0.16666f), new Vector2(0.6666f, 0.6666f), 0, 1 << 6);
		for(int i = 0; i < barrelHits.Length; i++) {
			BarrelClimberObject c = barrelHits[i].gameObject.GetComponent<BarrelClimberObject>();
			if(c != null) {
				c.PlayerTouch();
			}
		}

		// Each call can spend one key, so doors on several sides may use several keys in one
		// frame.
		CheckForDoor(new Vector3Int(1, 0, 0));
		CheckForDoor(new Vector3Int(-1, 0, 0));
		CheckForDoor(new Vector3Int(0, 1, 0));
		CheckForDoor(new Vector3Int(0, -1, 0));

		playerKeyHUD.SetActive(numKeys == 1);
		playerKeyPlusHUD.SetActive(numKeys > 1);
		keyPos.transform.position = player.transform.position;
		Vector3 camPos = cam.transform.position;
		camPos.x = player.transform.position.x;
		camPos.y = player.transform.position.y;
		cam.transform.position = camPos;
	}

	void CheckForDoor(Vector3Int dir) {
		if(numKeys <= 0) return;
		// The sample point is pulled 0.33 back against dir before taking its cell, and the cell
		// one step along dir is tested, which is the player's own cell or the next one depending
		// on how near the player is to that edge.
		Vector3Int v = targetCollision.WorldToCell(player.transform.position - (Vector3)dir * 0.33f);
		Tile t = targetCollision.GetTile<Tile>(v+dir);
		if(t != null) {
			if(t.sprite == keyDoor1 || t.sprite == keyDoor2) {
				numKeys--;
				InputManager.PlaySFX(doorOpen, true);
				ConsumeDoor(v+dir);
			}
		}
	}

	/// <summary>
	/// Flood fill: clears this door tile and recurses into four neighbours, so one key opens a
	/// whole connected door; recursion depth grows with door size.
	/// </summary>
	void ConsumeDoor(Vector3Int v) {
		Tile t = targetCollision.GetTile<Tile>(v);
		if(t != null) {
			if(t.sprite == keyDoor1 || t.sprite == keyDoor2) {
				targetCollision.SetTile(v, null);
				ConsumeDoor(v + new Vector3Int(-1, 0, 0));
				ConsumeDoor(v + new Vector3Int(1, 0, 0));
				ConsumeDoor(v + new Vector3Int(0, -1, 0));
				ConsumeDoor(v + new Vector3Int(0, 1, 0));
			}
		}
	}

	public float CheckCast(Vector3 dir, Transform t, BoxCollider2D coll, int layerMask, int iterations = 2, bool checkCollisions = false) { 
        return Utils.GetDist(dir, t, coll, layerMask, iterations);
    }
}

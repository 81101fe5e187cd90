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

	private int y;

	private int x2;

	private List<Utils.SectionData> sections;

	private List<Utils.SectionData> sections2;

	private List<Utils.SectionData> finishArea;
	private Tilemap finishAreaSource;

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

	private float buttonHeldTimer;

	private float cooldown;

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
		if (objectBase != null)
		{
			foreach (Transform item in objectBase.transform)
			{
				Object.Destroy(item.gameObject);
			}
		}
		target.ClearAllTiles();
		source = levels[game.subGameNo].source;
		source2 = levels[game.subGameNo].source2;
		arcadeEnd = levels[game.subGameNo].arcadeEnd;
		source.gameObject.SetActive(value: false);
		source2.gameObject.SetActive(value: false);
		target.gameObject.SetActive(value: true);
		skyBase = new GameObject("SkyBase");
		skyBase.transform.parent = base.transform;
		skyBase.transform.localPosition = Vector3.zero;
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
		if (finishArea == null || finishAreaSource != arcadeEnd)
		{
			finishAreaSource = arcadeEnd;
			arcadeEnd.gameObject.SetActive(value: false);
			finishArea = Utils.BreakupTilemapVUp(arcadeEnd, separator, out var _);
		}
	}

	private void SetupRoom()
	{
		List<Utils.SectionData> list = sections;
		Tilemap source = this.source;
		int num = x;
		int num2 = 0;
		if (roomIdx > 3)
		{
			list = sections2;
			source = source2;
			num = x2;
		}
		if (MainGameSystem.isArcadeMode && numSectionsLeft > 0 && roomIdx > numSectionsLeft)
		{
			list = finishArea;
			source = arcadeEnd;
		}
		if (roomIdx > 0 && list.Count > 1)
		{
			do
			{
				num2 = game.GetRandInt(1, list.Count);
			}
			while (num2 == prevIdx && list.Count > 2);
		}
		prevIdx = num2;
		List<Sprite> spriteList = Utils.GetSpriteList(objectReplace);
		List<Sprite> destinationTileList = new List<Sprite>();
		Utils.CopyTilemapV(source, list, num2, target, num, y, null, destinationTileList, null, true);
		Utils.ReplaceObjectsVSetTile(source, target, list, num2, objectReplace, num, y, objectBase.transform, spriteList, null, null);
		y += list[num2].max - list[num2].min;
		_ = target.cellBounds.xMin;
		_ = target.cellBounds.xMax;
		roomIdx++;
	}

	private void Update()
	{
		UpdatePlayer();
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
		Vector3 position = cam.transform.position;
		Vector3 position2 = player.transform.position;
		float num = 7.5f;
		float num2 = 9f;
		if (hurtCooldown > 1f)
		{
			num2 = 4f;
		}
		position2.x = Mathf.Clamp(position2.x + movement.x * num2 * Time.deltaTime, playerOrigin.x - num, playerOrigin.x + num);
		position.x = camOrigin.x + (position2.x - playerOrigin.x) * 0.25f;
		float num3 = vSpeed;
		position.y += num3 * Time.deltaTime;
		position2.y += num3 * Time.deltaTime;
		player.transform.position = position2;
		cam.transform.position = position;
		int num4 = game.mpPlayerNo;
		cooldown -= Time.deltaTime;
		buttonHeldTimer -= Time.deltaTime;
		if (InputManager.Instance.GetButton(num4) || buttonHeldTimer > 0f)
		{
			if (InputManager.Instance.GetButton(num4))
			{
				buttonHeldTimer = 0.1f;
			}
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
		if (Utils.FindCollisions(player.transform.position, new Vector2(0.15f, 0.15f), 9).Length != 0 && hurtCooldown <= 0f)
		{
			hurtCooldown = 2f;
			numShots = 1;
			InputManager.PlaySFX(dragonHurt, true);
		}
		Collider2D[] array = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.5f, 0.5f), 0f, 128);
		for (int i = 0; i < array.Length; i++)
		{
			Collectable component = array[i].gameObject.GetComponent<Collectable>();
			if (component != null)
			{
				component.Collect(base.gameObject);
			}
			if (array[i].gameObject.name.Contains("Double"))
			{
				numShots = 2;
				Object.Destroy(array[i].gameObject);
				InputManager.PlayNoiseSFX(itemCollect);
				break;
			}
			if (array[i].gameObject.name.Contains("Triple"))
			{
				numShots = 3;
				Object.Destroy(array[i].gameObject);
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
		if (game.GetRandInt(0, 12, checkSpawnIdx++) == 0)
		{
			SpawnItem(pos);
		}
	}

	public void SpawnItem(Vector3 pos)
	{
		int num = 0;
		bool flag = true;
		if (extraShot != null)
		{
			if (extraShot.transform.position.y < cam.transform.position.y - 8f)
			{
				Object.Destroy(extraShot);
				extraShot = null;
			}
			else
			{
				flag = false;
			}
		}
		GameObject prefab = greenGem;
		if (game.GetRandInt(0, 4, spawnIdx++) == 1 && flag)
		{
			if (numShots == 1)
			{
				prefab = doubleShot;
				num = 1;
			}
			if (numShots == 2 && game.GetRandInt(0, 4, spawnIdx++) == 1)
			{
				prefab = tripleShot;
				num = 1;
			}
		}
		GameObject gameObject = Utils.Spawn(prefab, objectBase.transform, pos);
		if (num != 0)
		{
			extraShot = gameObject;
		}
	}

	public void DragonDestroyed()
	{
	}
}

/*
 * A vertical water race built on GeneralRacing: the player moves up automatically, steers with
 * input, stays inside a box around the camera, and can shoot until the final lap. Each
 * InitializeRace clears and respawns the obstacles, using spawnBounds0 on the first iteration,
 * spawnBounds1 on the middle ones and none on the final lap. A collision hides the player, spawns
 * an explosion and sets deathCooldown. Every frame the camera scrolls up by the current speed.
 */
using UnityEngine;

public class WaterRacing : GeneralRacing
{
	public float accel = 2f;
	public float hvel = 4f;
	public float hlimit = 5f;
	public float vlimit = 5f;
	public float maxSpeed = 4f;

	private float speed;
	private float timer;
	public HShooterBullet bullet;
	private float fireCooldown;
	public Utils.SpawnObjects[] spawnObjects;
	public Utils.RectBounds spawnBounds0;
	public Utils.RectBounds spawnBounds1;
	public GameObject explodeObj;
	public Transform endPosition;
	public AudioClip shoot;
	public AudioClip destroy;
	public AudioClip cheer;

	public override void InitializeRace(int iterationNo, bool final)
	{
		// Later iterations start at full speed; the first accelerates from the current speed.
		if (iterationNo > 0)
			speed = maxSpeed;

		player.gameObject.SetActive(true);
		deathCooldown = 0f;
		SpawnObstacles();
	}

	private void SpawnObstacles()
	{
		// Removes the previous iteration's obstacles before spawning new ones.
		foreach(Transform child in spawnParent.transform)
		{
			Destroy(child.gameObject);
		}

		if (iterationNo == 0)
		{
			Utils.Spawn(game, spawnParent.transform, new Vector3(0.66666f, 0.66666f, 0f), spawnObjects, playerOrigin, spawnBounds0, new Vector3(0f, 0.3333f, 0f));
			return;
		}

		if (!isFinalLap)
			Utils.Spawn(game, spawnParent.transform, new Vector3(0.66666f, 0.66666f, 0f), spawnObjects, playerOrigin, spawnBounds1, new Vector3(0f, 0.3333f, 0f));
	}

	public override void EnemyCollided()
	{
		player.gameObject.SetActive(false);
		Utils.Spawn(explodeObj, spawnParent.transform, player.gameObject.transform.position);
		PlaySFX(destroy, true, 1.2f);
		// InitializeRace resets this to zero.
		deathCooldown = 3f;
	}

	// Update is called once per frame
	void Update()
	{
		UpdateGenericRacingStart();
		GenericStateUpdate();

		bool shooting = InputManager.Instance.GetButton(game.mpPlayerNo);
		Vector2 mv = InputManager.Instance.GetMovement(game.mpPlayerNo);
		float deltaTime = Time.deltaTime;

		fireCooldown -= deltaTime;

		if (state == State.Racing && !finished)
		{
			// Speed grows by accel per second up to maxSpeed; with the defaults 2 and 4, full
			// speed comes two seconds from rest.
			speed = Mathf.Min(speed + (deltaTime * accel), maxSpeed);

			// hvel scales both input axes, and the automatic forward speed adds to the vertical
			// one.
			player.transform.position += new Vector3(mv.x * deltaTime * hvel, mv.y * deltaTime * hvel + speed * deltaTime, 0f);
			Vector3 v = player.transform.position;

			// Keeps the player within hlimit and vlimit of cam's position.
			v.x = Mathf.Clamp(v.x, cam.transform.position.x - hlimit, cam.transform.position.x + hlimit);
			v.y = Mathf.Clamp(v.y, cam.transform.position.y - vlimit, cam.transform.position.y + vlimit);

			player.transform.position = v;

			if (shooting && fireCooldown < 0f && !isFinalLap)
			{
				// Limits fire to four shots per second.
				fireCooldown = 0.25f;

				GameObject b = Instantiate(bullet, player.transform.position + new Vector3(0f, 0.333f, 0f), Quaternion.identity, transform).gameObject;
				b.SetActive(true);
				PlaySFX(shoot, false, 1f);
			}

			if (isFinalLap && player.transform.position.y > endPosition.position.y)
			{
				InputManager.Instance.AddScore(player.gameObject, 1000, true, false);
				SetCrossFinishLine();

				bool playSFX = true;
				// In multiplayer, the cheer plays only if the other game has not played it yet.
				if (racingGame.otherGameMP != null)
				{
					if (racingGame.otherGameMP.CheerPlayed)
						playSFX = false;
					racingGame.CheerPlayed = true;
				}

				if (playSFX)
					PlaySFX(cheer, true, 1f);
			}
		}
		else if (finished)
		{
			// After the finish the player slows at the same rate it sped up.
			speed = Mathf.Max(speed - (deltaTime * accel), 0f);

			player.transform.position += new Vector3(0f, speed * deltaTime, 0f);
			Vector3 v = player.transform.position;

			v.x = Mathf.Clamp(v.x, cam.transform.position.x - hlimit, cam.transform.position.x + hlimit);
			v.y = Mathf.Clamp(v.y, cam.transform.position.y - vlimit, cam.transform.position.y + vlimit);

			player.transform.position = v;

		}

		// Camera scrolling follows speed, so it stops once speed drops to zero after finishing.
		Vector3 c = bikeCamera.transform.position;
		c.y += (speed * deltaTime);
		bikeCamera.transform.position = c;
	}
}

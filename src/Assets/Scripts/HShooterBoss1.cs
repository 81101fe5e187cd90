/*
 * A boss that hovers at a fixed offset from the camera along a sine/cosine path, blinks, and
 * flashes when hurt. It cycles between idle, volleys of spread shots and twin aimed eye shots.
 * Update drives all timers and the state machine, and GotShot lowers the shared boss HP in
 * BossGameSystem.
 */
using UnityEngine;

public class HShooterBoss1 : HShooterEnemy
{
	private bool doNotSpawn;
	public float xTarget { get; set; }
	private Game game;
	public float speed = 3f;

	float yTarget;
	int state = 0;

	int idx;
	float timer = 0f;
	float hurtTimer;

	SpriteRenderer ren;
	public SpriteRenderer mouth;
	public SpriteRenderer[] eyes;
	public Sprite mouthClosed, mouthOpened;
	public Sprite eyesClosed, eyesOpened, eyesFlash;

	public AudioClip gotHit;
	public GameObject laserShootObject;
	public AudioClip laserShootAudio;

	public float xDist = 0.75f;
	public float yDist = 3f;
	public int numBullets = 8;
	public int numHPPerShot = 5;

	private void Start()
	{
		game = GetComponentInParent<Game>();
		ren = GetComponent<SpriteRenderer>();

		sstate = State.Idle;
		timer = 2f;

		// The offset is captured once so that Update can keep the boss at the same place relative
		// to the moving camera.
		camDiff = transform.position - game.cam.transform.position;
	}

	public void WasSpawned(int idxV, float target)
	{
		doNotSpawn = true;
		idx = idxV;
		state = 1;
		xTarget = target;
	}

	Vector3 camDiff;

	float blinkTimer = 2f;
	float laserShootTimer = 0f;
	public enum State
	{
		Idle,
		Shooting,
		Laser
	}

	State sstate;

	float moveTimer = 0f;
	private void Update()
	{
		// The horizontal wobble has amplitude xDist at 2.75 rad/s; the vertical wobble has
		// amplitude yDist and a period of 2π seconds.
		transform.position = game.cam.transform.position + camDiff + new Vector3(Mathf.Sin(moveTimer * 2.75f) * xDist, Mathf.Cos(moveTimer) * yDist, 0f);

		moveTimer += Time.deltaTime;

		if (hurtTimer > 0f)
		{
			hurtTimer -= Time.deltaTime;
			ren.enabled = Utils.AlternateWithinTimer(hurtTimer, 0.025f);
		}
		else
			ren.enabled = true;

		blinkTimer -= Time.deltaTime;

		Sprite eyesTarget = eyesOpened;

		// The eyes close during the last 0.1 s of each 3 s blink cycle.
		if (blinkTimer < 0.1f)
		{
			eyesTarget = eyesClosed;
		}

		if (blinkTimer < 0f)
		{
			blinkTimer += 3f;
		}

		timer -= Time.deltaTime;

		switch (sstate)
		{
			case State.Idle:
				if (timer < 0f)
				{
					sstate = State.Shooting;
					mouth.sprite = mouthOpened;
					timer = 0.15f;
					// With numBullets at 8, this volley plus seven more as idx counts down to 1
					// gives eight volleys, 0.15 s apart.
					idx = numBullets;
					ShootProjectile();
				}
				break;
			case State.Shooting:
				if (timer < 0f)
				{
					// Adding to the timer instead of setting it keeps the cadence steady when a
					// frame overshoots zero.
					timer += 0.15f;
					idx -= 1;
					if (idx <= 0)
					{
						mouth.sprite = mouthClosed;
						// With no BossGameSystem instance, or while it reports panic, a volley is
						// followed by the laser attack.
						if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossPanic)
						{
							timer = 1f;
							sstate = State.Laser;
						}
						else
						{
							timer = 1f;
							sstate = State.Idle;
						}
					}
					else
					{
						mouth.sprite = mouthOpened;
						ShootProjectile();
					}
				}
				else if (timer < 0.05f)
				{
					// The mouth stays open for the first 0.1 s of each 0.15 s interval.
					mouth.sprite = mouthClosed;
				}
				break;

			case State.Laser:

				eyesTarget = Utils.AlternateWithinTimer(timer, 0.05f) ? eyesOpened : eyesFlash;

				if (timer < 0f)
				{
					GameObject obj = Instantiate(laserShootObject, eyes[0].transform.position,
						transform.rotation, transform.parent);

					// Each eye fires its own shot, aimed at the player's current position, at four
					// times the speed of the regular shots.
					Vector3 dir = (game.player.transform.position - eyes[0].transform.position).normalized;

					obj.GetComponent<HShooterEnemyBullet>().vel = shootVel.magnitude * dir * 4;

					GameObject obj2 = Instantiate(laserShootObject, eyes[1].transform.position,
						transform.rotation, transform.parent);

					dir = (game.player.transform.position - eyes[1].transform.position).normalized;

					obj2.GetComponent<HShooterEnemyBullet>().vel = shootVel.magnitude * dir * 4;


					sstate = State.Idle;
					timer = 1f;

					InputManager.PlaySFX(laserShootAudio);
				}

				break;
		}

		for (int i = 0; i < eyes.Length; i++)
			eyes[i].sprite = eyesTarget;
	}

	void ShootProjectile()
	{
		for (int i = 0; i < shootPositions.Length; i++)
		{
			GameObject obj = Instantiate(shootObject, shootPositions[i].position,
				transform.rotation, transform.parent);

			// Rotates the shot velocity about z by a random angle within ±randomShootAngle
			// degrees.
			obj.GetComponent<HShooterEnemy>().vel = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-randomShootAngle, randomShootAngle)) * shootVel;
		}
	}

	public override void GotShot()
	{
		// A hit sets hurtTimer to 0.5, and the next hit counts only once it falls below 0.4, so
		// damage lands at most once per 0.1 s.
		if (hurtTimer < 0.4f)
		{
			BossGameSystem.enemyHP -= numHPPerShot;
			hurtTimer = 0.5f;

			InputManager.PlayNoiseSFX(gotHit);
		}
	}
}	

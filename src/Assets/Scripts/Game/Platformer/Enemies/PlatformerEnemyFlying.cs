/*
 * Flying enemy that moves velocity units per second in x, while its vertical speed follows
 * sin(timer × sineSpeed) × height, tracing a wave. warningAudio plays once, the first time it
 * appears on screen. When dead and within 7.5 units of the camera in x, it falls with its speed
 * growing by 4 units per second each second. It is destroyed 8 units below the camera.
 */
using UnityEngine;



public class PlatformerEnemyFlying : PlatformerEnemy
{
	// Properties
	public float velocity = -1.5f;
	public float height = 0.6666f;
	public float sineSpeed = 1.5f;

	public AudioClip warningAudio;

	// Internal
	private Game game;
	private float timer;
	private bool warned;

	void Start()
	{
		game = GetComponentInParent<Game>();
	}

	new void Update()
	{
		// Pause warning
		if(!warned && Utils.WithinScreen(game.cam, transform.position))
		{
			if(warningAudio != null)
			{
				InputManager.PlaySFX(warningAudio);
			}

			warned = true;
		}

		// Never update if too far away
		if(Mathf.Abs(game.cam.transform.position.x - transform.position.x) < 7.5f)
		{
			if(isDead)
			{
				float delta = Time.deltaTime;
				deadVel += 4.0f * delta;
				
				transform.position += new Vector3(0.0f, -deadVel * delta, 0.0f);


				// Destroy
				if(game != null &&
					transform.position.y < (game.cam.transform.position.y - 8.0f))
				{
					Destroy(gameObject);
				}
			}
		}

		if(isDead)
		{
			return;
		}

		timer += Time.deltaTime;
		transform.position += new Vector3(
			velocity,
			Mathf.Sin(timer * sineSpeed) * height, 
			0) * Time.deltaTime;
	}
}

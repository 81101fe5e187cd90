/*
 * Enemy that alternates between an animation phase and a bounce. While bouncing, it rises above
 * its start point by curve.Evaluate(time) × 0.666. Once the time passes the curve's length, it
 * snaps back and restarts anim1, then bounces again when the animation finishes. EnemyUpdate runs
 * only within 7.5 units of the camera in x.
 */
using UnityEngine;



public class PlatformerEnemyBouncy : PlatformerEnemy
{
	public SpriteAnimation anim1;
	public AnimationCurve curve;
	private bool bouncing;
	private float bounceTimer;
	private Vector3 origin;

	private Game game;

	void Start()
	{
		game = GetComponentInParent<Game>();
		bouncing = true;
		origin = transform.position;
	}

	new void Update()
	{
		// Never update if too far away
		if(Mathf.Abs(game.cam.transform.position.x - transform.position.x) < 7.5f)
		{
			EnemyUpdate();
		}

		if(isDead)
		{
			return;
		}

		if(!bouncing)
		{
			// Flash before bouncing
			if(anim1.IsFinished())
			{
				anim1.enabled = false;
				bouncing = true;
				bounceTimer = 0.0f;
				return;
			}
		}
		else
		{
			// Bounce
			bounceTimer += Time.deltaTime;
			transform.position = origin + new Vector3(0.0f, curve.Evaluate(bounceTimer) * 0.666f, 0.0f);
			if(bounceTimer > Utils.GetCurveLength(curve))
			{
				// Go back up
				transform.position = origin;
				bouncing = false;
				anim1.enabled = true;
				anim1.Restart();
			}
		}
	}
}

/*
 * Moves a player shot each frame and destroys it when it expires, leaves the screen, or hits solid
 * foreground. It is also destroyed when it touches an enemy, an asteroid or an enemy shot that
 * blocks player shots.
 */
using UnityEngine;

public class HShooterBullet : MonoBehaviour
{
	public Vector3 vel;
	public float lifetime = 3f;
	public float dir;

	public Asteroids asteroids;
	public HShooterPlayer player;

	private Game game;

	private void Start()
	{
		game = GetComponentInParent<Game>();
	}

	private void Update()
	{
		// Capping the step at 0.1 s keeps one long frame from carrying the shot a large distance
		// in a single jump.
		float dt = Mathf.Min(0.1f, Time.deltaTime);

		lifetime -= dt;

		transform.position += vel * dt;

		if (Utils.IsOutofScreen(game.cam, transform) || lifetime < 0f)
		{
			Destroy(gameObject);
			return;
		}

		if (player != null)
		{
			if (player.IsSolidForeground(transform.position))
				Destroy(gameObject);
		}

		Collider2D[] colls = Utils.FindCollisions(transform.position, new Vector2(0.25f, 0.25f), 9);

		for (int i = 0; i < colls.Length; i++)
		{
			HShooterEnemy enemy = colls[i].gameObject.GetComponent<HShooterEnemy>();
			if (enemy != null)
			{
				enemy.GotShot();
				// Returning right after Destroy ends the loop, because the object lingers until
				// the end of the frame and could otherwise hit another collider.
				Destroy(gameObject);
				return;
			}

			AsteroidEnemy astEnemy = colls[i].gameObject.GetComponent<AsteroidEnemy>();
			if (astEnemy != null)
			{
				astEnemy.GotHit();
				Destroy(gameObject);
				return;
			}

			HShooterEnemyBullet shotEnemy = colls[i].gameObject.GetComponent<HShooterEnemyBullet>();
			if (shotEnemy != null)
			{
				if (shotEnemy.blocksPlayerShot)
				{
					Destroy(gameObject);
					return;
				}
			}
		}
	}
}

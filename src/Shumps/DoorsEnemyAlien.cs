using UnityEngine;

public class DoorsEnemyAlien : DoorsEnemy
{
	public SpriteAnimation anim;
	public GameObject projectile;
	public SpriteRenderer ren;

	float fireTimer;


	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		// Handle flash timer
		Utils.ProcessFlashTimer(ref flashTimer, ren);

		// Don't show an attack sprite unless looking at the player
		fireTimer -= Time.deltaTime;
		Transform t = sys.player.transform;
		if (t.position.x > transform.position.x) {
			transform.localScale = new Vector3(-1f, 1f, 1f);
		} else {
			transform.localScale = new Vector3(1f, 1f, 1f);
		}
		if (Mathf.Abs(t.position.y - transform.position.y) < 0.666f) {
			if (fireTimer < 0f) {
				anim.enabled = true;
				anim.Restart();
				fireTimer = 2f;

				Utils.Spawn(projectile, sys.transform, transform.position).GetComponent<DoorEnemyProjectile>().dir = new Vector3(-transform.localScale.x * 4f, 0f, 0f);
			}
		} else {
			fireTimer = 1f;         // short pause before shooting
		}

	}
}

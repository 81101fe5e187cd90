/*
 * Moves a shot by its velocity each frame. Player shots damage any DoorsEnemy they overlap on
 * layer 9. Any shot is destroyed when it touches layer 6 or leaves the sys bounds. A player shot
 * that strikes a "Block" advances that block's damage stage.
 */
using UnityEngine;

public class DoorEnemyProjectile : MonoBehaviour
{
	public DoorsSystem sys;
	public GameObject blockParticles;
	public AudioClip spawnAudio;
	public AudioClip gotHit;
	public AudioClip gotDestroyed;
	public bool isPlayer;

	/// <summary>
	/// Velocity in units per second, assigned by the spawner; the alien sets plus or minus 4 on x.
	/// </summary>
	public Vector3 dir { set; get; }

	// Start is called before the first frame update
	void Start()
	{
		InputManager.PlaySFX(spawnAudio);
	}

	// Update is called once per frame
	void Update()
	{
		transform.position += dir * Time.deltaTime;

		// Player shots hit enemies
		if (isPlayer) {
			// Destroy only takes effect at the end of the frame, so the rest of Update still runs
			// after an enemy is hit.
			Collider2D[] cols2 = Utils.FindCollisions(transform.position, new Vector2(0.1f, 0.1f), 9);
			foreach (Collider2D col2 in cols2) {
				DoorsEnemy other = col2.GetComponent<DoorsEnemy>();
				if (other != null) {
					other.GotHit();
					Destroy(gameObject);
				}
			}
		}

		// offscreen or hit block
		Collider2D[] cols = Utils.FindCollisions(transform.position, new Vector2(0.15f, 0.15f), 6);
		if (cols.Length > 0 || transform.position.x < sys.leftBound.x || transform.position.x > sys.rightBound.x) {
			if (isPlayer && cols.Length > 0 && cols[0].name.Contains("Block")) {
				Transform t = cols[0].transform;
				Utils.Spawn(blockParticles, sys.transform, cols[0].transform.position);
				// The block's damage stages are children named by number. The first active one
				// among "1" to "3" is hidden and the next shown; for example, active "2" becomes
				// "3". If there is no next child, the block is removed and scores 200.
				for (int i = 1; i < 4; i++) {
					Transform child = t.Find(i + "");
					if (child.gameObject.activeSelf) {
						child.gameObject.SetActive(false);
						child = t.Find((i + 1) + "");
						if (child != null) {
							child.gameObject.SetActive(true);
							InputManager.PlayNoiseSFX(gotHit);
							break;
						} else {
							InputManager.PlayNoiseSFX(gotHit);
							InputManager.Instance.AddScore(t.gameObject, 200);
							Destroy(t.gameObject);
							break;
						}
					}
				}
			}
			Destroy(gameObject);
		}
	}
}

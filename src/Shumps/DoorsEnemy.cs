/*
 * Base enemy hit handling: each GotHit costs one hit point, survivors flash, and the final hit
 * awards score, spawns proj under sys, then destroys the object.
 */
using UnityEngine;

public class DoorsEnemy : MonoBehaviour
{
	public DoorsSystem sys;
	public int numHP = 1;
	public GameObject proj;
	public int addScore;
	protected float flashTimer;

	public AudioClip gotHit;
	public AudioClip gotDestroyed;

	public void GotHit()
	{
		numHP--;
		if (numHP > 0) {
			// Subclass Update methods pass this to Utils.ProcessFlashTimer to flash the sprite.
			flashTimer = 1f;
			InputManager.PlayNoiseSFX(gotHit);
		} else {
			InputManager.PlayNoiseSFX(gotHit);
			if (addScore > 0) {
				InputManager.Instance.AddScore(gameObject, addScore);
			}
			if (proj != null) {
				Utils.Spawn(proj, sys.transform, transform.position);
			}
			Destroy(gameObject);

		}
	}
}

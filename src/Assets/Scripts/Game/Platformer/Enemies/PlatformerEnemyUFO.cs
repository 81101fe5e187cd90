/*
 * Enemy that hovers near the camera and fires missiles: the first comes after 4 seconds, then one
 * every 1.5 seconds, each given the player's PlatformerCharacter to track.
 */
using UnityEngine;

public class PlatformerEnemyUFO : PlatformerEnemy
{
	public GameObject missile;
	public GameObject missileSource;

	public AudioClip shootSFX;

	// Internal props for bounce
	private bool bouncing;
	private float bounceTimer;
	private Vector3 origin;

	// Internal
	private float missileTimer;
	private float timer;
	private Game game;

	void Start()
	{
		game = GetComponentInParent<Game>();
		bouncing = true;
		origin = transform.position;

		missileTimer = 4.0f;
	}

	void Update()
	{
		if(isDead)
		{
			return;
		}

		// Spawn missiles
		missileTimer -= Time.deltaTime;
		if(missileTimer < 0.0f)
		{
			Utils.Spawn(missile, transform.parent, missileSource.transform.position).
				GetComponent<Boss2Missile>().character = game.player.GetComponent<PlatformerCharacter>();
			InputManager.PlayNoiseSFX(shootSFX);
			missileTimer = 1.5f;
		}

		timer += Time.deltaTime * 2.0f;
		Vector3 origPos = origin;
		origPos.z = transform.position.z;
		origPos.y = transform.position.y;
		// x eases toward camera x + 1.5 + 2·sin(2t), swaying within 2 units of a point 1.5 right
		// of the camera; y and z stay where they are.
		origPos.x = game.cam.transform.position.x + Mathf.Sin(timer) * 2.0f + 1.5f;
		transform.position = Vector3.Lerp(transform.position, origPos, Time.deltaTime * 3.0f);
	}

	/// <summary>
	/// Always returns true, whatever comboNo is.
	/// </summary>
	public override bool Squish(int comboNo)
	{
		return true;
	}
}

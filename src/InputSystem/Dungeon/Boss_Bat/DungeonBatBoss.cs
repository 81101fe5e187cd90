/*
 * A boss that loses hit points when hurt and blinks its sprite for 1.5 seconds after each hit. At
 * zero or below it awards score, spawns onDestroy in its place and flags the arcade run finished.
 */
using UnityEngine;

public class DungeonBatBoss : DungeonShooter
{
	public int numHP = 20;

	public SpriteRenderer ren;

	public GameObject onDestroy;

	public int score;

	private float flashingTime;

    private new void Update()
	{
		base.Update();
		flashingTime -= Time.deltaTime;
		if (flashingTime > 0f)
		{
			ren.enabled = Utils.AlternateWithinTimer(flashingTime, 0.05f);
		}
		else
		{
			ren.enabled = true;
		}
	}

	public void Hurt(int hp)
	{
		numHP -= hp;
		if (numHP <= 0)
		{
			InputManager.Instance.AddScore(base.gameObject, score);
			Object.Destroy(base.gameObject);
			Object.Instantiate(onDestroy, base.transform.position, base.transform.rotation, base.transform.parent);
			MainArcadeSystem.arcadeSuccessFinish = true;
		}
		flashingTime = 1.5f;
	}
}

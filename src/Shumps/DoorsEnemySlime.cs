using UnityEngine;

public class DoorsEnemySlime : DoorsEnemy
{
	public SpriteRenderer ren;

	public SpriteAnimation anim;
	bool animPlaying;
	float dropRemaining;
	float vel;


	// Start is called before the first frame update
	void Start()
	{
		anim.enabled = true;
		anim.Restart();
		animPlaying = true;
	}

	// Update is called once per frame
	void Update()
	{
		// Handle flash timer
		Utils.ProcessFlashTimer(ref flashTimer, ren);

		if (animPlaying) {
			if (anim.IsFinished()) {
				// Start drooping
				animPlaying = false;
				dropRemaining = 1f + (1f / 3f);
				vel = 0f;
			}
		} else {
			float newDrop = Mathf.MoveTowards(dropRemaining, 0f, Time.deltaTime * vel);
			vel += Time.deltaTime * 6f;

			transform.position -= new Vector3(0f, dropRemaining - newDrop, 0f);
			dropRemaining = newDrop;
			if (newDrop <= 0f) {
				// Reset cycle
				anim.enabled = true;
				anim.Restart();
				animPlaying = true;
			}
		}
	}

}

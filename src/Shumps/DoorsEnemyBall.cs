using UnityEngine;

public class DoorsEnemyBall : DoorsEnemy
{
	public SpriteRenderer ren;
	bool moveLeft;
	public float speed = 4f;


	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		// Handle flash timer
		Utils.ProcessFlashTimer(ref flashTimer, ren);

		if (moveLeft) {
			// Moving left
			transform.position -= new Vector3(speed * Time.deltaTime, 0f, 0f);

			Collider2D[] cols = Utils.FindCollisions(transform.position - new Vector3(0.2f, 0f, 0f), new Vector2(0.1f, 0.1f), 6);
			if (cols.Length > 0 || transform.position.x < sys.leftBound.x) {
				moveLeft = false;
			}
		} else {
			// Moving right
			transform.position += new Vector3(speed * Time.deltaTime, 0f, 0f);

			Collider2D[] cols = Utils.FindCollisions(transform.position + new Vector3(0.2f, 0f, 0f), new Vector2(0.1f, 0.1f), 6);
			if (cols.Length > 0 || transform.position.x > sys.rightBound.x) {
				moveLeft = true;
			}
		}
	}
}

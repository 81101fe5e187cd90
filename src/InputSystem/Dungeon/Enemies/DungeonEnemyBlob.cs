/*
 * Enemy that moves in steps of 2/3 unit in one of four random directions, taking 0.5 s per step
 * and pausing 0.25 s between steps. A step is taken only if CanMove finds the target inside the
 * DungeonSystem bounds and the path clear of layer-mask 64 colliders.
 */
using UnityEngine;

public class DungeonEnemyBlob : MonoBehaviour
{
	public enum State
	{
		Idle,
		Moving
	}

	private DungeonSystem system;

	private Vector4 bounds;

	private float timer;

	private BoxCollider2D boxColl;

	public GameObject onDestroy;

	public int score;

	private Vector3 origin;

	private Vector3 dir;

	private State state;

	public void Hurt()
	{
		system.SpawnGem(base.transform);
		InputManager.Instance.AddScore(base.gameObject, score);
		Object.Destroy(base.gameObject);
		Object.Instantiate(onDestroy, base.transform.position, base.transform.rotation, base.transform.parent);
	}

	private void Start()
	{
		system = GetComponentInParent<DungeonSystem>();
		bounds = system.GetBounds();
		boxColl = GetComponent<BoxCollider2D>();
	}

	private void Update()
	{
		switch (state)
		{
		case State.Idle:
			timer -= Time.deltaTime;
			if (!(timer < 0f))
			{
				break;
			}
			// A blocked direction leaves the blob idle with a negative timer, so it rolls again on
			// the next frame.
			switch (system.game.GetRandInt(0, 4))
			{
			case 0:
				if (CanMove(new Vector3(0f, -1f)))
				{
					Move(new Vector3(0f, -1f));
				}
				break;
			case 1:
				if (CanMove(new Vector3(0f, 1f)))
				{
					Move(new Vector3(0f, 1f));
				}
				break;
			case 2:
				if (CanMove(new Vector3(-1f, 0f)))
				{
					Move(new Vector3(-1f, 0f));
				}
				break;
			case 3:
				if (CanMove(new Vector3(1f, 0f)))
				{
					Move(new Vector3(1f, 0f));
				}
				break;
			}
			break;
		case State.Moving:
			// timer rises from 0 to 1 at 2 per second. Example: at 0.5 the blob has moved 1/3
			// unit.
			timer = Mathf.Clamp01(timer + Time.deltaTime * 2f);
			base.transform.position = origin + dir * timer * 2f / 3f;
			if (timer >= 1f)
			{
				timer = 0.25f;
				state = State.Idle;
			}
			break;
		}
	}

	private void Move(Vector3 d)
	{
		origin = base.transform.position;
		state = State.Moving;
		dir = d;
		timer = 0f;
	}

	private bool CanMove(Vector3 dir)
	{
		// bounds holds the x minimum, y minimum, x maximum and y maximum in x, y, z and w, and the
		// target must lie within them. Any obstacle closer than 0.1 also blocks the step.
		Vector3 target = base.transform.position + dir * 2f / 3f;
		if (target.x < bounds.x || target.x > bounds.z || target.y > bounds.w || target.y < bounds.y)
		{
			return false;
		}
		if (Utils.GetDist(dir, base.transform, boxColl, 64) < 0.1f)
		{
			return false;
		}
		return true;
	}
}

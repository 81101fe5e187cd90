/*
 * Bat that wanders between random points inside the DungeonSystem bounds. Once 2.5 s have passed
 * since its last lunge and the player is within 2.333 units, it chases the player until it reaches
 * them or the player is hurt, then starts wandering again. Its animation plays at double speed
 * while it moves.
 */
using UnityEngine;

public class DungeonEnemyBat : MonoBehaviour
{
	public enum State
	{
		Idle,
		Moving,
		TowardsPlayer
	}

	private DungeonSystem system;

	private Vector4 bounds;

	private float timer;

	private BoxCollider2D boxColl;

	public GameObject onDestroy;

	public int score;

	public SpriteAnimation anim;

	private Vector3 origin;

	private Vector3 dir;

	private State state;

	private float originSpriteSpeed;

	private float targetPlayerTimer;

	private Vector3 originPos;

	private Vector3 newPos;

	/// <summary>
	/// One call kills the bat. Destroy takes effect at the end of the frame, so the transform is
	/// still valid for the onDestroy spawn.
	/// </summary>
	public void Hurt(int numHP)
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
		targetPlayerTimer = 0f;
		originSpriteSpeed = anim.timeBetween;
	}

	/// <summary>
	/// Clears the lunge timer and any chase, so a re-enabled bat wanders first.
	/// </summary>
	private void OnDisable()
	{
		targetPlayerTimer = 0f;
		if (state == State.TowardsPlayer)
		{
			state = State.Moving;
		}
	}

	private void Update()
	{
		targetPlayerTimer += Time.deltaTime;
		switch (state)
		{
		// Idle lasts one frame: bounds are read again and a new point is picked at once.
		case State.Idle:
			bounds = system.GetBounds();
			timer -= Time.deltaTime;
			originPos = base.transform.position;
			newPos = new Vector3(system.game.GetRandFloat(bounds.x, bounds.z), system.game.GetRandFloat(bounds.y, bounds.w), 0f);
			state = State.Moving;
			break;
		case State.Moving:
			anim.timeBetween = originSpriteSpeed / 2f;
			base.transform.position = Vector3.MoveTowards(base.transform.position, newPos, Time.deltaTime * 3f);
			// The chase check runs before the arrival check, so arriving at the point on the same
			// frame returns the bat to Idle instead.
			if (targetPlayerTimer > 2.5f && (system.player.transform.position - base.transform.position).magnitude < 2.333f)
			{
				state = State.TowardsPlayer;
			}
			if ((base.transform.position - newPos).magnitude < 0.1f)
			{
				timer = 0.25f;
				state = State.Idle;
			}
			break;
		case State.TowardsPlayer:
			base.transform.position = Vector3.MoveTowards(base.transform.position, system.player.transform.position, Time.deltaTime * 4.5f);
			if ((base.transform.position - system.player.transform.position).magnitude < 0.1f || system.player.IsHurt())
			{
				targetPlayerTimer = 0f;
				timer = 0.25f;
				state = State.Idle;
				anim.timeBetween = originSpriteSpeed;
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

/*
 * Drives a tile-grid player through a small state machine: walking while Idle, a hammer swing,
 * falling, climbing a ladder and stepping off one. Each frame it reads input, runs the current
 * state, then wraps the position around the level edges. Cells come from sys.target, and a cell
 * counts as ladder when its tile's sprite is in sys.ladder on either sys.target or
 * sys.targetCollision. Ladder and step-off moves interpolate from playPos to targetPos as trans
 * goes 0 to 1. Getting hurt freezes everything, saves which animations were on, restores them
 * afterwards, then grants blinking invincibility.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class DonutPlayer : MonoBehaviour
{
	public DonutCastleSystem sys;
	public float speed;
	public float climbSpeed;
	public SpriteAnimation walking;
	public SpriteAnimation hitting;
	public SpriteAnimation climbing;
	public SpriteAnimation hurting;
	public BoxCollider2D boxColl;
	public SpriteRenderer ren;
	public AudioClip swipeHit;
	public AudioClip gotHit;

	public enum State
	{
		Idle,
		Hit,
		Fall,
		Ladder,
		LeaveLadder
	}

	/// <summary>
	/// Start and end cells of the current one-cell ladder or step-off move, which trans
	/// interpolates between.
	/// </summary>
	Vector3Int playPos;
	Vector3Int targetPos;
	float trans;
	float yVel;
	State state;
	Vector3 source;
	Vector3 target;
	bool buttonHeld;
	float hitTimer;
	/// <summary>
	/// Cell where a fall last found no ground below; landing is skipped while still inside it.
	/// Start sets it far out of range so no cell matches at first.
	/// </summary>
	Vector3Int fallIgnore;
	float hurtTimer;
	float invincible;
	/// <summary>
	/// Snapshot of the animation objects and sprite taken when hurt, put back when hurtTimer runs
	/// out.
	/// </summary>
	bool walkAnimOn;
	bool hitAnimOn;
	bool climbAnimOn;
	Sprite curSprite;

	// Start is called before the first frame update
	void Start()
	{
		source = sys.target.GetCellCenterWorld(playPos);
		fallIgnore = new Vector3Int(0, -1000, 0);
	}

	// Update is called once per frame
	void Update()
	{
		// Distance to whatever lies below on layer mask 0x40; more than 0.33 is treated as
		// standing on nothing.
		float floorDist = Utils.GetDist(new Vector3(0f, -1f, 0f), transform, boxColl, 0x40, 2);
		bool pressed = Utils.ButtonPressedThisFrame(sys.game.mpPlayerNo, ref buttonHeld);

		// While hurt, no movement or hit checks run. When the 2 second timer expires, the saved
		// animations and sprite return and 2.5 seconds of invincibility begin.
		if (hurtTimer > 0f) {
			hurtTimer -= Time.deltaTime;
			walking.gameObject.SetActive(false);
			hitting.gameObject.SetActive(false);
			climbing.gameObject.SetActive(false);
			if (hurtTimer <= 0f) {
				hurting.gameObject.SetActive(false);
				walking.gameObject.SetActive(walkAnimOn);
				hitting.gameObject.SetActive(hitAnimOn);
				climbing.gameObject.SetActive(climbAnimOn);
				ren.sprite = curSprite;
				invincible = 2.5f;
			}
			return;
		}
		if (invincible > 0f) {
			invincible -= Time.deltaTime;
			ren.enabled = Utils.AlternateWithinTimer(invincible, 0.05f);
		} else {
			ren.enabled = true;
		}

		// Do movement
		switch (state) {
			case State.Idle:
				HurtCheck();
				CheckMove();
				// Walking off an edge snaps to the cell center so the drop is straight, falling at
				// a fixed 7 units per second.
				if (floorDist > 0.33f)
				{
					state = State.Fall;
					transform.position = sys.target.GetCellCenterWorld(sys.target.WorldToCell(transform.position));
					yVel = 7f;
					walking.gameObject.SetActive(false);
				} else if (pressed)
				{
					state = State.Hit;
					walking.gameObject.SetActive(false);
					hitting.gameObject.SetActive(true);
					hitting.Restart();
					hitTimer = 0.2f;
					InputManager.PlaySFX(swipeHit);
				}
				break;
			case State.Hit: {
				float prevTimer = hitTimer;
				hitTimer -= Time.deltaTime;
				// The hammer lands once, on the frame the 0.2 second timer crosses zero, striking
				// the cells about 0.47 and 0.87 units ahead; localScale.x is 1 or -1, so this
				// follows the facing direction.
				if (prevTimer >= 0f && hitTimer < 0f) {
					sys.HitHammer(sys.target.WorldToCell(transform.position + new Vector3(transform.localScale.x * 0.4666f, 0f, 0f)));
					sys.HitHammer(sys.target.WorldToCell(transform.position + new Vector3(transform.localScale.x * 0.8666f, 0f, 0f)));
				}

				// Did the animation complete?
				if (hitting.IsCompletelyFinished() || !hitting.gameObject.activeSelf)
				{
					hitting.gameObject.SetActive(false);
					state = State.Idle;
				}

				// Check for getting hit as well
				if (hitTimer < 0.1f) {
					foreach (Collider2D col in Utils.FindCollisions(transform.position + new Vector3(0.3333f, 0f, 0f) * transform.localScale.x, new Vector2(0.75f, 0.45f), 9)) {
						DonutEnemy enemy = col.transform.GetComponent<DonutEnemy>();
						if (enemy != null && !enemy.IsHurt()) {
							enemy.Hurt();
							if (enemy.hitScore > 0) {
								InputManager.Instance.AddScore(sys.gameObject, transform.position, enemy.hitScore);
							}
						}
					}
				}
				break;
			}
			case State.Fall: {
				transform.position += new Vector3(0f, -yVel * Time.deltaTime, 0f);
				// On landing, snap to the cell. If the cell below has no collision tile, keep
				// falling and record this cell in fallIgnore so the next frames do not land again
				// here.
				if (floorDist < 0.33f && fallIgnore != sys.target.WorldToCell(transform.position)) {
					transform.position = sys.target.GetCellCenterWorld(sys.target.WorldToCell(transform.position));
					if (sys.targetCollision.GetTile<Tile>(sys.target.WorldToCell(transform.position) + new Vector3Int(0, -1, 0)) == null) {
						state = State.Fall;
						fallIgnore = sys.target.WorldToCell(transform.position);
					} else {
						state = State.Idle;
					}
				}
				break;
			}
			case State.Ladder:
				HurtCheck();

				// Done movement?
				if (trans >= 1f) {
					// Bottom of top and bottom of ladder checker
					Vector3Int pos = sys.target.WorldToCell(transform.position);
					Tile tile = sys.target.GetTile<Tile>(pos);
					Tile colTile = sys.targetCollision.GetTile<Tile>(pos);
					if (targetPos.y > playPos.y && ((tile != null && !sys.ladder.Contains(tile.sprite)) || (colTile != null && !sys.ladder.Contains(colTile.sprite)))) {
						state = State.Idle;
					}

					pos = sys.target.WorldToCell(transform.position) + new Vector3Int(0, -1, 0);
					tile = sys.target.GetTile<Tile>(pos);
					colTile = sys.targetCollision.GetTile<Tile>(pos);
					if (targetPos.y < playPos.y && ((tile != null && !sys.ladder.Contains(tile.sprite)) || (colTile != null && !sys.ladder.Contains(colTile.sprite)))) {
						state = State.Idle;
					}

					// If at the "top", check for nothing 
					climbing.gameObject.SetActive(false);
					if (state == State.Ladder && !CheckLadderClimb()) {
						Vector2 delta = InputManager.Instance.GetMovement(sys.game.mpPlayerNo);
						Vector3Int myPos = sys.target.WorldToCell(transform.position);

						// Left
						if (delta.x < -0.5f) {
							state = State.LeaveLadder;
							playPos = myPos;
							targetPos = myPos + new Vector3Int(-1, 0, 0);
							trans = 0f;
							walking.gameObject.SetActive(true);
							transform.localScale = new Vector3(-1f, 1f, 1f);
						}

						// Right
						if (delta.x > 0.5f) {
							state = State.LeaveLadder;
							playPos = myPos;
							targetPos = myPos + new Vector3Int(1, 0, 0);
							trans = 0f;
							walking.gameObject.SetActive(true);
							transform.localScale = new Vector3(1f, 1f, 1f);
						}
					}
				} else {
					// climbSpeed is steps per second; with 4, one cell takes 0.25 seconds. Lerp
					// clamps trans to 1, so overshooting the last frame lands exactly on
					// targetPos.
					trans += Time.deltaTime * climbSpeed;
					transform.position = Vector3.Lerp(sys.target.GetCellCenterWorld(playPos), sys.target.GetCellCenterWorld(targetPos), trans);
				}
				break;
			case State.LeaveLadder:
				// A finished step-off always enters Fall; if there is floor, Fall lands on its
				// first frame.
				if (trans >= 1f) {
					state = State.Fall;
					transform.position = sys.target.GetCellCenterWorld(sys.target.WorldToCell(transform.position));
					yVel = 7f;
					walking.gameObject.SetActive(false);
				} else {
					trans += Time.deltaTime * climbSpeed;
					transform.position = Vector3.Lerp(sys.target.GetCellCenterWorld(playPos), sys.target.GetCellCenterWorld(targetPos), trans);
				}
				break;
		}

		// Edge wrapping
		Vector3Int cellPos = sys.target.WorldToCell(transform.position);
		if (cellPos.y < sys.yBottom) {
			cellPos.y = sys.yTop;
			transform.position = sys.target.GetCellCenterWorld(cellPos);
		}
		if (cellPos.x < sys.xLeft) {
			cellPos.x = sys.xRight;
			transform.position = sys.target.GetCellCenterWorld(cellPos);
		}
		if (cellPos.x > sys.xRight) {
			cellPos.x = sys.xLeft;
			transform.position = sys.target.GetCellCenterWorld(cellPos);
		}
	}

	/// <summary>
	/// Collectables are picked up even while invincible; enemy contact is only checked when not
	/// invincible. This runs only from the Idle and Ladder states.
	/// </summary>
	void HurtCheck() {
		Collider2D[] cols = Utils.FindCollisions(transform.position, new Vector2(0.1f, 0.1f), 7);
		foreach (Collider2D col in cols) {
			Collectable collect = col.transform.GetComponent<Collectable>();
			if (collect != null) {
				collect.Collect(gameObject);
			}
		}

		if (invincible > 0f) {
			return;
		}
		cols = Utils.FindCollisions(transform.position, new Vector2(0.1f, 0.1f), 9);
		foreach (Collider2D col in cols) {
			DonutEnemy enemy = col.transform.GetComponent<DonutEnemy>();
			// The hurtTimer test means only the first overlapping enemy in a frame starts the hurt
			// and saves the snapshot.
			if (enemy != null && enemy.CanHurt() && hurtTimer <= 0f) {
				hurtTimer = 2f;
				hurting.gameObject.SetActive(true);
				walkAnimOn = walking.gameObject.activeSelf;
				hitAnimOn = hitting.gameObject.activeSelf;
				climbAnimOn = climbing.gameObject.activeSelf;
				curSprite = ren.sprite;

				InputManager.PlaySFX(gotHit, true);
			}
		}
	}

	/// <summary>
	/// Ladder input wins over walking. Horizontal walking is free rather than cell-snapped, moving
	/// speed units per second and flipping the sprite through localScale.x.
	/// </summary>
	void CheckMove() {
		Vector2 delta = InputManager.Instance.GetMovement(sys.game.mpPlayerNo);
		Vector3Int cellPos = sys.target.WorldToCell(transform.position);

		// Check ladder
		if (CheckLadderClimb()) {
			walking.gameObject.SetActive(false);
			return;
		}

		// Left
		if (delta.x < -0.5f) {
			transform.position -= new Vector3(Time.deltaTime * speed, 0f, 0f);
			transform.localScale = new Vector3(-1f, 1f, 1f);
			walking.gameObject.SetActive(true);
			return;
		}

		// Right
		if (delta.x > 0.5f) {
			transform.position += new Vector3(Time.deltaTime * speed, 0f, 0f);
			transform.localScale = new Vector3(1f, 1f, 1f);
			walking.gameObject.SetActive(true);
			return;
		}

		walking.gameObject.SetActive(false);
	}

	/// <summary>
	/// Up needs a ladder tile in the current cell; down needs one in the cell below. On success it
	/// snaps to the cell center, enters Ladder with a one-cell target and returns true; otherwise
	/// it changes nothing and returns false.
	/// </summary>
	bool CheckLadderClimb() {
		Vector2 delta = InputManager.Instance.GetMovement(sys.game.mpPlayerNo);
		Vector3Int cellPos = sys.target.WorldToCell(transform.position);

		// Up
		if (delta.y > 0.5f) {
			Tile tile = sys.target.GetTile<Tile>(cellPos);
			Tile colTile = sys.targetCollision.GetTile<Tile>(cellPos);

			if ((tile != null && sys.ladder.Contains(tile.sprite)) || (colTile != null && sys.ladder.Contains(colTile.sprite))) {
				// Snap at cell center to avoid issues
				transform.position = sys.target.GetCellCenterWorld(cellPos);

				state = State.Ladder;
				playPos = cellPos;
				targetPos = cellPos + new Vector3Int(0, 1, 0);
				walking.gameObject.SetActive(false);
				climbing.gameObject.SetActive(true);
				trans = 0f;
				return true;
			}
		} else if (delta.y < -0.5f) {
			Tile colTile = sys.targetCollision.GetTile<Tile>(cellPos + new Vector3Int(0, -1, 0));
			Tile tile = sys.target.GetTile<Tile>(cellPos + new Vector3Int(0, -1, 0));

			if ((colTile != null && sys.ladder.Contains(colTile.sprite)) || (tile != null && sys.ladder.Contains(tile.sprite))) {
				// Snap at cell center to avoid issues
				transform.position = sys.target.GetCellCenterWorld(cellPos);

				state = State.Ladder;
				playPos = cellPos;
				targetPos = cellPos + new Vector3Int(0, -1, 0);
				walking.gameObject.SetActive(false);
				climbing.gameObject.SetActive(true);
				trans = 0f;
				return true;
			}
		}

		return false;
	}
}

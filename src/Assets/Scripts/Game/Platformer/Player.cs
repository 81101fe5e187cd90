/*
 * Base class for player characters that handles damage, invincibility and overlap queries against
 * collectables and enemies. Hurt and ArcadeTimeOver start a 1.5-second hurt period. When it ends,
 * UpdateHurtTime grants 1.5 seconds of invincibility with the sprite toggled each frame.
 * Subclasses supply GotHurt, GotCollectable and HasSuperPower.
 */
using UnityEngine;

public class Player : InputListener
{
	// Props
	public SpriteRenderer playerRen;

	protected float hurtTimer;
	private float invincibleTimer;

	public SpriteAnimation gotHurtAnim;

	public AudioClip gotHurtSFX;

	// Start is called before the first frame update
	void Start()
	{
		Game game = GetComponentInParent<Game>();

		playerNo = game.mpPlayerNo;
	}

	// Update is called once per frame
	void Update()
	{
		
	}

	public bool IsInvincible()
	{
		return hurtTimer > 0.0f || invincibleTimer > 0.0f;
	}

	public virtual bool HasSuperPower()
	{
		return false;
	}

	/// <summary>
	/// Call once per frame; returns true while the hurt period runs, and when that period ends it
	/// starts the invincibility window, after which the renderer is forced back on.
	/// </summary>
	protected bool UpdateHurtTime()
	{
		if(hurtTimer > 0.0f)
		{
			hurtTimer -= Time.deltaTime;
			if(hurtTimer <= 0.0f)
			{
				invincibleTimer = 1.5f;
				
				if(gotHurtAnim != null)
				{
					gotHurtAnim.enabled = false;
				}
			}
			return true;
		}
		else if(invincibleTimer > 0.0f)
		{
			playerRen.enabled = !playerRen.enabled;
			invincibleTimer -= Time.deltaTime;
		}
		else
		{
			playerRen.enabled = true;
		}

		return false;
	}

	public virtual void GotHurt()
	{

	}

	public virtual void GotCollectable(GameObject obj)
	{

	}

	protected void UpdateCollectables(Vector3 ofs, Vector3 size)
	{
		// See if we got a collectable, overlap box
		Collider2D[] colliders = Physics2D.OverlapBoxAll(
			transform.position + ofs, size,
			0.0f, (int)Platform.CollisionLayer.COLLIDE_COLLECT);
		for(int i = 0; i < colliders.Length; i++)
		{
			Collectable coll =
				colliders[i].gameObject.GetComponent<Collectable>();
			if(coll != null)
			{
				coll.Collect(gameObject);

				// React to collectable
				GotCollectable(colliders[i].gameObject);
			}
		}
	}

	protected void HurtEnemies(Vector3 pos, float radius, float damage)
	{
		Collider2D[] colliders = Physics2D.OverlapBoxAll(
			pos, new Vector2(radius, radius),
			0.0f, (int)Platform.CollisionLayer.COLLIDE_ENEMY);
		for(int i = 0; i < colliders.Length; i++)
		{
			Enemy enemy =
				colliders[i].gameObject.GetComponent<Enemy>();
			if(enemy != null)
			{
				// The box is only a broad query; an enemy is hit only if its centre lies within
				// radius + 0.3333 of pos.
				if((enemy.transform.position - pos).magnitude <
					radius + 0.3333f)
				{
					enemy.GotHit(damage, true);
				}
			}
		}
	}

	public void ArcadeTimeOver()
	{
		// Unlike Hurt, an already hurt or invincible player still has the hurt timer reset to 1.5,
		// without animation, sound or GotHurt.
		if(IsInvincible() || hurtTimer > 0.0f)
		{
			hurtTimer = 1.5f;
			return;
		}

		hurtTimer = 1.5f;
		if(gotHurtAnim != null)
		{
			gotHurtAnim.enabled = true;
			gotHurtAnim.Restart();
		}
		if(gotHurtSFX != null)
		{
			InputManager.PlaySFX(gotHurtSFX);
		}

		// Do not decrease health

		GotHurt();
	}

	public void Hurt()
	{
		if(IsInvincible() || hurtTimer > 0.0f)
		{
			return;
		}

		hurtTimer = 1.5f;
		if(gotHurtAnim != null)
		{
			gotHurtAnim.enabled = true;
			gotHurtAnim.Restart();
		}
		if(gotHurtSFX != null)
		{
			InputManager.PlaySFX(gotHurtSFX);
		}

		// Only Hurt costs a life; ArcadeTimeOver does not.
		MainArcadeSystem.numLives--;

		GotHurt();
	}

	protected void UpdateEnemies(Vector3 ofs, Vector3 size)
	{
		if(IsInvincible())
		{
			return;
		}

		// React to enemies
		Collider2D[] colliders = Physics2D.OverlapBoxAll(transform.position + ofs, size,
			0.0f, (int)Platform.CollisionLayer.COLLIDE_ENEMY);
		for(int i = 0; i < colliders.Length; i++)
		{
			Enemy enemy =
				colliders[i].gameObject.GetComponent<Enemy>();
			if(enemy != null)
			{
				enemy.TouchedPlayer();

				if(HasSuperPower())
				{
					enemy.GotHit(1.0f, true);
				}
				else
				{
					// Every touched enemy gets TouchedPlayer, but only the first Hurt takes
					// effect, because it sets hurtTimer and later calls return early.
					Hurt();
				}
			}
		}
	}
}

/*
 * Boss that alternates between idling and jumping in an arc to where the player stood when the
 * jump began. It shakes on landing. When BossGameSystem reports panic, or no instance exists, it
 * flashes its eyes for a second and then fires an aimed laser from each eye. Hurt removes 10 from
 * the shared BossGameSystem.enemyHP and flickers the sprite for 0.5 s.
 */
using UnityEngine;

public class DungeonEnemyBoss1 : MonoBehaviour
{
	public enum State
	{
		Idle,
		Jumping
	}

	private Game system;

	private Vector4 bounds;

	private float timer;

	private BoxCollider2D boxColl;

	public GameObject shadow;

	public Sprite idle;

	public Sprite jumpUp;

	public Sprite eyesFlash;

	public AudioClip shakeSFX;

	public GameObject[] eyes;

	public AudioClip laserShootAudio;

	public GameObject laserShootObject;

	private Vector3 origin;

	private Vector3 dir;

	private State state;

	private Vector3 target;

	private Vector3 shadowDiff;

	private SpriteRenderer ren;

	private float hurtTimer;

	private float shakeTimer;

	private float laserTimer;

	public void Hurt()
	{
		BossGameSystem.enemyHP -= 10;
		hurtTimer = 0.5f;
	}

	private void Start()
	{
		system = GetComponentInParent<Game>();
		boxColl = GetComponent<BoxCollider2D>();
		shadowDiff = shadow.transform.position - base.transform.position;
		ren = GetComponent<SpriteRenderer>();
		timer = 1.25f;
	}

	private void Update()
	{
		if (hurtTimer > 0f)
		{
			hurtTimer -= Time.deltaTime;
			ren.enabled = Utils.AlternateWithinTimer(hurtTimer, 0.025f);
		}
		else
		{
			ren.enabled = true;
		}
		if (state == State.Idle)
        {
            timer -= Time.deltaTime;
            if (timer < 0f)
            {
                // The target is captured once, so the jump lands where the player was at take-off;
                // the collider is off while airborne.
                state = State.Jumping;
                timer = 1f;
                boxColl.enabled = false;
                ren.sprite = jumpUp;
                target = system.player.transform.position;
                origin = base.transform.position;
            }
        }
        else if(state == State.Jumping)
        {
            // timer runs from 1 to 0 at 0.75 per second, so a jump lasts about 1.33 s. The height
            // |sin(timer·π)|·5 is 0 at both ends and peaks at 5 units halfway, and the shadow
            // follows the ground path.
            timer -= Time.deltaTime * 0.75f;
            float height = Mathf.Abs(Mathf.Sin(timer * Mathf.PI)) * 5f;
            base.transform.position = Vector3.Lerp(origin, target, 1f - timer) + new Vector3(0f, height, 0f);
            shadow.transform.position = Vector3.Lerp(origin, target, 1f - timer) + shadowDiff;
            if (timer <= 0f)
            {
                timer = 0.5f;
                state = State.Idle;
                boxColl.enabled = true;
                ren.sprite = idle;
                shakeTimer = 0.5f;
                InputManager.PlayNoiseSFX(shakeSFX);
                // In panic the idle lasts 1.2 s, longer than the 1 s laser charge, so the lasers
                // fire before the next jump.
                if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossPanic)
                {
                    laserTimer = 1f;
                    timer = 1.2f;
                }
            }

        }
		if (shakeTimer > 0f)
		{
			shakeTimer -= Time.deltaTime;
			// Small sine and cosine offsets are added to the position each frame while shakeTimer
			// runs.
			base.transform.position += new Vector3(Mathf.Sin(shakeTimer * 200f), Mathf.Cos(shakeTimer * 78f), 0f) * 0.005f;
		}
		if (!(laserTimer > 0f))
		{
			return;
		}
		ren.sprite = (Utils.AlternateWithinTimer(laserTimer, 0.05f) ? idle : eyesFlash);
		laserTimer -= Time.deltaTime;
		if (!(laserTimer < 0f))
		{
			return;
		}
		// Lasers go under the boss's parent so they do not move with the boss, and each is aimed
		// at the player from its own eye at 12 units per second.
		GameObject obj = Object.Instantiate(laserShootObject, eyes[0].transform.position, base.transform.rotation, base.transform.parent);
		Vector3 aimDir = (system.player.transform.position - eyes[0].transform.position).normalized;
		obj.GetComponent<HShooterEnemyBullet>().vel = aimDir * 12f;
		GameObject obj2 = Object.Instantiate(laserShootObject, eyes[1].transform.position, base.transform.rotation, base.transform.parent);
		aimDir = (system.player.transform.position - eyes[1].transform.position).normalized;
		obj2.GetComponent<HShooterEnemyBullet>().vel = aimDir * 12f;
		InputManager.PlaySFX(laserShootAudio);
		ren.sprite = idle;
	}
}

/*
 * A weather enemy takes several shots to destroy: it flashes after each hit and awards score on
 * the last one. Awake places Sun and Star types relative to the system's play area and sets their
 * motion, which Update applies each frame; the other types get no placement or movement here.
 */
using UnityEngine;

public class BalloonPopWeatherEnemy : BalloonPopEnemy
{
    public enum EnemyType
    {
        Sun,
        Moon,
        Star,
        Cloud,
        Lightning,
    }

    public EnemyType enemyType;
    public int numHP = 3;
    public GameObject projectile;
    public int score = 200;
    private int dir;
    private float timer;
    private Vector3 vel;

    private float hurtTimer = 0f;
    private SpriteRenderer ren;

    public override void GotShot()
    {
        base.GotShot();
        hurtTimer = 1.5f;
        numHP--;
        if (numHP <= 0)
        {
            InputManager.Instance.AddScore(this.gameObject, score, true, false);
            Destroy(this.gameObject);
            InputManager.PlaySFX(system.weatherEnemyDestroy, true);
        }
        else
        {
            InputManager.PlaySFX(system.weatherEnemyHurt, true);
        }
    }

    void Awake()
    {
        ren = GetComponent<SpriteRenderer>();
        switch (enemyType)
        {
            case EnemyType.Sun:
                timer = system.game.GetRandFloat(0f, 6.28f);
                // A coin flip puts the sun just outside the right edge heading left, or just
                // outside the left edge heading right, at 25 to 75 percent of the area's height.
                if (system.game.GetRandInt(0, 2) == 0)
                {
                    transform.position = GetRandPos(1.2f, 1.2f, 0.25f, 0.75f);
                    dir = -1;
                }
                else
                {
                    transform.position = GetRandPos(-0.2f, -0.2f, 0.25f, 0.75f);
                    dir = 1;
                }
                break;
            case EnemyType.Star:
                transform.position = GetRandPos(0.3f, 1.5f, 1.2f, 1.5f);
                // Always heads down and to the left; the random factor scales (-2, -3) by 0.75 to
                // 1.5.
                vel = new Vector3(-2f, -3f, 0f) * system.game.GetRandFloat(1.5f, 3f) * 0.5f;
                break;
            default:
                break;

        }
    }

    /// <summary>
    /// Arguments are unclamped fractions of the play area, so values outside 0 to 1 land outside
    /// it. With x running from -5 to 5, a fraction of 1.2 gives -5 + 10 * 1.2 = 7.
    /// </summary>
    private Vector3 GetRandPos(float xs, float xe, float ys, float ye)
    {
        float xpos = Mathf.LerpUnclamped(system.topLeft.position.x, system.bottomRight.position.x, system.game.GetRandFloat(xs, xe));
        float ypos = Mathf.LerpUnclamped(system.bottomRight.position.y, system.topLeft.position.y, system.game.GetRandFloat(ys, ye));
        return new Vector3(xpos, ypos, transform.position.z);
    }

    // Update is called once per frame
    void Update()
    {
        Utils.ProcessFlashTimer(ref hurtTimer, ren, 0.05f);
        timer += Time.deltaTime;
        switch (enemyType)
        {
            case EnemyType.Sun:
                // The vertical speed follows a sine, so the sun bobs up and down by about one unit
                // around its path while drifting three units a second sideways.
                transform.position += new Vector3(3f * dir, Mathf.Sin(timer * 4.5f) * 4.5f, 0f) * Time.deltaTime;
                break;
            case EnemyType.Star:
                transform.position += vel * Time.deltaTime;
                break;
            default:
                break;
        }
    }
}

/*
 * A ground walker that patrols along layer-6 geometry, turns at obstacles and falls under gravity.
 * When killed, it flips upside down and drops off screen before being destroyed, awarding a
 * combo-based score outside boss battles.
 */
using UnityEngine;

public class PlatformerEnemy : MonoBehaviour
{
    public SpriteRenderer ren;
    public BoxCollider2D boxColl;
    public bool Squishable;
    public bool HurtsOnStep;
    public float vel;
    public int[] scores;

    protected bool isDead;
    protected float deadVel;

    private float yVel;

    private Game game;
    // Start is called before the first frame update
    void Start()
    {
        game = GetComponentInParent<Game>();
    }

    public void SetYVel(float vel)
    {
        yVel = vel;
    }

    public virtual void EnemyUpdate()
    {
        // The step is clamped to 0.1 s so that a frame hitch cannot produce one large jump.
        float deltaTime = Mathf.Min(0.1f, Time.deltaTime);
        if (isDead)
        {
            deadVel += 4f * deltaTime;
            transform.position += new Vector3(0, -deadVel * deltaTime);
            if (game != null)
            {
                // The object is removed once it is 8 units below the camera.
                if (transform.position.y < game.cam.transform.position.y - 8f)
                {
                    GameObject.Destroy(gameObject);
                    return;
                }
            }
        }
        else
        {
            // The enemy walks against the sign of localScale.x, so flipping the scale reverses its
            // direction.
            transform.position += new Vector3(-transform.localScale.x * vel * deltaTime, 0, 0);
            
            if(Utils.HasObstacle(new Vector3(-transform.localScale.x, 0f, 0), transform, boxColl, 1 << 6, 2))
            {
                Vector3 newScale = transform.localScale;
                newScale.x = -newScale.x;
                transform.localScale = newScale;
            }

            float floorDist = Utils.GetDist(new Vector3(0, -1), transform, boxColl, 1 << 6, 2);

            // A negative distance means the enemy overlaps the floor, so it is pushed back up, and
            // gaps of up to 0.01 count as grounded.
            if (floorDist < 0)
            {
                transform.position += new Vector3(0, -floorDist, 0);
            }
            else if (floorDist > 0.01f)
            {
                yVel -= deltaTime * 5f;
                transform.position += new Vector3(0, yVel * deltaTime, 0);
            }
        }
    }

    public virtual bool Squish(int comboNo)
    {
        if (!Squishable)
        {
            return false;
        }
        Dead(comboNo);
        return true;
    }

    public virtual void Dead(int comboNo)
    {
        // Repeat kills are ignored so the score is granted only once.
        if (isDead)
        {
            return;
        }
        boxColl.enabled = false;
        isDead = true;
        Vector3 newScale = transform.localScale;
        newScale.y = -newScale.y;
        transform.localScale = newScale;
        deadVel = 2f;

        Debug.Log(comboNo);
        
        game = GetComponentInParent<Game>();
        if(game != null && !game.isBossBattle)
            InputManager.Instance.AddScore(gameObject, scores[Mathf.Min(comboNo, scores.Length - 1)]);
    }
}

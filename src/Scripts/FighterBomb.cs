/*
 * A bomb that slides vertically to dest.y, waits three seconds there, then explodes, knocking out
 * nearby non-enemy fighters.
 */
using UnityEngine;

public class FighterBomb : MonoBehaviour
{
    public Vector3 dest;
    public AudioClip startSound;
    public AudioClip punchSound;
    public FighterSystem sys;
    public GameObject explosion;

    private void Start()
    {
        InputManager.PlaySFX(startSound, true);
        // Registered while alive; OnDestroy removes it again.
        sys.scrollables.Add(this.gameObject);
    }

    private void OnDestroy()
    {
        sys.scrollables.Remove(this.gameObject);
    }

    float timer;

    private void Update()
    {
        Vector3 pos = transform.position;
        // Only y moves, at 3 units per second.
        pos.y = Mathf.MoveTowards(transform.position.y, dest.y, Time.deltaTime * 3.0f);
        transform.position = pos;

        if(Mathf.Abs(transform.position.y - dest.y) < 0.01f)
        {
            // The fuse counts only once the bomb reaches its target height.
            timer += Time.deltaTime;

            if(timer >= 2.0f)
            {
                // From two seconds the animation speeds up as a warning.
                this.GetComponent<SpriteAnimation>().timeBetween = 0.05f;
            }
            if(timer >= 3.0f)
            {
                int layer = 10;
                float margin = 0.75f;
                // Layer-10 colliders in a 1 by 1 box 0.666 above the bomb, kept if their position
                // minus 0.666 is within 0.75 of the bomb's height.
                Collider2D[] foundObjects = Utils.FindCollisions(transform.position + new Vector3(0.0f, 0.666f, 0.0f),
                    new Vector2(1f, 1f), layer);

                for (int i = 0; i < foundObjects.Length; i++)
                {
                    if (Mathf.Abs(foundObjects[i].transform.position.y - 0.666f - transform.position.y) < margin)
                    {
                        FighterPlayer player = foundObjects[i].gameObject.GetComponent<FighterPlayer>();
                        if (player != null && player.CanBeHurt() && !player.enemy)
                        {
                            foundObjects[i].gameObject.SendMessage("KnockOut", transform.position, SendMessageOptions.DontRequireReceiver);
                            InputManager.PlaySFX(punchSound, true);
                        }
                    }
                }

                Utils.Spawn(explosion, transform.parent, transform.position);

                Destroy(gameObject);
            }
        }
    }
}

/*
 * Flies a missile up and off the top of the camera view, then drops it back down and blows it up.
 * LateUpdate first moves it up with a sideways drift. Once it is 6 units above the camera it flips
 * vertically, jumps to a new x position and starts to fall. It explodes when it reaches the target
 * height, or, with no reticule, when it touches another collider. Explode then damages a
 * truck-maze or fighter player if either is close enough.
 */
using UnityEngine;

public class Boss2Missile : MonoBehaviour
{
    public float speed = 5f;
    public float hSpread = 5f;
    public float velocity = 2f;
    public GameObject explosion;
    /// <summary>
    /// Layer mask passed to OverlapBoxAll during the fall; the default includes every raycast
    /// layer.
    /// </summary>
    public int collisionMask = Physics2D.DefaultRaycastLayers;

    public SpriteRenderer sprRen;
    public Camera cam;

    /// <summary>
    /// Added to the random drop x only when there is no target reticule.
    /// </summary>
    public float hOfs;

    public bool goUpFirst = true;

    public AudioClip missileDestroy;

    public Transform targetReticule;

    public PlatformerCharacter character;

    public TruckMazeSystem truckMaze;
    public FighterPlayer fightPlayer;

    private void Start()
    {
        // A missile that does not go up first starts already falling and flipped, so the descent
        // branch runs from its first frame.
        if (!goUpFirst)
        {
            goingDown = true;
            transform.localScale = new Vector3(1, -1, 1);
        }
    }
    public Vector3 targetPos;
    /// <summary>
    /// Moves the reticule to its place under the missile's parent, so the reticule stays put
    /// instead of riding along with the missile.
    /// </summary>
    public void SetTargetPos(Vector3 pos)
    {
        targetPos = pos;
        targetReticule.transform.position = targetPos;
        targetReticule.transform.parent = transform.parent;
    }
    bool goingDown;
    void LateUpdate()
    {
        if(!goingDown)
        {
            transform.position += (Vector3.up * speed + new Vector3(velocity, 0)) * Time.deltaTime;
            if (transform.position.y > cam.transform.position.y + 6f)
            {
                goingDown = true;
                transform.localScale = new Vector3(1, -1, 1);

                // The drop x is the target's x if a reticule exists; otherwise camera x ± hSpread
                // + hOfs, e.g. camera x 10, hSpread 5, hOfs 1 gives x between 6 and 16.
                Vector3 pos = transform.position;
                if(targetReticule != null)
                {
                    pos.x = targetPos.x;
                }
                else
                    pos.x = cam.transform.position.x + Random.Range(-hSpread, hSpread) + hOfs;
                transform.position = pos;
            }
        }
        else
        {
            transform.position += (-Vector3.up * speed + new Vector3(velocity, 0)) * Time.deltaTime;
            if (targetReticule != null)
            {
                // With a reticule the missile ignores colliders and explodes as soon as it falls
                // to the target's height.
                if (transform.position.y <= targetPos.y)
                {
                    Explode();
                }
            }
            else
            {
                var hits = Physics2D.OverlapBoxAll(transform.position, new Vector2(0.33f, 0.33f), 0f, collisionMask);

                for (int i = 0; i < hits.Length; i++)
                {
                    // The overlap box can find the missile's own collider, so that hit is skipped;
                    // the first other hit explodes it and ends the loop.
                    if (hits[i].gameObject != gameObject)
                    {
                        Explode();

                        if(character != null && character.transform == hits[i].transform)
                        {
                            character.Hurt(1);
                        }
                        break;
                    }
                }
            }

            
        }

        // Puts the reticule back on the target every frame, whatever its parent does.
        if (targetReticule != null)
            targetReticule.transform.position = targetPos;
    }

    void Explode()
    {
        InputManager.PlayNoiseSFX(missileDestroy);

        // Detaches the explosion so that destroying the missile does not take it along.
        explosion.transform.parent = transform.parent;
        explosion.SetActive(true);

        // Unity destroys the object only after the current frame, so the distance checks below
        // still read this missile's position.
        Destroy(gameObject);
        if(targetReticule != null)
            Destroy(targetReticule.gameObject);
        if(truckMaze != null)
        {
            if ((transform.position - truckMaze.player.position).magnitude < 0.5f)
            {
                truckMaze.CrashPlayer();
            }
        }

        if(fightPlayer != null && fightPlayer.CanBeHurt())
        {
            // Measures from a point 1 unit above the missile to the fighter, ignoring depth; a hit
            // lands within 0.5 units.
            var vec = transform.position + new Vector3(0, 1) - fightPlayer.transform.position;
            vec.z = 0;
            if (vec.magnitude < 0.5f)
            {
                fightPlayer.gameObject.SendMessage("HurtBadly", transform.position, SendMessageOptions.DontRequireReceiver);
                BossGameSystem.playerHP -= fightPlayer.sys.BossPlayerHurtHP;
            }
        }

    }
}

/*
 * Controls the player ship, reading movement and fire input for this player's number. It moves in
 * steps blocked by BubbleCommandoSystem.HasCollision probes and drags the camera upward so it
 * never scrolls back down. Each frame it also checks colliders on physics layer 9. Touching a
 * bubbled BubbleCommandoEnemy pops it for a combo score and lowers the system's monster count.
 * Touching anything else on that layer, outside the flashing period after a hit, starts a
 * two-second explosion and costs a life. IsActive reports false during that explosion, and Orange
 * enemies read it.
 */
using UnityEngine;

public class BubbleCommandoPlayer : MonoBehaviour
{
    public BubbleCommandoSystem system;

    float yvel;
    float xvel;
    bool bouncing = false;
    bool springboard = false;

    public BoxCollider2D coll;

    public AudioClip shootSFX;
    public AudioClip explodeSFX;
    public AudioClip popSFX;

    public Transform collision;
    public Transform shootPos;


    public GameObject bullet;

    public SpriteAnimation movingH;
    public SpriteAnimation movingV;
    public SpriteAnimation movingD;

    public SpriteAnimation explode;

    public Sprite moveH;
    public Sprite moveV;
    public Sprite moveD;

    public Utils.SpriteAnimInfo[] spriteAnimInfo;
    Utils.SpriteAnimProgress spriteProgress;

    public SpriteRenderer sprRen;

    public Sprite[] bunLeft;
    public Sprite[] bunUp;

    /// <summary>
    /// Highest y reached so far; the camera follows this rather than the current y.
    /// </summary>
    float minY;
    float shootTimer;
    float destroyTimer;
    /// <summary>
    /// Combo value for the next popped bubble; destroyTimer is the window before it falls back to
    /// 100.
    /// </summary>
    int destroyScore;
    bool exploding;
    float explodeTimer;
    float flashingTimer;

    Game game;
    int dir;

    void Start()
    {
        game = GetComponentInParent<Game>();
        system = GetComponentInParent<BubbleCommandoSystem>();
        spriteProgress = new Utils.SpriteAnimProgress();
        minY = transform.position.y;
    }

    /// <summary>
    /// Called by BubbleCommandoSystem when an arcade round restarts. The caller sets the position
    /// first, so minY starts from the respawn point.
    /// </summary>
    public void Reset()
    {
        minY = transform.position.y;
        shootTimer = 0f;
        destroyTimer = 0f;
        destroyScore = 0;
        exploding = false;
        explodeTimer = 0f;
        flashingTimer = 0f;
    }

    public bool IsActive()
    {
        return !exploding;
    }

    void Update()
    {
        // During the explosion, input, movement and collisions are skipped; after 2 s the player
        // returns with the move animations hidden.
        if (exploding)
        {
            if (explode.IsCompletelyFinished())
            {
                explode.gameObject.SetActive(false);
            }
            explodeTimer += Time.deltaTime;
            if (explodeTimer >= 2f)
            {
                movingH.gameObject.SetActive(false);
                movingD.gameObject.SetActive(false);
                movingV.gameObject.SetActive(false);
                exploding = false;
                sprRen.sprite = moveV;
            }
            // Held at 2 on every exploding frame, so after recovering the player blinks and
            // ignores hits for 2 s.
            flashingTimer = 2f;
            return;
        }

        Vector2 input = InputManager.Instance.GetMovement(game.mpPlayerNo); 
        
        Vector3 newPos = transform.position;

        shootTimer -= Time.deltaTime;
        // Fire is limited to one bullet per 0.15 s, and none while time is almost stopped.
        if (InputManager.Instance.GetButton(game.mpPlayerNo) && shootTimer <= 0 && Time.timeScale > 0.1f)
        {
            Instantiate(bullet, shootPos.position, Quaternion.identity, transform.parent).SetActive(true);
            shootTimer = 0.15f;
            system.PlaySFX(shootSFX, false);
        }

        Vector3 camPos = system.cam.transform.position;

        float width = 0.33f;
        float smallwidth = 0.27f;
        // Each axis moves at 5 units/s only if both probes on that side of the current position
        // are clear. Diagonal input moves on both axes, about 7.07 units/s overall.
        if (input.y > 0.5f)
        {
            if (!system.HasCollision(transform.position + new Vector3(smallwidth, width, 0)) && !system.HasCollision(transform.position + new Vector3(-smallwidth, width, 0)))
                newPos.y += 5 * Time.deltaTime;
        }
        else if (input.y < -0.5f)
        {
            if (!system.HasCollision(transform.position + new Vector3(smallwidth, -width, 0)) && !system.HasCollision(transform.position + new Vector3(-smallwidth, -width, 0)))
                newPos.y -= 5 * Time.deltaTime;
        }

        if (input.x > 0.5f)
        {
            if (!system.HasCollision(transform.position + new Vector3(width, smallwidth, 0)) && !system.HasCollision(transform.position + new Vector3(width, -smallwidth, 0)))
                newPos.x += 5 * Time.deltaTime;
        }
        else if (input.x < -0.5f)
        {
            if (!system.HasCollision(transform.position + new Vector3(-width, smallwidth, 0)) && !system.HasCollision(transform.position + new Vector3(-width, -smallwidth, 0)))
                newPos.x -= 5 * Time.deltaTime;
        }

        // The player can't drop more than 4.666 below the camera centre.
        newPos.y = Mathf.Max(newPos.y, camPos.y - 4.666f);

        if (Mathf.Abs(input.x) > 0.5f && Mathf.Abs(input.y) > 0.5f)
        {
            dir = 2;
            float xdir = -1;
            // The diagonal sprite is mirrored by sign: up-right and down-left use scale x of -1,
            // the other two use 1. Pure horizontal or vertical input keeps the last mirroring.
            if(input.x * input.y < 0)
            {
                xdir = 1;
            }
            transform.localScale = new Vector3(xdir, 1, 1);
        }
        else if (Mathf.Abs(input.x) > 0.5f)
        {
            dir = 0;
        }
        else if (Mathf.Abs(input.y) > 0.5f)
        {
            dir = 1;
        }
        else
        {
            // With no input, all three move animations are hidden.
            dir = -1;
        }

        CheckMove(movingV, dir == 1);
        CheckMove(movingH, dir == 0);
        CheckMove(movingD, dir == 2);

        float monsterOffset = 0;
        minY = Mathf.Max(newPos.y - monsterOffset, minY);

        transform.position = newPos;
        // The camera sits 2 above the highest point reached, so it only ever scrolls up; together
        // with the clamp above, backing down is limited to the visible area.
        camPos.y = Mathf.Max(minY, newPos.y) + 2f;
        system.cam.transform.position = camPos;

        destroyTimer -= Time.deltaTime;
        // Each pop within 1.5 s of the last adds 10, capped at 150, so a chain scores 100, 110,
        // 120, 130, 140, 150, 150. After a 1.5 s gap it restarts at 100.
        if(destroyTimer < 0f)
        {
            destroyScore = 100;
        }
        // The larger 0.3333 radius finds bubbled enemies to pop; Destroy disables their collider,
        // so each one is counted once.
        Collider2D[] col = Physics2D.OverlapCircleAll(transform.position, 0.3333f, 1 << 9);
        if(col.Length != 0)
        {
            for(int i=0;i< col.Length; i++)
            {
                BubbleCommandoEnemy bcEnemy = col[i].GetComponent<BubbleCommandoEnemy>();
                if(bcEnemy != null && bcEnemy.IsBubbled())
                {
                    system.numMonstersLeft--;
                    InputManager.Instance.AddScore(gameObject, destroyScore, true, false);
                    if (destroyScore < 150)
                    {
                        destroyScore += 10;
                    }

                    bcEnemy.Destroy();
                    destroyTimer = 1.5f;
                    InputManager.PlayNoiseSFX(popSFX);
                }
            }
        }

        // The smaller 0.1 radius is the hit box: any non-bubbled collider on layer 9, enemy or
        // not, is destroyed and makes the player explode.
        col = Physics2D.OverlapCircleAll(transform.position, 0.1f, 1 << 9);
        if (col.Length != 0)
        {
            for (int i = 0; i < col.Length; i++)
            {
                BubbleCommandoEnemy bcEnemy = col[i].GetComponent<BubbleCommandoEnemy>();
                if (bcEnemy == null || !bcEnemy.IsBubbled())
                {
                    if (flashingTimer <= 0f)
                    {
                        Destroy(col[i].gameObject);

                        exploding = true;
                        explodeTimer = 0f;
                        destroyScore = 100;
                        explode.gameObject.SetActive(true);
                        explode.Restart();
                        movingH.gameObject.SetActive(false);
                        movingV.gameObject.SetActive(false);
                        movingD.gameObject.SetActive(false);

                        system.PlaySFX(explodeSFX, true);

                        MainArcadeSystem.numLives--;
                    }

                }
            }
        }

        if (flashingTimer > 0f)
        {
            // Blinks on a 0.05 s cycle until flashingTimer runs out.
            sprRen.enabled = Utils.AlternateWithinTimer(flashingTimer, 0.05f);
            flashingTimer -= Time.deltaTime;
        }
        else
        {
            sprRen.enabled = true;
        }
    }

    /// <summary>
    /// Turns an animation object on and restarts it only when it changes from hidden to shown, so a
    /// held direction keeps animating instead of restarting every frame.
    /// </summary>
    void CheckMove(SpriteAnimation anim, bool moving)
    {
        if(moving)
        {
            if(!anim.gameObject.activeSelf)
            {
                anim.gameObject.SetActive(true);
                anim.Restart();
            }
        }
        else
        {
            if(anim.gameObject.activeSelf)
            {
                anim.gameObject.SetActive(false);
            }
        }
    }
}

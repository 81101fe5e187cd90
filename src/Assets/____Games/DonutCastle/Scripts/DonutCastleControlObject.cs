/*
 * A grid-walking enemy that steps between tile cells on the tilemaps reached through sys, chasing
 * the player by walking, falling and, for the red dragon, climbing ladders. Move, Fall and Climb
 * each blend the position from source to target as trans rises from 0 to 1, then set playPos to
 * targetPos and call CheckBounds and CheckMove to plan the next step. Hurt leaves the grid for
 * free movement: the enemy drops under gravity, can be shoved by the player and by other hurt
 * enemies, is destroyed if it lands after a long enough drop, and otherwise goes back to Idle on
 * the cell it stands in once hurtTimer runs out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;

public class DonutCastleControlObject : DonutEnemy
{
	public enum State
    {
        Idle, Move, Fall, Climb, Hurt
    }
    public enum Character
    {
        EnemyDragonRed, EnemyDragonGreen
    }

    public Character character;

    public float speed;
    public float fallspeed;

    public SpriteAnimation walking;
    public SpriteAnimation climbing;
    public SpriteAnimation hurt;

    public AudioClip fallAudio;

    /// <summary>
    /// Cell the enemy currently occupies; CheckMove plans every step from it, so it must be updated
    /// before CheckMove is called.
    /// </summary>
    private Vector3Int playPos;
    private Vector3Int targetPos;
    /// <summary>
    /// Blend factor from source to target; it starts at 0 per step and the step ends once it
    /// reaches 1.
    /// </summary>
    private float trans;
    private State state;
    private Vector3 source;
    private Vector3 target;            

    private float hurtTimer;

    private float dropHeight;
    private bool isFalling;

    /// <summary>
    /// Snaps the starting cell from the spawn position so the first CheckMove plans from the right
    /// cell.
    /// </summary>
    private void Start()
    {
        playPos = sys.target.WorldToCell(transform.position);
        source = sys.target.GetCellCenterWorld(playPos);
    }

    public override void Hurt()
    {        
        // A hit while the timer is still running is ignored, so repeated hits do not restart the
        // stun.
        if (hurtTimer <= 0)
        {
            hurtTimer = 3f;
            dropHeight = 0;
            state = State.Hurt;
            walking.gameObject.SetActive(false);
            if (climbing != null)
            {
                climbing.gameObject.SetActive(false);
            }
            hurt.gameObject.SetActive(true);
            // Set to true here so the fall sound plays only once the enemy has landed and then
            // falls again.
            isFalling = true;
        }
    }

    public override bool IsHurt()
    {
        return (state == State.Hurt);
    }

    private void Update()
    {
        switch (state)
        {
            case State.Idle:
                CheckMove();
                CheckBounds();
                break;
            case State.Hurt:
                // falling?
                Vector3Int checkPos = sys.target.WorldToCell(transform.position);
                // Probes the cells below points 0.1 to each side, so the enemy only drops when
                // both sides have no collision tile beneath them.
                Vector3Int subLeft = sys.target.WorldToCell(transform.position + new Vector3(-0.1f, 0, 0)) + new Vector3Int(0, -1, 0);
                Vector3Int subRight = sys.target.WorldToCell(transform.position + new Vector3(0.1f, 0, 0)) + new Vector3Int(0, -1, 0);
                if (sys.targetCollision.GetTile<Tile>(subLeft) == null && sys.targetCollision.GetTile<Tile>(subRight) == null)
                {                    
                    // Aiming a full unit below the cell centre keeps it falling, at fallspeed
                    // units per second, until ground is found.
                    var downPosition = sys.target.GetCellCenterWorld(checkPos) + new Vector3Int(0, -1, 0);
                    var pos = transform.position;
                    pos.y = Mathf.MoveTowards(pos.y, downPosition.y, Time.deltaTime * fallspeed);
                    transform.position = pos;
                    dropHeight += Time.deltaTime * fallspeed;
                    if (!isFalling)
                    {
                        InputManager.PlaySFX(fallAudio);
                        isFalling = true;
                    }
                }
                else
                {
                    isFalling = false;
                    var downPosition = sys.target.GetCellCenterWorld(checkPos);
                    var pos = transform.position;
                    pos.y = Mathf.MoveTowards(pos.y, downPosition.y, Time.deltaTime * fallspeed);
                    transform.position = pos;
                    // Destroyed only after falling more than 0.66666 world units in total and
                    // settling within 0.01 of the cell centre; a shorter drop just lands.
                    if (dropHeight > 0.66666f && Mathf.Abs(pos.y-downPosition.y)<0.01f)
                    {
                        DestroyMe();
                        return;
                    }
                }
                // CheckBounds only acts in Idle, so the state is swapped for the call to let a
                // hurt enemy wrap around the edges too.
                State saveState = state;
                state = State.Idle;
                CheckBounds();
                state = saveState;

                // move to player
                Vector3 playerPos = sys.player.position;
                Vector3 posme = transform.position;

                // When the player is within 0.33 vertically and 0.5 horizontally, the stun is
                // refreshed and the enemy is pushed toward a point 0.5 beyond the player at 10
                // units per second. For example, with the player at x=2 and the enemy at x=2.3, it
                // slides toward 2.5.
                if (Mathf.Abs(playerPos.y - transform.position.y) < 0.33f)
                {
                    if (Mathf.Abs(playerPos.x - transform.position.x) < 0.5f)
                    {
                        hurtTimer = 3f;
                        // When nearly overlapping, the player's facing (localScale.x) decides
                        // which side the enemy is pushed to.
                        if (Mathf.Abs(playerPos.x - transform.position.x) < 0.1f)
                        {
                            if (sys.player.localScale.x > 0)
                            {
                                posme.x = Mathf.MoveTowards(posme.x, playerPos.x + 0.5f, Time.deltaTime * 10f);
                            }
                            else
                            {
                                posme.x = Mathf.MoveTowards(posme.x, playerPos.x - 0.5f, Time.deltaTime * 10f);
                            }
                        }
                        else if (playerPos.x < posme.x)
                            posme.x = Mathf.MoveTowards(posme.x, playerPos.x + 0.5f, Time.deltaTime * 10f);
                        else
                            posme.x = Mathf.MoveTowards(posme.x, playerPos.x - 0.5f, Time.deltaTime * 10f);
                    }
                }

                foreach (var col in Utils.FindCollisions(transform.position, new Vector2(0.5f, 0.25f), 9))
                {
                    var other = col.transform.GetComponent<DonutCastleControlObject>();
                    // Two hurt enemies that overlap are pushed apart at 5 units per second each,
                    // the left one moving left.
                    if (other != null && other.IsHurt() && other != this)
                    {
                        if (other.transform.position.x >= posme.x)
                        {
                            posme.x -= (Time.deltaTime * 5);
                            other.transform.position += new Vector3(Time.deltaTime * 5, 0, 0);
                        }
                        else if (other.transform.position.x < posme.x)
                        {
                            posme.x += (Time.deltaTime * 5);
                            other.transform.position -= new Vector3(Time.deltaTime * 5, 0, 0);
                        }                        
                    }
                }
                hurtTimer -= Time.deltaTime;
                // In the last second the walking and hurt sprites alternate every 0.1 seconds as a
                // warning.
                if (hurtTimer < 1f)
                {
                    walking.gameObject.SetActive(Utils.AlternateWithinTimer(hurtTimer, 0.1f));
                    hurt.gameObject.SetActive(!Utils.AlternateWithinTimer(hurtTimer, 0.1f));
                    if (hurtTimer < 0)
                    {
                        walking.gameObject.SetActive(true);
                        hurt.gameObject.SetActive(false);
                        state = State.Idle;
                        // The grid pose is reset from wherever the enemy stopped, so the next step
                        // starts from its current, possibly off-centre, position.
                        targetPos = sys.target.WorldToCell(transform.position);
                        target = transform.position;
                        playPos = targetPos;
                        source = target;
                        trans = 0;
                        CheckBounds();
                        CheckMove();
                    }
                }
                else
                {
                    walking.gameObject.SetActive(false);
                    hurt.gameObject.SetActive(true);
                }
                // The push offsets collected in posme are written last, after the fall adjustment.
                transform.position = posme;
                break;
            case State.Move:
                // speed is in cells per second; with speed 2 one step takes 0.5 seconds.
                trans += Time.deltaTime * speed;
                transform.position = Vector3.Lerp(source, target, trans);
                if (trans >= 1f)
                {
                    playPos = targetPos;
                    state = State.Idle;
                    source = target;
                    CheckBounds();
                    CheckMove();
                }
                break;
            case State.Fall:
                trans += Time.deltaTime * fallspeed;
                transform.position = Vector3.Lerp(source, target, trans);
                if (trans >= 1f)
                {
                    state = State.Idle;
                    playPos = targetPos;
                    source = target;
                    CheckBounds();
                    CheckMove();
                    // After landing, the red dragon turns to face the player. CheckMove is then
                    // run again because the first call already chose a target in the old facing
                    // direction.
                    if (state == State.Move && character==Character.EnemyDragonRed)
                    {
                        if (sys.player.position.x < transform.position.x)
                        {
                            transform.localScale = new Vector3(-1, 1, 1);
                        }
                        if (sys.player.position.x > transform.position.x)
                        {
                            transform.localScale = new Vector3(1, 1, 1);
                        }
                        CheckMove();
                    }
                }
                break;
            case State.Climb:
                trans += Time.deltaTime * speed;
                transform.position = Vector3.Lerp(source, target, trans);
                if (trans >= 1f)
                {
                    state = State.Idle;
                    playPos = targetPos;
                    source = target;
                    Vector3Int belowPos = playPos + new Vector3Int(0, -1, 0);
                    // With no collision tile below, the enemy is still on the ladder, so it keeps
                    // climbing one more cell.
                    if (sys.targetCollision.GetTile<Tile>(belowPos) == null)
                    {                        
                        state = State.Climb;
                        trans = 0;
                        targetPos = playPos + new Vector3Int(0, 1, 0);
                        source = transform.position;
                        target = sys.target.GetCellCenterWorld(targetPos);                       
                    }
                    else
                    {
                        walking.gameObject.SetActive(true);
                        climbing.gameObject.SetActive(false);
                        CheckBounds();
                        CheckMove();
                        if (state == State.Move && character == Character.EnemyDragonRed)
                        {
                            if (sys.player.position.x < transform.position.x)
                            {
                                transform.localScale = new Vector3(-1, 1, 1);
                            }
                            if (sys.player.position.x > transform.position.x)
                            {
                                transform.localScale = new Vector3(1, 1, 1);
                            }
                            CheckMove();
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Wraps an idle enemy around the play area: below yBottom it reappears at yTop, and past
    /// either side it reappears at the opposite x edge. playPos is then resynced.
    /// </summary>
    private void CheckBounds()
    {
        if (state == State.Idle)
        {
            var checkPos = sys.target.WorldToCell(transform.position);
            if (checkPos.y < sys.yBottom)
            {
                checkPos.y = sys.yTop;
                transform.position = sys.target.GetCellCenterWorld(checkPos);
                playPos = sys.target.WorldToCell(transform.position);
            }
            if (checkPos.x < sys.xLeft)
            {
                checkPos.x = sys.xRight;
                transform.position = sys.target.GetCellCenterWorld(checkPos);
                playPos = sys.target.WorldToCell(transform.position);
            }
            if (checkPos.x > sys.xRight)
            {
                checkPos.x = sys.xLeft;
                transform.position = sys.target.GetCellCenterWorld(checkPos);
                playPos = sys.target.WorldToCell(transform.position);
            }            
        }
    }
    
    /// <summary>
    /// Chooses the next step in priority order: climb a ladder toward a higher player (red dragon
    /// only), fall if there is no collision tile below, or else walk one cell in the facing
    /// direction. If localScale.x is between -0.5 and 0.5, no step is chosen and the state is left
    /// unchanged.
    /// </summary>
    private void CheckMove()
    {
        bool found = false;
        if (character == Character.EnemyDragonRed && sys.player.position.y - 0.1f > transform.position.y)
        {
            Vector3Int checkPos = playPos + new Vector3Int(0, 1, 0);
            var ladderTile = sys.target.GetTile<Tile>(checkPos);
            // A ladder is recognised by the sprite of the tile in the visible map, not by the
            // collision map.
            if (ladderTile != null && sys.ladder.Contains(ladderTile.sprite))
            {
                state = State.Climb;
                trans = 0;
                targetPos = playPos + new Vector3Int(0, 1, 0);
                source = transform.position;
                target = sys.target.GetCellCenterWorld(targetPos);
                walking.gameObject.SetActive(false);
                climbing.gameObject.SetActive(true);                
                return;
            }
        }

        if (sys.targetCollision.GetTile<Tile>(playPos + new Vector3Int(0, -1, 0)) == null)
        {
            state = State.Fall;
            trans = 0;
            targetPos = playPos + new Vector3Int(0, -1, 0);
            source = transform.position;
            target = sys.target.GetCellCenterWorld(targetPos);
            return;
        }        

        // The facing is snapped to exactly -1 or 1 while the target cell is chosen.
        if (transform.localScale.x < -0.5f)
        {
            targetPos = playPos + new Vector3Int(-1, 0, 0);
            transform.localScale = new Vector3(-1, 1, 1);
            found = true;
        }
        if (transform.localScale.x > 0.5f)
        {
            targetPos = playPos + new Vector3Int(1, 0, 0);
            transform.localScale = new Vector3(1, 1, 1);
            found = true;
        }
        
        if (found)
        {
            state = State.Move;
            trans = 0;
            source = transform.position;
            target = sys.target.GetCellCenterWorld(targetPos);
        }
    }
}

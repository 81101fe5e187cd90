/*
 * An enemy that tunnels through a tilemap: each move clears one diggable tile beside it and slides
 * into that cell over half a second. When idle it picks a horizontal or vertical try with
 * Game.GetRandInt, passing a counter that starts at its row, and reverses that axis's direction
 * when the try fails. After 0.5 seconds of idle frames it destroys itself, and a hit destroys it
 * too and adds 200 score.
 */
using System;
using UnityEngine;
using UnityEngine.Tilemaps;

public class DiggerEnemyWorm : Enemy
{
    public DiggerSystem sys;
    public SpriteRenderer DestroySprite;

    public GameObject right;
    public GameObject left;
    public GameObject up;
    public GameObject down;

    /// <summary>
    /// Set to 1 when a move starts and lowered by 2 per second, so each move takes 0.5 seconds;
    /// Update lerps from source to target by 1 minus this value.
    /// </summary>
    float digTimer;
    Vector3 source;
    Vector3 target;
    int xdir;
    int ydir;
    int idx;
    float stuckTimer;
    Game game;
    void Start()
    {
        if (sys == null)
        {
            sys = GetComponentInParent<DiggerSystem>();
        }

        game = GetComponentInParent<Game>();
        if (game != null)
        {
            var gridPos = GetTilePos();
            xdir = game.GetRandInt(0, 2, Mathf.Abs(gridPos.y)) == 0 ? 1 : -1;
            ydir = game.GetRandInt(0, 2, Mathf.Abs(gridPos.y)) == 0 ? 1 : -1;
            idx = Mathf.Abs(gridPos.y);
        }
    }

    void Update()
    {
        if (gotDestroyed)
        {
            return;
        }

        // Frozen entirely while off the game camera.
        if (Utils.IsOutofScreen(game.cam, transform, 9, 6))
        {
            return;
        }

        if (digTimer > 0)
        {
            digTimer -= Time.deltaTime * 2;
            transform.position = Vector3.Lerp(source, target, 1.0f - digTimer);
            // A move in progress clears the stuck count, so only consecutive idle frames add up to
            // the 0.5 second limit.
            stuckTimer = 0;
        }
        else
        {
            if (game.GetRandInt(0, 2, Mathf.Abs(idx)) == 0)
            {
                if (!MoveTo(xdir, 0))
                {
                    xdir = -xdir;
                }
            }
            else
            {
                if (!MoveTo(0, ydir))
                {
                    ydir = -ydir;
                }

            }
            idx++;
            stuckTimer += Time.deltaTime;
            if (stuckTimer >= 0.5f)
            {
                OnEnemyDestroy();
            }
        }
        
    }

    protected Vector3Int GetTilePos()
    {
        return sys.targetCollision2.WorldToCell(transform.position);
    }

    bool MoveTo(int xs, int ys)
    {
        var tilePos = GetTilePos();
        int x = tilePos.x + xs;
        int y = tilePos.y + ys;

        Tile t2 = (Tile)sys.targetCollision2.GetTile(new Vector3Int(x, y, 0));

        // Only tiles whose sprite is in collision2Sprites can be dug; other tiles and empty cells
        // block the move.
        if (t2 != null && sys.collision2Sprites.Contains(t2.sprite))
        {
            digTimer = 1;
            
            Vector3Int pos = new Vector3Int(x, y, 0);
            sys.targetCollision2.SetTile(pos, null);
            target = sys.targetCollision2.CellToWorld(pos) + new Vector3(0.3333f, 0.3333f, 0);
            source = transform.position;
            // Shows only the direction object matching the move.
            left.SetActive(xs < 0);
            right.SetActive(xs > 0);
            up.SetActive(ys > 0);
            down.SetActive(ys < 0);
            return true;
        }

        return false;
    }

    void OnEnemyDestroy()
    {
        left.SetActive(false);
        right.SetActive(false);
        up.SetActive(false);
        down.SetActive(false);

        DestroySprite.enabled = true;
        gotDestroyed = true;
        if (destroyAnim != null)
        {
            gameObject.layer = 0;
            destroyAnim.enabled = true;
            destroyAnim.Restart();
        }
        GetComponent<BoxCollider2D>().enabled = false;
    }

    public override void GotHit(float damage, bool scorePlayer = true)
    {
        // Hits after destruction are ignored, so score and sounds happen once.
        if (gotDestroyed)
        {
            return;
        }

        OnEnemyDestroy();

        if (destroySFX != null)
        {
            InputManager.PlaySFX(destroySFX, true);
        }

        if (destroyNoiseSFX != null)
        {
            InputManager.PlayNoiseSFX(destroyNoiseSFX);
        }

        InputManager.Instance.AddScore(gameObject, 200, true, false);
    }
}

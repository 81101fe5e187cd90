/*
 * Drives the player in a grid-based digging game, layered on the FixedCharMove base. The base
 * movement calls MoveTo, which either walks into an empty cell or starts a short dig timer on a
 * diggable tile. Update counts that timer down, removes the tile when it runs out and then steps
 * into the cleared cell. Update also pulls the player down when the cell below is empty and keeps
 * the camera level with the player. Collected bombs trail behind the player in a chain, and the
 * button press uses up the last one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class DiggerPlayer : FixedCharMove
{
    /// <summary>
    /// Bombs carried by the player, capped at three by GotCollectable; each one follows the entry
    /// before it, and the first follows the player.
    /// </summary>
    public List<GameObject> bombs = new List<GameObject>();

    public DiggerSystem sys;

    public SpriteAnimation digLeftRight;
    public SpriteAnimation digUpDown;

    public GameObject bombInst;
    public GameObject digParticleSprite;

    public AudioClip dig;
    public AudioClip bomb;

    /// <summary>
    /// Set to 1 when a dig starts and counted down in Update; any value above zero means a dig is
    /// in progress.
    /// </summary>
    private float digTimer;
    private Vector3 digdir;
    private Vector3Int digPos;
    private Vector2 movementDir;

    void Start()
    {
        var game = GetComponentInParent<Game>();
        playerNo = game.mpPlayerNo;

        playY = -3;
        // Registers for button callbacks; OnDestroy removes it again so the input manager keeps no
        // reference to a destroyed player.
        InputManager.Instance.listeners.Add(this);
    }

    void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    void SpawnParticle()
    {
        var obj = GameObject.Instantiate(digParticleSprite, transform.position, Quaternion.identity, transform.parent);
        obj.SetActive(true);
        obj.GetComponent<Floater>().velocity = new Vector3(UnityEngine.Random.Range(-5f, 5f), -UnityEngine.Random.Range(0, 2f), 0);
    }

    void Update()
    {
        bool updateSprite = true;

        Vector2 movement = InputManager.Instance.GetMovement(playerNo);
        // While UpdateHurtTime returns true and the player can move, the frame ends here with both
        // dig animations off, so no digging, falling or bomb trailing happens.
        if (UpdateHurtTime())
        {
            if (CanMove())
            {
                digLeftRight.enabled = false;
                digUpDown.enabled = false;
                return;
            }
        }

        if (digTimer > 0)
        {
            // Falls by 30 per second from 1, so a dig lasts about 1/30 s, roughly two frames at 60
            // fps.
            digTimer -= Time.deltaTime * 30.0f;
            if (digTimer <= 0)
            {
                // The tile is checked again because it may have been cleared while the timer ran,
                // for example by a bomb.
                var tile = sys.targetCollision2.GetTile<Tile>(digPos);
                if (tile != null)
                {
                    sys.targetCollision2.SetTile(digPos, null);
                    InputManager.PlayNoiseSFX(dig);
                    SpawnParticle();
                    SpawnParticle();
                    SpawnParticle();
                    // Steps into the freed cell in the direction that was held when the dig
                    // started.
                    UpdateMove(sys.target, 12, digdir, updateSprite);
                }
            }
            // Keeps the later UpdateMove call from changing the sprite while a dig is playing.
            updateSprite = false;
        }
        else
        {
            digLeftRight.enabled = false;
            digUpDown.enabled = false;
        }

        if (digTimer <= 0)
        {
            if (CanMove())
            {
                // Acts as gravity: the cell one row below is checked in both collision layers, and
                // a downward move starts only if both are empty.
                var tilePos = GetTilePos() + new Vector2Int(0, -1);
                int x = tilePos.x;
                int y = tilePos.y;

                Tile t1 = (Tile)sys.targetCollision.GetTile(new Vector3Int(x, y, 0));
                Tile t2 = (Tile)sys.targetCollision2.GetTile(new Vector3Int(x, y, 0));

                if (t1 == null && t2 == null)
                {
                    StartMove(x, y, MoveState.Down);
                }
            }

            UpdateMove(sys.target, 12, movement, updateSprite);
            // Only the camera's y follows the player; its x and z stay as they are.
            var pos = sys.cam.transform.position;
            pos.y = transform.position.y;
            sys.cam.transform.position = pos;
        }
        UpdateCollectables(Vector3.zero, new Vector3(0.3333f, 0.3333f));
        UpdateEnemies(Vector3.zero, new Vector3(0.3333f, 0.3333f));

        Vector3 bombPos = transform.position;
        for (int i = 0; i < bombs.Count; i++)
        {
            // Chain trailing: a bomb moves only when it is more than about two thirds of a unit
            // from the one ahead. It then covers a 4·deltaTime share of the gap, so at 60 fps it
            // closes about 6.7% per frame.
            if ((bombPos - bombs[i].transform.position).magnitude > 0.6666f)
            {
                bombs[i].transform.position = Vector3.Lerp(bombs[i].transform.position, bombPos, Time.deltaTime * 4);
            }
            bombPos = bombs[i].transform.position;
        }

    }

    public override void ButtonPressed()
    {
        base.ButtonPressed();

        // Bombs cannot be used while hurtTimer is still running. The last bomb in the chain is the
        // one used, so the rest of the trail stays in place.
        if (bombs.Count > 0 && hurtTimer <= 0)
        {
            Destroy(bombs[bombs.Count - 1]);
            bombs.RemoveAt(bombs.Count - 1);
            Vector2Int gridPos = GetTilePos();
            sys.Bomb(gridPos);
            // Hurts enemies within a radius of about 2.67 units for 1 damage each.
            HurtEnemies(transform.position, 2.6664298f, 1);
            InputManager.PlayNoiseSFX(bomb);
            sys.Explode(transform.position);
        }
    }

    protected override bool CanMoveTo(int x, int y)
    {
        return false;
    }

    public override void GotCollectable(GameObject obj)
    {
        if (obj.name == "Bomb")
        {
            // Extra bomb pickups are ignored once three are carried.
            if (bombs.Count < 3)
            {
                var s = Utils.Spawn(bombInst, sys.objectBase.transform, transform.position);
                bombs.Add(s);
            }
        }
    }

    public override void GotHurt()
    {
        base.GotHurt();
        // Takes HP from the static value shared through BossGameSystem, using the amount set on
        // sys.
        BossGameSystem.playerHP -= sys.BossPlayerHPDeduct;
    }

    public override void CheckFall()
    {
        Vector2Int tilePos = GetTilePos();
        int x = tilePos.x;
        int y = tilePos.y - 1;

        Tile t1 = (Tile)sys.targetCollision2.GetTile(new Vector3Int(x, y, 0));
        Tile t2 = (Tile)sys.targetCollision.GetTile(new Vector3Int(x, y, 0));

        if (t1 == null && t2 == null)
        {
            StartMove(x, y, MoveState.Down);
            // Makes sure the state reads Down even if StartMove did not set it.
            if (moveState != MoveState.Down)
            {
                moveState = MoveState.Down;
            }

        }
    }

    protected override void MoveTo(int xs, int ys, MoveState ms)
    {
        // Upward steps are dropped, so the player can only move sideways or down.
        if (ys > 0)
        {
            return;
        }

        Vector2Int tilePos = GetTilePos();
        int x = tilePos.x + xs;
        int y = tilePos.y + ys;

        Tile t1 = (Tile)sys.targetCollision.GetTile(new Vector3Int(x, y, 0));
        Tile t2 = (Tile)sys.targetCollision2.GetTile(new Vector3Int(x, y, 0));

        // Walking needs both layers empty and no running hurt timer. Digging is chosen only when
        // the second layer holds a tile whose sprite is in collision2Sprites.
        if (t1 == null && t2 == null &&
            hurtTimer <= 0)
        {
            StartMove(x, y, ms);
            if (moveState != ms)
            {
                moveState = ms;
            }
        }
        else if (t2 != null && sys.collision2Sprites.Contains(t2.sprite))
        {
            if (digTimer <= 0 &&
                CanMove())
            {
                // Each dig that starts adds 20 points, awarded when the dig begins rather than
                // when the tile is removed.
                InputManager.Instance.AddScore(gameObject, 20, false, false);
                digTimer = 1.0f;
                digdir = InputManager.Instance.GetMovement(playerNo);
                digPos = new Vector3Int(x, y, 0);
                // Horizontal steps play the left-right dig animation; vertical steps play the
                // up-down one.
                if (xs < 0)
                {
                    digLeftRight.enabled = true;
                    digLeftRight.Restart();
                }
                else if (xs > 0)
                {
                    digLeftRight.enabled = true;
                    digLeftRight.Restart();
                }
                else
                {
                    digUpDown.enabled = true;
                    digUpDown.Restart();
                }

                if (moveState != ms)
                {
                    moveState = ms;
                }
            }
        }
    }
}

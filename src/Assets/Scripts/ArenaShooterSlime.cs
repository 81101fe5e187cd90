/*
 * Grid-walking enemy that, while on screen, waits a short random delay, then steps one cell along
 * a randomly chosen axis toward the player, claiming the target cell in the system's enemy map
 * before moving. Red and orange variants move faster, and orange needs two hits.
 */
using System;
using UnityEngine;

public class ArenaShooterSlime : ArenaShooterEnemy
{
    public enum SlimeType
    {
        Green,
        Red,
        Orange,
    }
    public SlimeType slimeType;

    public Int32 score = 50;
    Single moveDelay;

    public ArenaShooterSystem system;

    Vector3Int dest;
    Vector3Int pos;
    /// <summary>
    /// Shared timer: while idle it counts down the wait before the next step; while transitioning
    /// it counts up from 0 as step progress, ending the step at 1.
    /// </summary>
    Single trans;
    Boolean transitioning;
    private Boolean hitOne;
    public override void GotShot()
    {
        base.GotShot();
        // The first hit on an orange slime only sets hitOne and leaves it alive.
        if (slimeType == SlimeType.Orange && !hitOne)
        {
            hitOne = true;
            return;
        }
        InputManager.PlayNoiseSFX(system.enemyDestroy);
        Destroy(gameObject);
        InputManager.Instance.AddScore(gameObject, score);
        // Mid-step the slime may be keyed under both its origin and destination cells, so both
        // keys are removed directly.
        if (transitioning)
        {
            
            if (system.enemies.ContainsKey(pos))
            {
                system.enemies.Remove(pos);
            }
            if (system.enemies.ContainsKey(dest))
            {
                system.enemies.Remove(dest);
            }
        }
        else
        {
            system.UnRegisterEnemy(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!system.RegisterEnemy(gameObject))
        {
            Destroy(gameObject);
        }
        trans = system.game.GetRandFloat(0.1f, 0.25f);
    }

    // Update is called once per frame
    void Update()
    {
        // The multiplier scales both the idle countdown and step progress: 1 for green, 2 for red,
        // 1.5 for orange.
        Single speed = 1.0f;
        if (slimeType == SlimeType.Red)
        {
            speed = 2.0f;
        }
        if (slimeType == SlimeType.Orange)
        {
            speed = 1.5f;
        }
        if (!transitioning)
        {
            trans -= Time.deltaTime * speed;
            if (trans < 0f)
            {
                trans = system.game.GetRandFloat(0.1f, 0.25f);
                //random (left right) vs (up down)
                if (!Utils.IsOutofScreen(system.cam, transform, 9f, 6f))
                {
                    //greedy
                    if (system.game.GetRandInt(0, 2) == 0)
                    {
                        //left right
                        if (system.player.transform.position.x < transform.position.x)
                        {
                            CheckMove(new Vector3Int(-1, 0, 0));
                        }
                        else
                        {
                            CheckMove(new Vector3Int(1, 0, 0));
                        }
                    }
                    else
                    {
                        //up down
                        if (system.player.transform.position.y < transform.position.y)
                        {
                            CheckMove(new Vector3Int(0, -1, 0));
                        }
                        else
                        {
                            CheckMove(new Vector3Int(0, 1, 0));
                        }
                    }
                }
            }
        }
        else
        {
            Vector3 start = system.targetCollision.GetCellCenterWorld(pos);
            Vector3 end = system.targetCollision.GetCellCenterWorld(dest);
            // At 3 per second times speed, a green slime finishes a step in 1/3 s and a red one in
            // 1/6 s.
            trans += Time.deltaTime * 3f * speed;
            // Position jumps rather than glides: it sits at the cell midpoint for the first half
            // of the step, then at the destination.
            if (trans < 0.5f)
            {
                transform.position = Vector3.Lerp(start, end, 0.5f);
            }
            else
            {
                transform.position = end;
            }
            if(trans >= 1.0f)
            {
                // Arrival releases the origin key, leaving dest registered, and draws a new idle
                // delay.
                system.enemies.Remove(pos);
                transitioning = false;
                trans = system.game.GetRandFloat(0.1f, 0.25f);
            }
        }
    }
    void CheckMove(Vector3Int v)
    {
        Vector3Int pos = system.targetCollision.WorldToCell(transform.position);
        if (system.IsSpaceFree(pos + v))
        {

            this.pos = pos;
            this.dest = pos + v;
            // Dest is claimed at the start of the step while the origin key stays until arrival.
            system.enemies.Add(pos + v, gameObject);
            transitioning = true;
            trans = 0.0f;
        }
    }
}

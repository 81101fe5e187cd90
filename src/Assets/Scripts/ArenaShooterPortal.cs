/*
 * Stationary enemy that, after an initial 1.5 s and then every 2 s, places one slime in a free
 * neighbouring cell, trying the four directions in one of two randomly chosen orders; being shot
 * destroys it, plays a sound, scores it and removes it from the system's registry.
 */
using System;
using UnityEngine;

public class ArenaShooterPortal : ArenaShooterEnemy
{
    public Int32 score = 200;

    public ArenaShooterSystem system;

    public ArenaShooterSlime slime;

    Single spawnTimer;

    public override void GotShot()
    {
        base.GotShot();

        Destroy(gameObject);
        InputManager.PlayNoiseSFX(system.enemyDestroy);
        InputManager.Instance.AddScore(gameObject, score);
        system.UnRegisterEnemy(gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!system.RegisterEnemy(gameObject))
        {
            Destroy(gameObject);
        }
        spawnTimer = 1.5f;
    }

    // Update is called once per frame
    void Update()
    {
        spawnTimer -= Time.deltaTime;
        if (spawnTimer < 0.0f)
        {
            // Adding rather than resetting carries the overshoot, so a timer at -0.03 becomes 1.97
            // and the 2 s rhythm does not drift.
            spawnTimer += 2.0f;
            if (system.game.GetRandInt(0, 2) == 0)
            {
                // Short-circuit || stops at the first direction that spawns, so at most one slime
                // appears per tick: right, up, left, then down here; down, left, up, then right
                // below.
                if (!(CheckMove(new Vector3Int(1, 0, 0)) || CheckMove(new Vector3Int(0, 1, 0)) || CheckMove(new Vector3Int(-1, 0, 0))))
                {
                    CheckMove(new Vector3Int(0, -1, 0));
                }
            }
            else
            {
                if (!(CheckMove(new Vector3Int(0, -1, 0)) || CheckMove(new Vector3Int(-1, 0, 0)) || CheckMove(new Vector3Int(0, 1, 0))))
                {
                    CheckMove(new Vector3Int(1, 0, 0));
                }

            }
        }
    }

    Boolean CheckMove(Vector3Int v)
    {
        Vector3Int pos = system.targetCollision.WorldToCell(transform.position);
        if (system.IsSpaceFree(pos + v))
        {
            Utils.Spawn(slime.gameObject, system.objectBase.transform, system.targetCollision.GetCellCenterWorld(pos + v));
            return true;
        }
            return false;
    }
}

/*
 * A schooling enemy: the first fish to come on screen clones itself numSpawns times in a row to
 * its right, and all members share one bubbleEnemies list. Each fish waits in state 0 until it is
 * on screen, then in state 1 swims left at speed with its own vertical drift plus a sine wobble.
 * When the last member of a school is shot, a collectable from game.collectables is dropped,
 * skipping powerups the player already holds.
 */
using System.Collections.Generic;
using UnityEngine;

public class HShooterSmallFishEnemy : HShooterEnemy
{
    public float speed = 3f;
    public int numSpawns = 7;
    public float sinewaveHeight = 2f;
    public float sinewavespeed = 3f;

    private bool doNotSpawn;
    private float yTarget;
    private float yVel;
    int state;
    int idx;
    private float timer;
    Game game;

    public float xTarget { get; set; }

    public List<HShooterSmallFishEnemy> bubbleEnemies { get; set; }

    private void Start()
    {
        // Random start phase, so the fish of one school don't wobble in step.
        timer = Random.Range(0f, 10f);
        game = GetComponentInParent<Game>();
        // The drift points toward the camera's vertical centre: a fish more than 1 below it drifts
        // up at 0 to 1.5, one more than 1 above drifts down, and otherwise it goes either way.
        if (transform.position.y < -1f + game.cam.transform.position.y)
        {
            yVel = Random.Range(0f, 1.5f);
        }
        else if (transform.position.y > 1f + game.cam.transform.position.y)
        {
            yVel = Random.Range(-1.5f, 0f);
        }
        else
        {
            yVel = Random.Range(-1.5f, 1.5f);
        }
    }

    /// <summary>
    /// Marks a clone as part of an existing school, so it never spawns its own, and sends it
    /// straight to the swimming state.
    /// </summary>
    public void WasSpawned(int idxV, float target)
    {
        doNotSpawn = true;
        idx = idxV;
        state = 1;
        xTarget = target;
    }

    private void Update()
    {
        float timemult = Mathf.Min(0.1f, Time.deltaTime);
        Vector3 pos = transform.position;
        switch (state)
        {
            case 0:
                if (!Utils.IsOutofScreen(game.cam, transform, 9f, 6f))
                {
                    xTarget = pos.x;
                    state = 1;

                    if (!doNotSpawn)
                    {
                        List<HShooterSmallFishEnemy> enemies = new List<HShooterSmallFishEnemy>();
                        enemies.Add(this);
                        xTarget = game.cam.transform.position.x;
                        for (int j = 0; j < numSpawns; j++)
                        {
                            // Clone j sits j+1 units right of the leader; numSpawns 7 gives a row
                            // of 8 fish from x to x+7.
                            var enemy = Instantiate(gameObject, transform.position + new Vector3((float)(j + 1), 0f), transform.rotation, transform.parent);
                            enemy.GetComponent<HShooterSmallFishEnemy>().WasSpawned(j + 1, xTarget);
                            enemy.GetComponent<HShooterSmallFishEnemy>().xTarget = xTarget;
                            enemies.Add(enemy.GetComponent<HShooterSmallFishEnemy>());
                        }
                        for (int j = 0; j < enemies.Count; j++)
                        {
                            enemies[j].bubbleEnemies = enemies;
                        }
                    }
                }
                break;
            case 1:
                timer += timemult;
                pos.x -= speed * timemult;
                pos.y += yVel * timemult + Mathf.Sin(timer * sinewavespeed) * sinewaveHeight * timemult;
                break;
            default:
                break;
        }
        transform.position = pos;
    }

    public override void GotShot()
    {
        // Base handling runs first, so this fish may already be queued for destruction when the
        // school is checked.
        base.GotShot();

        if(bubbleEnemies != null)
        {
            bool allDestroyed = true;
            for (int i = 0; i < bubbleEnemies.Count; i++)
            {
                // Only other members count. A destroyed member compares equal to null, so the drop
                // happens once every other fish is gone.
                if (bubbleEnemies[i] != null && bubbleEnemies[i] != this)
                {
                    allDestroyed = false;
                }
            }

            if (allDestroyed)
            {        
                bool reached = false;
                int r = 0;
                // Rerolls 0 to 2 until the pick is not a powerup the player holds: 1 is rejected
                // with long range and 2 with multishot. 0 is always accepted, so the loop ends;
                // with both powerups, only 0 can come out.
                do
                {
                    reached = true;
                    var player = game.player.GetComponent<HShooterPlayer>();
                    r = Random.Range(0, 3);
                    if (player.HasLongrangePowerup && r == 1)
                    {
                        reached = false;
                    }
                    if (player.HasMultishotPowerup && r == 2)
                    {
                        reached = false;
                    }
                }
                while (!reached);
                // Schools with numSpawns of 2 or fewer drop nothing.
                if(numSpawns > 2)
                {
                    Utils.Spawn(game.collectables[r], gameObject);
                }
            }
        }
    }
}

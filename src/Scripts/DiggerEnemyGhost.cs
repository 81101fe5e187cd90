/*
 * Drifts toward the player at 0.75 units per second, but only while the player is closer than 3
 * units.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class DiggerEnemyGhost : Enemy
{
    void Start()
    {
    }

    void Update()
    {
        if (player != null)
        {
            if ((player.transform.position - transform.position).magnitude < 3)
            {
                transform.position += (player.transform.position - transform.position).normalized * Time.deltaTime * 0.75f;
            }
        }
    }
}

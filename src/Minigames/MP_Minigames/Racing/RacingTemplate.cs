/*
 * Runs a heat with no track content of its own. InitializeRace resets crash and flashing state,
 * destroys objects held from the last heat and clears the children of spawnParent. Each frame,
 * Update counts down a crash, then flashes playerRen for 1.5 seconds while racing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using TMPro;

public class RacingTemplate : GeneralRacing
{
    private List<GameObject> objects;
    private float playerFlashing = 0, crashCooldown = 0;
    private bool crashed = false;
    public override void InitializeRace(int iterationNo, bool final)
    {
        playerNo = racingGame.mpPlayerNo;

        crashed = false;
        crashCooldown = 0;
        playerFlashing = 0;

        if (objects != null)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                Destroy(objects[i]);
            }
        }

        objects = new List<GameObject>();

        SpawnObstacles();
    }
    private void SpawnObstacles()
    {
        // Clears every child of spawnParent, so obstacles from the previous heat do not carry
        // over.
        foreach (Transform t in this.spawnParent.transform)
        {
            Destroy(t.gameObject);
        }
    }

    private void Update()
    {
        UpdateGenericRacingStart();
        GenericStateUpdate();

        float dt = Time.deltaTime;

        // When a crash ends, 1.5 seconds of flashing start. The flashing counts down only while
        // the race is running and not finished, and the renderer is turned back on when it ends.
        if(crashed)
        {
            crashCooldown -= dt;
            if(crashCooldown < 0)
            {
                crashed = false;
                playerFlashing = 1.5f;
            }
        }
        else if (state == Racing.State.Racing && !finished)
        {
            if(playerFlashing > 0)
            {
                playerRen.enabled = Utils.AlternateWithinTimer(playerFlashing, 0.05f);
                playerFlashing -= Time.deltaTime;
                if(playerFlashing <= 0)
                {
                    playerRen.enabled = true;
                }
            }
        }

    }
}

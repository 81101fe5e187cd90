/*
 * An enemy that never moves itself and only runs the shared enemy update.
 */
using UnityEngine;

public class DragonShooterTower : DragonShooterEnemy
{
    private void Start()
    {
    }

    private void Update()
    {
        BaseUpdate();
    }
}

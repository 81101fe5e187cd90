/*
 * Moves a tank enemy along dir at speed units per second, after the shared enemy update each
 * frame.
 */
using UnityEngine;

public class DragonShooterTank : DragonShooterEnemy
{
    public float speed = 1.5f;

    public Vector3 dir = new Vector3(1f, 0f, 0f);

    private void Start()
    {
    }

    private void Update()
    {
        BaseUpdate();
        base.transform.position += dir * speed * Time.deltaTime;
    }
}

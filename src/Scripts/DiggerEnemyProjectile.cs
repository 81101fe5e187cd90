/*
 * Moves along dir at speed units per second and destroys itself once Utils.IsOutofScreen reports
 * it off the system camera.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class DiggerEnemyProjectile : Enemy
{
    public DiggerSystem system;

    public Vector3 dir;
    public float speed;
    void Start()
    {
        
    }

    void Update()
    {
        transform.position += dir * Time.deltaTime * speed;
        if (Utils.IsOutofScreen(system.cam, transform, 9, 6))
        {
            Destroy(gameObject);
        }
    }
}

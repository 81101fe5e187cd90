/*
 * Moves an enemy bullet in a straight line along dir at speed units per second.
 */
using UnityEngine;

public class DungeonEnemyProjectile : MonoBehaviour
{
    private DungeonSystem system;
    public Vector3 dir;
    public float speed;

    void Start() {

    }

    void Update()
    {
        transform.position += dir * Time.deltaTime * speed;
    }

}

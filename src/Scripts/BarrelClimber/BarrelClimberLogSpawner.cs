/*
 * Feeds a lane of logs: Start fills the lane, then Update adds one log at the spawner every
 * timeBetween seconds. It picks the left or right prefab by which side of the camera the spawner
 * sits on.
 */
using UnityEngine;

public class BarrelClimberLogSpawner : MonoBehaviour
{
    public BarrelClimberSystem system;
    public GameObject logLeft, logRight;
    public float dist = 5f;
    public float timeBetween = 3f;
    private float timer;

    // Start is called before the first frame update
    void Start()
    {
        if (transform.position.x < system.cam.transform.position.x)
        {
            // Left of the camera, three logs are placed at dist steps to the right; otherwise ten
            // are placed at dist steps to the left. With dist 5, the left case gives offsets 0, 5
            // and 10.
            for (int i = 0; i < 3; i++)
            {
                Utils.Spawn(logLeft, system.objectBase.transform, transform.position + new Vector3(dist * i, 0f, 0f));
            }
        }
        else
        {
            for (int i = 0; i < 10; i++)
            {
                Utils.Spawn(logRight, system.objectBase.transform, transform.position + new Vector3(-dist * i, 0f, 0f));
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= timeBetween)
        {
            if (transform.position.x < system.cam.transform.position.x)
            {
                Utils.Spawn(logLeft, system.objectBase.transform, transform.position);
            }
            else
            {
                Utils.Spawn(logRight, system.objectBase.transform, transform.position);
            }
            timer = 0f;
        }
    }
}

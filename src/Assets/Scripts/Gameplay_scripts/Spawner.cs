/*
 * Instantiates an active copy of spawnObject, parented to this transform, first after
 * firstSpawnDelay seconds and then every interval seconds.
 */
using Unity.VisualScripting;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public float interval = 2.0f;
    public float firstSpawnDelay = 1.0f;
    public GameObject spawnObject;

    float timer;
    void Start()
    {
        timer = firstSpawnDelay;
    }

    // Update is called once per frame
    void Update()
    {
        // Capping frame time at 0.1 s means a long frame delays the spawn instead of skipping
        // ahead.
        float dT = Mathf.Min(0.1f, Time.deltaTime);
        timer -= dT;

        if (timer < 0)
        {
            timer += interval;
            Instantiate(spawnObject, this.transform.position, this.transform.rotation, this.transform).SetActive(true);
        }
    }
}

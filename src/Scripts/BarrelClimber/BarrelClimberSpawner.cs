using UnityEngine;

public class BarrelClimberSpawner : MonoBehaviour
{
    public BarrelClimberSystem system;
    public GameObject obj;
    public float timeBetween = 3f;
    private float timer;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        timer -= Time.deltaTime;
        if (timer < 0f)
        {
            Utils.Spawn(obj, system.objectBase.transform, transform.position);
            timer = timeBetween;
        }
    }
}

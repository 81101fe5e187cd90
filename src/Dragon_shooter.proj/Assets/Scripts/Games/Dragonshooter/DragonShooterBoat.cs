using UnityEngine;

public class DragonShooterBoat : DragonShooterEnemy
{
    public float speed = 1.0f;
    public Vector3 dir = new Vector3(-1,0,0);
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        BaseUpdate();

        transform.position += dir * speed * Time.deltaTime;
    }
}

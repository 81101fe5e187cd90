/*
 * Once inside the camera bounds, drops shootObject once per second, 5 units above the camera
 * centre at a random x from 5 left to 10 right of it, on the spawner's own z. After numRocks drops
 * (10 by default, about 10 s) it destroys itself.
 */
using UnityEngine;

public class HShooterRockDrop : MonoBehaviour
{
    public GameObject shootObject;
    public int numRocks = 10;
    
    Game game;
    private float shootCooldown;
    private float timer;
    private float gotHitTimer;

    private void Start()
    {
        game = GetComponentInParent<Game>();
    }

    private void Update()
    {
        if (!Utils.IsOutofScreen(game.cam, transform, 9f, 6f))
        {
            timer += Time.deltaTime;
            if (timer > 1f)
            {
                var p = game.cam.transform.position;
                p.z = transform.position.z;
                Instantiate(shootObject, 
                    p + new Vector3(Random.Range(-5f, 10f), 5f, 0f),
                    transform.rotation, transform.parent);
                timer = 0;
                numRocks--;
                if(numRocks <= 0)
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}

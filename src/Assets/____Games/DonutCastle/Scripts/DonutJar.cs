/*
 * Jar enemy whose CanHurt is always false; Hurt plays breakAudio, spawns objToSpawn where the jar
 * stands, then calls DestroyMe.
 */
using UnityEngine;

public class DonutJar : DonutEnemy
{
    public float speed;
    public float climbSpeed;
    public GameObject objToSpawn;
    public AudioClip breakAudio;

    public override void Hurt()
    {
        InputManager.PlaySFX(breakAudio);
        Utils.Spawn(objToSpawn, sys.transform, transform.position);
        DestroyMe();
    }

    public override bool IsHurt()
    {
        return false;
    }

    public override bool CanHurt()
    {
        return false;
    }

    /// <summary>
    /// Matches the base DestroyMe except that it plays no enemy-destroy sound, so breakAudio is the
    /// only sound when Hurt runs.
    /// </summary>
    public override void DestroyMe()
    {
        Destroy(gameObject);
        Utils.Spawn(destroyParticle, sys.transform, transform.position);
        if (score > 0)
        {
            InputManager.Instance.AddScore(sys.gameObject, transform.position, score, true);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

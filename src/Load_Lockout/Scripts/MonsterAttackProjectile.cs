/*
 * A straight-line shot that moves along dir at speed until time runs out. If it comes within 0.333
 * units of sys.player while the player is not in water, it hurts the player, spawns an explosion,
 * plays a sound and is removed.
 */
using UnityEngine;

public class MonsterAttackProjectile : MonoBehaviour
{
    public MonsterAttackSystem sys;
    public Vector3 dir;
    public float speed = 5;
    public float time = 2;

    public AudioClip hitPlayer;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The distance test runs before this frame's move, so it uses last frame's position.
        if ((transform.position - sys.player.transform.position).magnitude < 0.333f && !sys.isInWater)
        {
            // Destroy is deferred, so the movement and timer below still run this frame.
            Destroy(gameObject);
            sys.HurtPlayer();
            Utils.Spawn(sys.explosion, sys.transform, transform.position);
            InputManager.PlayNoiseSFX(this.hitPlayer);
        }
        transform.position += dir * speed * Time.deltaTime;
        time -= Time.deltaTime;
        if (time < 0)
        {
            Destroy(gameObject);
        }
    }
}

/*
 * Counts time every frame; once shootTime has passed with the player within range, it resets and
 * fires a projectile from the tank toward the player, parented under the system.
 */
using UnityEngine;

// A tank that shoots at the monster; the monster's fire destroys it (Hurt).
public class MonsterAttackTank : MonoBehaviour
{
    public MonsterAttackSystem sys;
    public MonsterAttackProjectile projectile;
    public float shootTime = 2f;
    public float range = 6f;
    public int score = 200;
    public AudioClip destroyAudio;

    private float timer;

    void Update()
    {
        timer += Time.deltaTime;
        Vector3 dir = sys.player.transform.position - transform.position;
        // The timer keeps growing while the player is out of range, so the tank fires as soon as
        // they come within range.
        if (timer >= shootTime && dir.magnitude < range)
        {
            timer = 0;
            MonsterAttackProjectile p = Utils.Spawn(projectile.gameObject, sys.transform, transform.position).GetComponent<MonsterAttackProjectile>();
            p.sys = sys;
            p.dir = dir.normalized;
        }
    }

    public void Hurt()
    {
        // The score popup spawns on the tank before it is destroyed.
        InputManager.Instance.AddScore(gameObject, score);
        Utils.Spawn(sys.explosion, sys.transform, transform.position);
        InputManager.PlayNoiseSFX(destroyAudio);
        Destroy(gameObject);
    }
}

/*
 * Shared enemy base. Dead plays the system's destroy sound, awards 200 points, spawns particles
 * under the parent, then disables this component and the collider, shows the destroyed sprite and
 * sets isDead.
 */
using UnityEngine;

public class FutureJumperEnemy : MonoBehaviour
{
    public GameObject destroyParticles;
    public FutureJumperSystem sys;

    public Sprite destroySprite;
    protected bool isDead;
    public void Dead() {
        InputManager.PlaySFX(sys.destroySFX, false);

        //Add Score
        InputManager.Instance.AddScore(this.gameObject, 200, true);
        Utils.Spawn(destroyParticles, transform.parent, transform.position);

        enabled = false;
        GetComponent<SpriteRenderer>().sprite = destroySprite;
        GetComponent<BoxCollider2D>().enabled = false;
        isDead = true;
    }

    private void Update() {
    }
}

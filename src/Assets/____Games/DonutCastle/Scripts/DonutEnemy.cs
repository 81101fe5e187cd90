/*
 * Base enemy behaviour: subclasses override the hurt hooks, while DestroyMe removes the enemy,
 * spawns its particle under sys, awards score and plays sys's destroy sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class DonutEnemy : MonoBehaviour
{
    public DonutCastleSystem sys;
    public GameObject destroyParticle;
    public int score = 200;
    public int hitScore = 100;
    public Vector3 dir = new Vector3(1, 1, 0);

    public virtual bool IsHurt()
    {
        return false;
    }

    public virtual bool CanHurt()
    {
        return !IsHurt();
    }

    public virtual void Hurt()
    {
    }

    public virtual void DestroyMe()
    {
        Destroy(gameObject);
        Utils.Spawn(destroyParticle, sys.transform, transform.position);
        // A score of zero or below skips the score award entirely.
        if (score > 0)
        {
            InputManager.Instance.AddScore(sys.gameObject, transform.position, score, true);
        }
        InputManager.PlaySFX(sys.enemyDestroy);
    }
}

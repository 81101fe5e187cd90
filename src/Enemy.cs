/*
 * Base behavior for destroyable enemies. GotHit runs the destroy sequence once: it swaps
 * animations, plays sounds and may award score. TouchedPlayer routes player contact into GotHit
 * without score when hurtOnPlayerTouch is set. The protected gotDestroyed flag lets subclasses
 * overriding these virtual methods share that guard.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    public DiggerSystem sys;
    public Player player;

    public SpriteAnimation normalAnim;
    public SpriteAnimation destroyAnim;
    public AudioClip destroySFX;
    public AudioClip destroyNoiseSFX;
    public bool hurtOnPlayerTouch;
    public int scoreAdd;
    public int idx;

    protected bool gotDestroyed;

    public virtual void GotHit(float damage, bool scorePlayer=true)
    {
        if (gotDestroyed)
        {
            return;
        }

        // Set on the first hit so later hits and touches do nothing; the damage value is not read
        // here.
        gotDestroyed = true;
        if (normalAnim!=null)
        {
            normalAnim.enabled = false;
        }
        if (destroyAnim != null)
        {
            gameObject.layer = 0;
            destroyAnim.enabled = true;
            destroyAnim.Restart();            
        }

        if (destroySFX != null)
        {
            InputManager.PlaySFX(destroySFX, true);
        }
        if (destroyNoiseSFX!=null)
        {
            InputManager.PlayNoiseSFX(destroyNoiseSFX);
        }
        // Score is awarded only for a positive scoreAdd and when scorePlayer is true; the
        // player-touch path passes false.
        if (scorePlayer && scoreAdd > 0)
        {
            InputManager.Instance.AddScore(gameObject, scoreAdd, true, false);
        }    
    }

    public virtual void TouchedPlayer()
    {
        if (gotDestroyed)
        {
            return;
        }

        if (hurtOnPlayerTouch)
        {
            GotHit(1, false);
        }
    }

}

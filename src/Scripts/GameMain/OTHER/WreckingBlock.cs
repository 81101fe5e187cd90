/*
 * A block that breaks when its WreckingSystem calls StartWreck: it awards score or a bonus at once
 * and plays its break animation. When the animation has fully finished, it destroys itself and
 * reports its cell, a sprite and score + 5 back to the system. Update does nothing until
 * StartWreck has cached the animation, sprite, cell and system.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WreckingBlock : MonoBehaviour
{
    public enum SpecialBlockType
    {
        None,
        StarBlock,
        HBomb,
        VBomb,
        Pow
    }

    public SpecialBlockType blockType;

    public AudioClip bonus;
    public AudioClip explode;

    private SpriteAnimation anim;
    private bool breaking;
    private WreckingSystem sys;
    private int x;
    private int y;
    private Sprite spr;
    private int score;
    private Sprite destroyedBy;

    /// <summary>
    /// Caches everything Update needs. When destroyedBy is set, it replaces the block's own sprite
    /// in the report sent to BlockDestroyed.
    /// </summary>
    public void StartWreck(WreckingSystem sys, int x, int y, int score, Sprite destroyedBy = null)
    {
        this.destroyedBy = destroyedBy;
        this.score = score;
        anim = GetComponent<SpriteAnimation>();
        this.spr = GetComponent<SpriteRenderer>().sprite;
        anim.enabled = true;
        anim.Restart();
        breaking = true;
        this.x = x;
        this.y = y;
        this.sys = sys;

        if (blockType == SpecialBlockType.None)
        {
            // In this arcade case the popup value comes from score by integer division: score 100
            // gives (100 - 50) / 5 + 1 = 11.
            if (MainGameSystem.isArcadeMode && sys.package.param2 == 2)
            {
                InputManager.Instance.AddScore(gameObject, score, false);
                GameObject scoreObj = Utils.Spawn(InputManager.Instance.scorePrefab, gameObject);
                scoreObj.GetComponent<Score>().isBlack = false;
                scoreObj.GetComponent<Score>().score = (score - 50) / 5 + 1;
            }
            else
            {
                InputManager.Instance.AddScore(gameObject, score);
            }
        }
        else if (blockType == SpecialBlockType.StarBlock)
        {
            InputManager.Instance.AddScore(gameObject, 1000);
            InputManager.PlaySFX(bonus);
        }
        else
        {
            InputManager.PlaySFX(bonus);
            // Special blocks other than the star block add no score here. They only play the bonus
            // sound and have the system clear its special block.
            sys.ClearSpecialBlock();
        }

        // Explode anim
        if (destroyedBy == sys.bombLeftRightBlock || destroyedBy == sys.bombUpDownBlock)
        {
            // Only blocks destroyed by one of the system's two bomb sprites switch to the
            // explosion animation and call sys.Explode at this position.
            GetComponent<SpriteAnimation>().spr = sys.explodeAnim;

            InputManager.PlayNoiseSFX(explode);
            sys.Explode(transform.position);
        }
    }

    private void Update()
    {
        if (breaking && sys != null)
        {
            if (blockType == SpecialBlockType.None)
            {
                if (anim.IsCompletelyFinished())
                {
                    // Destroy self
                    Destroy(gameObject);

                    if (destroyedBy != null)
                    {
                        sys.BlockDestroyed(x, y, destroyedBy, score + 5);
                    }
                    else
                    {
                        sys.BlockDestroyed(x, y, spr, score + 5);
                    }

                    // Clearing sys makes the guard above fail from now on, so BlockDestroyed is
                    // reported only once even if another frame runs before the object is gone.
                    sys = null;
                }
            }
            else
            {
                if (anim.IsCompletelyFinished())
                {
                    // Destroy self
                    Destroy(gameObject);

                    if (destroyedBy != null)
                    {
                        sys.BlockDestroyed(x, y, destroyedBy, score + 5);
                    }
                    else
                    {
                        sys.BlockDestroyed(x, y, spr, score + 5);
                    }
                    sys = null;
                }
            }
        }
    }
}

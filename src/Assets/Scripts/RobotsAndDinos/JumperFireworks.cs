/*
 * Plays the sprite animation on sprRen in a loop, restarting the progress whenever
 * Utils.UpdateAnimation returns true.
 */
using UnityEngine;

public class JumperFireworks : MonoBehaviour
{
    public Utils.SpriteAnimInfo[] spriteAnimInfo;

    public SpriteRenderer sprRen;

    Utils.SpriteAnimProgress animProgress;
    void Start()
    {
        // Start creates the progress so it exists before the first Update.
        animProgress = new Utils.SpriteAnimProgress();
        Utils.ResetAnim(animProgress);
    }

    void Update()
    {
        if (Utils.UpdateAnimation(spriteAnimInfo, animProgress, sprRen, 1f))
        {
            Utils.ResetAnim(animProgress);
        }
    }
}

/*
 * Animates an eel that flips vertically every 0.1 seconds and, during the last half second of each
 * repeating 3-second cycle, flickers to the shock sprite.
 */
using UnityEngine;

public class SharkChaseEel : MonoBehaviour
{
    public SharkAttackSystem sys;
    public Sprite eel;
    public Sprite shock;
    public SpriteRenderer ren;
    private float timer;
    private float shockTimer;

    // Start is called before the first frame update
    void Start()
    {
        // A random start offsets each eel's shock cycle, and the post-increment gives the next eel
        // a different index.
        shockTimer = sys.game.GetRandFloat(0f, 3f, sys.randEelIdx++);
    }

    // Update is called once per frame
    void Update()
    {
        shockTimer -= Time.deltaTime;
        if (shockTimer < 0)
            shockTimer += 3f;

        timer -= Time.deltaTime;

        if(timer < 0)
        {
            Vector3 scale = transform.localScale;
            scale.y = -scale.y;
            transform.localScale = scale;
            timer += 0.1f;
        }

        if (shockTimer < 0.5f && timer < 0.05f)
        {
            ren.sprite = shock;
        }
        else
        {
            ren.sprite = eel;
        }
    }
}

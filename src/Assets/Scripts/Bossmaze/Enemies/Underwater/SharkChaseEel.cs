using UnityEngine;

public class SharkChaseEel : MonoBehaviour
{
    public SharkAttackSystem sys;
    public Sprite eel;
    public Sprite shock;
    public SpriteRenderer ren;
    private float timer;
    private float timer2;

    // Start is called before the first frame update
    void Start()
    {
        timer2 = sys.game.GetRandFloat(0f, 3f, sys.randEelIdx++);
    }

    // Update is called once per frame
    void Update()
    {
        timer2 -= Time.deltaTime;
        if (timer2 < 0)
            timer2 += 3f;

        timer -= Time.deltaTime;

        if(timer < 0)
        {
            Vector3 scale = transform.localScale;
            scale.y = -scale.y;
            transform.localScale = scale;
            timer += 0.1f;
        }

        if (timer2 < 0.5f && timer < 0.05f)
        {
            ren.sprite = shock;
        }
        else
        {
            ren.sprite = eel;
        }
    }
}

using UnityEngine;

public class BarrelClimberSpring : BarrelClimberObject
{
    public SpriteAnimation anim;

    public override void PlayerTouch()
    {
        if (system.GetYVel() <= 0f)
        {
            system.Spring();
            anim.enabled = true;
            anim.Restart();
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

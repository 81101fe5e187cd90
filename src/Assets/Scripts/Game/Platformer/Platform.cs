// The layers a platform character's collision checks look at, as layer masks.
public class Platform
{
    public enum CollisionLayer
    {
        COLLIDE_COLLECT = 1 << 7,
        COLLIDE_ENEMY = 1 << 9,
    }
}

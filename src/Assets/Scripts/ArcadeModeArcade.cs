using UnityEngine;

// The arcade-mode cabinet of the hub: what the HUD shows of it and where the player stands at it.
public class ArcadeModeArcade : MonoBehaviour
{
    public static int nextExpValue;
    public static bool atArcadePos;
    public static Vector3 playerPos;
}

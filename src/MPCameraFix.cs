using UnityEngine;

// Marks the camera of one screen of a two-player game (Game adds it when useMPCameraFix is set).
public class MPCameraFix : MonoBehaviour
{
}

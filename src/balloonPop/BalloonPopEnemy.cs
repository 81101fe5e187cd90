/*
 * Unity component with a settable system reference; GotShot does nothing unless overridden.
 */
using UnityEngine;

public class BalloonPopEnemy : MonoBehaviour
{
    public BalloonPopSystem system;

    public virtual void GotShot() { }
}

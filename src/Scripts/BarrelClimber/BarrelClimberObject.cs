/*
 * Base for objects with a system reference and an overridable player-touch hook that does nothing
 * by default.
 */
using UnityEngine;

public class BarrelClimberObject : MonoBehaviour
{
    public BarrelClimberSystem system;

    public virtual void PlayerTouch(){}
}

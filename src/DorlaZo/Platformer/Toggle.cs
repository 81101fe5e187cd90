/*
 * Its Toggled hook does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class Toggle : MonoBehaviour
{
    public virtual void Toggled()
    {

    }
}

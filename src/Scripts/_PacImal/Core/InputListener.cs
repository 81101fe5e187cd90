/*
 * Base component whose three input hooks do nothing until a subclass overrides them; playerNo
 * starts at -1.
 */
using UnityEngine;

public class InputListener : MonoBehaviour
{
    public int playerNo = -1;

    public virtual void ButtonPressed()
    {
    }

    public virtual void ButtonPressedSystem()
    {
    }

    public virtual void PauseButtonPressed()
    {
    }
}

/*
 * Forwards Unity PlayerInput messages for one device to the InputManager singleton, tagging each
 * with this PlayerInput's playerIndex so the manager can tell players apart. Each handler does
 * nothing while no InputManager exists.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class GameInputHandler : MonoBehaviour
{
    public PlayerInput playerInput;

    // Start is called before the first frame update
    void Start()
    {
        // Keeps this device's handler alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    public void OnDeviceRegained() {
        if (InputManager.Instance)
        {
            InputManager.Instance.OnDeviceRegained(playerInput.playerIndex);
        }
    }

    public void OnDeviceLost()
    {
        if (InputManager.Instance)
        {
            InputManager.Instance.OnDeviceLost(playerInput.playerIndex);
        }
    }

    /// <summary>
    /// Names follow PlayerInput's On plus action name message convention; renaming a method stops
    /// its action from reaching it.
    /// </summary>
    public void OnMove(InputValue value) {
        if (InputManager.Instance)
        {
            InputManager.Instance.OnMoveIdx(value,playerInput.playerIndex);
        }
    }
    public void OnButton(InputValue value)
    {
        if (InputManager.Instance)
        {
            InputManager.Instance.OnButtonIdx(value,playerInput.playerIndex);
        }
    }

    public void OnPause(InputValue value) {
        if (InputManager.Instance)
        {
            InputManager.Instance.OnPauseIdx(value,playerInput.playerIndex);
        }
    }


    public void OnLeftKeyboard(InputValue value)
    {
        if (InputManager.Instance)
        {
            InputManager.Instance.OnLeftKeyboardIdx(value,playerInput.playerIndex);
        }
    }

    public void OnRightKeyboard(InputValue value)
    {
        if (InputManager.Instance)
        {
            InputManager.Instance.OnRightKeyboardIdx(value, playerInput.playerIndex);
        }
    }

}

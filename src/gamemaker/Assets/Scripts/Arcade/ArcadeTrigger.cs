/*
 * Shows an instructions object for a short window after each Collect call and, during that window,
 * enables a target object when the movement input points upward.
 */
using UnityEngine;

public class ArcadeTrigger : Collectable
{
    public GameObject instructionsTimer;
    public GameObject enableObject;

    float instructionTimer;

    public override void Collect(GameObject character)
    {
        instructionTimer = 0.1f;
        instructionsTimer.SetActive(true);
    }

    void Update()
    {
        Vector2 move = InputManager.Instance.movement;
        // The timer starts at zero, so the instructions stay hidden until Collect first runs; each
        // Collect reopens a 0.1-second window.
        instructionsTimer.SetActive(instructionTimer > 0);
        if (instructionTimer > 0)
        {
            // A vertical input above 0.5 counts as up; nothing here turns enableObject off again.
            if (move.y > 0.5f && !enableObject.activeSelf)
            {
                enableObject.SetActive(true);
            }
        }

        if (instructionsTimer.activeSelf && instructionTimer < 0)
        {
            instructionsTimer.SetActive(false);
        }

        instructionTimer -= Time.deltaTime;
    }
}

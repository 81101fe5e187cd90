/*
 * Menu pipe collectable that sets the HUD mode and sends the character down, right or up the pipe,
 * depending on two flags. One second later, Update tells the menu manager which pipe was entered
 * and optionally messages signalObject.
 */
using UnityEngine;

public class MainMenuPipe : Collectable
{
    public bool goDownPipe;
    public bool goRightPipe;
    public MainMenuManager menuManager;
    public int pipeNo;
    public string signalMessage = "PipeEntered";
    public GameObject signalObject;
    float timer;
    public HUDManager.HUDMode hudMode;

    public override void Collect(GameObject character)
    {
        HUDManager.instance.SetHUDMode(hudMode);
        // goDownPipe wins if both flags are set, and with neither set the character goes up.
        if (goDownPipe)
        {
            character.GetComponent<PlatformerCharacter>().GoDownPipe(transform.position.x, 1.1f);
        }
        else if (goRightPipe)
        {
            // Aligns with half a unit below the pipe's y, so a pipe at y=3 gives 2.5.
            character.GetComponent<PlatformerCharacter>().GoRightPipe(transform.position.y - 0.5f);
        }
        else
        {
            character.GetComponent<PlatformerCharacter>().GoUpPipe(transform.position.x);
        }
        // Collecting again restarts this one-second countdown.
        timer = 1.0f;
    }

    // Update is called once per frame
    void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            // Fires once, since the timer then stays non-positive.
            if (timer <= 0)
            {
                menuManager.EnterPipe(pipeNo);
                if (signalObject != null)
                {
                    // DontRequireReceiver avoids an error when nothing on signalObject handles
                    // signalMessage.
                    signalObject.SendMessage(signalMessage, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}

/*
 * Acts as a pipe pickup that either triggers a spoken warning or sends the character through a
 * left or right pipe. One second after the pipe entry, Update saves the game once and quits. When
 * a MOMSpeak is set, the pipe entry never happens.
 */
using UnityEngine;

public class ExitPipe : Collectable
{
    public MainMenuManager menuManager;
    public MOMSpeak speak;

    public bool leftPipe;

    float timer;
    bool pressed;

    public override void Collect(GameObject character)
    {
        if(speak != null)
        {
            // Each touch resets the 4 s timer, so repeated contact gives one warning until 4 s
            // pass without a touch.
            if(speakTimer <= 0.0)
                speak.DontExit();
            speakTimer = 4f;
            return;
        }
        if(leftPipe)
                character.GetComponent<PlatformerCharacter>().GoLeftPipe(transform.position.y-0.5f);
        else
            character.GetComponent<PlatformerCharacter>().GoRightPipe(transform.position.y - 0.5f);
        timer = 1f;
    }

    float speakTimer = 0f;

    bool saved;

    private void Update()
    {
        speakTimer -= Time.deltaTime;

        if(timer > 0f)
        {
            timer -= Time.deltaTime;

            if(timer <= 0f)
            {
                if(!saved)
                {
                    saved = true;
                    // A failed save is swallowed so the quit still goes ahead.
                    try
                    {
                        SaveSystem.Instance.SaveGame();
                    }
                    catch (System.Exception) { }
                }
                Application.Quit();
                // Re-arms the timer, so Quit is called again every 1.5 s while the application
                // keeps running; the saved flag prevents a second save.
                timer = 1.5f;
            }
        }

    }
}

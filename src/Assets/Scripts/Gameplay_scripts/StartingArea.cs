/*
 * Plays a timed intro. The player slides from its start position to target over 7 s with the
 * moving visual. It then switches to idle and shows the eyes, which blink off between 8.5 and 8.7
 * s. At 10.5 s this scene is hidden and nextScene shown.
 */
using UnityEngine;

public class StartingArea : MonoBehaviour
{
    public GameObject player;
    public GameObject target;
    public GameObject playerMove;
    public GameObject playerIdle;
    public GameObject thisScene;
    public GameObject nextScene;
    public GameObject eyes;

    int idx = 0;
    float timer;

    Vector3 origin;

    // Start is called before the first frame update
    void Start()
    {
        origin = player.transform.position;
        playerIdle.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        switch (idx)
        {
            case 0:

                // timer / 7 runs from 0 to 1. Vector3.Lerp clamps, so a final frame past 7 s lands
                // exactly on target.
                player.transform.position = Vector3.Lerp(origin, target.transform.position, timer / 7.0f);
  
                if(timer >= 7.0f)
                {
                    playerMove.SetActive(false);
                    playerIdle.SetActive(true);
                    idx = 1;
                    eyes.SetActive(true);
                }
                break;
            case 1:
                if(timer >= 8.7f)
                {
                    eyes.SetActive(true);
                } else if(timer >= 8.5f)
                {
                    eyes.SetActive(false);
                }

                if(timer >= 10.5f)
                {
                    thisScene.SetActive(false);
                    nextScene.SetActive(true);
                }

                break;



        }
    }
}

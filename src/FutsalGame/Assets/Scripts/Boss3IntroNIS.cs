/*
 * After StartMotion is called, mom drifts left at a rising speed, wraps inside a band around her
 * start point, bobs up and down, and after four seconds is hidden while sceneToLoad loads. Until
 * StartMotion runs, Update does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Boss3IntroNIS : MonoBehaviour
{
    public Transform mom;

    public string sceneToLoad;

    public AudioClip blastOff;
    public GameObject blasters;

    Vector3 origin;

    bool moving;
    float timer;
    float sinTimer;
    float timeElapsed;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void StartMotion()
    {
        origin = mom.position;
        moving = true;
        timer = 0.0f;
        timeElapsed = 0.0f;
        blasters.SetActive(true);
        InputManager.PlaySFX(blastOff);
    }

    // Update is called once per frame
    void Update()
    {
        float amp = 8f;
        if (moving)
        {
            // Each step adds deltaTime times (timer + 8), so the timer speeds itself up. At 60 fps
            // the first step from 0 adds about 0.133.
            timer += Time.deltaTime * (timer + 8f);
            float spd = timer + 2f;
            Vector3 p = mom.position;
            p.x -= Time.deltaTime * spd;
            sinTimer += Time.deltaTime * spd;
            // Adds 16 whenever x passes origin.x - 8, which keeps x looping within a 16-unit band.
            while (p.x < origin.x - amp)
            {
                p.x += amp * 2f;
            }
            // The offset stays within ±1 of origin.y, and its frequency climbs as the timer grows.
            p.y = origin.y + Mathf.Sin(timer * (2f + timer)) * 1.0f;
            mom.position = p;

            timeElapsed += Time.deltaTime;

            if (timeElapsed > 4f)
            {
                mom.gameObject.SetActive(false);
                SceneManager.LoadScene(sceneToLoad);
            }
        }
    }
}

/*
 * Plays a frame animation by keeping exactly one object of obj active at a time and stepping to
 * the next every timeBetween seconds. Frames advance either from a per-instance countdown or from
 * InputManager's shared global timer. At the end of a non-looping run it destroys or deactivates
 * its GameObject, or holds on the last frame.
 */
using UnityEngine;

public class GameObjectAnimation : MonoBehaviour
{

    public GameObject[] obj;
    public float timeBetween;
    public bool loop = true;
    public bool playOnStart = true;
    
    public bool destroyOnEnd = false;
    public bool disableOnEnd = false;
    public bool useGlobalTimer = false;

    float timer;
    SpriteRenderer sprite;
    int idx = 0;

    /// <summary>
    /// Assumes the renderers start enabled, so a first call with true does nothing.
    /// </summary>
    bool curEnState = true;

    private void Awake()
    {
        curEnState = true;
        timer = timeBetween;
        if (!playOnStart)
        {
            // Puts idx past the last frame so that Update does not enable a frame until Restart
            // sets it back to 0.
            idx = obj.Length;
        }
    }

    public void Restart() {
        EnableObject(0);
        idx = 0;
        timer = timeBetween;
    }

    public void EnableObject(int idx)
    {
        for (int i = 0; i < obj.Length; i++)
        {
            if (idx == i)
            {
                obj[i].SetActive(true);
            }
            else
            {
                obj[i].SetActive(false);
            }
        }
    }


    public void DisableAll()
    {
        for (int i = 0; i < obj.Length; i++)
        {
                obj[i].SetActive(false);
        }
    }

    public void SetSpriteEnableStateAll( bool enState) {
        if (curEnState != enState)
        {
            for (int i = 0; i < obj.Length; i++)
            {
                // Every object in obj needs a SpriteRenderer.
                obj[i].GetComponent<SpriteRenderer>().enabled = enState;
            }
           
            curEnState = enState;
        }
    }

    public bool IsFinished() {
        // True once the last frame is showing and its time has run out; the hold branch in Update
        // pins timer to 0 to keep this true.
        return (idx >= obj.Length-1 && timer<=0);
    }
    // Update is called once per frame
    void Update()
    {
        if (useGlobalTimer)
        {
            // Ties the frame to the shared clock so that all instances stay in step. For example,
            // globalTimer 0.73, timeBetween 0.1 and 4 objects give 7 % 4 = frame 3.
            idx = (((int)(InputManager.globalTimer / timeBetween)) % obj.Length);
            EnableObject(idx);
            return;
        }
        timer -= Time.deltaTime;
        if (timer < 0)
        {
            // Adding the interval rather than resetting the timer carries the overshoot over, so
            // frame timing does not drift.
            timer += timeBetween;
            if (loop)
            {
                if (idx < obj.Length)
                    idx = ((idx + 1) % obj.Length);
            }
            else
            {
                if (idx < obj.Length - 1)
                {
                    idx++;
                }
                else
                {
                    if (destroyOnEnd)
                    {
                        Destroy(this.gameObject);
                    }
                    else if (disableOnEnd)
                    {
                        this.gameObject.SetActive(false);
                    }
                    else
                    {
                        timer = 0;
                    }
                }
            }
            if (idx < obj.Length)
                EnableObject(idx);

          
            
        }
    }
}

/*
 * Steps the SpriteRenderer through spr every timeBetween seconds, looping, and reports two stages
 * of reaching the end.
 */
using UnityEngine;

public class SpriteAnimation : MonoBehaviour
{
    public Sprite[] spr;
    public float timeBetween = 0.1f;

    float timer;
    int idx = 0;
    bool finished = false;
    bool completelyFinished = false;
    SpriteRenderer ren;

    private void Awake()
    {
        ren = GetComponent<SpriteRenderer>();
        timer = timeBetween;
    }

    public void Restart()
    {
        idx = 0;
        timer = timeBetween;
        // A one-frame animation counts as finished at once.
        finished = spr.Length <= 1;
        completelyFinished = false;
        ren.sprite = spr[idx];
    }

    // the last frame has been shown since Restart
    public bool IsFinished()
    {
        return finished;
    }

    // the last frame has also had its time
    public bool IsCompletelyFinished()
    {
        return completelyFinished;
    }

    // Update is called once per frame
    void Update()
    {
        if (spr == null || spr.Length == 0)
            return;

        timer -= Time.deltaTime;
        if (timer < 0)
        {
            // Adding keeps leftover time, so frames don't drift; still, a single Update advances
            // only one frame.
            timer += timeBetween;
            // completelyFinished is set on leaving the last frame, finished on entering it: three
            // frames at 0.1 s give finished at 0.2 s and completelyFinished at 0.3 s. Both stay
            // true through later loops until Restart.
            if (idx == spr.Length - 1)
                completelyFinished = true;
            idx = (idx + 1) % spr.Length;
            if (idx == spr.Length - 1)
                finished = true;
            ren.sprite = spr[idx];
        }
    }
}

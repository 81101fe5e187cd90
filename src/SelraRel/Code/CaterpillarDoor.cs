/*
 * Counts down the fruits still needed on the current map and removes this door with a success
 * sound once none remain; Awake caches the target and map number, and Update polls the collected
 * count every frame.
 */
using TMPro;
using UnityEngine;

public class CaterpillarDoor : MonoBehaviour
{
    public Score score;
    public CaterpillarSystem system;
    int numScore;
    int displayScore;
    int mapNo;
    private void Awake()
    {
        numScore = system.GetNextScore();
        mapNo = system.GetMapNo();

        // For example, a target of 5 with 3 fruits collected shows 2.
        displayScore = numScore - system.GetFruitsCollected(mapNo);

        if (displayScore >= 0)
        {
            score.score = displayScore;
            score.SetScore();
        }
    }

    void Update()
    {
        int raw = numScore - system.GetFruitsCollected(mapNo);


        if (displayScore != raw && raw >= 0)
        {
            displayScore = raw;
            score.score = displayScore;
            score.SetScore();
        }

        if(raw <= 0)
        {
            // Unity destroys the object only at the end of the frame, so the sound call below
            // still runs.
            Destroy(gameObject);
            InputManager.PlaySFX(system.success, true);
        } 
    }
}

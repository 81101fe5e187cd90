using UnityEngine;

// A piece of a PenguinMaze picture: a gem on its outline (puzzleNo names its picture) or a tile of its fill.
public class PenguinMazeCollect : MonoBehaviour
{
    public int puzzleNo;
    public SpriteRenderer ren;
    public float flashTime = 1f;

    private float flashTimer;

    public void StartFlashing()
    {
        flashTimer = flashTime;
    }

    void Update()
    {
        if (flashTimer > 0)
        {
            flashTimer -= Time.deltaTime;
            ren.enabled = flashTimer <= 0 || Utils.AlternateWithinTimer(flashTimer, 0.05f);
        }
    }
}

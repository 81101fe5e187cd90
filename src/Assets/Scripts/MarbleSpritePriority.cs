/*
 * Draws a set of sprites in front of or behind the player, depending on whether the player is
 * higher on the Y axis than this object. Start sets the order once, and Update changes it only
 * when the player crosses this height.
 */
using UnityEngine;

public class MarbleSpritePriority : MonoBehaviour
{
    public Transform player;
    public SpriteRenderer[] sprites;

    private bool isOver;

    // Start is called before the first frame update
    void Start()
    {
        SetPriorities();
    }

    // Update is called once per frame
    void Update()
    {
        // The flag disagrees with the player's current side only on the frame of a crossing. Equal
        // heights count as not over.
        if (!isOver && player.transform.position.y > transform.position.y ||
            isOver && player.transform.position.y < transform.position.y)
        {
            SetPriorities();
        }
    }

    void SetPriorities()
    {
        if (player.transform.position.y > transform.position.y)
        {
            isOver = true;
            for (int i = 0; i < sprites.Length; i++)
            {
                // Within a sorting layer, a higher sortingOrder renders on top, so 3 puts these
                // sprites in front and -1 behind.
                sprites[i].sortingOrder = 3;
            }
        }
        else
        {
            isOver = false;
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].sortingOrder = -1;
            }
        }
    }
}

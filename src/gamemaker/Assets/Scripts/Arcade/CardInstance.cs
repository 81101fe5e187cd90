/*
 * Plays card flip animations and tracks when each one ends. A flip to the back stores a card
 * index, and the sprite switches to that entry in cards only once that animation finishes. Callers
 * can poll FlipFinished to wait until no flip is running.
 */
using UnityEngine;

public class CardInstance : MonoBehaviour
{
    public SpriteRenderer spr;
    public Sprite[] cards;
    public SpriteAnimation toFrontAnim;
    public SpriteAnimation toBackAnim;

    int cardNo;

    bool flippingToBack;
    bool flippingToFront;
    bool flippingCard = true;

    public void FlipCardToBack(int cardNo)
    {
        this.cardNo = cardNo;
        toBackAnim.enabled = true;
        toBackAnim.Restart();
        flippingToBack = true;
    }

    public void FlipCardToFront()
    {
        toFrontAnim.enabled = true;
        toFrontAnim.Restart();
        flippingToFront = true;
    }

    public bool FlipFinished()
    {
        return !flippingToBack && !flippingToFront;
    }

    void Update()
    {
        if (flippingToBack && toBackAnim.IsFinished())
        {
            toBackAnim.enabled = false;
            // The sprite swap waits until the to-back animation ends, and cardNo must be a valid
            // index into cards.
            spr.sprite = cards[cardNo];
            flippingToBack = false;
        }
        if (flippingToFront && toFrontAnim.IsFinished())
        {
            toFrontAnim.enabled = false;
            // A flip to the front changes no sprite here; only the animation and its flag are
            // reset.
            flippingToFront = false;
        }
    }
}

/*
 * Blinks whichever of the assigned image, sprite, text component or GameObject are set, all driven
 * by one accumulated timer and the same interval so they flash in step; unassigned ones are
 * skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIFlashing : MonoBehaviour
{
    public Image img;
    public SpriteRenderer spr;
    public TextMeshProUGUI tmp;
    public GameObject obj;

    public float timeBetween;

    float timer;

    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps the blinking going even when Time.timeScale is zero, such as while
        // the game is paused.
        timer += Time.unscaledDeltaTime;
        if (img != null)
        {
            img.enabled = Utils.AlternateWithinTimer(timer, timeBetween);
        }
        if (spr != null)
        {
            spr.enabled = Utils.AlternateWithinTimer(timer, timeBetween);
        }
        if (tmp != null)
        {
            tmp.enabled = Utils.AlternateWithinTimer(timer, timeBetween);
        }
        if (obj != null)
        {
            obj.SetActive(Utils.AlternateWithinTimer(timer, timeBetween));
        }
    }
}

/*
 * Builds a row of sprite clones from the template renderer `digit` to show either an integer or a
 * short string, taking the sprites from `InputManager.Instance`. `SetScore` and `SetString` each
 * destroy the previous clones and rebuild them, using pixel widths where one pixel is
 * `spacingScale`/12 world units. Unless `permanent` is set, `Update` makes the whole object drift
 * upward, blink and then destroy itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class Score : MonoBehaviour
{
    public int score;
    public SpriteRenderer digit;
    public float spacingScale = 1f;
    public bool setOnStart = true;
    public bool permanent = false;
    private bool flash = false;
    public bool isBlack { get; set; }
    /// <summary>
    /// Lifetime in seconds for non-permanent instances; blinking starts once it drops below 0.2.
    /// </summary>
    private float timer = 0.5f;

    /// <summary>
    /// Clones made by the last SetScore or SetString call; only these are destroyed on a rebuild.
    /// </summary>
    private List<SpriteRenderer> digits = new List<SpriteRenderer>();

    // Start is called before the first frame update
    void Start()
    {
        if (setOnStart)
            SetScore();
    }

    public void SetScore()
    {
        if (digits.Count > 0)
        {
            for (int i = 0; i < digits.Count; i++)
            {
                Destroy(digits[i].gameObject);
            }
            digits = new List<SpriteRenderer>();
        }

        // The template is recoloured before cloning, so every clone copies the black; the change
        // stays on the template.
        if (isBlack)
        {
            digit.color = new Color(0f, 0f, 0f);
        }


        if (score == 0)
        {
            // A lone 0 is three pixels wide, so this gives 3/2+2-3 = 0 and the glyph sits on the
            // template position.
            int width = GetPixelWidth(0) / 2 + 2;
            width -= GetPixelWidth(0);
            Vector3 pos = new Vector3(spacingScale * width * 2 / 24, 0f, 0f);
            SpriteRenderer d = Instantiate(digit, digit.transform.position + pos, digit.transform.rotation, transform);
            d.gameObject.SetActive(true);
            d.sprite = InputManager.Instance.smallNumbers[0];
            digits.Add(d);
            digit.gameObject.SetActive(false);
            return;
        }


        // Digit 1 counts as one pixel and the others as three, with one pixel between digits; for
        // 10 that is 3+1+1 = 5.
        int temp = score;
        int wholeWidth = 0;
        while (temp > 0)
        {
            wholeWidth += GetPixelWidth(temp % 10);
            temp /= 10;
            if (temp > 0)
                wholeWidth++;
        }
        // Digits are placed right to left, starting from the ones digit. For 10, currWidth begins
        // at 4, the 0 lands at 1 and the 1 at -1. A negative score skips both loops, so nothing is
        // drawn.
        int currWidth = wholeWidth / 2 + 2;
        
        temp = score;
        while (temp > 0)
        {
            currWidth -= GetPixelWidth(temp % 10);
            Vector3 pos = new Vector3(spacingScale * currWidth * 2 / 24, 0f, 0f);
            SpriteRenderer d = Instantiate(digit, digit.transform.position + pos, digit.transform.rotation, transform);
            d.gameObject.SetActive(true);
            d.sprite = InputManager.Instance.smallNumbers[temp % 10];
            temp /= 10;
            currWidth--;
            digits.Add(d);
        }

        // The template is hidden so that only the clones show.
        digit.gameObject.SetActive(false);
    }

    public void SetString(string st)
    {
        if (digits.Count > 0)
        {
            for (int i = 0; i < digits.Count; i++)
            {
                Destroy(digits[i].gameObject);
            }
            digits = new List<SpriteRenderer>();
        }
        // Each character moves four pixels to the right from -7. A colon is nudged right and
        // shortens the next step to two.
        int currWidth = -7;
        for(int i = 0; i < st.Length; i++)
        {
            Vector3 pos = new Vector3(spacingScale * currWidth * 2 / 24, 0f, 0f);
            SpriteRenderer d = Instantiate(digit, digit.transform.position + pos, digit.transform.rotation, transform);
            d.gameObject.SetActive(true);
            d.sprite = GetSprite(st[i]);
            if (st[i] == ':')
            {
                d.transform.position += new Vector3(0.18f, 0f, 0f);
                currWidth-=2;
            }
            currWidth+=4;
            digits.Add(d);
        }
        digit.gameObject.SetActive(false);
    }

    /// <summary>
    /// Letters ignore case. A character found in none of the tables gives a null sprite.
    /// </summary>
    private Sprite GetSprite(char c)
    {
        if(c >= 'a' && c <= 'z')
        {
            return InputManager.Instance.smallLetters[c - 'a'];
        }
        else if (c >= 'A' && c <= 'Z')
        {
            return InputManager.Instance.smallLetters[c - 'A'];
        }
        else if (c >= '0' && c <= '9')
        {
            return InputManager.Instance.smallNumbers[c-'0'];
        }
        else
        {
            for(int i = 0; i < InputManager.Instance.additionalSmallFonts.Length; i++)
            {
                if (InputManager.Instance.additionalSmallFonts[i].character == c)
                    return InputManager.Instance.additionalSmallFonts[i].sprite;
            }
        }
        return null;
    }

    private int GetPixelWidth(int digit)
    {
        if (digit == 1)
            return 1;
        else
            return 3;
    }

    // Update is called once per frame
    void Update()
    {
        if (permanent)
            return;
        transform.position += new Vector3(0f, Time.deltaTime * 2, 0f);
        timer -= Time.deltaTime;

        if (timer < 0)
        {
            Destroy(gameObject);
        }
        if (timer < 0.2f)
        {
            for (int i = 0; i < digits.Count; i++)
            {
                // Toggling every frame makes the clones blink for the last 0.2 seconds.
                digits[i].enabled = !digits[i].enabled;
            }
        }
    }
}

/*
 * Shows localized dialog text as wrapped lines of per-character sprites and reveals them one at a
 * time. SetText localizes the string through InputManager and wraps it so each line's summed glyph
 * widths stay within maxLineLen. It then destroys the previous glyphs and clones the digit
 * renderer, hidden, under baseDialog for each drawable character. Update shows those glyphs in
 * order every 0.02 s while the dialog is active. Glyph sprites and widths come from InputManager's
 * font tables.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

public class Speak : MonoBehaviour
{
    /// <summary>
    /// Glyph objects in reveal order; curChar indexes the next hidden one.
    /// </summary>
    List<GameObject> characters = new List<GameObject>();

    public SpriteRenderer digit;
    public GameObject baseDialog;
    public AudioSource dialogsfx;
    int curChar = 0;
    float charTimer = 0;

    public int maxLineLen = 50;

    private void Awake()
    {
        baseDialog.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if(baseDialog.activeSelf && curChar < characters.Count)
        {
            // Capping the added time at 0.05 s lets a frame reveal at most three characters: a
            // leftover of up to 0.02 plus 0.05 gives 0.07, which is 0.05, then 0.03, then 0.01.
            charTimer += Mathf.Min(Time.deltaTime, 0.05f);
            while(charTimer > 0.02f && curChar < characters.Count)
            {

                characters[curChar].SetActive(true);
                charTimer -= 0.02f;
                // The sound plays on characters 0, 4, 8 and so on, not on every glyph.
                if(curChar % 4 == 0)
                    dialogsfx.Play();

                curChar++;
            }
        }
    }

    public bool IsActive()
    {
        return baseDialog.activeSelf;
    }
    public void SetText(string str)
    {

        str = InputManager.Instance.GetLoc(str);

        List<string> lines = new List<string>();
        string word = "";
        string line = "";
        int lineLen = 0;
        // Words split only on spaces. A line's width is the sum of its characters' GetSpriteSize
        // values, with 3 for each separating space.
        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] == ' ')
            {
                // The first word of a line is taken even if it is wider than maxLineLen, so an
                // overlong word sits alone on a line and is not split.
                if (lineLen == 0)
                {
                    line = word;
                    word = "";
                    lineLen = GetSpriteSize(line);
                }
                else
                {
                    // Example: "hello" is 20 wide (five letters of 4), and " go" adds 3 + 6 + 4 =
                    // 13. The total of 33 is not over 50, so "go" joins the line.
                    int newLen = lineLen + GetSpriteSize(" " + word);
                    if (newLen > maxLineLen)
                    {
                        lines.Add(line);
                        line = word;
                        word = "";
                        lineLen = GetSpriteSize(line);
                    }
                    else
                    {
                        line = line + " " + word;
                        word = "";
                        lineLen = newLen;
                    }
                }
            }
            else
            {
                word += str[i];
            }
        }
        // The last word has no trailing space, so it is placed here by the same fit rule.
        if (lineLen == 0)
        {
            line = word;
        }
        else if (lineLen + GetSpriteSize(" " + word) > maxLineLen)
        {
            lines.Add(line);
            line = word;
        }
        else
        {
            line = line + " " + word;
        }
        // Empty input leaves no lines and no glyphs, yet the dialog below is still activated.
        if (!string.IsNullOrEmpty(line))
            lines.Add(line);

        if (characters != null)
        {
            foreach (var x in characters)
            {
                Destroy(x);
            }
        }
        characters = new List<GameObject>();
        curChar = 0;
        charTimer = 0;
        baseDialog.SetActive(true);

        Vector3 pos = Vector3.zero;
        for (int l = 0; l < lines.Count; l++)
        {
            str = lines[l];
            // Each line sits 0.5 units below the one before.
            pos = new Vector3(0, -l * 4.0f / 8.0f, 0);
            for (int i = 0; i < str.Length; i++)
            {
                Sprite img = GetSprite(str[i]);
                if (img != null)
                {
                    SpriteRenderer rend = Instantiate(digit, digit.transform.position + pos, digit.transform.rotation, baseDialog.transform);
                    rend.gameObject.SetActive(false);
                    rend.sprite = img;
                    characters.Add(rend.gameObject);
                }
                // The pen moves (width + 1) / 16 units, leaving a one-unit gap between glyphs.
                // Spaces and characters with no sprite still move it; a space moves 4/16.
                pos += new Vector3((GetSpriteSize(str[i]) + 1) / 16.0f, 0, 0);

            }
        }
    }

    Sprite GetSprite(char c)
    {
        // Upper and lower case share the same smallLetters sprite.
        if (c >= 'a' && c <= 'z')
            return InputManager.Instance.smallLetters[c - 'a'];
        else if (c >= 'A' && c <= 'Z')
            return InputManager.Instance.smallLetters[c - 'A'];
        // Other characters are looked up in additionalSmallFonts in order; the result is null if
        // none match.
        for(int i = 0; i < InputManager.Instance.additionalSmallFonts.Length; i++)
        {
            if (InputManager.Instance.additionalSmallFonts[i].character == c)
            {
                return InputManager.Instance.additionalSmallFonts[i].sprite;
            }
        }

        return null;
    }

    int GetSpriteSize(string s)
    {
        int size = 0;
        for (int i = 0; i < s.Length; i++)
        {
            size += GetSpriteSize(s[i]);
        }
        return size;
    }
    int GetSpriteSize(char c)
    {
        switch (c)
        {
            case 'G':
            case 'W':
            case 'M':
            case 'V':
            case 'g':
            case 'w':
            case 'm':
            case 'v':
                return 6;
            case 'Q':
            case 'N':
            case 'q':
            case 'n':
                return 5;
            case ' ':
                return 3;
            case 'i':
            case 'I':
                return 2;
        }
        // Characters that no case covers take their len from additionalSmallFonts, or else a
        // default width of 4.
        for (int i = 0; i < InputManager.Instance.additionalSmallFonts.Length; i++)
        {
            if (InputManager.Instance.additionalSmallFonts[i].character == c)
            {
                return InputManager.Instance.additionalSmallFonts[i].len;
            }
        }
        return 4;
    }

}

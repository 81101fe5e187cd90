// The Cards micro-game's prefab (memory): CardsSystem over a grid of cards, the cursor, the 2x and bomb cards.
using UnityEngine;
using static Build;

public static class CardsPack
{
    /// <summary>
    /// Create() runs once, when Register is called, so one prefab object is built and handed over;
    /// Shows is passed as a method, to be called later with a running game.
    /// </summary>
    public static void Register() => Registry.Game("Cards", 3, Create(), Shows, "Puzzle");

    static GameObject Create()
    {
        var game = GamePrefab("Cards");
        var root = game.gameObject;
        var sys = root.AddComponent<CardsSystem>();
        sys.game = game;

        // The template card sits at (-2, -1), and every cell that Cell reports is measured from
        // this card's position.
        var card = Sprite(root, "Card", -2, -1);
        sys.cardInst = card.gameObject.AddComponent<CardInstance>();
        sys.cardInst.spr = card;
        // There are seven faces, indexed 0 to 6, and Shows prints that index for a card that is
        // face up.
        sys.cardInst.cards = Blanks("face", 7);
        sys.cardInst.toBackAnim = Flip(card.gameObject, Blank("flip"), Blank("flip2"));
        // Both flips start on the same first frame. Turning to the back ends on the second flip
        // frame, while turning to the front ends on the sprite the card holds now.
        sys.cardInst.toFrontAnim = Flip(card.gameObject, Blank("flip"), card.sprite);
        // Inactive, this card stays a template, and Shows skips it both by reference and by
        // activeSelf.
        card.gameObject.SetActive(false);

        // The offset is two thirds of a spacing on each axis, so Cell rounds it to (1, 1): the
        // cursor starts one column right of and one row above the template card.
        sys.cardCursor = Sprite(root, "Cursor", -2 + sys.xTileSpacing * 2f / 3f, -1 + sys.yTileSpacing * 2f / 3f).transform;
        sys.on2x = Child(root, "2x");
        sys.on2xSprite = Sprite(root, "2xSign");
        sys.onBomb = Child(root, "Bomb");
        sys.onBombFly = Child(root, "BombFly");
        sys.onBombCard = Child(root, "BombCard");
        sys.bombExplode = Flip(Child(root, "Explode"), Blank("explode0"), Blank("explode1"));
        sys.audioSource = Child<AudioSource>(root, "Sfx");
        sys.audioOpen = Clip("open");
        sys.audioClose = Clip("close");
        sys.audioSuccess = Clip("success");
        sys.audioToss = Clip("toss");
        sys.audioExplode = Clip("explode");
        sys.audioMove = Clip("move");
        sys.flashing1 = Child(root, "Flash1");
        sys.flashing2 = Child(root, "Flash2");
        sys.on2x.SetActive(false);
        sys.onBomb.SetActive(false);
        sys.onBombFly.SetActive(false);
        return root;
    }

    static SpriteAnimation Flip(GameObject go, params Sprite[] frames)
    {
        // The renderer is added only if the object lacks one, so an object built by Sprite keeps
        // its own. The animation starts disabled.
        if (go.GetComponent<SpriteRenderer>() == null) go.AddComponent<SpriteRenderer>();
        var anim = go.AddComponent<SpriteAnimation>();
        anim.spr = frames;
        anim.enabled = false;
        return anim;
    }

    // The cursor's column and row, and the table row by row from the top: a card's face (0-6) once it is turned,
    // # face down, . no card.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<CardsSystem>();
        var table = new char[15];
        // The table holds 15 cells, five columns by three rows, and every cell starts as no card.
        for (int i = 0; i < 15; i++) table[i] = '.';
        foreach (Transform t in game.transform)
        {
            var card = t.GetComponent<CardInstance>();
            if (card == null || card == sys.cardInst || !t.gameObject.activeSelf) continue;
            var (x, y) = Cell(sys, t.position);
            // A face-down card shows a sprite that is not in cards, so IndexOf gives -1 and the
            // cell prints '#'.
            int face = System.Array.IndexOf(card.cards, card.spr.sprite);
            // Row y = 2 is printed first. For example, x = 3, y = 0 lands at 3 + 2 * 5 = 13, in
            // the last block of five.
            table[x + (2 - y) * 5] = face < 0 ? '#' : (char)('0' + face);
        }
        var (cx, cy) = Cell(sys, sys.cardCursor.position);
        string rows = new string(table, 0, 5) + "/" + new string(table, 5, 5) + "/" + new string(table, 10, 5);
        return $"cursor={cx},{cy} cards={rows}" + (sys.on2x.activeSelf ? " 2x" : "") + (sys.onBomb.activeSelf ? " bomb" : "");
    }

    static (int, int) Cell(CardsSystem sys, Vector3 pos)
    {
        Vector3 d = pos - sys.cardInst.transform.position;
        // One cell is two thirds of a spacing. For an offset of 4/3 of xTileSpacing, the x value
        // is 4/3 * 1.5 = 2 before rounding.
        return (Mathf.RoundToInt(d.x * 1.5f / sys.xTileSpacing), Mathf.RoundToInt(d.y * 1.5f / sys.yTileSpacing));
    }
}

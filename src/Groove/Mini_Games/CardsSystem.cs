/*
 * Runs a memory card-matching game on a 5×3 grid where a slot's index is x + y·5 and the centre
 * slot 7 holds a bomb card instead of a card instance. ShuffleCards deals each round (4, then 5,
 * then 7 pairs as roundNo grows) and maps active slots to entries of cards through cardToIndex.
 * Update is a state machine: Control moves the cursor and takes up to two picks, Open and
 * OpenSecond wait for flip animations and score matches, Close and CloseWait turn mismatches back,
 * ShowAll and CloseAll briefly reveal everything, and BombThrow flies the bomb from a card to its
 * partner. A new round is dealt once no unmatched card remains.
 */
using UnityEngine;

public class CardsSystem : MonoBehaviour
{
    public enum State
    {
        Control,
        Open,
        OpenSecond,
        Close,
        CloseWait,
        PeakAll,
        PeakWait,
        CloseAll,
        ShowAll,
        BombThrow
    }
    public Game game;
    public CardInstance cardInst;

    public int xTileSpacing = 4;
    public int yTileSpacing = 4;
    public Transform cardCursor;

    public GameObject on2x;
    public SpriteRenderer on2xSprite;
    public GameObject onBomb;
    public GameObject onBombFly;
    public GameObject onBombCard;
    public SpriteAnimation bombExplode;

    public AudioSource audioSource;
    public AudioClip audioOpen;
    public AudioClip audioClose;
    public AudioClip audioSuccess;
    public AudioClip audioToss;
    public AudioClip audioExplode;
    public AudioClip audioMove;

    public GameObject flashing1;
    public GameObject flashing2;

    /// <summary>
    /// Card values for the current round: pair values 0 to numberOfPairs-1, plus 100 on the centre
    /// slot's entry.
    /// </summary>
    int[] cards;
    /// <summary>
    /// Maps a grid slot to its entry in cards; only active slots and the centre get a number.
    /// </summary>
    int[] cardToIndex;
    /// <summary>
    /// Indexed by slot; entry 7 stays null, which is why every loop skips index 7.
    /// </summary>
    CardInstance[] cardInstArray;
    /// <summary>
    /// True for slots whose pair has been matched; each deal resets it.
    /// </summary>
    bool[] flipped;
    State state;
    Vector3 lastMove;
    Vector2Int cursor;
    /// <summary>
    /// Slots of the first and second picks, -1 while nothing is picked.
    /// </summary>
    int flippedCard = -1;
    int flippedCard2 = -1;
    /// <summary>
    /// Time the current rounded direction has been held, for auto-repeat.
    /// </summary>
    float heldTimer;
    float timer;

    bool showAll;
    /// <summary>
    /// Bombs banked by picking up the bomb while 2x was active; each finished throw re-arms one.
    /// </summary>
    int extraBomb;
    /// <summary>
    /// Whether the clip now playing was started as priority, so ordinary sounds cannot cut it off.
    /// </summary>
    bool prioritySound;
    float flashTimer;
    int roundNo;

    // Start is called before the first frame update
    void Start()
    {
        roundNo = 0;
        // Cursor starts on slot 6, inside the three columns used in round 0.
        cursor = new Vector2Int(1, 1);
        cardInstArray = new CardInstance[3 * 5];
        cardToIndex = new int[3 * 5];
        // Creates the 14 card objects once, one per slot except the centre; later rounds only
        // toggle them active.
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                if (i + j * 5 != 7)
                {
                    CardInstance inst = Instantiate(cardInst, transform);
                    inst.transform.position = GetPos(i, j);
                    cardInstArray[i + j * 5] = inst;
                }
            }
        }

        ShuffleCards();
    }

    Vector3 GetPos(int i, int j)
    {
        // Offsets from the template card's position with spacing scaled by 2/3: with xTileSpacing
        // 4, column 3 sits 8 units right.
        return cardInst.transform.position + new Vector3(i * xTileSpacing * 2f / 3f, j * yTileSpacing * 2f / 3f);
    }

    void PlaySFX(AudioClip clip, bool priority)
    {
        // A non-priority clip is dropped while a priority one is still playing; a priority clip
        // always restarts the source.
        if (prioritySound && audioSource.isPlaying && !priority)
        {
            return;
        }
        audioSource.Stop();
        audioSource.clip = clip;
        audioSource.Play();
        prioritySound = priority;
    }

    // Update is called once per frame
    void Update()
    {
        cardCursor.gameObject.SetActive(state == State.Control);

        flashTimer += Time.deltaTime;
        if (flashTimer > 0.33f)
        {
            flashing1.SetActive(!flashing1.activeSelf);
            flashing2.SetActive(!flashing2.activeSelf);
            flashTimer = 0;
        }
        // Anything on layer 7 (mask 128) touching a 0.35×0.5 box at the cursor is collected,
        // whatever the state.
        foreach (Collider2D coll in Physics2D.OverlapBoxAll(cardCursor.transform.position, new Vector2(0.35f, 0.5f), 0, 128))
        {
            Collectable c = coll.gameObject.GetComponent<Collectable>();
            if (c != null)
            {
                c.Collect(gameObject);
            }
        }

        switch (state)
        {
            case State.Control:
                // A matched value-4 pair sets showAll; on the next frame every unmatched card is
                // revealed and ShowAll holds them.
                if (showAll)
                {
                    PlaySFX(audioOpen, true);
                    for (int i = 0; i < flipped.Length; i++)
                    {
                        if (i != 7 && !flipped[i])
                        {
                            cardInstArray[i].FlipCardToBack(cards[cardToIndex[i]]);
                        }
                    }
                    state = State.ShowAll;
                    showAll = false;
                    timer = 0;
                    return;
                }
                Vector2 move = InputManager.Instance.GetMovement(game.mpPlayerNo);
                Vector2Int intMove = new Vector2Int(Mathf.RoundToInt(move.x), Mathf.RoundToInt(move.y));
                Vector2Int previousIntMove = new Vector2Int(Mathf.RoundToInt(lastMove.x), Mathf.RoundToInt(lastMove.y));
                Vector2Int prevCursor = cursor;
                // A rounded direction that differs from the previous frame moves one step at once;
                // the same direction held moves again after 0.5 s and then every 0.4 s, since
                // heldTimer drops by only 0.4.
                if (intMove != previousIntMove)
                {
                    cursor += intMove;
                    // Round 0 hides columns 0 and 4, so x wraps within 1 to 3; later rounds wrap
                    // over all five columns, and y always wraps over 0 to 2.
                    if (roundNo == 0)
                    {
                        if (cursor.x < 1) { cursor.x = 3; }
                        if (cursor.x > 3) { cursor.x = 1; }
                    }
                    else
                    {
                        if (cursor.x < 0) { cursor.x = 4; }
                        if (cursor.x > 4) { cursor.x = 0; }
                    }
                    if (cursor.y < 0) { cursor.y = 2; }
                    if (cursor.y > 2) { cursor.y = 0; }
                    cardCursor.transform.position = GetPos(cursor.x, cursor.y);
                    heldTimer = 0;
                }
                else
                {
                    heldTimer += Time.deltaTime;
                    if (heldTimer >= 0.5f)
                    {
                        cursor += intMove;
                        if (roundNo == 0)
                        {
                            if (cursor.x < 1) { cursor.x = 3; }
                            if (cursor.x > 3) { cursor.x = 1; }
                        }
                        else
                        {
                            if (cursor.x < 0) { cursor.x = 4; }
                            if (cursor.x > 4) { cursor.x = 0; }
                        }
                        if (cursor.y < 0) { cursor.y = 2; }
                        if (cursor.y > 2) { cursor.y = 0; }
                        cardCursor.transform.position = GetPos(cursor.x, cursor.y);
                        heldTimer -= 0.4f;
                    }
                }
                if (cursor != prevCursor)
                {
                    PlaySFX(audioMove, false);
                    int ind = cursor.x + cursor.y * 5;
                    // on2xSprite is enabled only when the cursor is on the centre or on a card
                    // still unmatched.
                    on2xSprite.enabled = ind == 7 || !flipped[ind];
                }
                lastMove = move;
                if (InputManager.Instance.GetButton(game.mpPlayerNo))
                {
                    int index = cursor.x + cursor.y * 5;
                    // Hidden slots (outer columns or corners in early rounds) cannot be picked.
                    if (index != 7 && !cardInstArray[index].gameObject.activeSelf)
                    {
                        break;
                    }

                    if (flippedCard < 0)
                    {
                        flippedCard = cursor.x + cursor.y * 5;
                        // Picking the centre first takes the bomb into hand (onBomb); if 2x was
                        // active it becomes a banked bomb instead. Once the bomb card is gone the
                        // press does nothing.
                        if (flippedCard == 7)
                        {
                            flippedCard = -1;
                            if (onBombCard.activeSelf)
                            {
                                if (on2x.activeSelf)
                                {
                                    extraBomb++;
                                }
                                onBomb.SetActive(true);
                                on2x.SetActive(false);
                                onBombCard.gameObject.SetActive(false);
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            if (flipped[flippedCard])
                            {
                                flippedCard = -1;
                                break;
                            }
                            cardInstArray[flippedCard].FlipCardToBack(cards[cardToIndex[flippedCard]]);
                            state = State.Open;
                        }
                        PlaySFX(audioOpen, true);
                    }
                    else
                    {
                        flippedCard2 = cursor.x + cursor.y * 5;
                        // Picking the centre second throws the bomb at once from the first card;
                        // the loop targets its partner, the last active slot holding an equal
                        // value.
                        if (flippedCard2 == 7)
                        {
                            flippedCard2 = -1;
                            if (onBombCard.activeSelf)
                            {
                                timer = 0;
                                state = State.BombThrow;
                                onBombFly.SetActive(true);
                                onBomb.SetActive(false);
                                onBombCard.gameObject.SetActive(false);
                                PlaySFX(audioToss, true);
                                for (int j = 0; j < flipped.Length; j++)
                                {
                                    if (j != 7 && cards[cardToIndex[flippedCard]] == cards[cardToIndex[j]]
                                        && flippedCard != j && cardInstArray[j].gameObject.activeSelf)
                                    {
                                        flippedCard2 = j;
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Re-picking the first card or a matched card is ignored.
                            if (flippedCard == flippedCard2 || flipped[flippedCard2])
                            {
                                flippedCard2 = -1;
                                break;
                            }
                            cardInstArray[flippedCard2].FlipCardToBack(cards[cardToIndex[flippedCard2]]);
                            state = State.OpenSecond;
                            PlaySFX(audioOpen, true);
                        }

                    }
                }
                break;
            case State.Open:
                // After the first card finishes turning, a held bomb is thrown at its partner the
                // same way; otherwise control returns for the second pick.
                if (cardInstArray[flippedCard].FlipFinished())
                {
                    if (onBomb.activeSelf)
                    {
                        timer = 0;
                        state = State.BombThrow;
                        onBombFly.SetActive(true);
                        onBomb.SetActive(false);
                        PlaySFX(audioToss, true);
                        for (int i = 0; i < flipped.Length; i++)
                        {
                            if (i != 7 && cards[cardToIndex[flippedCard]] == cards[cardToIndex[i]]
                                && flippedCard != i && cardInstArray[i].gameObject.activeSelf)
                            {
                                flippedCard2 = i;
                            }
                        }
                    }
                    else
                    {
                        state = State.Control;
                    }
                }
                break;
            case State.OpenSecond:
                if (cardInstArray[flippedCard2].FlipFinished())
                {
                    // Match scoring: values 0–3 give 2000, 1000, 500 and 200 and value 6 gives
                    // 100; 4 triggers the reveal and 5 arms 2x and discards a held bomb. Round 0
                    // deals only values 0–3, round 1 values 0–4.
                    if (cards[cardToIndex[flippedCard]] == cards[cardToIndex[flippedCard2]])
                    {
                        PlaySFX(audioSuccess, true);
                        int value = cards[cardToIndex[flippedCard]];
                        int score = 0;
                        switch (value)
                        {
                            case 0:
                                score = 2000;
                                break;
                            case 1:
                                score = 1000;
                                break;
                            case 2:
                                score = 500;
                                break;
                            case 3:
                                score = 200;
                                break;
                            case 4:
                                showAll = true;
                                break;
                            case 5:
                                on2x.SetActive(true);
                                onBomb.SetActive(false);
                                break;
                            case 6:
                                score = 100;
                                break;
                        }
                        // 2x doubles only the next scoring pair, e.g. a value-1 pair gives 2000,
                        // and is then cleared.
                        if (score > 0)
                        {
                            if (on2x.activeSelf)
                            {
                                on2x.SetActive(false);
                                score *= 2;
                            }
                            InputManager.Instance.AddScore(cardCursor.gameObject, score, true, false);
                        }
                        flipped[flippedCard] = true;
                        flipped[flippedCard2] = true;
                        flippedCard = -1;
                        flippedCard2 = -1;

                        // Counts only active, unmatched non-centre slots, so hidden slots do not
                        // block the end of a round.
                        bool anyUnflipped = false;
                        for (int i = 0; i < flipped.Length; i++)
                        {
                            if (!flipped[i] && i != 7 && cardInstArray[i].gameObject.activeSelf)
                            {
                                anyUnflipped = true;
                            }
                        }
                        if (!anyUnflipped)
                        {
                            // With the board cleared the next round is dealt and every card turned
                            // over, then CloseAll settles them.
                            roundNo++;
                            ShuffleCards();
                            for (int i = 0; i < flipped.Length; i++)
                            {
                                if (i != 7)
                                {
                                    cardInstArray[i].FlipCardToFront();
                                }
                            }
                            state = State.CloseAll;
                        }
                        else
                        {
                            state = State.Control;
                        }
                    }
                    else
                    {
                        // A mismatch stays visible for 0.3 s before both cards turn back.
                        state = State.Close;
                        timer = 0;
                    }
                }
                break;
            case State.Close:
                timer += Time.deltaTime;
                if (timer >= 0.3f)
                {
                    PlaySFX(audioClose, true);
                    cardInstArray[flippedCard].FlipCardToFront();
                    cardInstArray[flippedCard2].FlipCardToFront();
                    state = State.CloseWait;
                }
                break;
            case State.CloseWait:
                // Only the first card's animation is waited on; both started on the same frame.
                if (cardInstArray[flippedCard].FlipFinished())
                {
                    flippedCard = -1;
                    flippedCard2 = -1;
                    state = State.Control;
                }
                break;
            case State.ShowAll:
                timer += Time.deltaTime;
                if (timer >= 1.2f)
                {
                    state = State.CloseAll;
                }
                break;
            case State.CloseAll:
                // Slot 1 is active in every round, so its animation stands for all cards.
                if (cardInstArray[1].FlipFinished())
                {
                    PlaySFX(audioClose, true);
                    for (int i = 0; i < flipped.Length; i++)
                    {
                        if (!flipped[i] && i != 7)
                        {
                            cardInstArray[i].FlipCardToFront();
                        }
                    }
                    state = State.Control;
                }
                break;
            case State.BombThrow:
                // The timer runs four times faster, so the bomb crosses from the first card to the
                // target in about 0.25 s.
                timer += Time.deltaTime * 4;
                Vector3 v1 = GetPos(flippedCard % 5, flippedCard / 5);
                Vector3 v2 = GetPos(flippedCard2 % 5, flippedCard2 / 5);
                onBombFly.transform.position = Vector3.Lerp(v1, v2, timer);
                if (timer >= 1)
                {
                    onBombFly.gameObject.SetActive(false);
                    bombExplode.gameObject.transform.position = v2;
                    bombExplode.gameObject.SetActive(true);
                    bombExplode.Restart();
                    PlaySFX(audioExplode, true);
                    // The target is revealed and OpenSecond scores it as an ordinary match; a
                    // banked bomb is then re-armed for the next first pick.
                    cardInstArray[flippedCard2].FlipCardToBack(cards[cardToIndex[flippedCard2]]);
                    state = State.OpenSecond;
                    if (extraBomb > 0)
                    {
                        onBomb.SetActive(true);
                        extraBomb--;
                    }
                }
                break;
        }
    }

    void ShuffleCards()
    {
        // Seven pairs fill all 14 cards; rounds 0 and 1 lower this and hide the matching slots.
        int numberOfPairs = 7;

        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                if (i + j * 5 != 7)
                {
                    cardInstArray[i + j * 5].gameObject.SetActive(true);
                }
            }
        }
        switch (roundNo)
        {
            case 0:
                numberOfPairs = 4;
                cardInstArray[0].gameObject.SetActive(false);
                cardInstArray[5].gameObject.SetActive(false);
                cardInstArray[10].gameObject.SetActive(false);

                cardInstArray[4].gameObject.SetActive(false);
                cardInstArray[9].gameObject.SetActive(false);
                cardInstArray[14].gameObject.SetActive(false);
                break;
            case 1:
                numberOfPairs = 5;
                cardInstArray[0].gameObject.SetActive(false);
                cardInstArray[10].gameObject.SetActive(false);
                cardInstArray[4].gameObject.SetActive(false);
                cardInstArray[14].gameObject.SetActive(false);
                break;
        }
        // Numbers active slots and the centre column by column. Round 0: column 1 gives slots 1,
        // 6, 11 → 0, 1, 2 and column 2 gives 2, 7, 12 → 3, 4, 5, so the centre gets 4 =
        // numberOfPairs; round 1 gives it 5 and later rounds 7, again numberOfPairs.
        int totalScreenCards = 0;
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                if (i + j * 5 == 7 || cardInstArray[i + j * 5].gameObject.activeSelf)
                {
                    cardToIndex[i + j * 5] = totalScreenCards;
                    totalScreenCards++;
                }
            }
        }

        // One entry per numbered slot: two per pair plus one for the centre, which starts at the
        // end as 100.
        cards = new int[(numberOfPairs * 2) + 1];
        flipped = new bool[15];
        for (int i = 0; i < numberOfPairs; i++)
        {
            cards[i * 2] = i;
            cards[i * 2 + 1] = i;
        }
        cards[numberOfPairs * 2] = 100;

        // Shuffles the pair entries by swapping each with an index drawn from game.GetRandInt, so
        // the deal follows the game's random source.
        for (int i = 0; i < numberOfPairs * 2; i++)
        {
            int index = game.GetRandInt(0, numberOfPairs * 2, -1);
            int temp = cards[i];
            cards[i] = cards[index];
            cards[index] = temp;
        }

        // Exchanges index numberOfPairs with the last index, which by the mapping above puts the
        // last entry on the centre slot and the displaced card on the last slot.
        int temp2 = cards[numberOfPairs];
        cards[numberOfPairs] = cards[numberOfPairs * 2];
        cards[numberOfPairs * 2] = temp2;
        // Each deal puts the bomb card back on the centre.
        onBombCard.transform.position = GetPos(2, 1);
        onBombCard.gameObject.SetActive(true);
    }
}

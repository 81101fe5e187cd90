/*
 * Runs a save-slot selection room in which the player character walks into colliders named Play1
 * to Play4 to choose a slot, or carries a trash can onto one to delete it. Start finds text
 * anchors by locating a marker sprite in the HUD and Delete tilemaps, and RefreshText writes each
 * slot's level and play time at them. Update is a state machine over onDelete, onTrash,
 * enteringPipe and enteringPipeH, advanced by the names of colliders overlapping a small box at
 * the player, while LateUpdate keeps a carried can above the player. Finishing a pipe entry
 * records the slot as current and default and loads a scene; closing the delete dialog redraws the
 * labels.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using static Utils;
public class SlotSelect : MonoBehaviour
{
    public Tilemap HUD;
    public Tilemap Delete;
    public Sprite[] slotNo;
    public GameObject[] playerPos;
    public GameObject player;
    public GameObject trashCan;
    public AudioSource pipeAudio;
    public Sprite arrow;

    /// <summary>
    /// Height above the player at which the carried can is held.
    /// </summary>
    public float trashOfs = 1;
    Vector3 trashOrigin;

    List<SpriteLocations> delLoc;
    List<SpriteLocations> hudLoc;

    bool enteringPipe = false;
    bool enteringPipeH = false;
    /// <summary>
    /// Chosen slot: 0 to 2 are story slots, 3 is the arcade slot.
    /// </summary>
    int playIdx = 0;

    bool onTrash = false;
    /// <summary>
    /// Cooldown in seconds, restarted at 0.2 on overlaps, so a pick-up, drop or dialog close cannot
    /// retrigger at once.
    /// </summary>
    float trashTimer = 0;

    float pipeTimer = 0;

    bool onDelete = false;
    int deleteIndex = 0;

    bool onDeleteYes = false;


    /// <summary>
    /// Passed by reference to ButtonPressedThisFrame; set true every frame while the can is
    /// carried.
    /// </summary>
    bool deleteFrame;

    /// <summary>
    /// Set while carrying so a left input still held when the dialog opens cannot select YES;
    /// cleared once the input leaves the left.
    /// </summary>
    bool heldLeft;
    // Start is called before the first frame update
    void Start()
    {
        trashOrigin = trashCan.transform.position;


        // Every occurrence of the first slot-number sprite marks an anchor: hudLoc is indexed by
        // slot, and delLoc supplies the prompt, YES and NO anchors in the order FindSprites
        // returns them.
        hudLoc = Utils.FindSprites(HUD, slotNo[0]);
        delLoc = Utils.FindSprites(Delete, slotNo[0]);

        SaveSystem.MainSaveData main = SaveSystem.Instance.GetMainSaveData();
        // The player starts at the marker of the last slot used as default.
        player.transform.position = playerPos[main.defaultSaveIndex].transform.position;

        RefreshText();
    }

    void RefreshText()
    {
        for (int i = 0; i < slotNo.Length; i++)
        {
            SaveSystem.GameData data = SaveSystem.Instance.GetSaveDataAtIndex(i);
            SpriteLocations loc = hudLoc[i];
            Utils.OutputString(HUD, loc.x, loc.y, "SLOT "+ (i+1), 6, Color.white);


            // totalGameTimePlayed is treated as seconds, cut to whole minutes and shown as
            // hours:minutes; 3725 gives 62 minutes and 01:02.
            int mins = (int)data.totalGameTimePlayed / 60;
            Color c = Color.yellow;
            // Slots with no play time are drawn grey.
            if ((int)data.totalGameTimePlayed == 0)
                c = new Color(0.5f, 0.5f, 0.5f, 1);
            Utils.OutputString(HUD, loc.x, loc.y - 2, "LV" + (data.unlockIndex + 1)+"  ", 6, c);

            Utils.OutputString(HUD, loc.x, loc.y - 3, (mins / 60).ToString("00")+":"+(mins % 60).ToString("00")+"  ", 6, c);

        }

        // After the loop, slot index 3 is relabelled as the arcade slot, with time but no level
        // line.
        SaveSystem.GameData datax = SaveSystem.Instance.GetSaveDataAtIndex(3);
        SpriteLocations locx = hudLoc[3];
        Utils.OutputString(HUD, locx.x, locx.y, "ARCADE", 6, Color.white);
        Utils.OutputString(HUD, locx.x, locx.y-1, " ONLY", 6, Color.white);

        int minsx = (int)datax.totalGameTimePlayed / 60;
        Color cx = Color.yellow;
        if ((int)datax.totalGameTimePlayed == 0)
            cx = new Color(0.5f, 0.5f, 0.5f, 1);

        Utils.OutputString(HUD, locx.x, locx.y - 2, (minsx / 60).ToString("00") + ":" + (minsx % 60).ToString("00") + "  ", 6, cx);

    }

    void LateUpdate()
    {
        if (onTrash)
        {
            // Done in LateUpdate so the can follows the player's position after this frame's
            // movement.
            trashCan.transform.position = player.transform.position + new Vector3(0, trashOfs, 0);

        }
    }
    // Update is called once per frame
    void Update()
    {

        // Collects everything overlapping a 0.25 by 1 box at the player on the given layer mask;
        // these colliders' names drive every state change below.
        Collider2D[] cols = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.25f, 1), 0, 128);

        if (onDelete)
        {
            // The dialog is redrawn every frame while open, and the character is frozen idle with
            // jumping off.
            Delete.gameObject.SetActive(true);


            player.GetComponent<PlatformerCharacter>().enabled = false;
            player.GetComponent<PlatformerCharacter>().SetIdle();
            player.GetComponent<PlatformerCharacter>().DisableJump = true;


            Color c = Color.white;
            SaveSystem.GameData datax = SaveSystem.Instance.GetSaveDataAtIndex(deleteIndex);
            int minsx = (int)datax.totalGameTimePlayed / 60;

            Utils.OutputString(Delete, delLoc[0].x, delLoc[0].y, "ARE YOU SURE", 14, c);
            Utils.OutputString(Delete, delLoc[0].x, delLoc[0].y - 1, "YOU WANT TO", 14, c);



            c = Color.yellow;
            // Story slots show their slot number, level and time; the arcade slot shows only its
            // time.
            if(deleteIndex < 3)
            {
                Utils.OutputString(Delete, delLoc[0].x, delLoc[0].y - 2, "DELETE SLOT " + (deleteIndex+1), 14, c);

                Utils.OutputString(Delete, delLoc[0].x, delLoc[0].y - 4, "LV"+ (datax.unlockIndex+1) + "  " + (minsx / 60).ToString("00") + ":" + (minsx % 60).ToString("00"), 14, c);
            }
            else
            {
                Utils.OutputString(Delete, delLoc[0].x, delLoc[0].y - 2, "DELETE ARCADE", 14, c);
                Utils.OutputString(Delete, delLoc[0].x, delLoc[0].y - 4, (minsx / 60).ToString("00") + ":" + (minsx % 60).ToString("00") , 14, c);
            }



            c = Color.white;
            Utils.OutputString(Delete, delLoc[1].x, delLoc[1].y, "  YES", 5, c);
            Utils.OutputString(Delete, delLoc[2].x, delLoc[2].y, "  NO", 5, c);
            // The arrow sprite marks YES or NO, whichever is currently selected.
            Vector3Int arrLoc = new Vector3Int(delLoc[1].x, delLoc[1].y, 0);
            if (!onDeleteYes)
            {
                arrLoc = new Vector3Int(delLoc[2].x, delLoc[2].y, 0);

            }
            Utils.ReplaceSprite(Delete, arrLoc, arrow);


            // Left picks YES only once the left input has been released after the dialog opened;
            // right always picks NO.
            if (InputManager.Instance.movement.x < -0.5f)
            {
                if (!heldLeft)
                    onDeleteYes = true;

            }
            else
            {
                heldLeft = false;
            }
            if (InputManager.Instance.movement.x > 0.5f)
            {  
                onDeleteYes = false;
            }



            // Confirming closes the dialog either way, deleting the slot only when YES is
            // selected.
            if (Utils.ButtonPressedThisFrame(-1, ref deleteFrame))
            {
                if (onDeleteYes)
                {
                    SaveSystem.Instance.DeleteSaveData(deleteIndex);
                }

                Delete.gameObject.SetActive(false);
                onDelete = false;
                onTrash = false;
                RefreshText();
                // The restarted cooldown stops the player, still on the slot, from reopening the
                // dialog, and the can goes back to its origin.
                trashTimer = 0.2f;
                trashCan.transform.position = trashOrigin;

                player.GetComponent<PlatformerCharacter>().enabled = true;
                player.GetComponent<PlatformerCharacter>().DisableJump = false;
                if(deleteIndex == 3)
                {
                    player.transform.position += new Vector3(-0.333f, 0);
                }
            }

        }
        else
        {
            if (onTrash)
            {
                // Primes the dialog's input guards every carrying frame, before any slot overlap
                // opens it.
                heldLeft = true;
                deleteFrame = true;

                trashTimer -= Time.deltaTime;
                for (int i = 0; i < cols.Length; i++)
                {
                    // Touching any slot while carrying opens the delete dialog for it, with NO
                    // selected.
                    switch (cols[i].gameObject.name)
                    {
                        case "Play1":
                            deleteIndex = 0;
                            onDelete = true;
                            onDeleteYes = false;

                            break;
                        case "Play2":
                            deleteIndex = 1;
                            onDelete = true;
                            onDeleteYes = false;

                            break;
                        case "Play3":
                            deleteIndex = 2;
                            onDelete = true;
                            onDeleteYes = false;

                            break;
                        case "Play4":
                            deleteIndex = 3;
                            onDelete = true;
                            onDeleteYes = false;

                            break;
                        case "Trash":
                            // While the timer runs, touching the can keeps it carried and restarts
                            // the timer, so the player must stay off it for 0.2 s before touching
                            // it again sets it back.
                            if(trashTimer > 0)
                            {
                                trashTimer = 0.2f;
                            }
                            else
                            {
                                trashTimer = 0.2f;
                                onTrash = false;
                                trashCan.transform.position = trashOrigin;
                              
                            }

                            break;
                    }
                }
            }
            else if (enteringPipe)
            {
                // Vertical pipe: control is off and the player rises 2 units per second until the
                // one-second timer runs out.
                player.GetComponent<PlatformerCharacter>().enabled = false;
                player.transform.position += new Vector3(0, Time.deltaTime * 2);
                pipeTimer -= Time.deltaTime;

                if (pipeTimer < 0)
                {
                    // The chosen slot becomes current, and the main save is written only when the
                    // default slot changes.
                    SaveSystem.Instance.SetSaveSlotNo(playIdx);

                    SaveSystem.MainSaveData main = SaveSystem.Instance.GetMainSaveData();
                    if (main.defaultSaveIndex != playIdx)
                    {
                        main.defaultSaveIndex = playIdx;
          
                        SaveSystem.Instance.SaveGame();
                    }

                    SceneManager.LoadScene("Logo");
                }
            }
            else if (enteringPipeH)
            {

                player.GetComponent<PlatformerCharacter>().enabled = false;
                // Horizontal pipe for the arcade slot: the player moves right 2 units per second
                // for one second, then the arcade scene loads.
                player.transform.position += new Vector3(Time.deltaTime * 2, 0);
                pipeTimer -= Time.deltaTime;

                if (pipeTimer < 0)
                {
                    SaveSystem.Instance.SetSaveSlotNo(playIdx);

                    SaveSystem.MainSaveData main = SaveSystem.Instance.GetMainSaveData();
                    if (main.defaultSaveIndex != playIdx)
                    {
                        main.defaultSaveIndex = playIdx;

                        SaveSystem.Instance.SaveGame();
                    }

                    SceneManager.LoadScene("ArcadeMode");
                }
            }
            else
            {

                // While the cooldown runs, any overlap restarts it, so nothing can be triggered
                // until the player has been clear of every collider for 0.2 s.
                for (int i = 0; i < cols.Length; i++)
                {
                    if(trashTimer > 0)
                    {
                        trashTimer = 0.2f;
                    } else
                    {
                        switch (cols[i].gameObject.name)
                        {
                            case "Play1":
                                enteringPipe = true;
                                playIdx = 0; break;
                            case "Play2":
                                enteringPipe = true;
                                playIdx = 1; break;
                            case "Play3":
                                enteringPipe = true;
                                playIdx = 2; break;
                            // The arcade entry aligns the player's y with cols[0] and starts the
                            // pipe timer at once.
                            case "Play4":
                                enteringPipeH = true;
                                playIdx = 3;
                                pipeAudio.Play();
                                player.transform.Find("Sprite").GetComponent<SpriteRenderer>().sortingOrder = 4;
                                Vector3 pos2 = player.transform.position;
                                pos2.y = cols[0].transform.position.y;

                                player.transform.position = pos2;


                                pipeTimer = 1; break;
                            case "Trash":

                                // Picking up the can starts the cooldown so the same overlap
                                // cannot drop it next frame.
                                trashTimer = 0.2f;
                                onTrash = true;
                                break;
                        }
                    }

                }
                trashTimer -= Time.deltaTime;
                // enteringPipe can only have been set in this frame's loop, since later frames
                // take the enteringPipe branch, so this setup runs once: sorting order 4, x
                // aligned with cols[0], and a one-second timer.
                if (enteringPipe)
                {
                    player.transform.Find("Sprite").GetComponent<SpriteRenderer>().sortingOrder = 4;
                    pipeAudio.Play();
                    Vector3 pos = player.transform.position;
                    pos.x = cols[0].transform.position.x;
                    player.transform.position = pos;
                    pipeTimer = 1;
                }
            }

        }
    }
}

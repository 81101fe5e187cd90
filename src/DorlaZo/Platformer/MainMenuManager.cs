/*
 * Moves the main-menu camera and player between menu areas through pipes. EnterPipe picks the
 * camera path for the chosen pipe number and teleports the character to that pipe. Update then
 * pans the camera along the path while the character settles onto its destination, and re-enables
 * control when the pan ends. The static returnState, lastCamPos and lastCharPos outlast scene
 * loads, so Start can put the camera and player back in the area they left. Update also swaps the
 * arcade lock for its unlocked version once world 0 is completed, and in FreeForm scroll makes the
 * camera follow the character.
 */
using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
    public enum ScrollState
    {
        None = 0,
        XOnly,
        FreeForm,
    }

    /// <summary>
    /// 0 is the starting view, 1 worlds, 2 arcade, 3 settings, and 4 restores the last saved camera
    /// and player positions.
    /// </summary>
    public static int returnState = 0;
    public static ScrollState scrollState = ScrollState.None;

    public Transform cam;
    public Transform arcadeCamPos;
    public Transform worldCamPos;
    public Transform settingsCamPos;
    public Transform disableCamPos;
    public Transform creditsCamPos;
    public Transform storeArcadeCamPos;
    public Transform worldPipePlayerPos;
    public Transform worldPipeReturnPos;
    public Transform arcadePipePlayerPos;
    public Transform arcadePipeReturnPos;
    public Transform disablePipePlayerPos;
    public Transform disablePipeReturnPos;
    public Transform settingsPipePlayerPos;
    public Transform settingsPipeReturnPos;
    public Transform creditsPipePlayerPos;
    public Transform creditsPipeReturnPos;
    public Transform storeArcadePipePlayerPos;
    public Transform storeArcadePipeReturnPos;
    public GameObject arcadeLock;
    public GameObject arcadeUnlock;

    public PlatformerCharacter character;
    public int DebugLevelTest;
    public MPMainMenu multiPlay;
    /// <summary>
    /// Camera position at scene start, taken before Start applies returnState; pipe paths and every
    /// camera z use it.
    /// </summary>
    Vector3 camOrigin;

    Vector3 startCam;
    Vector3 endCam;
    Vector3 charDest;
    /// <summary>
    /// Progress along the camera path, from 0 to 1.
    /// </summary>
    float camTrans;
    bool doingCamTrans;
    bool fromUpPipe;
    /// <summary>
    /// Multiplier for the landing hop's height and sideways offset; 0 removes the hop and shows the
    /// idle sprite.
    /// </summary>
    private float jumpScale;
    private int pipeNo;
    /// <summary>
    /// Weight for easing the camera from wherever it is onto its target; it reaches full weight
    /// after half a second.
    /// </summary>
    private float lerpTrans;
    public static Vector3 lastCamPos;
    public static Vector3 lastCharPos;

    void Awake()
    {
        // Overwrites the progression debug level with the Inspector value and turns debug level
        // use on.
        GameProgression.DebugLevel = DebugLevelTest;
        GameProgression.UseDebugLevel = true;
    }
    void Start()
    {
        // Captured before any restore, so camOrigin is the scene's own start position.
        camOrigin = cam.position;

        if (returnState == 1)
        {
            cam.position = worldCamPos.position;
            character.transform.position = worldPipePlayerPos.position;
        }
        if (returnState == 2)
        {
            cam.position = arcadeCamPos.position;
            character.transform.position = arcadePipePlayerPos.position;
        }
        if (returnState == 3)
        {
            cam.position = settingsCamPos.position;
            character.transform.position = settingsPipePlayerPos.position;
        }
        if (returnState == 4)
        {
            cam.position = lastCamPos;
            character.transform.position = lastCharPos;
            scrollState = ScrollState.FreeForm;
        }
        System.GC.Collect();
    }

    /// <summary>
    /// Pipes 0 and 2 move between the start view and worlds. The other pairs (1 and 3, 4 and 5, 6
    /// and 7, 8 and 9, 10 and 11) go from worlds into an area and back. A number outside 0 to 11
    /// starts a pan with the previous startCam and endCam.
    /// </summary>
    public void EnterPipe(int pipeNo)
    {
        jumpScale = 1f;
        Debug.Log ("Enter Pipe " + pipeNo); // Worlds = 0, Arcade = 1
        doingCamTrans = true;
        camTrans = 0;
        // Player control stays off until Update finishes the pan.
        character.enabled = false;
        fromUpPipe = false;
        this.pipeNo = pipeNo;
        lerpTrans = 0;

        switch (pipeNo)
        {
            case 0:
                returnState = 1;    // Worlds State
                startCam = camOrigin;
                endCam = worldCamPos.position;
                character.transform.position = worldPipePlayerPos.position;
                charDest = character.transform.position;
                fromUpPipe = true;
            break;

            case 1:
                returnState = 2;
                startCam = worldCamPos.position;
                endCam = arcadeCamPos.position;
                character.transform.position = arcadePipePlayerPos.position;
                charDest = character.transform.position;
                fromUpPipe = true;
            break;

            case 2:
                returnState = 0;
                endCam = camOrigin;
                startCam = worldCamPos.position;
                character.transform.position = worldPipeReturnPos.position;
                charDest = character.transform.position;

            break;
            case 3:
                returnState = 1;
                endCam = worldCamPos.position;
                startCam  = arcadeCamPos.position;
                character.transform.position =  arcadePipeReturnPos.position;
                charDest = character.transform.position;
                // Leaving the arcade tears down the multiplayer lobby before the pan.
                multiPlay.EndMode();
            break;
            // The disable and credits pipes leave returnState unchanged.
            case 4:
                startCam = worldCamPos.position;
                endCam = disableCamPos.position;
                character.transform.position = disablePipePlayerPos.position;
                charDest = character.transform.position;
                fromUpPipe = true;
            break;
            case 5:
                endCam = worldCamPos.position;
                startCam = disableCamPos.position;
                character.transform.position = disablePipeReturnPos.position;
                charDest = character.transform.position;
            break;
            case 6:
                jumpScale = 0;
                startCam = worldCamPos.position;
                endCam = settingsCamPos.position;
                character.transform.position = settingsPipePlayerPos.position;
                charDest = character.transform.position;
                fromUpPipe = true;
                returnState = 3;
                
            break;
            case 7:
                endCam = worldCamPos.position;
                startCam = settingsCamPos.position;
                returnState = 1;
                character.transform.position = settingsPipeReturnPos.position;
                charDest = character.transform.position;
                
            break;
            case 8:
                jumpScale = 0;
                startCam = worldCamPos.position;
                endCam = creditsCamPos.position;
                character.transform.position = creditsPipePlayerPos.position;
                charDest = character.transform.position;
                
            break;
            case 9:
                jumpScale = 0;
                endCam = worldCamPos.position;
                startCam = creditsCamPos.position;
                character.transform.position = creditsPipeReturnPos.position;
                charDest = character.transform.position;
                
            break;
            
            case 10:
                jumpScale = 0;
                startCam = worldCamPos.position;
                endCam = storeArcadeCamPos.position;
                character.transform.position = storeArcadePipePlayerPos.position;
                charDest = character.transform.position;
                // The store arcade scrolls with the player, and returnState 4 makes a reload
                // restore the last camera and player positions.
                scrollState = ScrollState.FreeForm;
                returnState = 4;
            break;
            case 11:
                jumpScale = 0;
                endCam = worldCamPos.position;
                startCam = storeArcadeCamPos.position;
                returnState = 1;
                character.transform.position = storeArcadePipeReturnPos.position;
                charDest = character.transform.position;
                scrollState = ScrollState.None;
            break;
        }
    }

    void Update()
    {
        // Saved every frame for use by returnState 4.
        lastCamPos = cam.position;
        lastCharPos = character.transform.position;

        // The activeSelf check makes the swap happen only once.
        if (arcadeLock.activeSelf && SaveSystem.Instance.GetWorldData(0).worldCompleted != 0)
        {
            arcadeLock.SetActive(false);
            arcadeUnlock.SetActive(true);
        }

        if (doingCamTrans)
        {
            // Advancing by 15 * deltaTime / distance moves the camera at 15 units per second
            // whatever the path length. A 30-unit pan at 60 frames per second adds about 0.0083
            // per frame and takes 2 seconds.
            camTrans = Mathf.Clamp01(camTrans + 15f*Time.deltaTime/(endCam-startCam).magnitude);
            Vector3 newPos = Vector3.Lerp(startCam, endCam, camTrans);
            newPos.z = camOrigin.z;

            lerpTrans += Time.deltaTime*2f;
            if (lerpTrans < 1f)
            {
                cam.transform.position = Vector3.Lerp(cam.transform.position, newPos, lerpTrans);
            }
            else
            {
                cam.transform.position = newPos;
            }

            if (jumpScale == 0)
            {
                character.charSprite.sprite = character.idle;
            }
            // The character starts 4 units above charDest and sinks onto it as camTrans reaches 1;
            // from an up pipe it also starts 1.5 units to the left. At camTrans 0.5 that is 2 up
            // and 0.75 left.
            character.transform.position = charDest + new Vector3(0, (1f-camTrans)*4, 0)*jumpScale;
            if (fromUpPipe)
            {
                character.transform.position += new Vector3(-(1f-camTrans)*1.5f, 0, 0)*jumpScale;
            }

            // FinishPipe and re-enabling the character hand control back; arriving through pipe 1
            // also starts the multiplayer lobby.
            if (camTrans >= 1f)
            {
                character.FinishPipe();
                character.enabled = true;
                doingCamTrans = false;
                lerpTrans += Time.deltaTime;
                if (pipeNo == 1)
                {
                    multiPlay.StartMode();    
                }
            }
        }
        else
        {
            switch (scrollState)
            {
                case ScrollState.None:

                break;
                case ScrollState.FreeForm:
                    // Targets 3 units above the character and moves an 8 * deltaTime fraction of
                    // the way there each frame, eased further by lerpTrans while it is below 1.
                    Vector3 camPos = character.transform.position + new Vector3(0, 3, 0);
                    camPos = Vector3.Lerp(cam.transform.position, camPos, Time.deltaTime * 8);
                    camPos.z = camOrigin.z;
                    lerpTrans += Time.deltaTime*2f;
                    if (lerpTrans < 1f)
                    {
                        cam.transform.position = Vector3.Lerp (cam.transform.position, camPos, lerpTrans);
                    }
                    else
                    {
                        cam.transform.position = camPos;
                    }
                break;
            }
        }
    }
}

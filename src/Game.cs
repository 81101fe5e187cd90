/*
 * Runs one minigame's shared services: a pre-generated table of random floats drawn in a fixed
 * order, sub-game variant selection, and background music driven by Time.timeScale. SetSeed fills
 * the table, and GetRandInt and GetRandFloat read from it; they seed from the clock if SetSeed has
 * not run. SetSubgame toggles objects and picks music clips and sprite swaps for one variant. In
 * split-screen play, Start sends the camera to a left or right render texture, and Update merges
 * this game's music mode with the paired game's so both settle on one track.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.VisualScripting;

public class Game : MonoBehaviour
{
    public enum Layer
    {
        /// <summary>
        /// Explicit values, so these members do not take the default 0 and 1.
        /// </summary>
        Misc = 7,
        Enemy = 9
    }

    public enum MusicMode
    {
        Normal,
        Silent,
        Extra
    }
    //main properties
    public Camera cam;
    public GameObject player;
    public GameObject[] collectables;
    public AudioSource bgm;
    public AudioClip bgmFast;
    public int numLives = 3;
    public bool isBossBattle;
    public int numThisGamePlayed;

    // these should be assigned if this is a mp game (when MPPlayerNo >= 0
    // also, there must exist a main game object that handle this two screen games
    // and is capable of assigning values to each Game objects
    // While the MPScreenNo should be constant to differentiate LHS and RHS, MPPlayerNo is just for booleans on keydown events.

    public int mpScreenNo { get; set; } = -1;
    public int mpPlayerNo { get; set; } = -1;

    public bool GameFinished { get; set; } = false;
    public PauseMenu pauseMenu { get; set; } = null;
    public Game otherGameMP { get; set; } = null;

    public bool CheerPlayed { get; set; } = false;

    public bool useMPCameraFix;
    public AudioClip switchMusicNormal;
    public AudioClip switchMusicFast;
    public AudioClip switchExtraMusicNormal;
    public AudioClip switchExtraMusicFast;
    /// <summary>
    /// Set once Update has swapped in the fast clip, so the swap is not repeated each time music
    /// resumes.
    /// </summary>
    bool playingFast = false;
    /// <summary>
    /// Size of the random table; the cursor below wraps around it, so draws repeat after this many
    /// values.
    /// </summary>
    public int numRandomValues = 219;
    float[] randomValues;
    int randomIdx = 0;
    /// <summary>
    /// musicMode is the requested mode and curMusicMode the one last applied; Update switches
    /// tracks only when they differ.
    /// </summary>
    MusicMode musicMode = MusicMode.Normal;
    MusicMode curMusicMode = MusicMode.Normal;
    

    /// <summary>
    /// A seed of -1 seeds from the clock's tick count cast to int. Either way the table is
    /// refilled, but the cursor is left where it was, so call ResetRandomIndex to replay from the
    /// first value.
    /// </summary>
    public void SetSeed(int seed = -1)
    {
        if (seed == -1)
        {
            Random.InitState((int)System.DateTime.Now.Ticks);
        }
        else
        {
            Random.InitState(seed);
        }

        // pre-generate random values for determinism
        randomValues = new float[numRandomValues];
        for(int i=0;i<randomValues.Length;i++) {
            // Random.Range includes its float maximum, so a bound of 1 could let GetRandInt return
            // maxExc; with this bound, GetRandInt(0,3) peaks at (int)(3*0.9999999)=2.
            randomValues[i] = Random.Range(0.0f, 0.9999999f);
        }

        Debug.Log("SET SEED:" + seed + " " + this.gameObject.name);
    }

    public GameObject[] toEnableForSubGame;
    public AudioClip[] musicEnableForSubGame;
    public AudioClip[] fastMusicEnableForSubGame;
    public int subGameNo { get; set; }
    public int debugSubgame = 0;

    public Utils.SpriteReplacePairList[] spriteReplaceForSubGame;
    Utils.SpriteReplacePairList spriteReplaceList;

    /// <summary>
    /// The index wraps over the longer of the object and sprite arrays. With 3 objects and 2 sprite
    /// lists, idx 4 gives 4%3=1: object 1 is enabled, objects 0 and 2 are disabled, and music and
    /// sprite entry 1 are used where those arrays are long enough. spriteReplaceForSubGame and the
    /// music arrays must be non-null.
    /// </summary>
    public void SetSubgame(int idx) {
        if (toEnableForSubGame == null)
        {
            return;
        }
        // Returning early here avoids a modulo by zero below when both arrays are empty.
        if (toEnableForSubGame.Length == 0 && spriteReplaceForSubGame.Length==0)
        {
            return;
        }
        int n = Mathf.Max(toEnableForSubGame.Length,spriteReplaceForSubGame.Length);
        for (int i=0; i<n; i++)
        {
            if (i==((idx)%(n)))
            {
                subGameNo = (idx) % (n);
                if (i<toEnableForSubGame.Length)
                    toEnableForSubGame[i].SetActive(true);

                if (i<musicEnableForSubGame.Length)
                    bgm.clip = musicEnableForSubGame[i];
                if (i<fastMusicEnableForSubGame.Length)
                    bgmFast = fastMusicEnableForSubGame[i];

                if (i<spriteReplaceForSubGame.Length)
                    spriteReplaceList = spriteReplaceForSubGame[i];

            }
            else
            {
                if (i<toEnableForSubGame.Length)
                    toEnableForSubGame[i].SetActive(false);
            }
        }
    }


    /// <summary>
    /// Rewinds the cursor, so with the same seed the following draws repeat the same sequence.
    /// </summary>
    public void ResetRandomIndex() {
        randomIdx = 0;
    }
    /// <summary>
    /// Without randIdx, this reads the value at the cursor and advances it with wrap. With randIdx,
    /// it reads that slot modulo the table length and leaves the cursor alone. Example: min 2,
    /// maxExc 5, rnd 0.5 gives 2+(int)1.5=3.
    /// </summary>
    public int GetRandInt(int min, int maxExc, int randIdx=-1)
    {
        if (randomValues == null)
        {
            Debug.LogWarning("Random value before Init");
            this.SetSeed(-1);//seed for this
        }
        float rnd = randomValues[randomIdx];
        if (randIdx >= 0)
        {
            rnd = randomValues[randIdx % randomValues.Length];
        }
        else
        {
            randomIdx = (randomIdx+1) %randomValues.Length;
        }
        return min + (int)((maxExc-min)*rnd);
    }

    /// <summary>
    /// Same cursor rules as GetRandInt, scaled linearly: min -1, max 1, rnd 0.25 gives -0.5.
    /// </summary>
    public float GetRandFloat(float min = 0.0f, float max = 1.0f, int randIdx = -1)
    {
        if (randomValues == null)
        {
            Debug.LogWarning("Random value before Init");
            this.SetSeed(-1);//seed for this
        }
        float rnd = randomValues[randomIdx];
        if (randIdx >= 0)
        {
            rnd = randomValues[randIdx % randomValues.Length];
        }
        else
        {
            randomIdx = (randomIdx + 1) % randomValues.Length;
        }
        return min + (max - min) * rnd;
    }

    // Use this for initialization
    void Awake()
    {
        // Outside event 101, the music source is moved to the scene root, so it no longer follows
        // this object's transform or its deactivation.
        if (MainGameSystem.curEvent != 101)
        {
            this.bgm.transform.parent = null;
        }
        // Starts disabled; Update enables it once timeScale rises above 0.5.
        bgm.enabled = false;
        // With no MainGameSystem instance and outside arcade mode, the debugSubgame variant is
        // applied.
        if (MainGameSystem.Instance == null&&!MainGameSystem.isArcadeMode)//debug
        {
            SetSubgame(debugSubgame);//debug only
        }

    }

    // Use this for initialization
    void Start()
    {
        // Only in split-screen play: screen 0 renders to the left texture and any other screen to
        // the right. Unity expects one active AudioListener, so this camera's listener is turned
        // off.
        if (cam != null&&mpScreenNo>=0)
        {
            if (mpScreenNo == 0)
            {
                cam.targetTexture = MainGameSystem.Instance.MPLHSRT;
            }
            else
            {
                cam.targetTexture = MainGameSystem.Instance.MPRHSRT;
            }
            cam.transform.GetComponent<UnityEngine.U2D.PixelPerfectCamera>().enabled = false;
            cam.transform.GetComponent<AudioListener>().enabled = false;
            if (useMPCameraFix)
            {
                cam.transform.AddComponent<MPCameraFix>();
            }
        }
    }

    /// <summary>
    /// used by derived class to determine if the game can proceed after time is over
    /// </summary>
    /// <returns></returns>
    public virtual bool CanProceedToNextGame()
    {
        return true;
    }

    /// <summary>
    /// used by derived class to determine that game will be forced to proceed regardless of CanProceedToNextGame
    /// </summary>
    /// <returns></returns>
    public virtual bool ForcedProceedToNextGame()
    {
        return false;
    }

    /// <summary>
    /// SendMessage calls NextIteration on every component of this GameObject. DontRequireReceiver
    /// avoids an error when none exists. The base version ignores final.
    /// </summary>
    public virtual void SetupNextIteration(int iterationNo, bool final) {
        gameObject.SendMessage("NextIteration",iterationNo,SendMessageOptions.DontRequireReceiver);
    }


    /// <summary>
    /// Pausing rather than stopping lets Update's UnPause resume from the same point.
    /// </summary>
    private void OnDisable()
    {
        if (bgm != null && bgm.isPlaying)
        {
            bgm.Pause();
        }
    }

    private void OnEnable()
    {

    }

    /// <summary>
    /// In Silent mode both arguments are null, so the source is left with no clip. Above a
    /// timeScale of 1.2 the fast clip is chosen instead.
    /// </summary>
    private void SwitchMusic(AudioClip normalMusic, AudioClip fastMusic) {
        Debug.Log("SWITCH");
        this.bgmFast = fastMusic;
        if (Time.timeScale > 1.2f)
        {
            bgm.Stop();
            bgm.clip = bgmFast;
            bgm.Play();
            
        }
        else
        {
            bgm.clip = normalMusic;
            bgm.Play();
        }

    }

    /// <summary>
    /// Only records the request; Update applies it on a later frame.
    /// </summary>
    public void SwitchMusicState(MusicMode mode) {
        musicMode = mode;
    }

    public void StopMusic() {
        bgm.Stop();
    }
    public void StartMusic()
    {
        bgm.Play();
    }

    // Update is called once per frame
    void Update()
    {
        if (bgm != null)
        { 
            // timeScale below 0.5 counts as paused. At exactly 0.5 neither branch runs.
            if (bgm.isPlaying && Time.timeScale < 0.5f)
            {
                bgm.Pause();
            }
            else if (!bgm.isPlaying && Time.timeScale > 0.5f)
            {
                if (!bgm.enabled)
                {
                    bgm.enabled = true;
                }
                // The fast clip is swapped in only while music is not playing, so a speed-up takes
                // effect at the next resume. It restarts from the beginning and happens once.
                if (Time.timeScale > 1.2f && !playingFast && bgmFast != null)
                {
                    bgm.enabled = true;
                    bgm.Stop();
                    bgm.clip = bgmFast;
                    bgm.Play();
                    playingFast = true;
                }
                else
                    bgm.UnPause();
            }
        }
        // Extra outranks Normal, which outranks Silent; for example, Silent here and Normal in the
        // partner gives Normal. The rule is symmetric, so both paired games pick the same mode.
        if (otherGameMP != null)
        {
            MusicMode m = MusicMode.Silent;
            if (musicMode == MusicMode.Extra || otherGameMP.musicMode == MusicMode.Extra)
            {
               m = MusicMode.Extra;
            }
            else if (musicMode == MusicMode.Normal || otherGameMP.musicMode == MusicMode.Normal)
            {
                m = MusicMode.Normal;
            }
            if (curMusicMode != m) {
                switch (m)
                {
                    case MusicMode.Silent:
                        SwitchMusic(null, null);
                        break;
                    case MusicMode.Normal:
                        SwitchMusic(switchMusicNormal, switchMusicFast);
                        break;
                    case MusicMode.Extra:
                        SwitchMusic(switchExtraMusicNormal, switchExtraMusicFast);
                        break;
                }
                curMusicMode = m;
            }
        }
        else if (mpPlayerNo == -1)
        {
            if (curMusicMode != musicMode)
            {
                switch (musicMode)
                {
                    case MusicMode.Silent:
                        SwitchMusic(null, null);
                        break;
                    case MusicMode.Normal:
                        SwitchMusic(switchMusicNormal, switchMusicFast);
                        break;
                    case MusicMode.Extra:
                        SwitchMusic(switchExtraMusicNormal, switchExtraMusicFast);
                        break;
                }
                curMusicMode = musicMode;
            }
        }
    }
}

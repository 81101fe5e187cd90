/*
 * Runs a boss fight as a rotating sequence of minigame prefabs, alternating a one-second static
 * interlude with a timed play phase, both driven by Update on unscaled time. At startup each
 * listed prefab is instantiated once, then a run order is built with one shuffled pass per game,
 * and its entries share those GameObjects while carrying their own pass index and speed. Player
 * and enemy HP are static so other code can read them, as BossManager does with enemyHP; Update
 * draws hearts and the boss bar from them and leaves the scene when either runs out. On the
 * final-boss path, stopSwitch freezes the rotation and shows a text box, and a later button press
 * rebuilds everything from the second game list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BossGameSystem : InputListener
{
    /// <summary>
    /// Sequence of entries played in order; idx points at the next entry to spawn and curIdx at the
    /// one on screen.
    /// </summary>
    private List<GameInstance> gameRunOrder;
    private List<GameInstance> gameSecondRunOrder;
    private Game currentGame;

    private List<GameInstance> gameInstances;

    public string[] gameList;
    public string[] secondGameList;

    public static bool fromBossSystem;

    public static int playerHP;
    public static int enemyHP;

    public static bool invisMusic;

    private int idx;
    private int curIdx;

    private State state;
    private float timer;

    public static BossGameSystem Instance;

    /// <summary>
    /// True once enemy HP drops below 40% of the total, so with a total of 10 an HP of 3 panics and
    /// 4 does not; a zero total counts as panic and avoids dividing by zero.
    /// </summary>
    public bool IsBossPanic { get {
        if(totalEnemyHP == 0) return true;
        return ((float)enemyHP / totalEnemyHP) < 0.4f;
    } }

    public bool IsBossMidPanic { get {
        // this is 7 when max hp is 10
        if(totalEnemyHP == 0) return true;
        // The comparison is strict, so an HP of exactly 7 out of 10 is not yet mid-panic.
        return ((float)enemyHP/ totalEnemyHP) < 0.7f;
    } }

    /// <summary>
    /// Seconds left in the current play phase, copied each Play frame before the timer is
    /// decremented.
    /// </summary>
    public static float roundTimeRemain;

    public GameObject staticScreen;
    public GameObject mainCamera;

    public AudioSource staticAudio;

    public AudioSource music;
    public AudioSource musicInvis;

    public Image[] heartImages;
    public Sprite[] heartSprites;

    public Transform bossProgress;

    public GameObject flashProgress;
    public GameObject flashProgress2;

    public int totalPlayerHP;
    public int totalEnemyHP;

    /// <summary>
    /// Multiplies playerHP before drawing hearts, where each heart covers 100 display units.
    /// </summary>
    public int playerHPDivideDisplay = 1;

    private int[] scoreTargets;

    public PauseMenu pauseMenu;
    public GameObject canvas;

    public AudioClip musicBoss1Loop;
    
    public AudioClip musicBoss2Start;
    public AudioClip musicBoss2Loop;

    public static bool isFinalForm;

    public int timeBetweenMin = 8;
    public int timeBetweenMax = 10;

    public bool hidingObjects;
    public GameObject hideObject;
    public Vector3 hideObjDir;
    public Vector3 hideObjOfs;
    public float hideObjVal;

    /// <summary>
    /// While set, Update only keeps the enemy text box on the camera, pause presses are ignored and
    /// a button press can start the second stage.
    /// </summary>
    private bool stopSwitch;

    public TextBox enemyTextBox;

    private void Start()
    {
        System.GC.Collect(); // horrible for performance, but should help memory usage
        music.Play();
        if(isFinalForm){
            // Re-entering the scene in final form starts directly from the second list.
            gameList = secondGameList;
        }
        Instance = this;
        playerHP = totalPlayerHP;
        enemyHP = totalEnemyHP;
        fromBossSystem = true;
        pauseMenu.Init();
        MainGameSystem.isArcadeMode = false;
        invisMusic = false;

        // Seeds Unity's random generator from the current millisecond, giving one of 1000 seeds.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);

        // Games must exist before SpawnNextGame indexes into gameRunOrder.
        InstantiateGames();
        SpawnNextGame();

        // Registers for pause and button callbacks; OnDestroy removes the registration.
        InputManager.Instance.listeners.Add(this);
    }

    /// <summary>
    /// Silences music, freezes switching and shows the localized line; ButtonPressed later calls
    /// SwitchToSecondFinalBoss once the text has finished.
    /// </summary>
    public void FinalBossFinishStage1(){
        music.volume = 0f;
        stopSwitch = true;
        enemyTextBox.gameObject.SetActive(true);
        enemyTextBox.text = InputManager.Instance.GetLoc("FBossBat1");
        enemyTextBox.SetText();
    }
    /// <summary>
    /// Same freeze without the text, but only while a game is playing; during a static interlude
    /// nothing changes.
    /// </summary>
    public void FinalBossFinishStage1Pre(){
        if(state == State.Play){
            music.volume = 0f;
            stopSwitch = true;
        }
    }

    void SwitchToSecondFinalBoss(){
        enemyTextBox.gameObject.SetActive(false);
        // Every run-order entry points at these shared objects, so they are destroyed before
        // InstantiateGames builds new ones from the second list.
        foreach(GameInstance inst in gameInstances)
        {
            GameObject.Destroy(inst.instancedObj);
        }
        gameList = secondGameList;

        InstantiateGames();
        isFinalForm = true;
        stopSwitch = false;
        // Restarts the rotation at the head of the new order; HP is then reset to full for the
        // second stage.
        idx = 0;
        SpawnNextGame();

        playerHP = totalPlayerHP;
        enemyHP = totalEnemyHP;
        

        // Plays the second-stage intro clip; when no musicInvis is set, Update swaps to
        // musicBoss2Loop once it stops.
        music.Stop();
        music.clip = musicBoss2Start;
        music.volume = 1f;
        music.Play();
    }

    private void InstantiateGames()
    {
        gameInstances = new List<GameInstance>();

        // Prefabs are instantiated in a jumbled order of the list indices.
        int[] orderList = new int[gameList.Length];
        for(int i = 0; i < gameList.Length; i++){
            orderList[i] = i;
        }
        Utils.Jumble(orderList);
        for (int i = 0; i < gameList.Length; i++)
        {
            GameInstance inst = InstantiateGame(gameList[orderList[i]]);
            gameInstances.Add(inst);
        }
        Debug.Log("Setup games: " + gameInstances.Count);

        gameRunOrder = new List<GameInstance>();

        // Each pass reshuffles the instance indices with a Fisher–Yates loop; gameList.Length
        // passes give N×N entries, with runIdx equal to the pass number.
        int[] list = new int[gameInstances.Count];
        int prevLast = -1;

        float gameSpeed = 1f;
        for (int i = 0; i < gameList.Length; i++)
        {
            for (int j = 0; j < list.Length; j++)
            {
                list[j] = j;
            }
            // With a single game there is nothing to shuffle and prevLast stays -1.
            if (list.Length > 1)
            {
                // Reshuffles until this pass does not start with the game that ended the previous
                // pass, e.g. with three games, if pass 0 ends on index 2, pass 1 cannot start on
                // index 2.
                do
                {
                    for (int j = 0; j < list.Length; j++)
                    {
                        int tmp = list[j];
                        int rand = UnityEngine.Random.Range(j, list.Length);
                        list[j] = list[rand];
                        list[rand] = tmp;
                    }
                }
                while (prevLast == list[0]);

                prevLast = list[list.Length - 1];
            }
            for (int j = 0; j < gameInstances.Count; j++)
            {
                InsertGame(gameInstances[list[j]], i, gameSpeed);
            }
        }
        Debug.Log("Instantiated games: " + gameRunOrder.Count);

        Debug.Log("FIRST: " + gameRunOrder[0].gameName);
        Debug.Log("LASTG: " + gameRunOrder[gameRunOrder.Count - 1].gameName);

        foreach(GameInstance inst in gameRunOrder)
        {
            Debug.Log(inst.gameName);
        }
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
        Instance = null;
    }

    /// <summary>
    /// Builds a new entry that shares the GameObject but has its own runIdx and gameSpeed; orderIdx
    /// -1 appends, any other value inserts at that position.
    /// </summary>
    private void InsertGame(GameInstance inst, int runIdx, float gameSpeed, int orderIdx = -1)
    {
        var newInst = new GameInstance();
        newInst.gameName = inst.gameName;
        newInst.instancedObj = inst.instancedObj;
        newInst.runIdx = runIdx;
        newInst.gameSpeed = gameSpeed;

        if (orderIdx == -1)
        {
            gameRunOrder.Add(newInst);
        }
        else
        {
            gameRunOrder.Insert(orderIdx, newInst);
        }
    }
    private GameObject LoadPrefab(string gameName)
    {
        // Prefabs come from a Resources folder under the path "Bosspacks/<name>".
        return Resources.Load<GameObject>("Bosspacks/" + gameName);
    }

    /// <summary>
    /// Returns null when the prefab is missing; otherwise the clone is flattened to z 0, renamed to
    /// the prefab's name, deactivated, and sent "Presetup", with no error if nothing receives it.
    /// </summary>
    private GameInstance InstantiateGame(string gameName)
    {
        var prefab = LoadPrefab(gameName);
        if (prefab == null)
        {
            Debug.LogError("ERROR: Unable to find game: " + gameName);
            return null;
        }

        Debug.Log("Load: " + gameName);
        var obj = GameObject.Instantiate(prefab);
        var pos = obj.transform.position;
        pos.z = 0;
        obj.transform.position = pos;
        obj.name = prefab.name;
        var inst = new GameInstance();
        inst.gameName = gameName;
        inst.instancedObj = obj;
        obj.SetActive(false);
        obj.SendMessage("Presetup", SendMessageOptions.DontRequireReceiver);
        return inst;
    }
    /// <summary>
    /// Starts a static interlude and picks the next entry, freezing game time until Update switches
    /// to Play.
    /// </summary>
    private void SpawnNextGame()
    {
        System.GC.Collect(); // horrible for performance, but should help memory usage
        Debug.Log("SPAWN NEXT GAME " + idx);
        invisMusic = false;

        state = State.Static;
        staticAudio.Play();

        // The interlude lasts one second of unscaled time; this replaces the 2 that Update sets
        // just before calling here.
        timer = 1;
        // On wrap-around, entry 0 is skipped when it is the same game as the last entry, so no
        // game plays twice in a row, e.g. with 9 entries idx returns to 1 instead of 0.
        if (idx >= gameRunOrder.Count)
        {
            idx = 0;
            if (gameRunOrder[gameRunOrder.Count - 1].gameName == gameRunOrder[0].gameName)
            {
                idx++; // skip first
            }
        }

        // Scaled time stops so the games' logic is frozen during the static screen; Update keeps
        // counting on unscaled time.
        Time.timeScale = 0;

        state = State.Static;

        curIdx = idx;
        idx++;

        currentGame = gameRunOrder[curIdx].instancedObj.GetComponent<Game>();
        if(currentGame != null) {
            // Passes the entry's pass number; the false argument is given as is.
            currentGame.SetupNextIteration(gameRunOrder[curIdx].runIdx, false);
        }

        Debug.Log("Playing: " + curIdx + " " + currentGame.name);
    }
    private void Update()
    {
        if(stopSwitch){
            if(enemyTextBox != null && 
            enemyTextBox.gameObject.activeSelf &&
            Camera.main != null){   
                var camPos = Camera.main.transform.position;
                camPos.z = 0;
                enemyTextBox.transform.position = camPos;
            }
            return;
        }

        // An open pause menu freezes the state machine, the HUD and the music logic.
        if(pauseMenu.gameObject.activeSelf){
            return;
        }
        // Unscaled delta is clamped to 0.1 s so a frame hitch cannot skip most of the interlude or
        // play time.
        float delta = Mathf.Min(0.1f, Time.unscaledDeltaTime);
        switch (state)
        {
            case State.Static:
                {
                    timer -= delta;

                    // While static, the game stays hidden and the static screen and main camera
                    // are shown; the frame the timer goes negative, these swap.
                    bool isPlay = timer < 0;

                    if (timer < 0)
                    {
                        state = State.Play;
                        // The int overload excludes the maximum, so with the defaults a round
                        // lasts 8 or 9 seconds.
                        timer = UnityEngine.Random.Range(timeBetweenMin, timeBetweenMax);
                        Time.timeScale = gameRunOrder[curIdx].gameSpeed;
                        staticAudio.Stop();
                    }

                    gameRunOrder[curIdx].instancedObj.SetActive(isPlay);

                    staticScreen.SetActive(!isPlay);
                    mainCamera.SetActive(!isPlay);
                }
                break;
            case State.Play:
                roundTimeRemain = timer;
                timer -= delta;
                // In the last 2 seconds, if the game allows moving on, the progress markers blink
                // every third of a second: timer 1.2 gives 3, which is on, and 1.5 gives 4, which
                // is off.
                if (timer < 2 && currentGame != null && currentGame.CanProceedToNextGame())
                {
                    flashProgress.SetActive((int)(timer * 3) % 2 == 1);
                    flashProgress2.SetActive((int)(timer * 3) % 2 == 1);
                }
                // Moves on when time is up and the game agrees (or there is no Game component), or
                // at once when the game forces it.
                if ((timer < 0 && (currentGame == null || currentGame.CanProceedToNextGame()))
                    ||
                    (currentGame != null && currentGame.ForcedProceedToNextGame()))
                {
                    state = State.Static;
                    timer = 2;
                    gameRunOrder[curIdx].instancedObj.SetActive(false);
                    Time.timeScale = 0;

                    SpawnNextGame();

                    staticScreen.SetActive(true);

                    flashProgress.SetActive(false);
                    flashProgress2.SetActive(false);
                }
                break;
        }

        // Heart i covers display HP from i×100 to i×100+100; e.g. 250 shows hearts 0 and 1 full
        // (sprite 3), heart 2 at sprite 1, and heart 3 hidden.
        var displayHP = playerHP * playerHPDivideDisplay;
        for (int i = 0; i < heartImages.Length; i++)
        {
            int heartMin = i * 100;
            // Color is reset to opaque each frame so a heart hidden earlier reappears if HP rises.
            heartImages[i].color = new Color(1, 1, 1, 1);
            if (displayHP <= (heartMin))
            {
                heartImages[i].color = new Color(0, 0, 0, 0);
            }
            else if (displayHP <= (heartMin + 25))
            {
                heartImages[i].sprite = heartSprites[0];
            }
            else if (displayHP <= (heartMin + 50))
            {
                heartImages[i].sprite = heartSprites[1];

            }
            else if (displayHP < (heartMin + 100))
            {
                heartImages[i].sprite = heartSprites[2];
            }
            else
            {
                heartImages[i].sprite = heartSprites[3];
            }
        }

        // Boss bar width is the fraction of enemy HP left.
        var enemyHPLeft = (float)enemyHP / totalEnemyHP;
        bossProgress.localScale = new Vector3(enemyHPLeft, 1f, 1f);

        if(enemyHP <= 0 || playerHP <= 0)
        {
            // An assigned text box marks the final-boss scene, where only a final-form win leaves,
            // to "FinalBossFinal"; elsewhere either outcome returns to the scene BossManager
            // recorded.
            if(enemyTextBox != null)
            {
                if(isFinalForm && enemyHP <= 0)
                {
                    SceneManager.LoadScene("FinalBossFinal");
                    stopSwitch = true;
                }
            }
            else
            {
                SceneManager.LoadScene(MainGameSystem.returnGameScene);
            }
        }
        // With an alternate track, invisMusic swaps between the two sources and is cleared on
        // every spawn; without one, a stopped clip is replaced by the loop clip for the current
        // form and replayed.
        if(musicInvis != null){
            if(invisMusic && !musicInvis.isPlaying){
                musicInvis.Play();
                music.Pause();
            }else if(!invisMusic && !music.isPlaying){
                music.Play();
                musicInvis.Stop(); 
            }
        }else{
            if(!music.isPlaying){
                if(musicBoss1Loop != null && !isFinalForm){
                    music.clip = musicBoss1Loop;
                }
                if(musicBoss2Loop != null && isFinalForm){
                    music.clip = musicBoss2Loop;
                }
                music.Play();
            }
        }
    }

    /// <summary>
    /// During panic, hideObject sweeps across the current game's camera: hideObjVal rises from -1
    /// to 1, moving it 20 units along a random direction plus an offset of up to ±2, and a new
    /// direction is picked after each pass.
    /// </summary>
    private void LateUpdate()
    {
        if(currentGame != null && hidingObjects){
            if(IsBossPanic){
                if(!hideObject.activeSelf){
                    float angle = UnityEngine.Random.Range(0, Mathf.PI*2);
                    hideObjDir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)).normalized;
                    hideObjOfs = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f), 0);
                    hideObjVal = -1;
                    hideObject.SetActive(true);
                }
                hideObjVal += Time.deltaTime;
                var camPos = currentGame.cam.transform.position;
                camPos.z = 0;
                Vector3 objPos = hideObjDir * hideObjVal * 10 + hideObjOfs;
                // Casting to int truncates toward zero, snapping the position to a 0.3333-unit
                // grid.
                objPos.x = (int)(objPos.x / 0.3333f) * 0.3333f; 
                objPos.y = (int)(objPos.y / 0.3333f) * 0.3333f;
                hideObject.transform.position = camPos + objPos;
                if(hideObjVal > 1){
                    float angle = UnityEngine.Random.Range(0, Mathf.PI*2);
                    hideObjDir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)).normalized;
                    hideObjOfs = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f), 0);
                    hideObjVal = -1;
                }
            }
        }
    }

    /// <summary>
    /// Pausing works only in the play phase; the pause menu gets this object and the game's camera,
    /// and the canvas stays hidden until Unpause.
    /// </summary>
    public override void PauseButtonPressed()
    {
        if(stopSwitch){
            return;
        }
        base.PauseButtonPressed();
        if (state == State.Play && !pauseMenu.gameObject.activeSelf)
        {
            pauseMenu.Pause(gameObject, currentGame.cam.gameObject);
            music.Pause();
            canvas.SetActive(false);
        }
    }

    /// <summary>
    /// Buttons matter here only on the final-boss path, and the second stage starts only after the
    /// text box has finished.
    /// </summary>
    public override void ButtonPressed(){
        base.ButtonPressed();
        if(stopSwitch){
            if(enemyTextBox != null && 
            enemyTextBox.gameObject.activeSelf &&
            enemyTextBox.IsTextDone()){
                SwitchToSecondFinalBoss();
            }
            return;
        }
    }

    public void Unpause(){
        music.UnPause();
        canvas.SetActive(true);
    }

    /// <summary>
    /// One run-order entry; several entries share the same instancedObj.
    /// </summary>
    public class GameInstance
    {
        public string gameName;
        public float gameSpeed;
        public int runIdx;
        public GameObject instancedObj;
    }

    public enum State
    {
        Static, Play
    }
}

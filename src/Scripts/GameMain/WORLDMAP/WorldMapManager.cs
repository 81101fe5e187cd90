/*
 * Shows the one world map picked by the static worldNo and can swap it for a standalone game
 * prefab loaded from Resources. SwitchToStandaloneGame hides the map, its camera and the music,
 * then spawns the game and links it to the pause menu. Update polls that game every frame. Once
 * GameFinished is set, it destroys the game and restores the map, camera, music and pause menu
 * links. The static fields keep their values across scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldMapManager : MonoBehaviour
{
    [System.Serializable]
    public class WorldData
    {
        public WorldMap map;
    }

    public static int worldNo = -1;
    public static int levelNo = 0;
    public static bool returningFromGame;
    public static Vector3 mapPlayerPosition;

    public Sprite[] medals;

    public PauseMenu pauseMenu;

    public Transform cam;

    public WorldData[] worldData;
    public AudioSource music;

    public HUDManager hudManager;

    public int worldTestNo;

    private WorldData currentWorld;

    private bool inStandalone;
    private Game standalone;

    private void Awake()
    {
        // A value of -1 means no world was chosen before this scene loaded, so the inspector's
        // worldTestNo is used instead.
        if (worldNo == -1)
        {
            worldNo = worldTestNo;
        }

        MainGameSystem.returnGameScene = "MainMenu";

        for (int i = 0; i < worldData.Length; i++)
        {
            // Only the selected world's map stays active. If worldNo matches no entry,
            // currentWorld stays null.
            worldData[i].map.gameObject.SetActive(i == worldNo);

            if (i == worldNo)
            {
                currentWorld = worldData[i];
            }
        }
    }

    private void Update()
    {
        if (standalone != null)
        {
            pauseMenu.cam = standalone.cam.transform;
            if (standalone.GameFinished)
            {
                cam.gameObject.SetActive(true);
                // After it is destroyed, standalone compares equal to null under Unity's object
                // null check from the next frame on, so this restore block runs only once.
                Destroy(standalone.gameObject);
                currentWorld.map.gameObject.SetActive(true);
                currentWorld.map.FinishStandaloneLevel();

                music.gameObject.SetActive(true);
                music.Play();

                pauseMenu.standaloneGame = null;
                pauseMenu.cam = cam;
            }
        }
    }

    public void SwitchToStandaloneGame(string resourceName)
    {
        cam.gameObject.SetActive(false);
        music.Stop();
        music.gameObject.SetActive(false);

        inStandalone = true;

        GameObject toLoad = Resources.Load<GameObject>("Gamepacks/Standalone/" + resourceName);
        currentWorld.map.gameObject.SetActive(false);

        GameObject standaloneGO = GameObject.Instantiate(toLoad);
        standalone = standaloneGO.GetComponent<Game>();
        standalone.GameFinished = false;
        standalone.pauseMenu = pauseMenu;
        pauseMenu.standaloneGame = standalone;
    }

    public void IncrementCoinsShow(int numCoins, Transform source)
    {
        hudManager.IncrementCoins(numCoins, source);
    }
}

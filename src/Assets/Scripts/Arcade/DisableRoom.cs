/*
 * Builds a game-selection room on the tilemap the first time the player enters it, then lets the
 * player use it and saves on leaving. EnterPipe clears the marker tiles and lays one icon tile per
 * racing game and then per other game along a row, with a DisableToggle object at each icon. It
 * then erases a chosen sprite inside the rectangle between the two markers. While the room is in
 * use, Update makes the camera follow the player and collects the star icon. ExitPipe saves only
 * if SetDirty was called and hides the counter again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class DisableRoom : MonoBehaviour
{
    public Tilemap mainTilemap;
    public Sprite cloudMarkers;
    public Sprite toErase;
    public PlatformerCharacter character;
    public Camera cam;
    public GameProgression progression;
    public GameObject disableToggle;
    public GameObject starIcon;
    bool inProgress = false;
    public DisableIconsLeft disablesLeft;
    public AudioClip gotStar;

    List<GameObject> spawns;

    bool dirty = false;

    void Start()
    {
    }

    private void SpawnDisable(PlatformerCharacter c)
    {
        disablesLeft.gameObject.SetActive(true); 
    }

    void Update()
    {
        if (inProgress && !character.IsInPipe())
        {
            var pos = cam.transform.position;
            // The camera x moves toward the player at up to 20 units per second, and stays put
            // while the player is in a pipe.
            pos.x = Mathf.MoveTowards(pos.x, character.transform.position.x, Time.deltaTime * 20f);
            cam.transform.position = pos;
        }

        if (starIcon.activeSelf)
        {
            // The star is collected within 1 world unit of the player; deactivating it stops the
            // check from firing again.
            if ((character.transform.position - starIcon.transform.position).magnitude < 1f)
            {
                disablesLeft.GotStar();
                starIcon.SetActive(false);
                InputManager.PlaySFX(gotStar, true);
            }
        }
    }

    public void SetDirty()
    {
        dirty = true;
    }

    public void ResetStar()
    {
        var gameData = SaveSystem.Instance.GetSaveData();
        // The star shows only when no game is marked always-included and GetNoStarIcons is above
        // zero.
        starIcon.SetActive(gameData.alwaysIncluded.Count == 0 && InputManager.Instance.GetNoStarIcons() > 0);
    }

    public void EnterPipe()
    {
        // spawns stays non-null after the first build, so the layout and toggles are made only
        // once and later entries just resume.
        if (spawns == null)
        {
            dirty = false;
            var gameData = SaveSystem.Instance.GetSaveData();
            if (gameData.alwaysIncluded == null)
                gameData.alwaysIncluded = new List<string>();
            starIcon.SetActive(gameData.alwaysIncluded.Count == 0 && InputManager.Instance.GetNoStarIcons() > 0);
            if (gameData.blackListed == null)
                gameData.blackListed = new List<string>();

            disablesLeft.Restart();
            spawns = new List<GameObject>();
            // At least two markers are needed: the first gives the start column and the top row,
            // and the second gives the bottom row.
            var cloudHandPoints = Utils.FindSprites(mainTilemap, cloudMarkers);
            foreach (var sloc in cloudHandPoints)
                mainTilemap.SetTile(new Vector3Int(sloc.x, sloc.y, 0), null);

            var gameNames = progression.GetRacingList();
            int x = cloudHandPoints[0].x;
            int xSt = x;
            // Icons sit 5 rows above the bottom marker.
            int y = cloudHandPoints[1].y + 5;
            for (int i = 0; i < gameNames.Count; ++i)
            {
                AddTile(x, y, gameNames[i]);
                x += 2;
            }
            // With three racing games starting at x=10, icons land at 10, 12 and 14; x is then 16
            // and this step makes it 18, leaving a wider gap before the next group.
            x += 2;
            gameNames = progression.GetGameList();
            for (int i = 0; i < gameNames.Count; ++i)
            {
                AddTile(x, y, gameNames[i]);
                x += 2;
            }
            // The extra column makes the erase pass reach one cell past the last icon's right
            // neighbour, e.g. icons ending at 22 give x=25 and columns up to 24.
            x += 1;
            int yBot = cloudHandPoints[1].y;
            int yTop = cloudHandPoints[0].y;
            for (int j = xSt; j < x; ++j)
            {
                for (int k = yBot; k <= yTop; ++k)
                {
                    var t = mainTilemap.GetTile<Tile>(new Vector3Int(j, k, 0));
                    if (t != null)
                    {
                        if (t.sprite == toErase)
                        {
                            mainTilemap.SetTile(new Vector3Int(j, k, 0), null);
                        }
                    }
                }
            }
        }
        inProgress = true;

        SpawnDisable(character);
    }

    private void AddTile(int x, int y, string gameName)
    {
        Tile toSpawnTile = new Tile();
        toSpawnTile.sprite = progression.GetIcon(gameName);
        mainTilemap.SetTile(new Vector3Int(x, y, 0), toSpawnTile);
        var d = GameObject.Instantiate<GameObject>(disableToggle);
        d.SetActive(true);
        // The toggle is placed a third of a unit right of and below the cell's corner.
        d.transform.position = mainTilemap.CellToWorld(new Vector3Int(x, y, 0)) + new Vector3(0.333f,-0.333f,0f);
        d.GetComponent<DisableToggle>().gameName = gameName;
        spawns.Add(d);
    }

    public void ExitPipe()
    {
        inProgress = false;
        // Saving happens only when a toggle reported a change through SetDirty.
        if (dirty)
        {
            SaveSystem.Instance.SaveGame();
        }
        disablesLeft.Restart();
        disablesLeft.gameObject.SetActive(false);
        ResetStar();
    }
}

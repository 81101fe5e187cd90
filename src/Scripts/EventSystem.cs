/*
 * Runs on-screen effects for the event number stored in MainGameSystem.curEvent: rising viruses
 * (4), falling gems (1), leftward speed lines with doubled time scale (2), and one or two objects
 * that sweep across the view (3). Spawned objects are kept in two parallel lists. One holds the
 * objects and the other holds each object's offset from the camera. Every frame LateUpdate moves
 * the offsets and then places each object at the camera's x/y plus its offset. StartEvent switches
 * the signs on, and CancelEvent removes spawned objects, hides the sweeping objects and restores
 * curEvent and the time scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventSystem : MonoBehaviour
{
    /// <summary>
    /// Parallel to screenObjectPos: index i in both lists refers to the same spawned object, so
    /// entries are added, replaced and cleared together.
    /// </summary>
    List<GameObject> screenObjects = new List<GameObject>();
    /// <summary>
    /// Offsets from the camera position, not world positions; UpdateObjects and UpdateVirusObjects
    /// turn them into world positions each frame.
    /// </summary>
    List<Vector3> screenObjectPos = new List<Vector3>();

    public GameObject playSign;
    public GameObject cancelSign;
    public GameObject score2xsign;

    public GameObject hideObject;
    public GameObject hideObject2;
    public GameObject virusObject;
    public GameObject speedLineObject;
    public GameObject[] gems;
    public GameObject collectionBase;

    public Vector3 hideObjDir { get; set; }
    public Vector3 hideObjOfs { get; set; }
    public float hideObjVal { get; set; }
    public Vector3 hideObjDir2 { get; set; }
    public Vector3 hideObjOfs2 { get; set; }
    public float hideObjVal2 { get; set; }
    Vector3 prevCam;

    /// <summary>
    /// Accumulates in LateUpdate and is not reset anywhere in this class, so the 45-second checks
    /// measure time since the component started updating.
    /// </summary>
    float timer;
    /// <summary>
    /// Set after 45 seconds when a third gem prefab exists; in event 1 it limits the red gem to one
    /// spawn, in event 3 it turns on the second sweeping object.
    /// </summary>
    bool spawnedRed;
    bool changeToGreen;

    /// <summary>
    /// Only updates the signs; spawning is driven by curEvent in LateUpdate.
    /// </summary>
    public void StartEvent()
    {
        if (playSign != null)
        {
            // Events 2, 3 and 4 show the 2x score sign instead of the play sign; any other value,
            // including 1, shows the play sign, and the cancel sign is shown either way.
            bool is2x = (MainGameSystem.curEvent == 2 || MainGameSystem.curEvent == 3 || MainGameSystem.curEvent == 4);
            playSign.SetActive(!is2x);
            score2xsign.SetActive(is2x);
            cancelSign.SetActive(true);
        }
    }

    public void CancelEvent()
    {
        hideObject.SetActive(false);
        if (hideObject2 != null)
            hideObject2.SetActive(false);
        MainGameSystem.curEvent = 0;
        if (playSign != null)
        {
            playSign.SetActive(false);
            score2xsign.SetActive(false);
            cancelSign.SetActive(false);
        }
        // Destroys each spawned object and replaces both lists, so the next event's spawn loops
        // refill from zero.
        foreach (GameObject go in screenObjects) GameObject.Destroy(go);
        screenObjects = new List<GameObject>();
        screenObjectPos = new List<Vector3>();
        // Undoes the doubled time scale that event 2 sets each frame.
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Wraps each offset back into the 18 by 12 box around the camera, e.g. x = -9.5 becomes 8.5,
    /// then positions the object. Only one wrap per axis happens per call.
    /// </summary>
    void UpdateObjects()
    {
        float halfWidth = 9;
        float halfHeight = 6;
        for (int i = 0; i < screenObjects.Count; i++)
        {
            if (screenObjectPos[i].x < -halfWidth)
                screenObjectPos[i] += new Vector3(halfWidth * 2, 0, 0);
            if (screenObjectPos[i].x > halfWidth)
                screenObjectPos[i] -= new Vector3(halfWidth * 2, 0, 0);
            if (screenObjectPos[i].y < -halfHeight)
                screenObjectPos[i] += new Vector3(0, halfHeight * 2, 0);
            if (screenObjectPos[i].y > halfHeight)
                screenObjectPos[i] -= new Vector3(0, halfHeight * 2, 0);

            Vector3 viruspos = Camera.main.transform.position;
            viruspos.z = 0.0f;
            viruspos += screenObjectPos[i];
            screenObjects[i].transform.position = viruspos;
        }
    }

    /// <summary>
    /// Variant for event 4 viruses, which move upward: an offset above the top edge goes to the
    /// bottom with a new random x within ±7.2, and only at that moment can a virus switch to its
    /// green child.
    /// </summary>
    void UpdateVirusObjects()
    {
        float halfWidth = 9;
        float halfHeight = 6;
        for (int i = 0; i < screenObjects.Count; i++)
        {
            if (screenObjectPos[i].y > halfHeight)
            {
                screenObjectPos[i] -= new Vector3(0, halfHeight * 2, 0);
                Vector3 tempPos = screenObjectPos[i];
                tempPos.x = UnityEngine.Random.Range(-halfWidth, halfWidth) * 0.8f;
                screenObjectPos[i] = tempPos;

                if (changeToGreen)
                {
                    if(screenObjects[i].transform.childCount > 0)
                    {
                        // Viruses with a child show the child and hide their own sprite; viruses
                        // without one keep the sprite, which the check below re-enables if it was
                        // off.
                        screenObjects[i].transform.GetChild(0).gameObject.SetActive(true);
                        screenObjects[i].GetComponent<SpriteRenderer>().enabled = false;
                    }
                }
            }

            if (changeToGreen && !screenObjects[i].GetComponent<SpriteRenderer>().enabled &&
                screenObjects[i].transform.childCount == 0)
            {
                screenObjects[i].GetComponent<SpriteRenderer>().enabled = true;
            }

            Vector3 viruspos = Camera.main.transform.position;
            viruspos.z = 0.0f;
            viruspos += screenObjectPos[i];
            screenObjects[i].transform.position = viruspos;
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update in the frame, so positions computed from Camera.main here
    /// see camera moves made during Update.
    /// </summary>
    private void LateUpdate()
    {
        // While the static screen is up, the spawned objects are hidden but still updated.
        bool pseudo = MainGameSystem.Instance != null && MainGameSystem.Instance.staticScreen.activeSelf;
        collectionBase.SetActive(!pseudo);
        timer += Time.deltaTime;

        float halfWidth = 9;
        float halfHeight = 6;

        // Each branch below checks a different curEvent value and none changes it, so at most one
        // branch runs per frame.
        if (MainGameSystem.curEvent == 4)
        {
            //Instantiate viruses
            while (screenObjects.Count < 15)
            {
                Vector3 tempPos = new Vector3(UnityEngine.Random.Range(-halfWidth, halfWidth), UnityEngine.Random.Range(-halfHeight, halfHeight), 0.0f);
                screenObjectPos.Add(tempPos);
                GameObject antibody = Utils.Spawn(this.virusObject, collectionBase.transform, tempPos);
                screenObjects.Add(antibody);
            }

            for (int i = 0; i < screenObjectPos.Count; i++)
            {
                // Each virus rises 1.5 units per second and drifts sideways at a fixed rate set by
                // its index, e.g. index 4 drifts 0.5 × sin(1.47), about 0.5 units per second.
                screenObjectPos[i] += new Vector3(Mathf.Sin(i * 0.3674f) * 0.5f * Time.deltaTime, 1.5f * Time.deltaTime, 0.0f);
            }

            UpdateVirusObjects();

            // The flag stays set once reached.
            if (timer > 45.0f && gems.Length > 2)
                changeToGreen = true;

        }
        if (MainGameSystem.curEvent == 1)
        {
            halfWidth *= 0.8f;

            while (screenObjects.Count < 15)
            {
                Vector3 tempPos = new Vector3(UnityEngine.Random.Range(-halfWidth, halfWidth), UnityEngine.Random.Range(-halfHeight, halfHeight), 0.0f);
                screenObjectPos.Add(tempPos);
                // Integer Range(0, 2) excludes 2, so regular gems are gems[0] or gems[1]; gems[2]
                // is used only for the red gem.
                GameObject gem = Utils.Spawn(gems[UnityEngine.Random.Range(0, 2)], collectionBase.transform, tempPos);
                if (MainGameSystem.Instance != null)
                    gem.GetComponent<SpriteRenderer>().sortingOrder = 100;
                screenObjects.Add(gem);
            }

            // If the camera moved less than 0.5 units since last frame, offsets shift by the
            // opposite of that move so gems hold their world position; bigger jumps are not
            // compensated and the gems move with the camera.
            if ((prevCam - Camera.main.transform.position).magnitude < 0.5f)
            {
                for (int i = 0; i < screenObjectPos.Count; i++)
                {
                    screenObjectPos[i] += (prevCam - Camera.main.transform.position);
                }
            }

            // Gems destroyed elsewhere compare equal to null through Unity's overload; only the
            // last such index is respawned this frame, others wait for later frames.
            int missingIdx = -1;
            for (int i = 0; i < screenObjectPos.Count; i++)
            {
                screenObjectPos[i] += new Vector3(0.0f, -3.0f * Time.deltaTime, 0.0f);
                if (screenObjects[i] == null)
                    missingIdx = i;

                // Without a MainGameSystem, gems above the camera centre are pushed down 6 units,
                // keeping them in the lower half.
                if (MainGameSystem.Instance == null && screenObjectPos[i].y > 0.0f)
                    screenObjectPos[i] -= new Vector3(0, halfHeight, 0);
            }

            if (missingIdx > -1)
            {
                int idx = UnityEngine.Random.Range(0, 2);

                if (timer > 45.0f && !spawnedRed && gems.Length > 2)
                {
                    idx = 2;
                    spawnedRed = true;
                }

                // Respawned gems enter at y = 6, which UpdateObjects leaves alone since it only
                // wraps values above 6.
                Vector3 tempPos = new Vector3(UnityEngine.Random.Range(-halfWidth, halfWidth), halfHeight, 0.0f);
                screenObjectPos[missingIdx] = tempPos;
                GameObject gem = Utils.Spawn(gems[idx], collectionBase.transform, tempPos);
                if (MainGameSystem.Instance != null)
                    gem.GetComponent<SpriteRenderer>().sortingOrder = 100;
                screenObjects[missingIdx] = gem;
            }

            UpdateObjects();

            // Stored after placing the gems, for next frame's camera movement check.
            prevCam = Camera.main.transform.position;
        }
        if (MainGameSystem.curEvent == 2 && speedLineObject != null)
        {
            // Without a MainGameSystem, speed lines start at most 0.5 units above the camera
            // centre; with one they can start anywhere in the box.
            float halfHeightSpacing = 0.5f;
            if (MainGameSystem.Instance != null)
                halfHeightSpacing = halfHeight;

            while (screenObjects.Count < 15)
            {
                Vector3 tempPos = new Vector3(UnityEngine.Random.Range(-halfWidth, halfWidth), UnityEngine.Random.Range(-halfHeight, halfHeightSpacing), 0.0f);
                screenObjectPos.Add(tempPos);
                GameObject shine = Utils.Spawn(speedLineObject, collectionBase.transform, tempPos);
                screenObjects.Add(shine);
            }

            for (int i = 0; i < screenObjectPos.Count; i++)
            {
                // Lines move left at 6.5 + 0.66 × i units per second, so index 0 moves at 6.5 and
                // index 14 at 15.74; UpdateObjects wraps them to the right edge.
                screenObjectPos[i] -= new Vector3((0.5f + 6.0f + i * 0.66f) * Time.deltaTime, 0.0f, 0.0f);
            }

            UpdateObjects();

            Time.timeScale = 2.0f;
        }
        if (MainGameSystem.curEvent == 3)
        {
            bool pseudoStatic = MainGameSystem.Instance != null && MainGameSystem.Instance.staticScreen.activeSelf;
            if (pseudoStatic)
            {
                // Hiding the object here makes the branch below re-seed it once the static screen
                // goes away.
                hideObject.SetActive(false);
            }
            else if (!hideObject.activeSelf)
            {
                // Random unit direction plus a start offset in [-2, 2] on each axis.
                float randval = UnityEngine.Random.Range(0, Mathf.PI * 2.0f);
                Vector2 unitp = new Vector2(Mathf.Sin(randval), Mathf.Cos(randval));
                hideObjDir = unitp.normalized;
                hideObjOfs = new Vector3(UnityEngine.Random.Range(-2, 2f),
                                               UnityEngine.Random.Range(-2, 2f), 0.0f);
                hideObjVal = -1.0f;
                hideObject.SetActive(true);
            }

            hideObjVal += Time.deltaTime;
            Vector3 campos = Camera.main.transform.position;
            campos.z = 0.0f;
            // hideObjVal runs from -1 to 1 over two seconds, so the object travels from 10 units
            // behind to 10 units ahead of the camera along hideObjDir, passing near hideObjOfs.
            Vector3 offset = hideObjDir * hideObjVal * 10.0f + hideObjOfs;
            // Snaps the offset to a 1/3-unit grid, truncating toward zero: x = 1.5 gives 4.5
            // steps, cut to 4, so 1.333.
            offset.x = (int)(offset.x / (1.0f / 3.0f)) * (1.0f / 3.0f);
            offset.y = (int)(offset.y / (1.0f / 3.0f)) * (1.0f / 3.0f);
            hideObject.transform.position = campos + offset;

            // Past the far end, restart with a new direction without hiding the object.
            if (hideObjVal > 1.0f)
            {
                float randval = UnityEngine.Random.Range(0, Mathf.PI * 2.0f);
                Vector2 unitp = new Vector2(Mathf.Sin(randval), Mathf.Cos(randval));
                hideObjDir = unitp.normalized;
                hideObjOfs = new Vector3(UnityEngine.Random.Range(-2, 2f),
                                               UnityEngine.Random.Range(-2, 2f), 0.0f);
                hideObjVal = -1.0f;
            }

            if (timer > 45.0f && !spawnedRed && gems.Length > 2)
            {
                spawnedRed = true;
            }

            // A second object sweeps with the same rules but its own direction, offset and
            // progress values.
            if (spawnedRed && hideObject2 != null)
            {
                
                if (pseudoStatic)
                {
                    hideObject2.SetActive(false);
                }
                else if (!hideObject2.activeSelf)
                {
                    float randval = UnityEngine.Random.Range(0, Mathf.PI * 2.0f);
                    Vector2 unitp = new Vector2(Mathf.Sin(randval), Mathf.Cos(randval));
                    hideObjDir2 = unitp.normalized;
                    hideObjOfs2 = new Vector3(UnityEngine.Random.Range(-2, 2f),
                                                   UnityEngine.Random.Range(-2, 2f), 0.0f);
                    hideObjVal2 = -1.0f;
                    hideObject2.SetActive(true);
                }

                hideObjVal2 += Time.deltaTime;
                Vector3 campos2 = Camera.main.transform.position;
                campos2.z = 0.0f;
                Vector3 offset2 = hideObjDir2 * hideObjVal2 * 10.0f + hideObjOfs2;
                offset2.x = (int)(offset2.x / (1.0f / 3.0f)) * (1.0f / 3.0f);
                offset2.y = (int)(offset2.y / (1.0f / 3.0f)) * (1.0f / 3.0f);
                hideObject2.transform.position = campos2 + offset2;

                if (hideObjVal2 > 1.0f)
                {
                    float randval = UnityEngine.Random.Range(0, Mathf.PI * 2.0f);
                    Vector2 unitp = new Vector2(Mathf.Sin(randval), Mathf.Cos(randval));
                    hideObjDir2 = unitp.normalized;
                    hideObjOfs2 = new Vector3(UnityEngine.Random.Range(-2, 2f),
                                                   UnityEngine.Random.Range(-2, 2f), 0.0f);
                    hideObjVal2 = -1.0f;
                }
            }
        }
    }
}

/*
 * Each frame, reads the save data of world number value and, once its completed or purchased flag
 * (chosen by checkState) is nonzero, enables or disables obj according to enableState. A zero flag
 * does nothing, so obj keeps whatever state it already had.
 */
using UnityEngine;


public class EnableOnSaveState : MonoBehaviour
{
    public enum EnableState
    {
        EnableOn,
        DisableOn
    }
    public EnableState enableState;
    public enum CheckState
    {
        WorldComplete,
        WorldPurchased
    }
    public CheckState checkState;
    /// <summary>
    /// World index passed to SaveSystem.GetWorldData.
    /// </summary>
    public int value;

    public GameObject obj;


    /// <summary>
    /// Also runs before the first frame so obj is right from the start.
    /// </summary>
    void Start()
    {
        UpdateState();
    }

    /// <summary>
    /// Acts only when done is true; a false value leaves obj untouched, so a flag that goes back to
    /// zero does not undo an earlier change.
    /// </summary>
    void SetEnableState(bool done)
    {
        if (done)
        {
            if (enableState == EnableState.DisableOn)
            {
                obj.SetActive(false);
                return;
            }
            if (enableState == EnableState.EnableOn)
            {
                obj.SetActive(true);
                return;
            }
        }
    }

    
    private void Update()
    {
        UpdateState();
    }

    private void UpdateState()
    {
        SaveSystem ss = SaveSystem.Instance;
        switch (checkState)
        {
            case CheckState.WorldComplete:
                SaveSystem.WorldData worldData = ss.GetWorldData(value);
                SetEnableState(worldData.worldCompleted != 0);
                break;
            case CheckState.WorldPurchased:
                SaveSystem.WorldData worldData2 = ss.GetWorldData(value);
                SetEnableState(worldData2.worldPurchased != 0);
                break;
        }
    }
}

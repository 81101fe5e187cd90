/*
 * Shows either the locked or the unlocked object, based on the number of bosses beaten in the save
 * data or the player level index from InputManager. The check runs in Start and again every frame,
 * so the display follows progress while the object is active.
 */
using UnityEngine;

public class LockByLevel : MonoBehaviour
{
    public enum LockType
    {
        AfterBoss,
        AfterPlayerLevel
    }

    public LockType lockType;
    public int value;

    public GameObject locked, unlocked;

    void Start()
    {
        CheckUnlock();
    }

    void CheckUnlock()
    {
        switch (lockType)
        {
            case LockType.AfterBoss:
                {
                    // Locked unless more than value bosses are beaten, so value 1 needs two
                    // entries; missing save data or list stays locked.
                    if (SaveSystem.Instance.gameData != null && SaveSystem.Instance.gameData.bossesBeaten != null && SaveSystem.Instance.gameData.bossesBeaten.Count > value)
                    {
                        // Either object may be left unassigned; the null checks skip it.
                        if (locked != null) locked.SetActive(false);
                        if (unlocked != null) unlocked.SetActive(true);
                    }
                    else
                    {
                        if (locked != null) locked.SetActive(true);
                        if (unlocked != null) unlocked.SetActive(false);
                    }
                    break;
                }
            case LockType.AfterPlayerLevel:
                {
                    // Value is one-based against a zero-based index: value 3 unlocks at index 2 or
                    // higher.
                    if (InputManager.Instance.GetPlayerLevelIndex() >= value - 1)
                    {
                        if (locked != null) locked.SetActive(false);
                        if (unlocked != null) unlocked.SetActive(true);
                    }
                    else
                    {
                        if (locked != null) locked.SetActive(true);
                        if (unlocked != null) unlocked.SetActive(false);
                    }
                    break;
                }
        }
        
    }

    void Update()
    {
        CheckUnlock();
    }
}

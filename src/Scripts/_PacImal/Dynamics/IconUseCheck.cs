/*
 * Each frame, reads the save data and shows at most one of three icon objects, depending on which
 * of two lists hold entries.
 */
using UnityEngine;

public class IconUseCheck : MonoBehaviour
{
    public GameObject disableIconOnly;
    public GameObject starIconOnly;
    public GameObject bothIcons;
    private void Update()
    {
        var save = SaveSystem.Instance.GetSaveData();

        bool addCheck = false;
        bool removeCheck = false;
        
        if(save.alwaysIncluded != null && save.alwaysIncluded.Count > 0)
        {
            addCheck = true;
        }
        if(save.blackListed != null && save.blackListed.Count > 0)
        {
            removeCheck = true;
        }

        // Null lists count as empty, so if neither list has entries, all three icons are hidden.
        bothIcons.SetActive(addCheck && removeCheck);
        starIconOnly.SetActive(addCheck && !removeCheck);
        disableIconOnly.SetActive(!addCheck && removeCheck);
    }
}

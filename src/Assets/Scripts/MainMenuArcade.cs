/*
 * Each spawn method first clears the cabinets it spawned last time, reads the current save, and
 * then places prefab copies in a row along x from a start point. Owned cabinets follow the order
 * of save.arcadesBought. Sale cabinets take the first numSelling available games that are not in
 * that list. Start builds both rows, and ArcadeModeArcade.Start calls both methods again after it
 * adds newly unlocked games to the save. Because each call clears its own row first, these
 * repeated calls replace the cabinets instead of adding duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

// The arcade room: spawns a cabinet for each game the save owns and one for each game still for sale.
public class MainMenuArcade : MonoBehaviour
{
    public ArcadePlayInst ownedArcade;
    public ArcadeSaleInst sellingArcade;
    public Transform ownedStart;
    public Transform sellingStart;
    public float spacing = 2f;
    public int numSelling = 3;

    /// <summary>
    /// These track only the cabinets this component spawned, so Clear can remove one row without
    /// touching the other.
    /// </summary>
    private List<GameObject> owned = new List<GameObject>();
    private List<GameObject> selling = new List<GameObject>();

    void Start()
    {
        SpawnOwnedArcades();
        SpawnSellingArcades();
    }

    public void SpawnOwnedArcades()
    {
        Clear(owned);
        SaveSystem.GameData save = SaveSystem.Instance.GetSaveData();
        // An old save with no list gets an empty one here, which yields zero owned cabinets.
        if (save.arcadesBought == null)
            save.arcadesBought = new List<string>();
        for (int i = 0; i < save.arcadesBought.Count; i++)
        {
            // Index times spacing sets the position: with spacing 2, the third cabinet stands 4
            // units right of ownedStart.
            ArcadePlayInst inst = Instantiate(ownedArcade, ownedStart.position + new Vector3(i * spacing, 0, 0), Quaternion.identity, transform);
            inst.arcade = this;
            inst.gameObject.SetActive(true);
            inst.Initialize(save.arcadesBought[i]);
            owned.Add(inst.gameObject);
        }
    }

    public void SpawnSellingArcades()
    {
        Clear(selling);
        SaveSystem.GameData save = SaveSystem.Instance.GetSaveData();
        List<string> forSale = new List<string>();
        foreach (InputManager.ArcadeData data in InputManager.Instance.GetAvailableArcadeData())
        {
            if (!save.arcadesBought.Contains(data.gameName))
                forSale.Add(data.gameName);
        }
        for (int i = 0; i < numSelling; i++)
        {
            ArcadeSaleInst inst = Instantiate(sellingArcade, sellingStart.position + new Vector3(i * spacing, 0, 0), Quaternion.identity, transform);
            inst.arcade = this;
            inst.gameObject.SetActive(true);
            // There are always numSelling cabinets; with three slots and two games for sale, the
            // third is initialized with null.
            inst.Initialize(i < forSale.Count ? forSale[i] : null);
            selling.Add(inst.gameObject);
        }
    }

    void Clear(List<GameObject> list)
    {
        foreach (GameObject obj in list)
            Destroy(obj);
        // Destroy takes effect only at the end of the frame, so the list is emptied at once to
        // keep it from holding objects that are about to be removed.
        list.Clear();
    }
}

using UnityEngine;

// Counts the fruits (Collectables) of each map that the caterpillar has eaten; the door opens when all of its map's
// fruits are gone.
public class CaterpillarSystem : MonoBehaviour
{
    public Game game;
    public Transform[] maps;
    public AudioClip success;

    private int[] numFruits;

    public int GetMapNo()
    {
        return game.subGameNo % maps.Length;
    }

    public int GetNextScore()
    {
        return GetNumFruits(GetMapNo());
    }

    public int GetFruitsCollected(int mapNo)
    {
        return GetNumFruits(mapNo) - CountFruits(maps[mapNo]);
    }

    int GetNumFruits(int mapNo)
    {
        if (numFruits == null)
        {
            numFruits = new int[maps.Length];
            for (int i = 0; i < maps.Length; i++)
                numFruits[i] = CountFruits(maps[i]);
        }
        return numFruits[mapNo];
    }

    int CountFruits(Transform map)
    {
        int n = 0;
        foreach (Transform fruit in map)
        {
            if (fruit.GetComponent<Collectable>() != null)
                n++;
        }
        return n;
    }
}

/*
 * Fills one shop row with an item's name and cost. The cost is coloured white when affordable and
 * red otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RPGOverlayEntry : MonoBehaviour
{
    public GameObject cursor;
    public GameObject gem;
    public TextMeshProUGUI itemName;
    public TextMeshProUGUI itemCost;

    /// <summary>
    /// Shows a given cost using the buyable flag from the caller, without checking the held amount.
    /// </summary>
    public void SetBuyable(int cost, bool buyable)
    {
        if (buyable)
        {
            itemCost.color = Color.white;
        }
        else
        {
            itemCost.color = new Color(0.69803923f, 0.0627451f, 0.1882353f);
        }
        itemCost.text = cost.ToString();
    }

    /// <summary>
    /// When curIdx runs past the end of costs, the row shows SOLD OUT, hides the gem and cost, and
    /// returns false with actualCost 0.
    /// </summary>
    public bool SetCost(string strWithParam, int[] costs, int curIdx, out int actualCost)
    {
        if (curIdx >= costs.Length)
        {
            itemName.text = "SOLD OUT";
            itemName.color = new Color(0.69803923f, 0.0627451f, 0.1882353f);
            gem.SetActive(false);
            itemCost.gameObject.SetActive(false);
            actualCost = 0;
            return false;
        }
        // Fills {0} with the one-based index, so curIdx 0 shows 1.
        itemName.text = strWithParam.Replace("{0}", (curIdx + 1).ToString());
        int cost = costs[curIdx];
        actualCost = cost;

        // Cost 5 with Quantity 5 counts as buyable; cost 6 does not.
        bool buyable = cost <= ArcadeBase.Quantity;
        if (buyable)
        {
            itemCost.color = Color.white;
        }
        else
        {
            itemCost.color = new Color(0.69803923f, 0.0627451f, 0.1882353f);
        }
        itemCost.text = cost.ToString();
        return buyable;
    }
}

/*
 * Shop item that shows its cost through score and, when collected, buys world worldNo. If the save
 * holds at least cost tickets and the world is not yet purchased, it deducts the tickets and marks
 * the world purchased. It then adds the cost to HUDManager.numTicketsDeducted and saves.
 */
using UnityEngine;

public class PurchaseWorldTrigger : Collectable
{
	public int cost;
	public int worldNo;

	public Score score;

	// Start is called before the first frame update
	void Start()
	{
		score.score = cost;
		score.SetScore();
	}

	public override void Collect(GameObject character)
	{
		Debug.Log("PURCHASE " +
			(SaveSystem.Instance.GetSaveData().numTickets >= cost) +
			" " +
			(SaveSystem.Instance.GetWorldData(worldNo).worldPurchased == 0));

		if(SaveSystem.Instance.GetSaveData().numTickets >= cost &&
			SaveSystem.Instance.GetWorldData(worldNo).worldPurchased == 0)
		{
			SaveSystem.Instance.GetSaveData().numTickets -= cost;
			SaveSystem.Instance.GetWorldData(worldNo).worldPurchased = 1;
			HUDManager.numTicketsDeducted += cost;
			SaveSystem.Instance.SaveGame();
		}
	}
}

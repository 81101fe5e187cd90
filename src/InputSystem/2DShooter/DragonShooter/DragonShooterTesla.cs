/*
 * Links two tesla enemies across a horizontal gap and fills the cells between them with spark
 * objects. Damage is counted in GotShot; at zero HP the tesla shows its down sprite and stops
 * colliding, and the sparks of both are removed only when the pair are both down.
 */
using System.Collections.Generic;
using UnityEngine;

public class DragonShooterTesla : DragonShooterEnemy
{
	public Sprite downSprite;

	public bool leftTesla;

	public GameObject teslaSpark;

	public DragonShooterTesla otherTesla { get; set; }

	public List<GameObject> teslaSparks { get; set; }

	private void Start()
	{
		Vector2 dir = new Vector2(1f, 0f);
		if (!leftTesla)
		{
			dir = new Vector2(-1f, 0f);
		}
		// Casts left or right depending on leftTesla, and links to every hit tesla that has no
		// partner yet.
		RaycastHit2D[] hits = Physics2D.RaycastAll(base.transform.position, dir, 40f, 64);
		for (int i = 0; i < hits.Length; i++)
		{
			DragonShooterTesla tesla = hits[i].transform.GetComponent<DragonShooterTesla>();
			if (!(tesla != null) || !(tesla.otherTesla == null))
			{
				continue;
			}
			tesla.otherTesla = this;
			otherTesla = tesla;
			Vector3Int cell = system.target.WorldToCell(base.transform.position);
			Vector3Int cell2 = system.target.WorldToCell(otherTesla.transform.position);
			// Orders the two cells left to right so the loop fills the gap between them. Example:
			// cells at x = 2 and x = 7 get sparks at 3, 4, 5 and 6.
			if (cell2.x < cell.x)
			{
				Vector3Int swap = cell;
				cell = cell2;
				cell2 = swap;
			}
			List<GameObject> sparks = new List<GameObject>();
			for (int j = cell.x + 1; j < cell2.x; j++)
			{
				Vector3Int pos = cell;
				pos.x = j;
				Vector3 cellCenterWorld = system.target.GetCellCenterWorld(pos);
				GameObject spark = Utils.Spawn(teslaSpark, system.objectBase.transform, cellCenterWorld);
				sparks.Add(spark);
			}
			teslaSparks = sparks;
		}
	}

	private void Update()
	{
		BaseUpdate();
	}

	public override void GotShot()
	{
		numHP--;
		// The exact == 0 test means later shots, which push numHP below zero, do not repeat the
		// destruction.
		if (numHP == 0)
		{
			InputManager.PlayNoiseSFX(system.destroyObject);
			ren.sprite = downSprite;
			InputManager.Instance.AddScore(base.gameObject, score);
			system.SpawnExplosion(base.transform.position);
			GetComponent<BoxCollider2D>().enabled = false;
			// The partner that falls first leaves its sparks in place; the second one to fall
			// clears both lists.
			if (otherTesla != null && otherTesla.numHP <= 0)
			{
				if (teslaSparks != null)
				{
					foreach (GameObject teslaSpark in teslaSparks)
					{
						Object.Destroy(teslaSpark.gameObject);
					}
					teslaSparks = new List<GameObject>();
				}
				if (otherTesla.teslaSparks != null)
				{
					foreach (GameObject teslaSpark2 in otherTesla.teslaSparks)
					{
						Object.Destroy(teslaSpark2.gameObject);
					}
					otherTesla.teslaSparks = new List<GameObject>();
				}
			}
		}
	}
}

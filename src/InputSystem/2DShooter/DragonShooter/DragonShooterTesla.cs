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
		Vector2 vector = new Vector2(1f, 0f);
		if (!leftTesla)
		{
			vector = new Vector2(-1f, 0f);
		}
		RaycastHit2D[] array = Physics2D.RaycastAll(base.transform.position, vector, 40f, 64);
		for (int i = 0; i < array.Length; i++)
		{
			DragonShooterTesla component = array[i].transform.GetComponent<DragonShooterTesla>();
			if (!(component != null) || !(component.otherTesla == null))
			{
				continue;
			}
			component.otherTesla = this;
			otherTesla = component;
			Vector3Int cell = system.target.WorldToCell(base.transform.position);
			Vector3Int cell2 = system.target.WorldToCell(otherTesla.transform.position);
			if (cell2.x < cell.x)
			{
				Vector3Int vector3Int = cell;
				cell = cell2;
				cell2 = vector3Int;
			}
			List<GameObject> list = new List<GameObject>();
			for (int j = cell.x + 1; j < cell2.x; j++)
			{
				Vector3Int position = cell;
				position.x = j;
				Vector3 cellCenterWorld = system.target.GetCellCenterWorld(position);
				GameObject item = Utils.Spawn(teslaSpark, system.objectBase.transform, cellCenterWorld);
				list.Add(item);
			}
			teslaSparks = list;
		}
	}

	private void Update()
	{
		BaseUpdate();
	}

	public override void GotShot()
	{
		numHP--;
		if (numHP == 0)
		{
			InputManager.PlayNoiseSFX(system.destroyObject);
			ren.sprite = downSprite;
			InputManager.Instance.AddScore(base.gameObject, score);
			system.SpawnExplosion(base.transform.position);
			GetComponent<BoxCollider2D>().enabled = false;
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

/*
 * Builds an endless horizontal level by splitting source tilemaps into sections at separator tiles
 * and stamping randomly chosen sections side by side into the destination tilemaps. GenerateMap
 * prepares the section lists and sprite filters, then places the first section. After that, Update
 * calls PopulateMap whenever the camera nears the generated edge, and PopulateSection copies the
 * chosen section and advances the shared cursor curX. sectionList entries are used in order, each
 * for numSections sections, and the last entry keeps being used. Spawned objects go into objects
 * so that Update and ClearAll can remove them.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class GenerateTilemaps : MonoBehaviour
{
	public Game game;

	public Sprite separator;

	public Camera camera;

	[System.Serializable]
	public class SectionData
	{
		public Tilemap sourceMap;
		public Tilemap objMap;
		public List<Utils.SectionData> sections { get; set; }
		public int numSections;
	}

	[System.Serializable]
	public class TargetData
	{
		public Tilemap destMap;
		public Sprite[] targetSprites;
		public List<Sprite> targetSpriteList;
		public List<Sprite> ignoreSpriteList;
	}

	public bool clearObjectsOutOfScreen = true;

	public TilemapDifficultyGen[] difficultyGens;
	public TilemapRareBonusGen rareBonusGen;

	public Utils.ObjectReplace[] objectReplace;
	/// <summary>
	/// Passed to game.GetRandInt and incremented on every draw, so each draw uses a new index
	/// value; ClearAll resets it to zero.
	/// </summary>
	private int randIdx;

	public TargetData[] targetData;
	public SectionData[] sectionList;

	public bool UseTileRotations = false;


	private int curX;
	private float curXWorld;
	private int sNo;
	private int numSectionsRemain;
	private int startX;

	public bool GenMapOnStart = true;

	private void Start()
	{
		if (GenMapOnStart)
			GenerateMap();
	}

	/// <summary>
	/// Resets the section counters and draw index, empties every destination tilemap and destroys
	/// the tracked spawned objects; curX is left unchanged.
	/// </summary>
	public void ClearAll()
	{
		sNo = 0;
		numSectionsRemain = 0;
		randIdx = 0;
		for (int i = 0; i < targetData.Length; i++)
		{
			targetData[i].destMap.ClearAllTiles();
		}

		foreach (GameObject obj in objects)
		{
			if (obj != null)
				Destroy(obj);
		}

		objects = new List<GameObject>();

		lastSection = new List<int>();
	}

	public event EventHandler MapGenerated;

	public void GenerateMap()
	{
		if (game == null)
		{
			game = GetComponent<Game>();

			if (game == null)
			{
				game = transform.parent.GetComponent<Game>();
			}
		}

		if (difficultyGens != null)
		{
			for (int i = 0; i < difficultyGens.Length; i++)
			{
				difficultyGens[i].Generate();
			}
		}

		if (rareBonusGen != null)
		{
			rareBonusGen.Generate(game);
		}

		sNo = 0;

		objectParent = new GameObject("Objects");
		objectParent.transform.parent = transform;

		startX = sectionList[0].sourceMap.cellBounds.xMin;
		curX = startX;

		for (int i = 0; i < sectionList.Length; i++)
		{
			sectionList[i].sections = Utils.BreakupTilemapH(sectionList[i].sourceMap, separator, out startX);
			sectionList[i].sourceMap.gameObject.SetActive(false);
		}
		numSectionsRemain = sectionList[0].numSections;

		// Each target's ignore list holds the objectReplace sprites plus the target sprites of all
		// earlier targets. For example, targetData[2] ignores the replace sprites and the sprites
		// of targets 0 and 1.
		List<Sprite> foundSprites = new List<Sprite>();
		for (int i = 0; i < objectReplace.Length; i++)
			foundSprites.Add(objectReplace[i].sprite);

		for (int i = 0; i < targetData.Length; i++)
		{
			targetData[i].targetSpriteList = new List<Sprite>(targetData[i].targetSprites);
			targetData[i].ignoreSpriteList = new List<Sprite>(foundSprites);

			targetData[i].destMap.gameObject.SetActive(true);

			if (targetData[i].targetSprites != null)
				foundSprites.AddRange(targetData[i].targetSprites);

		}

		PopulateMap();
	}

	List<int> lastSection = new List<int>();
	List<GameObject> objects = new List<GameObject>();
	GameObject objectParent;

	void PopulateMap()
	{
		// Moves to the next sectionList entry once its quota is used up; on the last entry the
		// second test fails, so drawing continues from it.
		if (numSectionsRemain <= 0 && sNo < sectionList.Length - 1)
		{
			sNo += 1;
			lastSection = new List<int>();
			numSectionsRemain = sectionList[sNo].numSections;
		}

		int sectionToAdd = 0;
		int failSafe = 10;

		// Redraws up to 10 times to avoid the recently used sections; if all ten draws land on
		// recent ones, the last draw is used anyway.
		do
		{
			sectionToAdd = game.GetRandInt(0, sectionList[sNo].sections.Count, randIdx);
			randIdx += 1;
			failSafe -= 1;
		}
		while (lastSection.Contains(sectionToAdd) && failSafe > 0);

		PopulateSection(sectionToAdd);
		numSectionsRemain -= 1;
	}

	void PopulateSection(int secNo)
	{
		// Removing before adding caps the history at six entries.
		if (lastSection.Count > 5)
			lastSection.RemoveAt(0);

		lastSection.Add(secNo);

		int by = sectionList[sNo].sourceMap.cellBounds.yMin;

		for (int i = 0; i < targetData.Length; i++)
		{
			Utils.CopyTilemapH(sectionList[sNo].sourceMap, sectionList[sNo].sections, secNo, targetData[i].destMap, curX, by, targetData[i].targetSpriteList, targetData[i].ignoreSpriteList, UseTileRotations);
		}

		List<GameObject> newObjects = Utils.ReplaceObjects(sectionList[sNo].sourceMap, targetData[0].destMap, sectionList[sNo].sections, secNo, objectReplace, curX, by, objectParent.transform, null);
		objects.AddRange(newObjects);

		if (sectionList[sNo].objMap != null)
		{
			newObjects = Utils.ReplaceObjects(sectionList[sNo].objMap, targetData[0].destMap, sectionList[sNo].sections, secNo, objectReplace, curX, by, objectParent.transform, null);
			objects.AddRange(newObjects);
		}

		int xStart = curX;
		// Advances the cursor by the section's width; for example, min 10 and max 30 moves curX by
		// 20 cells.
		curX += sectionList[sNo].sections[secNo].max - sectionList[sNo].sections[secNo].min;

		if (MapGenerated != null)
			MapGenerated.Invoke(xStart, curX);

		// Caches the world x of the new right edge, which Update compares against the camera.
		curXWorld = targetData[0].destMap.CellToWorld(new Vector3Int(curX, 0, 0)).x;
	}

	private void Update()
	{
		// Adds at most one section per frame once the camera is within 15 world units of the
		// generated edge.
		if (camera.transform.position.x + 15f > curXWorld)
		{
			PopulateMap();
		}

		if (clearObjectsOutOfScreen)
		{
			Utils.ClearObjects(objects, camera.transform.position);
		}
	}

	public delegate void EventHandler(int xstart, int xend);
}

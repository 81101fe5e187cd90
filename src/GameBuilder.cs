/*
 * Builds tilemap contents from inspector-configured command lists when Initialize runs. Each
 * BuildCommandInfo picks a tilemap and sprites by index into the tilemaps and sprites arrays. Its
 * integer and float arrays give the coordinates, rectangle sizes, counts or weights, which
 * ProcessBuildCommandInfo reads differently for each command. Initialize first runs the start
 * commands and then every level group that the current gameplay level qualifies for. Random
 * placement draws from the Game component, so game must be fetched before any command runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class GameBuilder : MonoBehaviour
{
    /// <summary>
    /// Set in Initialize; the random commands and GetRandomIndexByWeight call it.
    /// </summary>
    Game game;
    [Serializable]
    public class BuildCommandInfo
    {
        public BuildCommand command;
        /// <summary>
        /// Element 0 selects the tilemap; later elements select sprites or, for the ByX commands,
        /// element 2 is the tile count per column.
        /// </summary>
        public int[] indexes;
        /// <summary>
        /// Mostly a rectangle read as x, y, width, height; SetTile uses only x and y.
        /// </summary>
        public int[] valuesi;
        /// <summary>
        /// Per-sprite weights for RandomTiles, matched to indexes[1 + k].
        /// </summary>
        public float[] valuesf;
    }

    [Serializable]
    public class BuildCommandByLevel
    {
        public int minLevel;
        public BuildCommandInfo[] commandInfo;
    }


    public enum BuildCommand
    {
        ClearAllTilemap,
        ClearTilemap,
        FillTilemap,
        SetTile,
        RandomTiles,
        RandomTilesByX,
        RandomTilesBy2X
    }
    // Use this for initialization
    void Start()
    {
        if (InitOnStart)
            Initialize();
    }

    public bool InitOnStart = false;

    public Sprite[] sprites;
    public Tilemap[] tilemaps;
    public BuildCommandInfo[] buildCommandOnStart;
    public BuildCommandByLevel[] buildCommandByLevels;

    public void Initialize()
    {
        game = GetComponent<Game>();
        for( int i=0;i<buildCommandOnStart.Length;i++ ) {
            ProcessBuildCommandInfo(buildCommandOnStart[i]);
        }
        // Converts the zero-based level index to the one-based level compared against minLevel.
        int curLevel = InputManager.Instance.GetGameplaylevelIndex()+1;
        // Every group with minLevel at or below the level runs, not only the highest one, and
        // groups run from the end of the array backwards. For example, with minLevel 1, 3, 5 at
        // level 4, the group with minLevel 3 runs first and the group with minLevel 1 runs after
        // it, so it can overwrite the same cells.
        for( int i=buildCommandByLevels.Length-1;i>=0;i-- ) {
            if (buildCommandByLevels[i].minLevel <= curLevel)
            {
                for (int ii = 0; ii < buildCommandByLevels[i].commandInfo.Length; ii++)
                {
                    ProcessBuildCommandInfo(buildCommandByLevels[i].commandInfo[ii]);
                }
            }
        }
    }

    void ProcessBuildCommandInfo(BuildCommandInfo b) {
        switch (b.command)
        {
            case BuildCommand.ClearAllTilemap:
                {
                    Tilemap t = tilemaps[b.indexes[0]];
                    BoundsInt bound = t.cellBounds;
                    // Visits every cell in the tilemap's cellBounds box and sets it to empty.
                    for (int i = bound.xMin; i <= bound.xMax; i++)
                    {
                        for (int j = bound.yMin; j <= bound.yMax; j++)
                        {
                            t.SetTile(new Vector3Int(i, j), null);
                        }
                    }
                    return;
                }
            case BuildCommand.ClearTilemap:
                {
                    Tilemap t = tilemaps[b.indexes[0]];
                    // The cells run from (x, y) to x + width - 1 and y + height - 1. For example,
                    // x=2, y=0, w=3, h=2 clears columns 2 to 4 of rows 0 and 1; a zero or negative
                    // size clears nothing.
                    for (int i = b.valuesi[0]; i < b.valuesi[0] + b.valuesi[2]; i++)
                    {
                        for (int j = b.valuesi[1]; j < b.valuesi[1] + b.valuesi[3]; j++)
                        {
                            t.SetTile(new Vector3Int(i, j), null);
                        }
                    }
                    return;
                }
            case BuildCommand.FillTilemap:
                {
                    Sprite s = sprites[b.indexes[1]];
                    Tilemap t = tilemaps[b.indexes[0]];
                    for (int i = b.valuesi[0]; i < b.valuesi[0] + b.valuesi[2]; i++)
                    {
                        for (int j = b.valuesi[1]; j < b.valuesi[1] + b.valuesi[3]; j++)
                        {
                            // A new Tile asset is created for every cell, each showing the same
                            // sprite.
                            Tile newTile = (Tile)ScriptableObject.CreateInstance("Tile");
                            newTile.sprite = s;
                            t.SetTile(new Vector3Int(i, j), newTile);
                        }
                    }
                    return;
                }
            case BuildCommand.SetTile:
                {
                    Sprite s = sprites[b.indexes[1]];
                    Tilemap t = tilemaps[b.indexes[0]];
                    Tile newTile = (Tile)ScriptableObject.CreateInstance("Tile");
                    newTile.sprite = s;
                    t.SetTile(new Vector3Int(b.valuesi[0], b.valuesi[1]), newTile);
                    return;
                }
            case BuildCommand.RandomTiles:
                {
                    Tilemap t = tilemaps[b.indexes[0]];
                    for (int i = b.valuesi[0]; i < b.valuesi[0] + b.valuesi[2]; i++)
                    {
                        for (int j = b.valuesi[1]; j < b.valuesi[1] + b.valuesi[3]; j++)
                        {
                            int idx = GetRandomIndexByWeight(b.valuesf);
                            // A -1 result leaves the cell as it was rather than clearing it, so
                            // weights that sum below 1 leave gaps.
                            if (idx >= 0)
                            {
                                Tile newTile = (Tile)ScriptableObject.CreateInstance("Tile");
                                // Weight k maps to sprite indexes[1 + k], so indexes needs one
                                // more entry than valuesf.
                                newTile.sprite = sprites[b.indexes[1 + idx]];
                                t.SetTile(new Vector3Int(i, j), newTile);
                            }
                        }
                    }
                    return;
                }
            case BuildCommand.RandomTilesByX:
                {
                    Tilemap t = tilemaps[b.indexes[0]];
                    Sprite s = sprites[b.indexes[1]];
                    for (int i = b.valuesi[0]; i < b.valuesi[0] + b.valuesi[2]; i++)
                    {
                        // Rows already used in this column, reset for each column.
                        List<int> lastValue = new List<int>();
                        // if no duplicate
                        for (int kk = 0; kk < b.indexes[2]; kk++)
                        {
                            int j = -1;
                            do
                            {
                                j = game.GetRandInt(b.valuesi[1], b.valuesi[1] + b.valuesi[3]);
                            } while (lastValue.Contains(j) && lastValue.Count < b.valuesi[3]);
                            lastValue.Add(j);
                           
                            Tile newTile = (Tile)ScriptableObject.CreateInstance("Tile");
                            newTile.sprite = s;
                            t.SetTile(new Vector3Int(i, j), newTile);

                        }
                    }
                    return;
                }
            case BuildCommand.RandomTilesBy2X:
                {
                    Tilemap t = tilemaps[b.indexes[0]];
                    Sprite s = sprites[b.indexes[1]];
                    // Same as RandomTilesByX, but only every second column starting at x gets
                    // tiles.
                    for (int i = b.valuesi[0]; i < b.valuesi[0] + b.valuesi[2]; i+=2)
                    {
                        List<int> lastValue = new List<int>();
                        // if no duplicate
                        for (int kk=0;kk<b.indexes[2];kk++)
                        {
                            int j = -1;
                            do
                            {
                                j = game.GetRandInt(b.valuesi[1], b.valuesi[1] + b.valuesi[3]);
                            } while (lastValue.Contains(j) && lastValue.Count < b.valuesi[3]);
                            lastValue.Add(j);
                            Tile newTile = (Tile)ScriptableObject.CreateInstance("Tile");
                            newTile.sprite = s;
                            t.SetTile(new Vector3Int(i, j), newTile);

                        }
                    }
                    return;
                }
        }
    }

    int GetRandomIndexByWeight(float[] v) {
        float rnd = game.GetRandFloat(0, 1);
        float s = 0.0f;
        // Walks the running sum of weights and returns the first index whose sum reaches the roll.
        // For example, with weights [0.5, 0.3], a roll of 0.6 gives 1 and a roll of 0.9 gives -1.
        // An empty array always gives -1.
        for( int i=0;i<v.Length;i++ ) {
            s += v[i];
            if (rnd<=s)
            {
                return i;
            }
        }
        return -1;
    }
    // Update is called once per frame
    void Update()
    {

    }
}

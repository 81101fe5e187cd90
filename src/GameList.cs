/*
 * Holds inspector-set configuration: arrays of GameplayEntries for races and main games, each with
 * name lists, round counts, timing range, scoring scale and an optional fixed random value.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameList : MonoBehaviour
{
    [System.Serializable]
    public class GameplayEntries
    {
        public bool deterministic;
        public int deterministicValue;
        public string[] racingList;
        public string[] maingameList;
        public float scoringScale = 1;
        public int numIterations = 3; 
        public int numGames = 3;
        public int timeBetweenMin=8;
        public int timeBetweenMax=10;
    }
    public GameplayEntries[] raceEntries;

    public GameplayEntries[] gameEntries;
    
}

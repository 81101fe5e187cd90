/*
 * Keeps every save slot in memory and reads and writes them as one binary file in the persistent
 * data path. The first instance to Awake becomes the static Instance, loads the file and survives
 * scene changes, and later copies destroy themselves. saveIndex picks the current slot, which the
 * gameData property and most helpers read. Most accessors create missing containers and pad lists
 * with fresh entries, so a non-negative index never goes out of range. Changes stay in memory
 * until SaveGame rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.IO;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class SaveSystem : MonoBehaviour
{
    public static SaveSystem Instance;

    /// <summary>
    /// Null after a missing or unreadable file until an accessor creates it.
    /// </summary>
    public MainSaveData mainSaveData;

    public int saveIndex = 0;

    public int gameIndex = 0;
    /// <summary>
    /// Never returns null for a non-negative saveIndex: with saveIndex 2 and an empty list, it
    /// appends three new GameData entries and returns the third.
    /// </summary>
    public GameData gameData 
    { 
        get
        {
            if (mainSaveData == null)
                mainSaveData = new MainSaveData();
            if (mainSaveData.gameDataList == null)
                mainSaveData.gameDataList = new List<GameData>();
            while (mainSaveData.gameDataList.Count < saveIndex + 1)
                mainSaveData.gameDataList.Add(new GameData());
            return mainSaveData.gameDataList[saveIndex];
        }
    }

    [Serializable]
    public class ArcadeScoreData
    {
        public string initials;
        public int score;
    }

    /// <summary>
    /// All progress for one slot; list and dictionary fields start out null, so they must be
    /// created before use, as the helpers here do.
    /// </summary>
    [Serializable]
    public class GameData
    {
        public int watchedIntro;
        public long numCoins;
        public long numTickets;
        public List<WorldData> worldData;
        public string arcadeInitials;
        public List<ArcadeData> arcadeData;
        public List<string> textIDUsed;
        public List<string> bossesBeaten;
        public string lastRacingGame;
        public long totalScore;
        public long unlockNextScore;
        public int unlockIndex;
        public int levelUpIndex;
        public int numSessionsPlayed;
        public long gameSegmentsPlayed;
        public int gamesSinceBonus;
        public float totalGameTimePlayed;
        public bool lastBossDefeated;
        public int numGameSwitches;

        public int mpLeftSideWon;
        public int mpRightSideWon;
        public int mpNumTies;

        public int goldTrophiesWon;
        public int silverTrophiesWon;
        public int bronzeTrophiesWon;

        public int arcadeCoins;
        public bool freeCoinsGiven;

        public DateTime lastStoreRefresh;
        public int arcadeTutorial;

        public int StatIndex;
        public int StatGameRemain;

        public bool sfxDisabled;
        public bool musicDisabled;

        public List<int> messageIndex;

        public Dictionary<string, int> scoreModifiers;
        public Dictionary<string, int> eachGamePlayed;

        public Dictionary<string, int> dailyChallengeHighScore;
        public Dictionary<string, float> speedrunChallengeHighScore;

        public List<string> lastGamesPlayed;

        public List<string> arcadesBought;
        public List<string> arcadesSelling;

        public int endGameLevelNoCheck;

        public Dictionary<string, List<ArcadeScoreData>> arcadeScoreData;
        public Dictionary<string, int> arcadeHighScores;

        public List<string> arcadesBeaten;

        public int lastNoArcadeUnlocked;
        public int arcadeSpeakIdx;

        public string initialData;
        public List<string> blackListed;
        public List<string> alwaysIncluded;
        public int timeToNextEvent;
        public int nextEventIdx;
    }

    [Serializable]
    public class ArcadeData
    {
        public int[] highScores;
        public string[] initials;
    }

    [Serializable]
    public class WorldData
    {
        public int watchedIntro;
        public int worldCompleted;
        public int worldPurchased;
        public List<int> completedLevels;
        public int watchedBossIntro;
        public List<long> highScore;

        /// <summary>
        /// Pads completedLevels with zeros up to idx before writing; with idx 4 and a two-item
        /// list, it appends three zeros and then sets the fifth entry.
        /// </summary>
        public void SetComplete(int idx, int val)
        {
            if (completedLevels == null)
                completedLevels = new List<int>();
            while (completedLevels.Count < idx + 1)
                completedLevels.Add(0);
            completedLevels[idx] = val;
        }

        /// <summary>
        /// Reads without growing the list, so a missing list or an index past the end yields 0; the
        /// while acts as an if because its body returns.
        /// </summary>
        public int GetComplete(int idx)
        {
            if (completedLevels == null)
                return 0;
            while (completedLevels.Count < idx + 1)
                return 0;
            return completedLevels[idx];
        }

        /// <summary>
        /// Same padding as SetComplete, and GetScore mirrors GetComplete, returning 0 for absent
        /// entries.
        /// </summary>
        public void SetScore(int idx, long val)
        {
            if (highScore == null)
                highScore = new List<long>();
            while (highScore.Count < idx + 1)
                highScore.Add(0);
            highScore[idx] = val;
        }

        public long GetScore(int idx)
        {
            if (highScore == null)
                return 0;
            while (highScore.Count < idx + 1)
                return 0;
            return highScore[idx];
        }
    }

    [Serializable]
    public class MainSaveData
    {
        public List<GameData> gameDataList { get; set; }
        public int defaultSaveIndex;
    }

    /// <summary>
    /// Uses local time with no zero padding, so single-digit months and days come out as one
    /// character.
    /// </summary>
    public static string GetDate()
    {
        return DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + "-" + DateTime.Now.Year.ToString();
    }

    public void SaveGame()
    {
        // Same fixed path as LoadGame; all slots share this one file.
        string savePath = Application.persistentDataPath + "/gamesave-retro.data";

        Debug.Log("Save: " + savePath);

        BinaryFormatter formatter = new BinaryFormatter();
        // FileMode.Create truncates any existing file, so each save rewrites every slot.
        FileStream stream = new FileStream(savePath, FileMode.Create);

        formatter.Serialize(stream, mainSaveData);
        stream.Close();
    }

    /// <summary>
    /// Works on the current slot through gameData and returns the stored object, so edits to it are
    /// written by the next SaveGame.
    /// </summary>
    public WorldData GetWorldData(int idx)
    {
        if (gameData.worldData == null)
            gameData.worldData = new List<WorldData>();
        while (gameData.worldData.Count < idx + 1)
            gameData.worldData.Add(new WorldData());
        return gameData.worldData[idx];
    }

    /// <summary>
    /// Padded entries are new ArcadeData objects whose arrays are still null.
    /// </summary>
    public ArcadeData GetArcadeData(int idx)
    {
        if (gameData.arcadeData == null)
            gameData.arcadeData = new List<ArcadeData>();
        while (gameData.arcadeData.Count < idx + 1)
            gameData.arcadeData.Add(new ArcadeData());
        return gameData.arcadeData[idx];
    }

    public  GameData GetSaveData()
    {
        return gameData;
    }

    /// <summary>
    /// Replaces slot idx with an empty GameData in memory only, and leaves saveIndex and the file
    /// unchanged until SaveGame runs.
    /// </summary>
    public void DeleteSaveData(int idx)
    {
        if (mainSaveData == null)
            mainSaveData = new MainSaveData();
        if (mainSaveData.gameDataList == null)
            mainSaveData.gameDataList = new List<GameData>();
        while(mainSaveData.gameDataList.Count < idx + 1)
            mainSaveData.gameDataList.Add(new GameData());
        mainSaveData.gameDataList[idx] = new GameData();
    }

    /// <summary>
    /// Changes which slot later calls read, without loading or saving anything.
    /// </summary>
    public void SetSaveSlotNo(int idx)
    {
        saveIndex = idx;
    }

    /// <summary>
    /// Pads the list the same way as gameData, but for any slot rather than saveIndex.
    /// </summary>
    public GameData GetSaveDataAtIndex(int idx)
    {
        if (mainSaveData == null)
            mainSaveData = new MainSaveData();
        if (mainSaveData.gameDataList == null)
            mainSaveData.gameDataList = new List<GameData>();
        while (mainSaveData.gameDataList.Count < idx + 1)
            mainSaveData.gameDataList.Add(new GameData());
        return mainSaveData.gameDataList[idx];
    }

    public MainSaveData GetMainSaveData()
    {
        if (mainSaveData == null)
            mainSaveData = new MainSaveData();
        return mainSaveData;
    }

    /// <summary>
    /// Sums totalScore across every slot and skips null entries.
    /// </summary>
    public int GetTotalTotalScore()
    {
        if (mainSaveData == null)
            mainSaveData = new MainSaveData();
        if (mainSaveData.gameDataList == null)
            mainSaveData.gameDataList = new List<GameData>();
        int score = 0;
        foreach(GameData data in mainSaveData.gameDataList)
        {
            if(data != null)
                score += (int)data.totalScore;
        }
        Debug.Log("Total total score: " + score);
        return score;
    }

    /// <summary>
    /// Caps arcadeCoins at 99 and returns the number actually added; with 97 coins, adding 5 stores
    /// 99 and returns 2.
    /// </summary>
    public int AddCoins(int numCoins)
    {
        int coins = GetSaveData().arcadeCoins;
        int before = coins;
        coins = Mathf.Min(numCoins + coins, 99);
        GetSaveData().arcadeCoins = coins;
        return coins - before;
    }

    /// <summary>
    /// Caps numTickets at 999999; the long sum goes through the float overload of Mathf.Min and
    /// back to long, so 999990 plus 20 stores 999999.
    /// </summary>
    public void AddTickets(int numTickets)
    {
        long tickets = GetSaveData().numTickets;
        tickets = (long)Mathf.Min(numTickets + tickets, 999999);
        GetSaveData().numTickets = tickets;
    }

    /// <summary>
    /// Creates the list as a side effect when it is missing.
    /// </summary>
    public bool IsTextIDUsed(string id)
    {
        var data = GetSaveData();
        if (data.textIDUsed == null)
            data.textIDUsed = new List<string>();
        return data.textIDUsed.Contains(id);
    }

    /// <summary>
    /// Appends without a duplicate check, so repeated calls store the id more than once;
    /// IsTextIDUsed only tests whether it is present.
    /// </summary>
    public void SetTextIDUsed(string id)
    {
        var data = GetSaveData();
        if (data.textIDUsed == null)
            data.textIDUsed = new List<string>();
        data.textIDUsed.Add(id);
    }

    /// <summary>
    /// Returns null when the file is missing, when deserializing throws, or when the result is not
    /// a MainSaveData; the finally block closes the stream in every case.
    /// </summary>
    public MainSaveData LoadGame()
    {
        string loadPath = Application.persistentDataPath + "/gamesave-retro.data";
        if (System.IO.File.Exists(loadPath))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileStream stream = new FileStream(loadPath, FileMode.Open);

            MainSaveData main = null;
            try
            {
                main = formatter.Deserialize(stream) as MainSaveData;
            }
            catch (Exception e)
            {
                Debug.LogError("Could not read save file " + loadPath + ": " + e.Message);
            }
            finally
            {
                stream.Close();
            }

            return main;
        }
        Debug.LogError("Save file not found in " + loadPath);
        return null;
    }

    /// <summary>
    /// Later copies are destroyed before they load, so the file is read only once, by the instance
    /// that persists across scenes.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        mainSaveData = LoadGame();
        DontDestroyOnLoad(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

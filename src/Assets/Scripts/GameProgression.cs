/*
 * Chooses which minigames make up a play session and records each session's results. The selection
 * methods filter InputManager's progression table by unlock level, drop names prefixed "Boss_" or
 * "Long_", and split the rest into racing and non-racing pools. GetGameList also applies the
 * save's blacklist, recent-play history and any unlocked level before drawing one racing game and
 * three to five others. Commit runs after a session: it adds the score to the save data, tops up
 * arcade coins, pushes the total to Steam stats, and updates the play history and score modifiers
 * that the next selection reads.
 */
using Steamworks;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameProgression : MonoBehaviour
{
	public GameList gameList;

	/// <summary>
	/// Compares names case-insensitively against InputManager's icon table and returns the first
	/// match's sprite, or null when none matches.
	/// </summary>
	public Sprite GetIcon(string gameName)
	{
		foreach (var item in InputManager.Instance.gameIcons)
		{
			if (gameName.ToLower() == item.gameName.ToLower())
			{
				return item.sprite;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the racing games available at the player's level, leaving out the currently unlocked
	/// level; the parameterless GetGameList below uses the same filter but returns the non-racing
	/// pool.
	/// </summary>
	public List<string> GetRacingList()
	{
		// The stored level index is zero-based while unlockLevel is compared one-based, so index 0
		// admits entries whose unlockLevel is 1 or less.
		int levelNo = InputManager.Instance.GetPlayerLevelIndex() + 1;
		List<string> subRacingList = new List<string>();
		List<string> subList = new List<string>();
		string unlockedLevelName = InputManager.Instance.GetUnlockedLevelName();
		foreach (InputManager.GameProgression prog in InputManager.Instance.progression)
		{
			if (levelNo >= prog.unlockLevel && prog.gameName != unlockedLevelName && !prog.gameName.StartsWith("Boss_") && !prog.gameName.StartsWith("Long_"))
			{
				if (prog.genre == "Racing")
					subRacingList.Add(prog.gameName);
				else
					subList.Add(prog.gameName);
			}
		}

		return subRacingList;
	}

	public List<string> GetGameList()
	{
		int levelNo = InputManager.Instance.GetPlayerLevelIndex() + 1;
		List<string> subRacingList = new List<string>();
		List<string> subList = new List<string>();
		string unlockedLevelName = InputManager.Instance.GetUnlockedLevelName();
		foreach (InputManager.GameProgression prog in InputManager.Instance.progression)
		{
			if (levelNo >= prog.unlockLevel && prog.gameName != unlockedLevelName && !prog.gameName.StartsWith("Boss_") && !prog.gameName.StartsWith("Long_"))
			{
				if (prog.genre == "Racing")
					subRacingList.Add(prog.gameName);
				else
					subList.Add(prog.gameName);
			}
		}

		return subList;
	}

	public static bool UseDebugLevel = false;
	public static int DebugLevel;

	/// <summary>
	/// Builds a challenge set from a seed: the same deterministicValue and level over the same
	/// progression table give the same racing game and three distinct non-racing games. Unlike
	/// GetGameList, it ignores the blacklist, the unlocked level and the play history.
	/// </summary>
	public string[] GetChallengeGameList(out string racingName, int deterministicValue, int levelNo = -1)
	{
		List<string> subRacingList = new List<string>();
		List<string> subList = new List<string>();

		InputManager.Instance.SetGameplayLevelIndex(levelNo);
		levelNo += 1;
		foreach (InputManager.GameProgression prog in InputManager.Instance.progression)
		{
			if (levelNo >= prog.unlockLevel && !prog.gameName.StartsWith("Boss_") && !prog.gameName.StartsWith("Long_"))
			{
				if (prog.genre == "Racing")
					subRacingList.Add(prog.gameName);
				else
					subList.Add(prog.gameName);
			}
		}

		// InitState reseeds UnityEngine.Random's shared state, so random draws made afterward
		// elsewhere also follow from this seed.
		Random.InitState(deterministicValue);

		racingName = subRacingList[Random.Range(0, subRacingList.Count)];

		List<string> returnVals = new List<string>();
		// Each pick is removed from the pool so the three games are distinct; the pool must hold
		// at least three games, because an empty list cannot be indexed.
		for (int i = 0; i < 3; i++)
		{
			string nVal = subList[Random.Range(0, subList.Count)];
			returnVals.Add(nVal);
			subList.Remove(nVal);
		}

		return returnVals.ToArray();
	}

	public static bool FromMainGame = false;

	/// <summary>
	/// A negative levelNo means the player's current level. In multiplayer the unlocked level, the
	/// repeat-race check and the history trimming are all skipped.
	/// </summary>
	public string[] GetGameList(out string racingName, out string bonusGameName, int levelNo = -1, bool multiplayer = false)
	{
		if (levelNo < 0)
		{
			levelNo = InputManager.Instance.GetPlayerLevelIndex();
		}

		string unlockedLevelName = null;

		if (!multiplayer)
			unlockedLevelName = InputManager.Instance.GetUnlockedLevelName();

		bonusGameName = "";

		InputManager.Instance.SetGameplayLevelIndex(levelNo);
		levelNo += 1;
		List<string> subRacingList = new List<string>();
		List<string> subList = new List<string>();
		List<string> subBonusList = new List<string>();
		SaveSystem.GameData saveData = SaveSystem.Instance.GetSaveData();

		int maxLevel = Mathf.Min(levelNo, InputManager.Instance.GetMaxLevelIndex() + 1);

		foreach (InputManager.GameProgression prog in InputManager.Instance.progression)
		{
			if (levelNo >= prog.unlockLevel && !prog.gameName.StartsWith("Boss_") && !prog.gameName.StartsWith("Long_"))
			{
				if (prog.genre == "Racing")
					subRacingList.Add(prog.gameName);
				else
					subList.Add(prog.gameName);
			}
		}

		// Each blacklisted name is removed from whichever pool holds it; a name found in neither
		// pool is only logged.
		if (saveData.blackListed != null)
		{
			foreach (string name in saveData.blackListed)
			{
				if (subList.Contains(name))
				{
					subList.Remove(name);
				}
				else if (subRacingList.Contains(name))
				{
					subRacingList.Remove(name);
				}
				else
				{
					Debug.LogError("Blacklist: Unable to find: " + name);
				}
			}
		}

		// Skips last session's race only while another racing game remains, so a single racing
		// option can still be chosen.
		if (!multiplayer)
			if (subRacingList.Count >= 2 && subRacingList.Contains(saveData.lastRacingGame))
				subRacingList.Remove(saveData.lastRacingGame);

		racingName = subRacingList[Random.Range(0, subRacingList.Count)];

		if (unlockedLevelName == null)
			unlockedLevelName = "";

		List<string> subReturn = new List<string>();

		// A Boss_ or Long_ unlock replaces the whole session: no racing game, and only that entry
		// is returned.
		if (unlockedLevelName.StartsWith("Boss_") || unlockedLevelName.StartsWith("Long_"))
		{
			racingName = "";
			subReturn = new List<string>();
			subReturn.Add(unlockedLevelName);
			return subReturn.ToArray();
		}

		// A Race_ unlock overrides the drawn race. Any other unlock is placed first and also added
		// to the pool; the duplicate check in the draw loop keeps it from being picked twice.
		if (unlockedLevelName.StartsWith("Race_"))
		{
			racingName = unlockedLevelName;
		}
		else if (!string.IsNullOrEmpty(unlockedLevelName))
		{
			subReturn.Add(unlockedLevelName);
			subList.Add(unlockedLevelName);
		}

		// A Bonus_ unlock becomes the bonus game and resets the counter that Commit increments
		// each session. Otherwise a bonus is drawn only after three or more sessions, with
		// one-in-three odds.
		if (unlockedLevelName.StartsWith("Bonus_"))
		{
			bonusGameName = unlockedLevelName;
			saveData.gamesSinceBonus = 0;
		}
		else if (subBonusList.Count > 0 && saveData.gamesSinceBonus >= 3 && Random.Range(0, 3) == 1)
		{
			bonusGameName = subBonusList[Random.Range(0, subBonusList.Count)];
		}

		// Session size grows with the one-based level: numSubs is 3 up to level 7, 4 from level 8,
		// and 5 from level 26. randNum is drawn from 3..numSubs inclusive, because the integer
		// Random.Range excludes its max; for example, level 10 gives 3 or 4.
		int numSubs = 3;

		if (levelNo > 7)
			numSubs += 1;

		if (levelNo > 25)
			numSubs += 1;

		int randNum = Random.Range(3, numSubs + 1);

		int iterationCheck = 0;

		if (saveData.lastGamesPlayed == null)
			saveData.lastGamesPlayed = new List<string>();

		// With more than five candidates, games from the newest subList.Count / 3 history entries
		// are dropped, after mapping each through GetGameNameFromSub. A removal happens only while
		// the pool still exceeds randNum; for example, 12 candidates check the last 4 entries.
		if (saveData.lastGamesPlayed != null && subList.Count > 5 && !multiplayer)
		{
			int numToTrim = subList.Count / 3;

			for (int i = saveData.lastGamesPlayed.Count - 1; i >= Mathf.Max(0, saveData.lastGamesPlayed.Count - numToTrim); i--)
			{
				string gameName = InputManager.Instance.GetGameNameFromSub(saveData.lastGamesPlayed[i]);
				if (subList.Contains(gameName) && subList.Count > randNum)
				{
					subList.Remove(gameName);
				}
			}
		}

		// Draws until randNum distinct games are collected. The iteration cap ends the loop if the
		// pool holds fewer distinct names than randNum, returning a short list and logging an
		// error.
		while (subReturn.Count < randNum && iterationCheck <= 100000)
		{
			string val = subList[Random.Range(0, subList.Count)];

			bool canAdd = true;
			for (int i = 0; i < subReturn.Count; i++)
			{
				if (val == subReturn[i])
					canAdd = false;
			}

			if (canAdd)
				subReturn.Add(val);

			iterationCheck += 1;

		}

		if (iterationCheck > 100000)
			Debug.LogError("Iteration failure in picking games.");

		// Saved so the next single-player call can avoid repeating this race.
		if (!multiplayer)
			saveData.lastRacingGame = racingName;

		return subReturn.ToArray();

	}

	/// <summary>
	/// addedScore feeds unlockNextScore in normal play, or only the per-leaderboard high score in
	/// challenge mode; in both cases it is added to totalScore.
	/// </summary>
	public void Commit(long addedScore)
	{
		SaveSystem.GameData saveData = SaveSystem.Instance.GetSaveData();
		saveData.gamesSinceBonus += 1;
		saveData.numSessionsPlayed += 1;

		SaveSystem.Instance.GetSaveData().levelUpIndex = SaveSystem.Instance.GetSaveData().unlockIndex;

		int tokensEarned = 0;

		if (!MainGameSystem.isDailyChallenge)
		{
			saveData.unlockNextScore += addedScore + tokensEarned;
			Debug.Log("UNLOCK ADD: " + addedScore + tokensEarned);
		}
		else
		{
			if (saveData.dailyChallengeHighScore == null)
				saveData.dailyChallengeHighScore = new Dictionary<string, int>();

			if (!saveData.dailyChallengeHighScore.ContainsKey(ChallengeModes.challengeLeaderboardName))
				saveData.dailyChallengeHighScore.Add(ChallengeModes.challengeLeaderboardName, 0);

			if (saveData.dailyChallengeHighScore[ChallengeModes.challengeLeaderboardName] < addedScore)
				saveData.dailyChallengeHighScore[ChallengeModes.challengeLeaderboardName] = (int)addedScore;
		}


		saveData.totalScore += addedScore + tokensEarned;

		Debug.Log("TOTAL SCORE: " + saveData.totalScore + " (+" + addedScore + ")");

		int coinsBeforeDrop = saveData.arcadeCoins;
		// Each session grants trophyValue + 2 coins, capped at 99, and extraCoins holds what was
		// actually added. For example, 97 coins with trophyValue 3 end at 99, so extraCoins is 2.
		saveData.arcadeCoins = Mathf.Min(saveData.arcadeCoins + MainGameSystem.trophyValue + 2, 99);
		MainGameSystem.extraCoins = saveData.arcadeCoins - coinsBeforeDrop;
		MainGameSystem.rewardCoins = true;

		// Any exception from the Steam calls is ignored so the history and modifier updates below
		// still run.
		try
		{
			SteamUserStats.SetStat("total_score", SaveSystem.Instance.GetTotalTotalScore());
			SteamUserStats.StoreStats();
		}
		catch (System.Exception)
		{

		}

		if (saveData.lastGamesPlayed == null)
			saveData.lastGamesPlayed = new List<string>();

		if (saveData.eachGamePlayed == null)
			saveData.eachGamePlayed = new Dictionary<string, int>();

		if (saveData.scoreModifiers == null)
			saveData.scoreModifiers = new Dictionary<string, int>();

		if (InputManager.Instance.lastScoreTracker != null)
		{
			foreach (KeyValuePair<string, int> val in InputManager.Instance.lastScoreTracker)
			{
				if (!string.IsNullOrEmpty(val.Key))
				{
					if (saveData.lastGamesPlayed.Contains(val.Key))
					{
						//Order is LIFO - last in first out, so in order to have this show up at the front of the list, remove it first then add it at the end
						saveData.lastGamesPlayed.Remove(val.Key);
					}

					saveData.lastGamesPlayed.Add(val.Key);

					if (!saveData.eachGamePlayed.ContainsKey(val.Key))
						saveData.eachGamePlayed.Add(val.Key, 0);

					saveData.eachGamePlayed[val.Key] += 1;

					if (!saveData.scoreModifiers.ContainsKey(val.Key))
						saveData.scoreModifiers.Add(val.Key, 0);

					// Adaptive target: a score more than 500 below the adjusted target lowers that
					// game's modifier by 100 (floor -500), and one more than 500 above raises it
					// by 100. For example, with target 2000, modifier 0 and score 1200, 1200 <
					// 1500, so the modifier becomes -100.
					int target = InputManager.Instance.GetScoreTarget(val.Key, true);

					if (target > 0)
					{
						target = target + saveData.scoreModifiers[val.Key];

						if (val.Value < target - 500)
						{
							saveData.scoreModifiers[val.Key] = Mathf.Max(saveData.scoreModifiers[val.Key] - 100, -500);
						}

						if (val.Value > target + 500)
						{
							saveData.scoreModifiers[val.Key] = saveData.scoreModifiers[val.Key] + 100;
						}
					}
				}
			}
		}
	}
}

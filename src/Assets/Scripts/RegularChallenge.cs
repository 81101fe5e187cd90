/*
 * A pipe collectable that starts a challenge run: a character jumping upward into it is sent up
 * the pipe, and one second later the MainGame scene loads with a game list built from this
 * object's settings. On its first Update it reads the save data and shows the stored challenge
 * score or speedrun time for leaderboardName on score. SpeedRun challenges replace the configured
 * games with up to eight shuffled unlocked games. All settings reach the next scene through static
 * MainGameSystem fields set just before loading.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class RegularChallenge : Collectable
{
	public ChallengeModes ChallengeMode; // Legacy: No longer used
	public enum ChallengeType { Challenge, SpeedRun, IntenseSpeedRun };
	public ChallengeType challengeType; 
	public string leaderboardName;
	public int deterministicValue; // Deterministic value for RNG
	public string racingName;
	public string[] gameNames;
	public Score score;

	/// <summary>
	/// Set when a character enters the pipe; while set, Collect ignores further characters.
	/// </summary>
	PlatformerCharacter inPipeChar;
	/// <summary>
	/// Countdown in seconds until StartGame; zero or less means idle.
	/// </summary>
	float timer;
	/// <summary>
	/// Makes the save-data lookup run only once, on the first Update after Start.
	/// </summary>
	bool setScore;

	void Awake()
	{
	}
	void Start ()
	{
		setScore = true;
	}

	public void ClearCharacterInPipe()
	{
	}

	public override void Collect(GameObject character)
	{
		// Only a character moving upward enters the pipe.
		if (character.GetComponent<PlatformerCharacter>().GetJumpVelocity() > 0f && inPipeChar == null)
		{
			character.GetComponent<PlatformerCharacter>().GoUpPipe(transform.position.x);
			inPipeChar = character.GetComponent<PlatformerCharacter>();
			timer = 1f;
		}
	}
	
	void Update ()
	{
		if (timer > 0f)
		{
			timer -= Time.deltaTime;
			// After it runs out, the timer stays at or below zero, so StartGame runs only once.
			if (timer <= 0f)
			{
				Debug.Log("LOAD");
				StartGame();
			}
		}

		if (setScore)
		{
			if (SaveSystem.Instance != null)
			{
				SaveSystem.GameData d = SaveSystem.Instance.GetSaveData();
				{
					if (d != null)
					{
						if (d.dailyChallengeHighScore != null)
						{
							if (d.dailyChallengeHighScore.ContainsKey(leaderboardName))
							{
								score.score = d.dailyChallengeHighScore[leaderboardName];
								score.SetScore();
							}
						}

						if (d.speedrunChallengeHighScore != null)
						{
							if (d.speedrunChallengeHighScore.ContainsKey(leaderboardName))
							{
								// Speedrun records are stored in seconds and shown as mm:ss text.
								score.SetString(GetTimeString(d.speedrunChallengeHighScore[leaderboardName]));
							}
						}
					}
				}

			}
			// Cleared even when no save system exists, so the lookup is never retried.
			setScore = false;
		}
	}

	string GetTimeString(float ctime)
	{
		// Packs minutes and seconds as minutes*100+seconds, e.g. 125.7 s gives 2*100+5 = 205,
		// shown as "02:05".
		int intt = ((int)ctime % 60) + ((((int)ctime) / 60) * 100);
		// Caps the display at 99:59.
		if (intt > 9959)
			intt = 9959;

		return ((intt / 100).ToString("00") + ":" + (intt % 100).ToString("00"));
	}

	void StartGame()
	{
		GameList.GameplayEntries games = new GameList.GameplayEntries();
		games.maingameList = gameNames;
		games.racingList = new string[1];
		games.racingList[0] = racingName;
		games.numGames = gameNames.Length;
		games.numIterations = 3;
		games.scoringScale = 1f;
		games.timeBetweenMax = 10;
		games.timeBetweenMin = 10;
		games.deterministic = true;
		games.deterministicValue = deterministicValue;

		if (challengeType == ChallengeType.SpeedRun)
		{
			MainGameSystem.curEvent = 100;

			// Let's create the SPEEDRUN challenge here
			int maxLevel = InputManager.Instance.GetPlayerLevelIndex() + 1;
			List<string> speedrunListGames = new List<string>();
			foreach (InputManager.GameProgression p in InputManager.Instance.progression)
			{
				if (maxLevel >= p.unlockLevel && p.gameName.StartsWith("Boss_") == false && p.gameName.StartsWith("Long_") == false && p.genre != "Racing")
				{
					speedrunListGames.Add(p.gameName);
				}
			}

			// Fisher–Yates shuffle driven by Unity's Random, not by deterministicValue.
			for (int i = 0; i < speedrunListGames.Count; i++)
			{
				var t = speedrunListGames[i];
				var r = UnityEngine.Random.Range(i, speedrunListGames.Count);
				speedrunListGames[i] = speedrunListGames[r];
				speedrunListGames[r] = t;
			}

			// Takes up to eight games; with no eligible game, the list is empty.
			games.maingameList = speedrunListGames.GetRange(0, Mathf.Min(8, speedrunListGames.Count)).ToArray();
			games.numGames = games.maingameList.Length;
		}
		else if (challengeType == ChallengeType.IntenseSpeedRun)
		{
			MainGameSystem.curEvent = 101;
		}
		else
		{
			// Only regular challenges pass the seed to MainGameSystem.
			MainGameSystem.deterministicValue = deterministicValue;
		}

		// Static handoff to the next scene; these must be set before LoadScene.
		ChallengeModes.challengeLeaderboardName = leaderboardName;
		MainGameSystem.gameplayListData = games;
		MainGameSystem.returnGameScene = "MainMenu";
		MainGameSystem.rewardCoins = true;
		MainGameSystem.progressionScore = true;
		MainGameSystem.isDailyChallenge = true;
		SceneManager.LoadScene("MainGame");
	}
}

// The results screen of a main session (EndGame): the static screen, then the player's score against the gold, silver
// and bronze targets, the trophy won, and "congratulations" or "try again"; a held button returns to the session's
// return scene.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class EndGameScene
{
    static EndGame current;

    public static void Register() => Registry.Scene("EndGame", () => current = Create(), Shows);

    public static EndGame Create()
    {
        var root = new GameObject("EndGame");
        root.SetActive(false);
        var end = root.AddComponent<EndGame>();
        end.staticScreen = Child(root, "Static");
        end.staticAudio = Child<AudioSource>(root, "StaticAudio");
        end.music = Child<AudioSource>(root, "Music");
        end.tryAgainmusic = Child<AudioSource>(root, "TryAgainMusic");
        end.tileMap = Child<Tilemap>(root, "Background");
        end.color1 = Color.white;
        end.color2 = Color.yellow;
        end.props = Child(root, "Props");
        end.congrats = Child(end.props, "Congrats");
        end.tryAgain = Child(end.props, "TryAgain");
        end.opponents = Enumerable.Range(0, 4).Select(i => Child(end.props, "Opponent" + i)).ToArray();
        end.players = Enumerable.Range(0, 4).Select(i => Child(end.props, "Player" + i)).ToArray();
        foreach (var player in end.players) Child(player, "Bonus");
        end.mainScore = Child(end.props, "MainScore");
        end.mainTime = Child(end.props, "MainTime");
        end.challengeScore = Child(end.props, "ChallengeScore");
        end.scoreGold = Digits(end.mainScore, "Gold");
        end.scoreSilver = Digits(end.mainScore, "Silver");
        end.scoreBronze = Digits(end.mainScore, "Bronze");
        end.playerScore = Digits(end.mainScore, "Player");
        end.prevScore = Digits(end.challengeScore, "Previous");
        end.nextScore = Digits(end.challengeScore, "Next");
        end.mainTime.SetActive(false);
        end.challengeScore.SetActive(false);
        root.SetActive(true);
        return end;
    }

    // A row of score digits that stays on screen.
    public static Score Digits(GameObject parent, string name)
    {
        var score = Child<Score>(parent, name);
        score.digit = Child<SpriteRenderer>(score.gameObject, "Digit");
        score.permanent = true;
        score.setOnStart = false;
        return score;
    }

    // The score against the targets and the trophy the player holds up, once the static has gone.
    static string Shows()
    {
        if (current == null) return "";
        if (current.staticScreen.activeSelf) return "static";
        int trophy = System.Array.FindIndex(current.players, p => p.activeSelf);
        return $"score={current.playerScore.score} gold={current.scoreGold.score} silver={current.scoreSilver.score} " +
               $"bronze={current.scoreBronze.score} trophy={new[] { "none", "bronze", "silver", "gold" }[trophy]} " +
               (current.congrats.activeSelf ? "congratulations" : "try again");
    }
}

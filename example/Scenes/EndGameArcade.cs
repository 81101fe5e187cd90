// The arcade results scene: EndGameArcade with its table of eight high scores (a marker tile at the start of each row,
// the row's background for the player's place) and the "enter your initials" prompt.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class EndGameArcadeScene
{
    public static void Register() => Registry.Scene("EndGameArcade", () => Create(), Shows);

    static EndGameArcade current;

    public static EndGameArcade Create()
    {
        var root = new GameObject("EndGameArcade");
        root.SetActive(false);
        var end = root.AddComponent<EndGameArcade>();
        end.music = Child<AudioSource>(root, "Music");
        end.scoreTick = Child<AudioSource>(root, "ScoreTick");
        end.staticAudio = Child<AudioSource>(root, "Static");
        end.scoreTileMapPos = Blank("scorePos");
        end.scoreTileMapBlank = Blank("scoreBlank");
        end.yourScoreBG = Blank("yourScore");
        end.scoreTileMap = Tiles(root, "Scores");
        end.scoreBGTileMap = Tiles(root, "ScoresBG", Blank("scoreBG"), -7, 0, 30, 7);
        for (int row = 0; row < 8; row++)
            end.scoreTileMap.SetTile(new Vector3Int(0, 7 - row, 0), Tile(end.scoreTileMapPos));
        end.enterInitials = Child(root, "EnterInitials");
        end.hiScoreNames = new[] { "ACE", "BOB", "CAT", "DAN", "EVE", "FOX", "GUS", "HAL" };
        end.gameIcon = Child<SpriteRenderer>(root, "GameIcon");
        root.SetActive(true);
        return current = end;
    }

    // The table as the player reads it: each row's score and initials, the player's row marked with *.
    static string Shows()
    {
        if (current == null) return "";
        var rows = Enumerable.Range(0, 8).Select(i => Row(current, i)).Where(r => r != "").ToList();
        return "table=" + string.Join(",", rows) + (current.enterInitials.activeSelf ? " enter-initials" : "");
    }

    static string Row(EndGameArcade end, int i)
    {
        string row = Text(end.scoreTileMap, 0, 7 - i, 18);
        while (row.Contains("  ")) row = row.Replace("  ", " ");
        bool mine = end.scoreBGTileMap.GetTile<Tile>(new Vector3Int(0, 7 - i, 0)).sprite == end.yourScoreBG;
        return row.Replace(' ', ':') + (mine ? "*" : "");
    }
}

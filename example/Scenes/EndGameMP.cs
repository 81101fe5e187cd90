// The results screen of a two-player session (EndGameMP): each game's score of the left and right player written
// side by side with the running totals, then the winner held up (or a tie); each player presses their button to go
// back to the session's return scene.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class EndGameMPScene
{
    static EndGameMP current;

    public static void Register() => Registry.Scene("EndGameMP", () => current = Create(), Shows);

    // The score table: a marked cell for the left and the right score of each of six games, then of the totals.
    public static EndGameMP Create()
    {
        var root = new GameObject("EndGameMP");
        root.SetActive(false);
        var end = root.AddComponent<EndGameMP>();
        end.staticScreen = Child(root, "Static");
        end.staticAudio = Child<AudioSource>(root, "StaticAudio");
        end.music = Child<AudioSource>(root, "Music");
        end.scoreTick = Child<AudioSource>(root, "ScoreTick");
        end.tileMap = Child<Tilemap>(root, "Background");
        end.color1 = Color.white;
        end.color2 = Color.yellow;
        end.scoreTileMapPos = Blank("scorePos");
        end.scoreTileMapBlank = Blank("scoreBlank");
        end.scoreTileMap = Tiles(root, "Scores", end.scoreTileMapPos, 0, 0, 0, 6);
        Fill(end.scoreTileMap, end.scoreTileMapPos, 10, 0, 10, 6);
        end.gameProgression = root.AddComponent<GameProgression>();
        end.gameIcon = Child<SpriteRenderer>(root, "GameIcon");
        end.gameIcon.gameObject.SetActive(false);
        end.iconOfs = new Vector3(-1, 0, 0);
        end.leftPlayer = Child(root, "LeftPlayer", -4, 0);
        end.rightPlayer = Child(root, "RightPlayer", 4, 0);
        end.playerGoldA = Child(root, "PlayerGoldA");
        end.playerGoldB = Child(root, "PlayerGoldB");
        end.playerRejected = Child(root, "PlayerRejected");
        end.winLeft = Child(root, "WinLeft");
        end.winRight = Child(root, "WinRight");
        end.tie = Child(root, "Tie");
        end.buttonLeft = Child(root, "ButtonLeft");
        end.buttonRight = Child(root, "ButtonRight");
        foreach (var go in new[] { end.playerGoldA, end.playerGoldB, end.playerRejected, end.winLeft, end.winRight, end.tie, end.buttonLeft, end.buttonRight })
            go.SetActive(false);
        root.SetActive(true);
        return end;
    }

    // The totals written in the table, then the winner once held up, and the buttons still to press.
    static string Shows()
    {
        if (current == null) return "";
        if (current.staticScreen.activeSelf) return "static";
        string line = $"left={Number(current.scoreTileMap, 0)} right={Number(current.scoreTileMap, 10)}";
        if (current.playerGoldB.activeSelf) line += " winner=tie";
        else if (current.playerRejected.activeSelf)
            line += " winner=" + (current.playerRejected.transform.position.x == current.rightPlayer.transform.position.x ? "left" : "right");
        if (current.buttonLeft.activeSelf) line += " press-left";
        if (current.buttonRight.activeSelf) line += " press-right";
        return line;
    }

    // The number written at a cell of the table, in the tile font's digits.
    static string Number(Tilemap map, int x) =>
        string.Concat(Enumerable.Range(x, 8).Select(i => Array.IndexOf(InputManager.Instance.numbers, map.GetTile<Tile>(new Vector3Int(i, 0, 0))?.sprite))
            .TakeWhile(d => d >= 0));
}

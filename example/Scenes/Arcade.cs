// The coin-op cabinet (the "Arcade" scene that its cabinet in the arcade hall opens): ArcadeSystem with the cabinet's
// coin, ticket, score and life digits, and one ArcadeGame attract screen (title, "insert coin", the table of ten high
// scores, the game-over screen with the tickets won) for the game it plays, HShooter, whose player loses the lives
// that the cabinet counts.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class ArcadeScene
{
    // The cabinet's entry in the arcade catalogue (with its icons): a cabinet of the hall whose entry names this scene
    // opens it; added before the games' entries, it comes after ShootingGallery's, the first.
    public static void Register()
    {
        Registry.Scene("Arcade", () => Create("HShooter"), Shows);
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "CoinOp", arcadePrefabName = "scene:Arcade", topScore = 1000, gameplayLevel = 20, pregameTransition = "", progression = ""
        });
        Registry.Icons.Add(new InputManager.GameIcons
        {
            gameName = "CoinOp", sprite = Blank("CoinOp"), arcade = Blank("CoinOpArcade"), arcadeScreen1 = Blank("CoinOpScreen1"), arcadeScreen2 = Blank("CoinOpScreen2")
        });
    }

    static ArcadeSystem current;

    public static ArcadeSystem Create(string game)
    {
        var root = new GameObject("Arcade");
        root.SetActive(false);
        root.AddComponent<ArcadeAssets>();
        var sys = root.AddComponent<ArcadeSystem>();
        sys.testGameName = game;
        sys.staticScreen = Child(root, "Static");
        sys.mainCamera = Child(root, "MainCamera");
        sys.staticAudio = Child<AudioSource>(root, "StaticAudio");
        sys.canvas = Child(root, "Canvas");
        sys.scoreImages = Images(sys.canvas, "Score", 6);
        sys.timerImages = Images(sys.canvas, "Life", 3);
        sys.coinsBase = Child(sys.canvas, "Coins");
        sys.ticketsBase = Child(sys.canvas, "Tickets");
        sys.coinImages = Images(sys.coinsBase, "Coin", 2);
        sys.ticketsImages = Images(sys.ticketsBase, "Ticket", 6);
        sys.scoreSprites = Blanks("", 10);
        sys.pauseMenu = PauseMenu(root);
        sys.coin = Clip("coin");
        sys.ticket = Clip("ticket");

        // The attract screen: the high-score rows (a marker for the score and one for the initials on each of ten rows)
        // and the game-over screen's marker for the tickets won.
        var screen = Child(root, "Attract");
        var attract = screen.AddComponent<ArcadeGame>();
        Sprite marker = InputManager.Instance.globalReplaceSprite;
        attract.bg = Tiles(screen, "Background", Blank("bg"), 0, 0, 19, 9);
        attract.title = Tiles(screen, "Title", Blank("title"), 5, 6, 14, 7);
        attract.insertCoin = Tiles(screen, "InsertCoin", Blank("insertCoin"), 6, 2, 13, 2);
        attract.hiScore = Tiles(screen, "HiScore");
        for (int row = 0; row < 10; row++)
        {
            attract.hiScore.SetTile(new Vector3Int(0, 9 - row, 0), Tile(marker));
            attract.hiScore.SetTile(new Vector3Int(8, 9 - row, 0), Tile(marker));
        }
        attract.gameover = Tiles(screen, "GameOver", marker, 0, 5, 0, 5);
        attract.life = Blank("life");
        attract.gameoverClip = Clip("gameover");
        screen.SetActive(false);
        sys.arcadeGames = new[]
        {
            new ArcadeSystem.ArcadeGameDef
            {
                gameName = game, saveIndex = 0, arcadeGame = attract, scoreColor = Color.white, initialColor = Color.white,
                defaultHighScores = Enumerable.Range(0, 10).Select(i => 1000 - i * 100).ToArray(),
                defaultInitials = new[] { "ACE", "BOB", "CAT", "DAN", "EVE", "FOX", "GUS", "HAL", "IVY", "JO" },
            }
        };
        root.SetActive(true);
        return current = sys;
    }

    static string Digits(Image[] images) => string.Concat(images.Select(i => i.sprite == null ? "0" : i.sprite.name));

    // What the cabinet shows: its attract screen (title, insert coin, the high-score table, game over with the tickets
    // won) or the game, the coins or tickets counter, the score and the lives.
    static string Shows()
    {
        if (current == null || !current.arcadeGames[0].arcadeGame.gameObject.activeSelf && !EngineHost.Live<Game>().Any()) return "";
        var attract = current.arcadeGames[0].arcadeGame;
        string s = "";
        if (!attract.gameObject.activeSelf) s = "screen=play";
        else if (attract.gameover.gameObject.activeSelf) s = "screen=game-over " + Text(attract.gameover, 0, 5, 14).Replace(' ', '_');
        else if (attract.hiScore.gameObject.activeSelf)
            s = "screen=hiscores " + string.Join(",", Enumerable.Range(0, 10).Select(i => Regex.Replace(Text(attract.hiScore, 0, 9 - i, 12), " +", ":")));
        else s = "screen=title";
        s += current.coinsBase.activeSelf ? " coins=" + Digits(current.coinImages) : " tickets=" + Digits(current.ticketsImages);
        s += " score=" + Digits(current.scoreImages);
        if (!attract.gameObject.activeSelf) s += " lives=" + current.timerImages.Count(i => i.gameObject.activeSelf);
        return s;
    }
}

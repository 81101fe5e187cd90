// The hub's settings room (MainMenuScene.SettingsRoom), where the settings pipe leads and a challenge returns
// (MainMenuManager.returnState 3): the daily challenge's pipe (ChallengeModes: today's fixed-seed session, its best and
// the time left in the day) and a regular challenge's pipe (RegularChallenge), the block that shows the daily board
// (DisableToggle DailyChallengeLeaderboard), and the sound and music blocks (DisableToggle SFX, Music), each hit from
// below by a jump; at the room's right edge, where the character stops, the speed run's pipe (RegularChallenge
// SpeedRun, curEvent 100), and on the way back from there, between the others, the block that shows the regular
// challenge's board (DisableToggle ChallengeLeaderboard) and the intense speed run's pipe (IntenseSpeedRun, 101). The board is a tilemap whose separator tiles mark where ChallengeModes writes: the left arrow, the
// title and the right arrow on the top row, ten rows of entries, then five rows of the top of the board.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public class MainMenuSettings
{
    public const string ChallengeBoard = "challenge_1", SpeedRunBoard = "speedRun", IntenseBoard = "intenseSpeedRun";
    public ChallengeModes daily;
    public RegularChallenge challenge, speedRun, intenseSpeedRun;
    public DisableToggle dailyBoard, sfx, music, challengeBoard;

    public static MainMenuSettings Create(GameObject root, MainMenuManager manager, GameProgression progression, float x)
    {
        var s = new MainMenuSettings();
        var daily = s.daily = Box(root, "DailyPipe", x - 2 * MainMenuScene.Step, 2.5f, 1, 1, 7).gameObject.AddComponent<ChallengeModes>();
        Sprite(daily.gameObject, "Sprite");
        daily.gameProgression = progression;
        daily.playList = Child<GameList>(daily.gameObject, "PlayList");
        daily.isDailyChallenge = true;
        daily.useUniqueDaily = true;
        daily.character = manager.character;
        daily.score = Child<Score>(daily.gameObject, "Best", 0, 1.5f);
        daily.score.digit = Sprite(daily.score.gameObject, "Digit");
        daily.score.permanent = true;
        daily.digit = Sprite(daily.gameObject, "TimeLeft", 0, 2);
        daily.leaderboardButton = Sprite(daily.gameObject, "BoardSign", 1, 0).gameObject;
        daily.separator = Blank("separator");
        daily.blank = Blank("boardBlank");
        daily.left = Blank("boardLeft");
        daily.right = Blank("boardRight");
        daily.up = Blank("boardUp");
        daily.down = Blank("boardDown");
        daily.leaderboard = Board(root, "Leaderboard", daily.separator, 10, 5);
        daily.leaderboardFriends = Board(root, "LeaderboardFriends", daily.separator, 18, 0);
        daily.pleaseWait = Hidden(Sprite(root, "PleaseWait", x, 3).gameObject);

        var challenge = s.challenge = Challenge(root, "ChallengePipe", x, RegularChallenge.ChallengeType.Challenge, ChallengeBoard);
        var games = InputManager.Instance.progression.Where(p => p.unlockLevel <= 1 && !p.gameName.StartsWith("Boss_") && !p.gameName.StartsWith("Long_"));
        challenge.gameNames = games.Where(p => p.genre != "Racing").Select(p => p.gameName).Take(3).ToArray();
        challenge.racingName = games.Where(p => p.genre == "Racing").Select(p => p.gameName).FirstOrDefault();

        s.dailyBoard = Block(root, "DailyBoardBlock", x - MainMenuScene.Step, DisableToggle.DisableType.DailyChallengeLeaderboard);
        s.dailyBoard.challengeMode = daily;
        s.sfx = Block(root, "SFXBlock", x + MainMenuScene.Step, DisableToggle.DisableType.SFX);
        s.music = Block(root, "MusicBlock", x + 2 * MainMenuScene.Step, DisableToggle.DisableType.Music);
        s.speedRun = Challenge(root, "SpeedRunPipe", x + 6.5f, RegularChallenge.ChallengeType.SpeedRun, SpeedRunBoard, 0.5f);
        s.challengeBoard = Block(root, "ChallengeBoardBlock", x + 4, DisableToggle.DisableType.ChallengeLeaderboard, 0.5f);
        s.challengeBoard.challengeMode = daily;
        s.challengeBoard.leaderboardName = ChallengeBoard;
        s.intenseSpeedRun = Challenge(root, "IntenseSpeedRunPipe", x + 1.5f, RegularChallenge.ChallengeType.IntenseSpeedRun, IntenseBoard, 0.5f);
        s.speedRun.gameNames = s.intenseSpeedRun.gameNames = challenge.gameNames;
        s.speedRun.racingName = s.intenseSpeedRun.racingName = challenge.racingName;
        return s;
    }

    // A challenge pipe over the player's head (collectable, layer 7), entered by a jump, with its best above it.
    static RegularChallenge Challenge(GameObject root, string name, float x, RegularChallenge.ChallengeType type, string board, float width = 1)
    {
        var c = Box(root, name, x, 2.5f, width, 1, 7).gameObject.AddComponent<RegularChallenge>();
        Sprite(c.gameObject, "Sprite");
        c.challengeType = type;
        c.leaderboardName = board;
        c.deterministicValue = 1;
        c.score = Child<Score>(c.gameObject, "Best", 0, 1.5f);
        c.score.digit = Sprite(c.score.gameObject, "Digit");
        c.score.permanent = true;
        return c;
    }

    // A block hit from below (solid, layer 6) that toggles what its type says, showing its state by its icon.
    public static DisableToggle Block(GameObject root, string name, float x, DisableToggle.DisableType type, float width = 1)
    {
        var t = Box(root, name, x, 2.25f, width, 0.5f, 6).gameObject.AddComponent<DisableToggle>();
        t.disableType = type;
        t.ren = Sprite(t.gameObject, "Icon");
        t.enableIcon = t.ren.sprite = Blank("enabled");
        t.disableIcon = Blank("disabled");
        t.starIcon = Blank("star");
        t.enabledAudio = Clip("enabled");
        t.disabledAudio = Clip("disabled");
        t.mixer = new UnityEngine.Audio.AudioMixer();
        return t;
    }

    // A board's tilemap, hidden until shown: the top row's three marks, then the rows of entries.
    static Tilemap Board(GameObject root, string name, Sprite separator, int rows, int playerRows)
    {
        var board = Tiles(root, name);
        foreach (int col in new[] { 0, 2, 20 }) board.SetTile(new Vector3Int(col, 30, 0), Tile(separator));
        for (int i = 0; i < rows; i++) board.SetTile(new Vector3Int(0, 29 - i, 0), Tile(separator));
        for (int i = 0; i < playerRows; i++) board.SetTile(new Vector3Int(0, 29 - rows - 1 - i, 0), Tile(separator));
        board.gameObject.SetActive(false);
        return board;
    }

    static string Row(Tilemap board, int y) => Text(board, 0, y, 30);

    // What the room shows: the blocks' icons, the daily best, and the board when it is up (its title, first entry and
    // the first of its top rows).
    public string State()
    {
        string s = $"sfx={Icon(sfx)} music={Icon(music)} daily={daily.score.score} challenge={challenge.score.score}";
        if (daily.leaderboard.gameObject.activeSelf)
            s += $" board={Text(daily.leaderboard, 2, 30, 16)}|{Row(daily.leaderboard, 29)}|{Row(daily.leaderboard, 18)}";
        if (daily.pleaseWait.activeSelf) s += " wait";
        return s;
    }

    static string Icon(DisableToggle t) => t.ren.sprite == t.enableIcon ? "on" : "off";
}

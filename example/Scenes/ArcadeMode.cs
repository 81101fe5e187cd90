// The arcade hall (ArcadeMode, the arcade-only slot's scene): one screen (x -2.5 to 10.5) with the character at the
// left, the cabinets the save owns in a row from x 2 (MainMenuArcade), the two cabinets for sale at x 6 and 8 each under
// its buy block, the attendant and the slot machine at the right, the leaderboard that "up" at a cabinet shows, and the
// HUD with the total score, the score still needed for the next cabinet (ArcadeModeArcade) and the closer that runs
// before a game starts.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using static Build;

public class ArcadeModeScene
{
    public const float OwnedX = 2, SellingX = 6, Spacing = 2;

    public static ArcadeModeScene Current;
    public PlatformerCharacter character;
    public MainMenuArcade arcade;
    public HUDManager hud;
    public ChallengeModes challenge;
    public Speak speak;
    public ArcadeSlots slots;
    GameObject root;

    public static void Register() =>
        Registry.Scene("ArcadeMode", () => Current = new ArcadeModeScene().Create(), () => Current?.hud == null ? "" : Current.State());

    public ArcadeModeScene Create()
    {
        root = new GameObject("ArcadeMode");
        root.SetActive(false);
        var cam = Child<Camera>(root, "Camera", 4, 3);
        Box(root, "Ground", 4, -0.5f, 16, 1, 6);
        character = Character(root, cam);

        // The attendant, who says what arcade mode holds and celebrates a new cabinet.
        speak = Speaker(root, 0);
        var mom = Box(root, "Attendant", 9.2f, 0.5f, 0.5f, 1, 7).gameObject.AddComponent<MomSpeakTrigger>();
        mom.speak = speak;
        mom.speakType = MomSpeakTrigger.SpeakType.ArcadeMode;

        challenge = Leaderboard(root, character);
        arcade = Child<MainMenuArcade>(root, "Arcades");
        arcade.ownedStart = Child(root, "OwnedStart", OwnedX, 0).transform;
        arcade.sellingStart = Child(root, "SellingStart", SellingX, 0).transform;
        arcade.spacing = Spacing;
        arcade.numSelling = 2;
        arcade.ownedArcade = Owned(arcade.gameObject, character, challenge);
        arcade.sellingArcade = Selling(arcade.gameObject, speak);

        var hall = Child<ArcadeModeArcade>(root, "ArcadeMode");
        hall.arcade = arcade;
        hall.player = character.transform;
        hall.challengeMode = challenge;
        hall.speak = mom;
        slots = Slots(root, character);
        hud = Hud(root, cam, character);
        root.SetActive(true);
        return this;
    }

    // The attendant's speech bubble, high over the cabinets (the hall's, and the hub's store's).
    public static Speak Speaker(GameObject root, float x)
    {
        var speak = Child<Speak>(root, "Speak", x, 5);
        speak.baseDialog = Child(speak.gameObject, "Dialog");
        speak.digit = Sprite(speak.gameObject, "Letter");
        speak.dialogsfx = Child<AudioSource>(speak.gameObject, "Voice");
        return speak;
    }

    // The hall's character: the platform character with no game of its own, on a screen that does not scroll.
    static PlatformerCharacter Character(GameObject root, Camera cam) => MainMenuScene.Character(root, "Character", cam, -2);

    // The cabinet template for an owned game: its unit and screen, the help shown when the player stands at it, the
    // lock, and the start that hands the game on to MainArcade and returns here (the hub's arcade room can hold the
    // same templates in its MainMenuArcade, with its own return scene).
    public static ArcadePlayInst Owned(GameObject parent, PlatformerCharacter character, ChallengeModes challenge)
    {
        var unit = Sprite(parent, "OwnedArcade", 0, 1);
        var inst = unit.gameObject.AddComponent<ArcadePlayInst>();
        inst.arcadeUnit = unit;
        inst.screen = Sprite(unit.gameObject, "Screen").gameObject.AddComponent<SpriteAnimation>();
        inst.screen.spr = Blanks("screen", 2);
        inst.help = Hidden(Sprite(unit.gameObject, "Help", 0, 1.5f).gameObject);
        inst.star = Sprite(unit.gameObject, "Star", 0, 2).gameObject;
        inst.finished = Hidden(Sprite(unit.gameObject, "Finished", 0, 2).gameObject);
        inst.locked = Hidden(Sprite(unit.gameObject, "Locked").gameObject);
        inst.player = character.transform;
        inst.start = Clip("start");
        inst.returnScene = "ArcadeMode";
        inst.challengeMode = challenge;
        unit.gameObject.SetActive(false);
        return inst;
    }

    // The cabinet template for a game for sale: its unit, the sale and sold-out signs, and the buy block above it that
    // the player's jump hits (a DisableToggle of type BuyArcade).
    public static ArcadeSaleInst Selling(GameObject parent, Speak speak)
    {
        var unit = Sprite(parent, "SellingArcade", 0, 1);
        var inst = unit.gameObject.AddComponent<ArcadeSaleInst>();
        inst.arcadeUnit = unit;
        inst.screen = Sprite(unit.gameObject, "Screen").gameObject.AddComponent<SpriteAnimation>();
        inst.screen.spr = Blanks("saleScreen", 2);
        inst.sale = Sprite(unit.gameObject, "Sale", 0, 1.5f).gameObject;
        inst.soldOut = Hidden(Sprite(unit.gameObject, "SoldOut", 0, 1.5f).gameObject);
        inst.star = Sprite(unit.gameObject, "Star", 0, 2).gameObject;
        inst.speak = speak;
        var buy = Box(inst.sale, "BuyBlock", 0, 1, 1, 0.5f, 6).gameObject.AddComponent<DisableToggle>();
        buy.disableType = DisableToggle.DisableType.BuyArcade;
        buy.saleInst = inst;
        buy.ren = buy.gameObject.AddComponent<SpriteRenderer>();
        buy.enableIcon = buy.ren.sprite = Blank("buy");
        buy.disableIcon = Blank("bought");
        buy.starIcon = Blank("buyStar");
        buy.enabledAudio = Clip("canBuy");
        buy.disabledAudio = Clip("cannotBuy");
        unit.gameObject.SetActive(false);
        return inst;
    }

    // The leaderboard (ChallengeModes, out of the player's way): its global and friends boards, each a column of
    // separator tiles for the title row and the entries.
    public static ChallengeModes Leaderboard(GameObject root, PlatformerCharacter character)
    {
        var board = Child<ChallengeModes>(root, "Leaderboard", 30, 30);
        board.separator = Blank("separator");
        board.blank = Blank("boardBlank");
        board.left = Blank("left");
        board.right = Blank("right");
        board.leaderboard = Tiles(board.gameObject, "Global", board.separator, 0, 0, 0, 20);
        board.leaderboardFriends = Tiles(board.gameObject, "Friends", board.separator, 0, 0, 0, 20);
        board.leaderboard.gameObject.SetActive(false);
        board.leaderboardFriends.gameObject.SetActive(false);
        board.pleaseWait = Hidden(Child(board.gameObject, "PleaseWait"));
        board.leaderboardButton = Child(board.gameObject, "LeaderboardButton");
        board.character = character;
        return board;
    }

    // The slot machine at the right wall: its trigger, where "up" brings up the machine (ArcadeSlots), three reels of
    // five symbols, the crank, the instructions, and the win display with its flash. A single symbol pays 5 (the last
    // 10), a pair 20 to 100, three of a kind 100 to 1000.
    static ArcadeSlots Slots(GameObject root, PlatformerCharacter character)
    {
        var machine = Child(root, "SlotMachine", 4, 3);
        var slots = machine.AddComponent<ArcadeSlots>();
        slots.slotAnim = Child<GameObjectAnimation>(machine, "Crank");
        slots.slotAnim.obj = Enumerable.Range(0, 3).Select(i => Hidden(Sprite(slots.slotAnim.gameObject, "Crank" + i).gameObject)).ToArray();
        slots.slotAnim.timeBetween = 0.1f;
        slots.slotAnim.loop = false;
        slots.slotAnim.playOnStart = false;
        slots.slotRen = Enumerable.Range(0, 3).Select(i => Sprite(machine, "Reel" + i, i - 1, 0)).ToArray();
        slots.slotSprites = Blanks("symbol", 5);
        slots.instructions = Sprite(machine, "Instructions", 0, -2).gameObject;
        slots.flash = Hidden(Sprite(machine, "Flash").gameObject);
        slots.player = character;
        slots.cursor = Blank("winCursor");
        slots.winTilemap = Tiles(machine, "Win", slots.cursor, 0, 1, 0, 1);
        slots.winTilemap.gameObject.SetActive(false);
        slots.scores1 = new[] { 5, 5, 5, 5, 10 };
        slots.scores2 = new[] { 20, 30, 40, 50, 100 };
        slots.scores3 = new[] { 100, 200, 300, 500, 1000 };
        slots.coin = Clip("slotCoin");
        slots.crank = Clip("crank");
        slots.select = Clip("select");
        slots.win = Clip("win");
        slots.winfast = Clip("winFast");
        slots.invalid = Clip("invalid");
        slots.spinning = Child<AudioSource>(machine, "Spinning");
        machine.SetActive(false);

        var trigger = Box(root, "SlotTrigger", 10.2f, 0.5f, 0.5f, 1, 7).gameObject.AddComponent<ArcadeTrigger>();
        trigger.instructionsTimer = Hidden(Sprite(trigger.gameObject, "PressUp", 0, 1.5f).gameObject);
        trigger.enableObject = machine;
        return slots;
    }

    static HUDManager Hud(GameObject root, Camera cam, PlatformerCharacter character)
    {
        var hud = MainMenuScene.Hud(root, 4, 3, new Vector3Int(0, 9, 0), new Vector3Int(0, 4, 0), new Vector3Int(5, 0, 0));
        hud.isArcadeMode = true;
        hud.cam = cam.transform;
        hud.player = character.gameObject;
        hud.gameProgression = Child<GameProgression>(root, "GameProgression");
        hud.music = Child<AudioSource>(root, "Music");
        hud.pauseMenu = PauseMenu(root);
        return hud;
    }

    // Each cabinet of a MainMenuArcade (owned: its game, "locked", "help" when the player stands at it; for sale: its
    // game or "sold out").
    public static string Cabinets(MainMenuArcade arcade)
    {
        string s = "";
        foreach (Transform t in arcade.transform)
        {
            if (!t.gameObject.activeSelf) continue;
            var owned = t.GetComponent<ArcadePlayInst>();
            var sale = t.GetComponent<ArcadeSaleInst>();
            string game = t.GetComponent<SpriteRenderer>().sprite.name.Replace("Arcade", "");
            if (owned != null)
                s += $" cabinet@{(int)t.position.x}={game}" + (owned.locked != null && owned.locked.activeSelf ? ",locked" : "") + (owned.help.activeSelf ? ",help" : "");
            else if (sale != null)
                s += $" sale@{(int)t.position.x}=" + (sale.sale.activeSelf ? game : "sold-out");
        }
        return s;
    }

    // The start's hand-on for `ArcadeMode GAME...`: those games' cabinets are added to the ones the save owns.
    public static void Own(string[] games)
    {
        var save = SaveSystem.Instance.GetSaveData();
        save.arcadesBought = (save.arcadesBought ?? Enumerable.Empty<string>()).Union(games).ToList();
    }

    // What the player sees: the HUD's total score and next unlock, the coins, where the character stands, each
    // cabinet (owned: its game, "locked", "help" when the player stands at it; for sale: its game or "sold out"), the
    // closer and the leaderboard's first rows when shown.
    public string State()
    {
        string s = $"score={Text(hud.HUD, 6, 8, 10)} next={Text(hud.HUD, 5, 9, 8)} " +
                   $"coins={SaveSystem.Instance.GetSaveData().arcadeCoins} x={(int)Math.Round(character.transform.position.x)}";
        s += Cabinets(arcade);
        if (!hud.IsCloserEnded()) s += " closing";
        if (challenge.leaderboard.gameObject.activeSelf)
            s += " leaderboard=" + string.Join(",", Enumerable.Range(3, 3).Select(i => Regex.Replace(Text(challenge.leaderboard, 0, 20 - i, 24), " +", " ")).Where(r => r != ""));
        if (slots.gameObject.activeSelf)
            s += " slots=" + string.Join(",", slots.slotRen.Select(r => r.sprite.name.Replace("symbol", ""))) +
                 (slots.winTilemap.gameObject.activeSelf ? " win=" + Text(slots.winTilemap, 0, 1, 10) : "") + " paid=" + MainGameSystem.score;
        if (speak.IsActive()) s += " speaking";
        return s;
    }
}

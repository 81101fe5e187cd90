// The hub (MainMenu): rooms side by side, one camera that MainMenuManager's pipes move between them. The start room,
// where the logo and each session return (MainMenuManager.returnState 0): the character who talks and raises the level
// (MainMenuMom), the session pipe, the intro door, the mall seen through a window, the pipe to the worlds room; the
// worlds room (the world pipes, a world for sale, the pipes of the settings and of the disable room, this one behind its
// level gate, the two-player room's pipe behind the arcade lock); the two-player room (MPMainMenu: its left and right
// pipes); the disable and settings rooms; the credits room; the arcade store (its cabinets for sale and the save's own).
// The HUD shows level, next score, score and coins.
using System;
using System.Linq;
using UnityEngine;
using static Build;

public class MainMenuScene
{
    // Room centres (x), the camera above them, and the step of one "right" and "stop" that spaces the pipes in a room.
    public const float StartRoom = 0, WorldsRoom = 20, DuoRoom = 40, DisableRoom = 60, SettingsRoom = 80, CreditsRoom = 100, StoreRoom = 120;
    public const float Step = 2.5f;

    public static MainMenuScene Current;
    public MainMenuManager manager;
    public HUDManager hud;
    public MPMainMenu multiPlay;
    public PlatformerCharacter character;
    public MOMSpeak mom;
    public GameObject doorOpen, disablePipe, world2Pipe;
    public MainMenuSettings settings;
    public MainMenuDisable disable;
    public MainMenuArcade store;
    Camera cam;
    GameObject root;

    public static void Register() =>
        Registry.Scene("MainMenu", () => Current = new MainMenuScene().Create(), () => Current?.manager == null ? "" : Current.State());

    public MainMenuScene Create()
    {
        root = new GameObject("MainMenu");
        root.SetActive(false);
        cam = Child<Camera>(root, "Camera", StartRoom, 3);
        cam.transform.position += new Vector3(0, 0, -10);
        var progression = Child<GameProgression>(root, "GameProgression");
        character = Character(root, "Character", cam, StartRoom);

        manager = root.AddComponent<MainMenuManager>();
        manager.cam = cam.transform;
        manager.character = character;
        manager.worldCamPos = Place("WorldCam", WorldsRoom, 3);
        manager.arcadeCamPos = Place("DuoCam", DuoRoom, 3);
        manager.disableCamPos = Place("DisableCam", DisableRoom, 3);
        manager.settingsCamPos = Place("SettingsCam", SettingsRoom, 3);
        manager.creditsCamPos = Place("CreditsCam", CreditsRoom, 3);
        manager.storeArcadeCamPos = Place("StoreCam", StoreRoom, 3);
        manager.worldPipePlayerPos = Place("WorldPipePlayer", WorldsRoom, 0);
        manager.worldPipeReturnPos = Place("WorldPipeReturn", StartRoom + Step, 0);
        manager.arcadePipePlayerPos = Place("DuoPipePlayer", DuoRoom, 0);
        manager.arcadePipeReturnPos = Place("DuoPipeReturn", WorldsRoom + 5, 0);
        manager.disablePipePlayerPos = Place("DisablePipePlayer", DisableRoom, 0);
        manager.disablePipeReturnPos = Place("DisablePipeReturn", WorldsRoom - 2 * Step, 0);
        manager.settingsPipePlayerPos = Place("SettingsPipePlayer", SettingsRoom, 0);
        manager.settingsPipeReturnPos = Place("SettingsPipeReturn", WorldsRoom - Step, 0);
        manager.creditsPipePlayerPos = Place("CreditsPipePlayer", CreditsRoom, 0);
        manager.creditsPipeReturnPos = Place("CreditsPipeReturn", WorldsRoom, 0);
        manager.storeArcadePipePlayerPos = Place("StorePipePlayer", StoreRoom, 0);
        manager.storeArcadePipeReturnPos = Place("StorePipeReturn", WorldsRoom, 0);
        foreach (float x in new[] { StartRoom, WorldsRoom, DuoRoom, DisableRoom, SettingsRoom, CreditsRoom, StoreRoom })
            Box(root, "Ground", x, -0.5f, 14, 1, 6);

        // The start room: the intro door on the left wall (once open, a jump takes its way in to the story, "Intro"), the
        // session pipe, the character who talks, the pipe to the worlds room, the quit pipe in the right wall (ExitPipe:
        // it saves and quits), the mall in its window.
        var door = Box(root, "IntroDoor", StartRoom - 6.25f, 0.5f, 0.5f, 1, 7).gameObject.AddComponent<IntroDoor>();
        door.area1 = Sprite(door.gameObject, "DoorClosed").gameObject;
        doorOpen = door.area2 = Sprite(door.gameObject, "DoorOpen").gameObject;
        door.collectAudio = Clip("door");
        var way = Box(doorOpen, "WayIn", 0, 2, 1, 1, 7).gameObject.AddComponent<MainMenuCollectable>();
        way.sceneToLoad = "Intro";
        var session = Collectable<MainMenuCollectable>("PlayPipe", StartRoom - Step);
        session.gameProgression = progression;
        session.playList = Child<GameList>(root, "PlayList");
        session.saveOnEnter = true;
        var arrow = Child<GameObjectAnimation>(session.gameObject, "Arrow", 0, 1.5f);
        arrow.obj = new[] { Sprite(arrow.gameObject, "ArrowOn").gameObject, Sprite(arrow.gameObject, "ArrowOff").gameObject };
        arrow.timeBetween = 0.5f;
        arrow.useGlobalTimer = true;
        mom = MainMenuMom.Create(root, progression, character);
        var worlds = Pipe("WorldsPipe", StartRoom + Step, 0, HUDManager.HUDMode.Play);
        worlds.signalObject = mom.gameObject;
        worlds.signalMessage = "CancelEvent";
        var exit = Collectable<ExitPipe>("ExitPipe", StartRoom + 6.25f, 0.5f, 0.5f);
        exit.menuManager = manager;
        Mall();
        Child<PlaySFXOnAwake>(root, "HubJingle").audioClip = Clip("hub");
        Sprite(root, "Sky", StartRoom, 3).gameObject.AddComponent<FollowCamera>().cam = cam.transform;

        // The worlds room: back to the start on the left wall; the disable room's pipe, open from level 6; the settings
        // pipe; the first world; the second world for sale; the two-player room behind the arcade lock on the right wall.
        Pipe("StartPipe", WorldsRoom - 6.25f, 2, HUDManager.HUDMode.Play, down: true);
        disablePipe = Pipe("DisablePipe", WorldsRoom - 2 * Step, 4, HUDManager.HUDMode.Play).gameObject;
        var gate = Child<LockByLevel>(root, "DisableGate");
        gate.lockType = LockByLevel.LockType.AfterPlayerLevel;
        gate.value = 6;
        gate.locked = Sprite(root, "DisableLocked", WorldsRoom - 2 * Step, 2.5f).gameObject;
        gate.unlocked = disablePipe;
        var icons = Child<IconUseCheck>(disablePipe, "Icons", 0, 1);
        icons.disableIconOnly = Sprite(icons.gameObject, "DisableIcon").gameObject;
        icons.starIconOnly = Sprite(icons.gameObject, "StarIcon").gameObject;
        icons.bothIcons = Sprite(icons.gameObject, "BothIcons").gameObject;

        var settingsPipe = Pipe("SettingsPipe", WorldsRoom - Step, 6, HUDManager.HUDMode.Play);
        World("World1Pipe", WorldsRoom + Step, 0);

        world2Pipe = World("World2Pipe", WorldsRoom + 2 * Step, 1).gameObject;
        var world2Sale = Child(root, "World2Sale", WorldsRoom + 2 * Step, 0.5f);
        var purchase = Box(world2Sale, "Purchase", 0, 0, 1, 1, 7).gameObject.AddComponent<PurchaseWorldTrigger>();
        purchase.cost = 50;
        purchase.worldNo = 1;
        purchase.score = Child<Score>(world2Sale, "Price", 0, 1.5f);
        purchase.score.digit = Sprite(purchase.score.gameObject, "Digit");
        purchase.score.permanent = true;
        SaveState("World2Bought", EnableOnSaveState.CheckState.WorldPurchased, 1, EnableOnSaveState.EnableState.EnableOn, world2Pipe);
        SaveState("World2Sold", EnableOnSaveState.CheckState.WorldPurchased, 1, EnableOnSaveState.EnableState.DisableOn, world2Sale);
        world2Pipe.SetActive(false);

        manager.arcadeLock = Box(root, "ArcadeLock", WorldsRoom + 5.75f, 3, 0.5f, 6, 6).gameObject;
        manager.arcadeUnlock = Hidden(Sprite(root, "ArcadeUnlock", WorldsRoom + 5.75f, 2.5f).gameObject);
        Pipe("DuoPipe", WorldsRoom + 6.25f, 1, HUDManager.HUDMode.Multiplayer, right: true);

        // The two-player room: back on the left wall; the left and right pipes that both players enter to start.
        multiPlay = Child<MPMainMenu>(root, "MultiPlay");
        manager.multiPlay = multiPlay;
        multiPlay.gameProgression = progression;
        multiPlay.mainCharacter = character;
        multiPlay.prefabCharacter = Character(root, "Player", cam, DuoRoom);
        multiPlay.prefabCharacter.gameObject.SetActive(false);
        multiPlay.spawnPosition = Place("Spawn", DuoRoom, 0).gameObject;
        multiPlay.LSSpawn = Place("LeftSpawn", DuoRoom - Step, 0).gameObject;
        multiPlay.RSSpawn = Place("RightSpawn", DuoRoom + Step, 0).gameObject;
        multiPlay.leftPipeColl = Collectable<MainMenuCollectable>("LeftPipe", DuoRoom - Step);
        multiPlay.rightPipeColl = Collectable<MainMenuCollectable>("RightPipe", DuoRoom + Step);
        foreach (var pipe in new[] { multiPlay.leftPipeColl, multiPlay.rightPipeColl })
        {
            pipe.multiPlayer = multiPlay;
            pipe.gameProgression = progression;
        }
        multiPlay.leftPipeIn = Sprite(multiPlay.leftPipeColl.gameObject, "LeftPipeIn", 0, 1).gameObject;
        multiPlay.rightPipeIn = Sprite(multiPlay.rightPipeColl.gameObject, "RightPipeIn", 0, 1).gameObject;
        multiPlay.leftPipeIn.SetActive(false);
        multiPlay.rightPipeIn.SetActive(false);
        multiPlay.pNo = Child<PlayerNo>(root, "PlayerNo");
        multiPlay.pNo.spriteNo = Sprite(multiPlay.pNo.gameObject, "No");
        multiPlay.pNo.offset = new Vector3(0, 1.5f, 0);
        multiPlay.pNo.gameObject.SetActive(false);
        multiPlay.speak = Child<Speak>(root, "Speak", DuoRoom, 5);
        multiPlay.speak.baseDialog = Child(multiPlay.speak.gameObject, "Dialog");
        multiPlay.speak.digit = Sprite(multiPlay.speak.gameObject, "Letter");
        multiPlay.speak.dialogsfx = Child<AudioSource>(multiPlay.speak.gameObject, "Voice");
        Pipe("DuoBackPipe", DuoRoom - 6.25f, 3, HUDManager.HUDMode.Play, down: true);

        // The disable and settings rooms: back on the left wall; walking into the settings room shows the daily best.
        var disableBack = Pipe("DisableBackPipe", DisableRoom - 6.25f, 5, HUDManager.HUDMode.Play, down: true);
        disable = MainMenuDisable.Create(root, disablePipe.GetComponent<MainMenuPipe>(), disableBack, character, cam, progression, DisableRoom);
        Pipe("SettingsBackPipe", SettingsRoom - 6.25f, 7, HUDManager.HUDMode.Play, down: true);
        settings = MainMenuSettings.Create(root, manager, progression, SettingsRoom);
        settingsPipe.signalObject = settings.daily.gameObject;
        settingsPipe.signalMessage = "UpdateValues";
        Store();

        // The credits room (its art a blank): in by the pipe two steps left in the start room, back on its left wall.
        Pipe("CreditsPipe", StartRoom - 2 * Step, 8, HUDManager.HUDMode.Credits);
        Pipe("CreditsBackPipe", CreditsRoom - 6.25f, 9, HUDManager.HUDMode.Play, down: true);
        Sprite(root, "Credits", CreditsRoom, 3);

        Hud(progression);
        root.SetActive(true);
        return this;
    }

    // The arcade store, in by the pipe in the middle of the worlds room; the camera follows the character there. Back on
    // its left wall; the cabinets for sale (ArcadeSaleInst, bought with the save's coins) one and two steps right of the
    // way in, each under its buy block; the save's own cabinets (ArcadePlayInst) from three steps right on, whose button
    // starts their arcade run that returns here; the attendant's bubble over them; the arcade hall's templates.
    void Store()
    {
        Pipe("StorePipe", WorldsRoom, 10, HUDManager.HUDMode.Arcade);
        Pipe("StoreBackPipe", StoreRoom - 6.25f, 11, HUDManager.HUDMode.Play, down: true);
        Box(root, "StoreGround", StoreRoom + 15, -0.5f, 20, 1, 6);
        store = Child<MainMenuArcade>(root, "Store");
        store.sellingStart = Place("SellingStart", StoreRoom + Step, 0);
        store.ownedStart = Place("OwnedStart", StoreRoom + 3 * Step, 0);
        store.spacing = Step;
        store.numSelling = 2;
        var owned = store.ownedArcade = ArcadeModeScene.Owned(store.gameObject, character, ArcadeModeScene.Leaderboard(root, character));
        owned.returnScene = "MainMenu";
        // no cabinet here waits for its turn, and a run comes back through MainMenuManager.returnState 4, not the hall's place
        owned.locked = null;
        store.sellingArcade = ArcadeModeScene.Selling(store.gameObject, ArcadeModeScene.Speaker(root, StoreRoom));
    }

    // The hub's character, also SlotSelect's player and the two-player room's template: the platform character with no
    // game of its own, on a screen that does not scroll.
    public static PlatformerCharacter Character(GameObject parent, string name, Camera cam, float x)
    {
        var body = Child(parent, name, x, 0);
        var c = body.AddComponent<PlatformerCharacter>();
        c.platCamera = cam;
        c.scrollField = false;
        c.jumpVel = 12;
        c.gravity = -40;
        c.jumpSlowdown = 40;
        c.xVelMax = 5;
        c.xAccel = 20;
        c.velocityScaler = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        c.footPos = new[] { Child(body, "FootL", -0.15f).transform, Child(body, "FootR", 0.15f).transform };
        c.topPos = new[] { Child(body, "Top", 0, 1).transform };
        c.rightPositions = new[] { Child(body, "Right", 0.25f, 0.5f).transform };
        c.leftPositions = new[] { Child(body, "Left", -0.25f, 0.5f).transform };
        c.charSprite = Sprite(body, "Sprite");
        c.idle = c.charSprite.sprite;
        c.jump = Blank("jump");
        c.duck = Blank("duck");
        c.hurt = Blank("hurt");
        c.walking = c.charSprite.gameObject.AddComponent<SpriteAnimation>();
        c.walking.spr = Blanks("walk", 2);
        c.dizzy = c.charSprite.gameObject.AddComponent<SpriteAnimation>();
        c.dizzy.spr = Blanks("dizzy", 2);
        c.jumpSFX = Clip("jump");
        c.pipeSFX = Clip("pipe");
        return c;
    }

    Transform Place(string name, float x, float y) => Child(root, name, x, y).transform;

    // A pipe between rooms: entered from below by a jump, or walked into when it goes down or right.
    MainMenuPipe Pipe(string name, float x, int pipeNo, HUDManager.HUDMode mode, bool down = false, bool right = false)
    {
        var pipe = Collectable<MainMenuPipe>(name, x, down || right ? 0.5f : 2.5f, down || right ? 0.5f : 1);
        pipe.menuManager = manager;
        pipe.pipeNo = pipeNo;
        pipe.hudMode = mode;
        pipe.goDownPipe = down;
        pipe.goRightPipe = right;
        return pipe;
    }

    T Collectable<T>(string name, float x, float y = 2.5f, float w = 1) where T : Collectable, new()
    {
        var box = Box(root, name, x, y, w, 1, 7);
        Sprite(box.gameObject, "Sprite");
        return box.gameObject.AddComponent<T>();
    }

    MainMenuCollectable World(string name, float x, int worldNo)
    {
        var pipe = Collectable<MainMenuCollectable>(name, x);
        pipe.sceneToLoad = "WorldMap";
        pipe.worldNo = worldNo;
        pipe.saveOnEnter = true;
        return pipe;
    }

    void SaveState(string name, EnableOnSaveState.CheckState check, int world, EnableOnSaveState.EnableState state, GameObject obj)
    {
        var s = Child<EnableOnSaveState>(root, name);
        s.checkState = check;
        s.value = world;
        s.enableState = state;
        s.obj = obj;
    }

    // The mall in the start room's window: its own camera on a bystander and the player walking between four arcades.
    void Mall()
    {
        var view = Child(root, "MallView", StartRoom, -40);
        var mall = view.AddComponent<Mall>();
        mall.cam = Child(view, "MallCamera");
        mall.camTarget = Child(view, "CamTarget", 0, 1);
        mall.bystander = Sprite(view, "Bystander", 4, 0).gameObject;
        var player = Sprite(view, "Player", 0, 0);
        player.gameObject.AddComponent<SpriteAnimation>().spr = Blanks("mallWalk", 2);
        mall.player = player.gameObject;
        mall.anim2 = Child<SpriteAnimation>(view, "Looking");
        mall.anim2.gameObject.AddComponent<SpriteRenderer>();
        mall.anim2.spr = Blanks("mallLook", 2);
        mall.lookingSprite = Blank("looking");
        mall.jumpingSprite = Blank("jumping");
        mall.arcades = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            var arcade = Sprite(view, "Arcade" + i, new[] { 0, 3, -2, 1 }[i], 0);
            arcade.gameObject.AddComponent<SpriteAnimation>().spr = Blanks("arcadeScreen", 2);
            mall.arcades[i] = arcade.gameObject;
        }
    }

    // The HUD: level and next score on the coin row, the total score on the ticket row, the closer's bounds.
    void Hud(GameProgression progression)
    {
        hud = Hud(root, StartRoom, 3, new Vector3Int(0, 9, 0), new Vector3Int(0, 0, 0), new Vector3Int(30, -10, 0));
        hud.isMainMenu = true;
        hud.cam = cam.transform;
        hud.player = character.gameObject;
        hud.gameProgression = progression;
        hud.music = mom.mainMusic;
    }

    // A HUDManager: the coin mark at its cell and the ticket mark below it, the closer between its two bounds cells,
    // the flying coin and ticket, and its sounds.
    public static HUDManager Hud(GameObject parent, float x, float y, Vector3Int coin, Vector3Int closerFrom, Vector3Int closerTo)
    {
        var hud = Child<HUDManager>(parent, "HUD", x, y);
        hud.coinHUD = Blank("coinHUD");
        hud.ticketHUD = Blank("ticketHUD");
        hud.coinSprite = Blank("coin");
        hud.coinXSprite = Blank("coinX");
        hud.HUD = Tiles(hud.gameObject, "Tiles");
        hud.HUD.SetTile(coin, Tile(hud.coinHUD));
        hud.HUD.SetTile(coin + new Vector3Int(0, -1, 0), Tile(hud.ticketHUD));
        hud.closerBounds = Blank("closerBounds");
        hud.closerBlack = Blank("closerBlack");
        hud.closer = Tiles(hud.gameObject, "Closer");
        hud.closer.SetTile(closerFrom, Tile(hud.closerBounds));
        hud.closer.SetTile(closerTo, Tile(hud.closerBounds));
        hud.coinFly = Hidden(Sprite(hud.gameObject, "CoinFly").gameObject);
        hud.ticketFly = Hidden(Sprite(hud.gameObject, "TicketFly").gameObject);
        hud.coinAudio = Clip("coin");
        hud.ticketAudio = Clip("ticket");
        hud.closerClip = Clip("closer");
        hud.pauseAudio = Clip("pause");
        return hud;
    }

    // What the player sees: the room on screen, the HUD's level, next score, score and coins, where the character
    // stands, and what that room shows (the character who talks is gone once she turns evil).
    public string State()
    {
        var rooms = new[] { ("start", StartRoom), ("worlds", WorldsRoom), ("duo", DuoRoom), ("disable", DisableRoom),
            ("settings", SettingsRoom), ("credits", CreditsRoom), ("store", StoreRoom) };
        string room = rooms.OrderBy(r => Math.Abs(r.Item2 - cam.transform.position.x)).First().Item1;
        string s = $"room={room} level={Text(hud.HUD, 6, 9, 3)} next={Text(hud.HUD, 15, 9, 6)} score={Text(hud.HUD, 6, 8, 10)} " +
                   $"coins={Text(hud.HUD, 24, 9, 2)} x={(int)Math.Round(character.transform.position.x)}";
        if (room == "start")
            s += " door=" + (doorOpen.activeSelf ? "open" : "closed") +
                 (!mom.baseGameObject.activeSelf ? " mom=evil" : mom.baseDialog.activeSelf ? " mom=talks" : "") +
                 (mom.playreCelebrate.activeSelf ? " level up" : "") +
                 (EngineHost.Live<MomSpeakTrigger>().Any(t => t.speak.IsActive()) ? " near=talks" : "") +
                 (mom.eventSystem.score2xsign.activeSelf ? " sign=2x" : mom.eventSystem.playSign.activeSelf ? " sign=play" : "") +
                 (MainGameSystem.curEvent > 0 ? " event=" + MainGameSystem.curEvent : "");
        if (room == "worlds")
            s += " disable=" + (disablePipe.activeSelf ? "open" : "locked") + " world2=" + (world2Pipe.activeSelf ? "open" : "for sale") +
                 " duo=" + (manager.arcadeLock.activeSelf ? "locked" : "open");
        if (room == "duo")
            s += " players=" + EngineHost.Live<PlatformerCharacter>().Count() + (multiPlay.leftPipeIn.activeSelf ? " left=in" : "") +
                 (multiPlay.rightPipeIn.activeSelf ? " right=in" : "");
        if (room == "settings") s += " " + settings.State();
        if (room == "disable") s += " " + disable.State();
        if (room == "store") s += ArcadeModeScene.Cabinets(store);
        return s;
    }
}

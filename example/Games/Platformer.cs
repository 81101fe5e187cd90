// The Platformer micro-game: a Game with the PlatformerCharacter on the ground, a coin, a Toggle block, a dog that
// drops when the camera reaches it, and the enemies (Squishable, Flying, Bouncy, UFO with its missile), as its Gamepack
// holds them.
using UnityEngine;
using static Build;

public static class PlatformerPack
{
    public static void Register() => Registry.Game("Platformer", 1, Create(), Shows);

    public static GameObject Create()
    {
        var root = EngineHost.Prefab("Platformer");
        var game = root.AddComponent<Game>();
        game.bgm = Child<AudioSource>(root, "Music");
        game.cam = Child<Camera>(root, "Camera", 0, 3);
        Box(root, "Ground", 10, -0.5f, 40, 1, 6);
        Box(root, "Block", 3, 3.5f, 1, 1, 6).gameObject.AddComponent<Toggle>();
        Box(root, "Coin", 2, 0.5f, 0.5f, 0.5f, 7).gameObject.AddComponent<Collectable>().collectScore = 100;
        var character = Character(root, game);
        game.player = character.gameObject;

        Enemy<PlatformerEnemySquishable>(root, "Goomba", 7, 0.5f).vel = 1;
        var flying = Enemy<PlatformerEnemyFlying>(root, "Bird", 13, 1.5f);
        flying.warningAudio = Clip("warning");
        var bouncy = Enemy<PlatformerEnemyBouncy>(root, "Bouncer", 18, 0.5f);
        bouncy.anim1 = bouncy.gameObject.AddComponent<SpriteAnimation>();
        bouncy.anim1.spr = Blanks("flash", 2);
        bouncy.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 2), new Keyframe(1, 0));
        Sprite(root, "Dog", 22, 4).gameObject.AddComponent<PlatDog>();
        var ufo = Enemy<PlatformerEnemyUFO>(root, "UFO", 28, 4);
        ufo.missileSource = Child(ufo.gameObject, "Source", 0, -0.5f);
        ufo.missile = Missile(root, game.cam);
        ufo.shootSFX = Clip("shoot");
        return root;
    }

    public static PlatformerCharacter Character(GameObject root, Game game)
    {
        var body = Child(root, "Character");
        body.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 2); // what the missiles hit
        var character = body.AddComponent<PlatformerCharacter>();
        character.game = game;
        character.platCamera = game.cam;
        character.jumpVel = 12;
        character.gravity = -40;
        character.jumpSlowdown = 40;
        character.xVelMax = 5;
        character.xAccel = 20;
        character.velocityScaler = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        character.footPos = new[] { Child(body, "FootL", -0.15f).transform, Child(body, "FootR", 0.15f).transform };
        character.topPos = new[] { Child(body, "Top", 0, 1).transform };
        character.rightPositions = new[] { Child(body, "Right", 0.25f, 0.5f).transform };
        character.leftPositions = new[] { Child(body, "Left", -0.25f, 0.5f).transform };
        character.charSprite = Sprite(body, "Sprite");
        character.idle = Blank("idle");
        character.jump = Blank("jump");
        character.duck = Blank("duck");
        character.hurt = Blank("hurt");
        character.walking = character.charSprite.gameObject.AddComponent<SpriteAnimation>();
        character.walking.spr = Blanks("walk", 2);
        character.dizzy = character.charSprite.gameObject.AddComponent<SpriteAnimation>();
        character.dizzy.spr = Blanks("dizzy", 2);
        character.jumpSFX = Clip("jump");
        character.stompSFX = Clip("stomp");
        character.hurtSFX = Clip("hurt");
        return character;
    }

    // An enemy on the enemies' layer with its box and sprite; a stomp scores 100, then 200 in a combo.
    public static T Enemy<T>(GameObject root, string name, float x, float y) where T : PlatformerEnemy, new()
    {
        var enemy = Child<T>(root, name, x, y, 9);
        enemy.boxColl = enemy.gameObject.AddComponent<BoxCollider2D>();
        enemy.ren = enemy.gameObject.AddComponent<SpriteRenderer>();
        enemy.ren.sprite = Blank(name);
        enemy.Squishable = true;
        enemy.scores = new[] { 100, 200 };
        return enemy;
    }

    // The missile template (inactive) that the UFO and the bosses fire at the character.
    public static GameObject Missile(GameObject root, Camera cam)
    {
        var missile = Child<Boss2Missile>(root, "Missile", 0, 0, 9);
        missile.cam = cam;
        missile.sprRen = missile.gameObject.AddComponent<SpriteRenderer>();
        missile.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        missile.explosion = Sprite(missile.gameObject, "Explosion").gameObject;
        missile.explosion.SetActive(false);
        missile.missileDestroy = Clip("missileDestroy");
        missile.gameObject.SetActive(false);
        return missile.gameObject;
    }

    static string Shows(Game game)
    {
        var character = game.player.GetComponent<PlatformerCharacter>();
        Vector3 p = character.transform.position;
        return $"x={Mathf.RoundToInt(p.x)} y={Mathf.RoundToInt(p.y)} lives={MainArcadeSystem.numLives}";
    }
}

// The final boss's fight: the boss fight of Boss1Game with the RPG's boss form (Bosspacks/RPG) and Asteroids' first
// form as its games, and the boss's TextBox, which shows the boss fight's text (FBossBat1) when the RPG's fight is
// over; a press once it is all written goes on to the second form, the final forms of Asteroids and Digger, whose end
// loads FinalBossFinal.
using static Build;

public static class FinalBossGameScene
{
    public static void Register() => Registry.Scene("FinalBossGame", () => Create(), Shows);

    public static BossGameSystem Create()
    {
        var fight = Boss1GameScene.Create("FinalBossGame", 900, "RPG", "Asteroids");
        fight.secondGameList = new[] { "Asteroids", "Digger" };
        fight.musicBoss2Start = Clip("boss2Start");
        fight.musicBoss2Loop = Clip("boss2Loop");
        fight.enemyTextBox = Text(fight.gameObject, "EnemyText");
        fight.enemyTextBox.gameObject.SetActive(false);
        return fight;
    }

    // The HP of both sides, the static between games, and the boss's text as far as it is written.
    static string Shows()
    {
        var fight = BossGameSystem.Instance;
        if (fight == null) return "";
        var text = fight.enemyTextBox.GetComponent<TMPro.TMP_Text>();
        return $"bossHP={BossGameSystem.enemyHP} playerHP={BossGameSystem.playerHP}" + (fight.staticScreen.activeSelf ? " static" : "") +
               (fight.enemyTextBox.gameObject.activeSelf ? $" text=\"{text.text}\"" : "");
    }
}

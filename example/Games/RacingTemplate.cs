// The racing template's prefab (RacingTemplate, the bare GeneralRacing race that the others grew from): the start
// light and a player who stays where they are, with a coin on the start that the race collects once it is on. It never
// ends its last run, so it stays out of the player's progression: no session deals it.
using UnityEngine;

public static class RacingTemplatePack
{
    public static void Register() => Registry.Gamepack("Race_Template", Create(), GeneralRacingPack.Shows);

    static GameObject Create()
    {
        var racer = GeneralRacingPack.Create<RacingTemplate>("Race_Template");
        racer.playerRen = racer.player.GetComponent<SpriteRenderer>();
        var coin = Build.Pickup(racer.gameObject, "Coin", 100).gameObject;
        coin.SetActive(true);
        return racer.gameObject;
    }
}

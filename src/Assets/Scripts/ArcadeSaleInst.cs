/*
 * Shows one arcade cabinet offered for sale and handles buying it. Initialize must run first: it
 * stores the game name, checks the save's bought list, and shows either the sale state with the
 * matching cabinet art or the sold-out state. Buy then spends coins from the save, records the
 * game, saves, and asks the arcade menu to respawn its owned and selling cabinets.
 */
using System;
using UnityEngine;
public class ArcadeSaleInst : MonoBehaviour
{
    public GameObject soldOut;
    public GameObject sale;
    public int cost = 25;
    public GameObject star;
    public SpriteRenderer arcadeUnit;
    public SpriteAnimation screen;
    public MainMenuArcade arcade;
    public Speak speak;
    private string gameName;
    private bool bought;
    public void Initialize(string gameName)
    {
        this.gameName = gameName;
        SaveSystem.GameData save = SaveSystem.Instance.GetSaveData();
        star.SetActive(false);
        // A null name is handled like an already bought game, so the cabinet shows sold out.
        if (gameName != null && !save.arcadesBought.Contains(gameName))
        {
            soldOut.SetActive(false);
            sale.SetActive(true);
            foreach (InputManager.GameIcons icon in InputManager.Instance.gameIcons)
            {
                // Names match case-insensitively; if no icon matches, the renderer and screen keep
                // their previous sprites, and if several match, the last one wins.
                if (gameName.ToLower() == icon.gameName.ToLower())
                {
                    arcadeUnit.sprite = icon.arcade;
                    screen.spr[0] = icon.arcadeScreen1;
                    screen.spr[1] = icon.arcadeScreen2;
                }
            }
        }
        else
        {
            soldOut.SetActive(true);
            sale.SetActive(false);
        }
    }

    public void Buy(AudioClip canBuy, AudioClip cannotBuy)
    {
        // After one successful purchase on this instance, further calls do nothing.
        if (bought)
            return;

        SaveSystem.GameData save = SaveSystem.Instance.GetSaveData();
        if (save.arcadeCoins >= cost)
        {
            if (!save.arcadesBought.Contains(gameName))
            {
                InputManager.PlaySFX(canBuy, true);
                save.arcadeCoins -= cost;
                save.arcadesBought.Add(gameName);
                SaveSystem.Instance.SaveGame();
                soldOut.SetActive(true);
                sale.SetActive(false);
                star.SetActive(false);
                arcade.SpawnOwnedArcades();
                arcade.SpawnSellingArcades();
                speak.SetText("ArcadeBuyBought");
                bought = true;
                try
                {
                    Steamworks.SteamUserStats.SetStat("arcades_bought", save.arcadesBought.Count);
                    Steamworks.SteamUserStats.StoreStats();
                }
                catch (Exception)
                {

                }
            }
        }
        else
        {
            InputManager.PlaySFX(cannotBuy, true);
            speak.SetText("ArcadeBuyNotEnough");
        }
    }
}

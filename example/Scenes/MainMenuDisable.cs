// The hub's disable room (MainMenuScene.DisableRoom), behind the worlds room's level gate: entering its pipe calls
// DisableRoom.EnterPipe and leaving by the back pipe DisableRoom.ExitPipe, by the pipes' signals (MainMenuPipe
// signalObject / signalMessage), as the scene wires them. The room lays a block per unlocked game (DisableToggle of type
// DisableRoom, from its template) in the row above the lower cloud marker of its tilemap, racing games first, 2.5 apart
// as the character walks; a star on the floor between the racing and the other games gives the star game; the count of
// disables left follows the player (DisableIconsLeft).
using System.Linq;
using UnityEngine;
using static Build;

public class MainMenuDisable
{
    public DisableRoom room;

    public static MainMenuDisable Create(GameObject root, MainMenuPipe enter, MainMenuPipe exit, PlatformerCharacter character, Camera cam, GameProgression progression, float x)
    {
        var s = new MainMenuDisable();
        var room = s.room = Child<DisableRoom>(root, "DisableRoom", x);
        room.character = character;
        room.cam = cam;
        room.progression = progression;
        room.cloudMarkers = Blank("cloudMarker");
        room.toErase = Blank("toErase");
        room.gotStar = Clip("gotStar");
        // cells of 1.25 (two cells a step of the character), the first block 2 steps left of the room's centre
        room.mainTilemap = Grid(root, "DisableTiles", 1.25f);
        room.mainTilemap.transform.position = new Vector3(x - 2 * MainMenuScene.Step - 0.333f, 0, 0);
        room.mainTilemap.SetTile(new Vector3Int(0, 3, 0), Tile(room.cloudMarkers));
        room.mainTilemap.SetTile(new Vector3Int(1, -3, 0), Tile(room.cloudMarkers));
        room.mainTilemap.SetTile(new Vector3Int(3, 0, 0), Tile(room.toErase));
        room.starIcon = Hidden(Sprite(root, "Star", x - MainMenuScene.Step, 0.5f).gameObject);

        var left = room.disablesLeft = Child<DisableIconsLeft>(root, "DisablesLeft");
        left.player = character.transform;
        left.offset = new Vector3(0, 1.5f, 0);
        left.spriteNo = Sprite(left.gameObject, "No");
        left.disable = Sprite(left.gameObject, "DisableIcon").gameObject;
        left.star = Sprite(left.gameObject, "StarIcon").gameObject;
        left.icon = Sprite(left.gameObject, "Icon");
        left.disableIcon = left.disable.GetComponent<SpriteRenderer>().sprite;
        left.starIcon = left.star.GetComponent<SpriteRenderer>().sprite;
        left.gameObject.SetActive(false);

        var toggle = MainMenuSettings.Block(root, "DisableToggle", 0, DisableToggle.DisableType.DisableRoom);
        toggle.room = room;
        toggle.iconsLeft = left;
        room.disableToggle = Hidden(toggle.gameObject);

        enter.signalObject = exit.signalObject = room.gameObject;
        enter.signalMessage = "EnterPipe";
        exit.signalMessage = "ExitPipe";
        return s;
    }

    // What the room shows: each game's block (on, off or star), the disables left and the star to pick up.
    public string State()
    {
        var blocks = EngineHost.Live<DisableToggle>().Where(t => t.disableType == DisableToggle.DisableType.DisableRoom && t.gameObject.activeInHierarchy)
            .OrderBy(t => t.transform.position.x)
            .Select(t => t.gameName + "=" + (t.ren.sprite == t.starIcon ? "star" : t.ren.sprite == t.disableIcon ? "off" : "on"));
        var left = room.disablesLeft;
        string s = string.Join(" ", blocks);
        if (left.gameObject.activeSelf)
            s += left.star.activeSelf ? " left=star" : " left=" + System.Array.IndexOf(InputManager.Instance.numbers, left.spriteNo.sprite);
        if (room.starIcon.activeSelf) s += " star@" + Mathf.RoundToInt(room.starIcon.transform.position.x);
        return s.Trim();
    }
}

// The first scene (SlotSelect): the hub's character on a fixed screen under the pipes of save slots 1 to 3, the
// arcade-only slot's pipe in the right wall, and the trash can on the left; the HUD writes each slot's level and play
// time under its marker, the delete dialog asks yes or no.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public class SlotSelectScene
{
    const float Step = MainMenuScene.Step;
    static readonly int[] slotColumns = { 0, 8, 16, 24 };

    public static SlotSelectScene Current;
    public SlotSelect slots;
    GameObject trashCan;

    public static void Register() =>
        Registry.Scene("SlotSelect", () => Current = new SlotSelectScene().Create(), () => Current?.slots == null ? "" : Current.State());

    public SlotSelectScene Create()
    {
        var root = new GameObject("SlotSelect");
        root.SetActive(false);
        var cam = Child<Camera>(root, "Camera", 0, 3);
        Box(root, "Ground", 0, -0.5f, 14, 1, 6);
        slots = root.AddComponent<SlotSelect>();
        slots.slotNo = Blanks("slot", 3);
        slots.arrow = Blank("arrow");
        slots.HUD = Tiles(root, "HUD");
        foreach (int x in slotColumns) slots.HUD.SetTile(new Vector3Int(x, 10, 0), Tile(slots.slotNo[0]));
        slots.Delete = Tiles(root, "Delete");
        foreach (var (x, y) in new[] { (0, 6), (2, 2), (8, 2) }) slots.Delete.SetTile(new Vector3Int(x, y, 0), Tile(slots.slotNo[0]));
        slots.Delete.gameObject.SetActive(false);
        slots.pipeAudio = Child<AudioSource>(root, "PipeAudio");

        slots.playerPos = new GameObject[4];
        for (int i = 0; i < 3; i++)
        {
            slots.playerPos[i] = Child(root, "Pos" + (i + 1), (i - 1) * Step, 0);
            Sprite(Box(root, "Play" + (i + 1), (i - 1) * Step, 2.5f, 1, 1, 7).gameObject, "Pipe");
        }
        slots.playerPos[3] = Child(root, "Pos4", 2 * Step, 0);
        Sprite(Box(root, "Play4", 6.25f, 0.5f, 0.5f, 1, 7).gameObject, "Pipe");
        Box(root, "Trash", -2 * Step, 0.5f, 1, 1, 7);
        trashCan = slots.trashCan = Sprite(root, "TrashCan", -2 * Step, 0.5f).gameObject;
        slots.player = MainMenuScene.Character(root, "Player", cam, 0).gameObject;
        root.SetActive(true);
        return this;
    }

    // What the player sees: each slot's level and play time, the trash can carried, and the delete dialog's question
    // with its cursor on yes or no.
    public string State()
    {
        var hud = slots.HUD;
        string s = string.Join(" ", slotColumns.Take(3).Select((x, i) => $"slot{i + 1}={Text(hud, x, 8, 6)} {Text(hud, x, 7, 6)}")) +
                   $" arcade={Text(hud, slotColumns[3], 8, 6)} x={(int)System.Math.Round(slots.player.transform.position.x)}";
        if (trashCan.transform.position.y != 0.5f) s += " trash";
        if (slots.Delete.gameObject.activeSelf)
            s += $" delete=\"{Text(slots.Delete, 0, 4, 14)}\" " +
                 (slots.Delete.GetTile<Tile>(new Vector3Int(2, 2, 0)).sprite == slots.arrow ? "yes" : "no");
        return s;
    }
}

using System.Linq;
using UnityEngine;
using Xunit;

public class BomberTests : GameTest
{
    [Fact]
    public void AThrownBombBlastsTheBuildingsAroundItsTargetForTwentyFiveEach()
    {
        PlaySession(20, "Bomber");
        Frames(150);
        var town = EngineHost.Live<BomberSystem>().Single().source;
        int buildings() => Enumerable.Range(0, 8).SelectMany(x => Enumerable.Range(-4, 9).Select(y => town.GetTile<UnityEngine.Tilemaps.Tile>(new Vector3Int(x, y, 0))))
            .Count(t => t.sprite != null && t.sprite.name == "building");
        int before = buildings();

        Type("button", "wait 40");

        Assert.True(MainGameSystem.score > 0);
        Assert.Equal(before - MainGameSystem.score / 25, buildings());
    }
}

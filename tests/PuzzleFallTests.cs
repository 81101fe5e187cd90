using System.Linq;
using UnityEngine;
using Xunit;

public class PuzzleFallTests : GameTest
{
    static string Shown(string name) => Host.State().Split(' ').SingleOrDefault(p => p.StartsWith(name + "="))?.Substring(name.Length + 1);

    [Fact]
    public void AFallingPieceSquishesThePlayerWhoRespawnsAndFilledRowsRaiseTheCamera()
    {
        PlaySession(60, "PuzzleFall");
        Frames(60);
        Assert.Equal("0", Shown("climbed"));

        int frames = 0;
        while (!Host.State().Contains("squished") && frames++ < 600) Frames(1);
        Assert.Contains("squished", Host.State());
        frames = 0;
        while (Host.State().Contains("squished") && frames++ < 600) Frames(1);
        Assert.DoesNotContain("squished", Host.State());
        Assert.Equal("5", Shown("x"));

        frames = 0;
        while (Shown("climbed") == "0" && frames++ < 1500) Frames(1);
        Assert.Equal("1", Shown("climbed"));
    }
}

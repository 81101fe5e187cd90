/*
 * Plays PuzzleFall with no input, waiting frame by frame for a squish, a respawn at x 5 and the
 * climbed count reaching 1.
 */
using Xunit;

public class PuzzleFallTests : GameTest
{
    [Fact]
    public void AFallingPieceSquishesThePlayerWhoRespawnsAndFilledRowsRaiseTheCamera()
    {
        PlaySession(60, "PuzzleFall");
        Frames(60);
        Assert.Equal("0", Field("climbed"));

        // Each wait is capped, so an event that never comes fails the assert instead of hanging.
        int frames = 0;
        while (!Host.State().Contains("squished") && frames++ < 600) Frames(1);
        Assert.Contains("squished", Host.State());
        frames = 0;
        while (Host.State().Contains("squished") && frames++ < 600) Frames(1);
        Assert.DoesNotContain("squished", Host.State());
        Assert.Equal("5", Field("x"));

        frames = 0;
        while (Field("climbed") == "0" && frames++ < 1500) Frames(1);
        Assert.Equal("1", Field("climbed"));
    }
}

using Xunit;

public class DungeonTests : GameTest
{
    // In a main session: the punch flies up and defeats the shooter over the start room (100), then walking up through
    // the top door shows the next room.
    [Fact]
    public void APunchDefeatsTheShooterAndTheTopDoorLeadsToTheNextRoom()
    {
        PlaySession(20, "Dungeon");
        Frames(40);
        Assert.Contains("game=Dungeon room=0,0 enemies=1", Host.State());

        Type("button", "wait 30");
        Assert.Equal(100, MainGameSystem.score);
        Assert.Contains("room=0,0 enemies=0", Host.State());

        Type("up", "wait 60");
        Assert.Contains("room=0,1", Host.State());
    }
}

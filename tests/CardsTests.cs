using System.Linq;
using UnityEngine;
using Xunit;

public class CardsTests : GameTest
{
    // The last round runs at 1.5 times the speed, so the cursor is tapped, not held: a held direction repeats.
    [Fact]
    public void ATurnedCardAndTheBombOnItsPairScoreThePairsValue()
    {
        PlaySession(30, "Cards");
        Frames(60);
        // Three rows split by '/'; each '#' is a face-down card.
        Assert.Equal(".###./.#.#./.###.", Field("cards"));

        Type("button", "wait 30");
        // Index 7 is the first card of the middle row, which now holds its face digit.
        int face = Field("cards")[7] - '0';
        // Moved through the handler for 5 frames, a tap rather than a held direction.
        host.handler.OnMove(EngineHost.Input(new Vector2(1, 0)));
        Frames(5);
        Type("stop", "button", "wait 60");

        // Indexed by face digit; faces 4 and 5 score 0.
        int[] values = { 2000, 1000, 500, 200, 0, 0, 100 };
        Assert.Equal(values[face], MainGameSystem.score);
        Assert.Equal(2, Field("cards").Count(c => c == (char)('0' + face)));
    }
}

/*
 * Collects the fruits by calling Collectable.Collect directly instead of steering the caterpillar.
 * After each step it checks the state line, where the door shows the count of fruits left until
 * none remain and then reads open.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CaterpillarTests : GameTest
{
    // The fruits of the game on screen, as the caterpillar would eat them.
    static Collectable[] Fruits() =>
        Physics2D.OverlapBoxAll(new Vector2(0, 1), new Vector2(6, 1), 0f, 1 << 7).Select(c => c.GetComponent<Collectable>()).ToArray();

    [Fact]
    public void TheDoorCountsTheFruitsLeftAndOpensWhenAllAreEaten()
    {
        PlaySession(30, "Caterpillar");
        Frames(60);
        Assert.EndsWith("fruits=3 door=3", Host.State());

        var fruits = Fruits();
        fruits[0].Collect(fruits[0].gameObject);
        // Two frames let the counts update before the state line is read.
        Frames(2);
        Assert.EndsWith("fruits=2 door=2", Host.State());

        fruits[1].Collect(fruits[1].gameObject);
        fruits[2].Collect(fruits[2].gameObject);
        Frames(2);
        Assert.EndsWith("fruits=0 door=open", Host.State());
        Assert.Equal(150, MainGameSystem.score);
    }
}

using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SessionTests : GameTest
{
    // The coin of the micro-game on screen, as the player's character would touch it.
    static Collectable CoinOnScreen() =>
        Physics2D.OverlapBoxAll(Vector2.zero, new Vector2(1, 1), 0f, 1 << 7).Single().GetComponent<Collectable>();

    [Fact]
    public void ScoreReachesTheSessionTrackerTheHudAndAPopup()
    {
        var session = Session("Coins");
        Frames(40);
        var coin = CoinOnScreen();
        var game = coin.transform.parent;

        coin.Collect(new GameObject("Character"));
        Frames(1);

        Assert.Equal(100, MainGameSystem.score);
        Assert.Equal(100, session.scoreTracker["Coins"]);
        Assert.Equal("0010", string.Concat(session.scoreImages.Select(i => i.sprite.name)));
        var popup = game.Cast<Transform>().Select(t => t.GetComponent<Score>()).Single(s => s != null);
        Assert.Equal(100, popup.score);
        Frames(40);
        Assert.True(popup == null);
    }

    [Fact]
    public void TheSessionSwitchesGamesOnItsTimerThenEnds()
    {
        EngineHost.Scene("EndGame", () => new GameObject("EndScreen"));
        var session = Session("Coins", "Stars");
        Frames(40);
        string first = CoinOnScreen().transform.parent.name;
        Assert.False(session.staticScreen.activeSelf);

        Frames(120);
        Assert.True(session.staticScreen.activeSelf);
        Frames(40);
        string second = CoinOnScreen().transform.parent.name;
        Assert.Equal(new[] { "Coins", "Stars" }, new[] { first, second }.OrderBy(n => n));

        Frames(200);
        Assert.Equal("EndGame", SceneManager.GetActiveScene().name);
        Assert.True(session == null);
        Assert.True(InputManager.Instance != null);
    }

    [Fact]
    public void PauseStopsTheSessionAndTheButtonResumesIt()
    {
        var session = Session("Coins");
        Frames(40);
        float speed = Time.timeScale;

        host.handler.OnPause(EngineHost.Input(true));
        Frames(5);
        Assert.True(session.pauseMenu.gameObject.activeSelf);
        Assert.False(session.canvas.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        host.handler.OnButton(EngineHost.Input(true));
        Frames(1);
        Assert.False(session.pauseMenu.gameObject.activeSelf);
        Assert.True(session.canvas.activeSelf);
        Assert.Equal(speed, Time.timeScale);
    }
}

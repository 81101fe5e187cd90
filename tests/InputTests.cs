/*
 * Registers counting listeners with InputManager for players -1, 0 and 1 and drives two joined
 * handlers. It checks that moves, button presses and pause presses reach the listeners of their
 * player and the -1 ones, and that a lost controller drops out of the active players until it is
 * regained.
 */
using UnityEngine;
using Xunit;

public class InputTests : GameTest
{
    class Listener : InputListener
    {
        public int presses, pauses;
        public override void ButtonPressed() => presses++;
        public override void PauseButtonPressed() => pauses++;
    }

    static Listener Listen(int playerNo)
    {
        var listener = new GameObject("Listener" + playerNo).AddComponent<Listener>();
        listener.playerNo = playerNo;
        InputManager.Instance.listeners.Add(listener);
        return listener;
    }

    [Fact]
    public void MovesAndPressesReachTheirPlayersListeners()
    {
        var handler2 = Host.Join("Player2");
        // The handler from Host.Join acts as player 1, the -1 listeners take every player's input,
        // and the inactive listener receives nothing.
        Listener any = Listen(-1), first = Listen(0), other = Listen(1), hidden = Listen(1);
        hidden.gameObject.SetActive(false);

        host.handler.OnMove(EngineHost.Input(new Vector2(1, 0)));
        handler2.OnMove(EngineHost.Input(new Vector2(0, -1)));
        handler2.OnButton(EngineHost.Input(true));
        // A second press without a release counts once, while a release followed by a press counts
        // again.
        handler2.OnButton(EngineHost.Input(true));
        handler2.OnPause(EngineHost.Input(true));

        Assert.Equal(new Vector2(1, 0), InputManager.Instance.GetMovement(0));
        // Player -1's movement combines both players, so (1, 0) and (0, -1) give (1, -1).
        Assert.Equal(new Vector2(1, -1), InputManager.Instance.GetMovement(-1));
        Assert.True(InputManager.Instance.GetButton(1));
        Assert.False(InputManager.Instance.GetButton(0));
        Assert.Equal((1, 0, 1, 0), (any.presses, first.presses, other.presses, hidden.presses));
        Assert.Equal((1, 0, 1), (any.pauses, first.pauses, other.pauses));

        handler2.OnButton(EngineHost.Input(false));
        handler2.OnButton(EngineHost.Input(true));
        Assert.Equal(2, other.presses);
    }

    [Fact]
    public void ALostControllerLeavesTheActivePlayers()
    {
        host.handler.OnButton(EngineHost.Input(true));
        host.handler.OnDeviceLost();
        Assert.Equal(new[] { false }, InputManager.Instance.GetPlayerActiveList());
        Assert.False(InputManager.Instance.GetButton(-1));
        host.handler.OnDeviceRegained();
        Assert.Equal(new[] { true }, InputManager.Instance.GetPlayerActiveList());
    }
}

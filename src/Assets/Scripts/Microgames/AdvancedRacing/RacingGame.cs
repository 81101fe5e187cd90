/*
 * Adapts a Racing component to Game by passing each override's arguments and return value straight
 * through to it.
 */
using UnityEngine;

public class RacingGame : Game
{
    /// <summary>
    /// Must be assigned before any override is called, since each one dereferences it without a
    /// null check.
    /// </summary>
    public Racing racing;

    public override bool CanProceedToNextGame()
    {
        return racing.CanProceedToNextGame();
    }

    public override void SetupNextIteration(int iterationNo, bool final)
    {
        racing.SetupNextIteration(iterationNo, final);
    }

    public override bool ForcedProceedToNextGame()
    {
        return racing.ForcedProceedToNextGame();
    }
}

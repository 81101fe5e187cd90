/*
 * Implements Game by passing each of its three calls and their arguments straight to the bike.
 */
using UnityEngine;

public class BikeGame : Game
{
    /// <summary>
    /// Must be assigned before any override runs, since none of them checks for null.
    /// </summary>
    public Bike bike;

    public override bool CanProceedToNextGame()
    {
        return bike.CanProceedToNextGame();
    }

    public override void SetupNextIteration(int iterationNo, bool final)
    {
        bike.SetupNextIteration(iterationNo, final);
    }

    public override bool ForcedProceedToNextGame()
    {
        return bike.ForcedProceedToNextGame();
    }
}

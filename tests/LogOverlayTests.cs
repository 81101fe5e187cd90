/*
 * Checks that Debug.Log lines show in the host's state while the scene's overlay handles logging,
 * and stop showing once the default handler is restored.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The log overlay (CustomLoggerTestScript with MyLogHandler) in its scene.
public class LogOverlayTests : GameTest
{
    [Fact]
    public void TheOverlayShowsTheGamesDebugLinesUntilTheDefaultLogIsBack()
    {
        SceneManager.LoadScene("CustomLogger");
        Frames(1);
        Debug.Log("Enter Pipe 4");
        Assert.Equal("scene=CustomLogger log=Enter Pipe 4", Host.State());

        LogOverlayScene.overlay.SetToDefaultLogHandler();
        Debug.Log("Enter Pipe 5");
        // The state still shows the earlier line.
        Assert.Equal("scene=CustomLogger log=Enter Pipe 4", Host.State());
    }
}

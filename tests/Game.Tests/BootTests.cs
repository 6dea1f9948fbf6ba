using System.Linq;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A1's first half: the game boots through localization and both additive scenes to the connection loop.</summary>
public class BootTests
{
    [Fact]
    public void BootsToConnectingAndRetriesBothAddressesWithNoServer()
    {
        using var game = new GameRun(port: 1);
        Assert.True(game.WaitForLog("Localization loaded"));
        Assert.True(game.WaitForLog("Try to connect to wss://127.0.0.1:1/DranonoSocketService"));
        Assert.True(SceneManager.GetSceneByName("#InterfaceComputer").isLoaded);
        Assert.True(SceneManager.GetSceneByName("#AtmosphereMapLayer").isLoaded);
        Assert.True(game.WaitFor(() => game.Log.Count(l => l.Contains("Can't connect to server")) >= 2));
        Assert.Contains("unreachable... trying", game.Screen("CanvasLoading"));
    }
}

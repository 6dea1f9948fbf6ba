using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Boot and account jobs (A1–A9) played against the server stand-in, through the start's commands.</summary>
public class AccountJobTests
{
    [Fact]
    public void A3_LogInWithNameAndPasswordShowsThePlayerAndJoinsTheRoom()
    {
        using var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret"));
        game.LoginAs("bob", "secret");
        Assert.Equal("bob", game.Screen("CanvasInterface/goTextUsername").Split(": ").Last());
        Assert.Contains("Level 1", game.Screen("CanvasInterface/goTextExperienceLevel"));
        Assert.Contains("CTSJoinRoom", game.Server.ReceivedTypeNames("bob"));
    }
}

using System;
using System.Linq;
using System.Threading;
using GameServer;
using Xunit;

/// <summary>
/// The server stand-in's rules for the boot and account jobs (A1–A9), spoken to over its socket
/// the way the game speaks: a server in-process on a free port per test.
/// </summary>
public class GameServerTests
{
    /// <summary>
    /// Port 0 lets the host pick a free port. Logging stays off unless the variable is set, and
    /// configure runs after these defaults so it can override them.
    /// </summary>
    private static GameServerHost StartServer(Action<GameServerOptions> configure = null)
    {
        // GAMESERVER_TEST_LOG=FILE appends the servers' session lines to FILE.
        string logFile = Environment.GetEnvironmentVariable("GAMESERVER_TEST_LOG");
        var options = new GameServerOptions { Log = null, Verbose = logFile != null };
        // The lock on the type serializes appends from several hosts writing the same file.
        if (logFile != null) options.Log = line => { lock (typeof(GameServerTests)) System.IO.File.AppendAllText(logFile, line + Environment.NewLine); };
        configure?.Invoke(options);
        return GameServerHost.Start(0, options);
    }

    /// <summary>
    /// Connects as a guest, then sends credentials, and fails unless the login info names that
    /// user.
    /// </summary>
    private static ServerWireClient Login(GameServerHost host, string name, string password)
    {
        var c = ServerWireClient.ConnectAsGuest(host);
        var info = c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = name, Password = password });
        Assert.Equal(name, info.User.Username);
        return c;
    }

    private static void Join(ServerWireClient c, string room, float x = 0f, float y = 0f)
    {
        // Ask blocks until the room info reply arrives, so callers can rely on being in the room.
        c.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = room, InitialX = x, InitialY = y });
    }

    [Fact]
    public void ConnectSendsTheCataloguesAndClientInfoGetsAGuest()
    {
        // The security key arrives unprompted. It carries the minimum client version, a positive
        // SID, a recent timestamp and the full quest, recipe and item catalogues.
        using var host = StartServer(o => o.MinimumClientVersion = 1.5f);
        using var c = new ServerWireClient(host.Url);
        var key = c.WaitFor<STCSendSecurityKey>();
        Assert.Equal(1.5f, key.MinimumRequiredClientVersion);
        Assert.True(key.SID > 0);
        Assert.InRange(key.TimestampServer, GameServerState.UnixNow() - 60, GameServerState.UnixNow() + 1);
        Assert.Equal(QuestCatalog.BuildAll().Length, key.Quests.Length);
        Assert.Equal(RecipeCatalog.BuildAll().Count, key.Recipes.Count);
        Assert.Equal(CommonSettings.GetServerInventoryItemSettings().Count, key.InventoryItemSettings.Count);
        Assert.NotEmpty(key.AchievementsSettings);
        // Each achievement uuid is its stat key, "_TARGET_" and its target value.
        Assert.All(key.AchievementsSettings, a => Assert.Equal(a.stat_target_key + "_TARGET_" + a.stat_target_value, a.uuid));
        // Every NPC the quests name stands on an enabled map tile.
        foreach (string npc in key.Quests.Select(q => q.npc_name).Where(n => !string.IsNullOrEmpty(n)).Distinct())
        {
            RaNPCS placed = key.Npcs.FirstOrDefault(n => n.name == npc);
            Assert.True(placed != null, npc + " is not placed");
            // Each NPC that a quest names must be in the NPC list and stand on an enabled map
            // tile.
            Assert.True(CommonSettings.IsEnabledMapName("Map_" + placed.tile_x + "_" + placed.tile_y));
        }

        // Client info turns the connection into a guest named "Touriste" plus the SID. The guest
        // has an empty JWT, starts in the start room and has level-1 stats, base HP and default
        // energy.
        c.Send(new CTSSendClientInfo { ClientVersion = CommonSettings.VERSION, ClientLanguage = "fr", SpokenLanguage = "fr", OperatingSystem = "test" });
        var guest = c.WaitFor<STCSendLoginInfo>();
        Assert.Equal(EnumUserRole.GUEST, guest.User.Role);
        Assert.Equal("", guest.Jwt);
        Assert.Equal("Touriste" + key.SID, guest.User.Username);
        Assert.Equal(GameServerState.StartRoom, guest.User.LastRoom);
        Assert.Equal(1, guest.User.Level);
        Assert.Equal(0, guest.User.PreviousLevelXP);
        Assert.Equal(GameFormula.GetXPForNextLevel(1), guest.User.NextLevelXP);
        Assert.Equal(GameFormula.GetPlayerMaxHP(0f), guest.User.HP);
        Assert.Equal(CommonSettings.DEFAULT_MAX_ENERGY, guest.User.Energy);
        // Only the client info was received, so the key and catalogues needed no request.
        Assert.Equal(new[] { "CTSSendClientInfo" }, host.ReceivedTypeNames());
    }

    [Fact]
    public void LoginChecksNameAndPasswordAndGivesAWorkingToken()
    {
        using var host = StartServer(o => o.WithAccount("Bob", "secret").WithRole("Bob", EnumUserRole.MODO));
        string token;
        using (var c = ServerWireClient.ConnectAsGuest(host, "de"))
        {
            // A wrong password and an unknown name give the same text, in the language the client
            // connected with.
            var fail = c.Ask<STCLoginFail>(new CTSLoginCredentials { Login = "Bob", Password = "nope" });
            Assert.Equal(ServerLoc.T("de", "login.wrong"), fail.Message);
            Assert.Equal(ServerLoc.T("de", "login.wrong"), c.Ask<STCLoginFail>(new CTSLoginCredentials { Login = "Nobody", Password = "x" }).Message);

            // The login name matches without regard to case ("bob"), and the reply uses the stored
            // "Bob" with its role and start money.
            var ok = c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = "bob", Password = "secret" });
            Assert.Equal("Bob", ok.User.Username);
            Assert.Equal(EnumUserRole.MODO, ok.User.Role);
            Assert.Equal(GameServerState.StartMoney, ok.User.Money);
            Assert.False(string.IsNullOrEmpty(ok.Jwt));
            token = ok.Jwt;
        }

        using (var c = ServerWireClient.ConnectAsGuest(host))
        {
            var again = c.Ask<STCSendLoginInfo>(new CTSLoginFromJWT { Jwt = token });
            Assert.Equal("Bob", again.User.Username);
            Assert.False(string.IsNullOrEmpty(again.Jwt));
            // Changing the last two characters breaks the token. The refusal uses "en" because
            // this client gave no language.
            var bad = c.Ask<STCLoginFail>(new CTSLoginFromJWT { Jwt = token.Substring(0, token.Length - 2) + "xx" });
            Assert.Equal(ServerLoc.T("en", "login.check_info"), bad.Message);
        }

        // A token of another server (another key) is refused.
        using var other = StartServer(o => o.WithAccount("Bob", "secret"));
        // A host with its own key refuses a token issued by the first host.
        using var c2 = ServerWireClient.ConnectAsGuest(other);
        Assert.NotNull(c2.Ask<STCLoginFail>(new CTSLoginFromJWT { Jwt = token }));
    }

    [Fact]
    public void RegisterMakesTheAccountAndLogsItIn()
    {
        using var host = StartServer(o => o.WithRole("Ann", EnumUserRole.ADMIN));
        using var c = ServerWireClient.ConnectAsGuest(host);
        // The SID suffix keeps the name unique. WithRole grants ADMIN to a name that has no
        // account until it registers.
        string name = "Ann_" + c.SID;
        var info = c.Ask<STCSendLoginInfo>(new CTSRegister { Username = name, Password = "", Mail = "", Gender = 1 });
        Assert.Equal(name, info.User.Username);
        Assert.Equal(EnumUserRole.ADMIN, info.User.Role);
        Assert.Equal(1, info.User.Gender);
        Assert.False(string.IsNullOrEmpty(info.Jwt));
        // Registration stores the account on the server, not only in the reply.
        Assert.True(host.Query(s => s.FindAccount(name) != null));
        // The same name again, or an empty typed name, is refused.
        Assert.NotNull(c.Ask<STCLoginFail>(new CTSRegister { Username = name }));
        Assert.NotNull(c.Ask<STCLoginFail>(new CTSRegister { Username = "_" + c.SID }));
        // No password: it logs in by token only.
        Assert.NotNull(c.Ask<STCLoginFail>(new CTSLoginCredentials { Login = name, Password = "" }));
    }

    [Fact]
    public void JoiningARoomShowsTheOthersAndMovesChatAndLeavesReachThem()
    {
        using var host = StartServer(o => o.WithAccount("A", "a").WithAccount("B", "b"));
        using var a = Login(host, "A", "a");
        using var b = Login(host, "B", "b");

        // Marking before the join lets the later wait find B's arrival rather than anything
        // earlier.
        int ma = a.Mark();
        var infoA = a.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = "Map_0_0", InitialX = 1, InitialY = -3 });
        Assert.Equal("Map_0_0", infoA.RoomName);
        Assert.NotNull(infoA.Pets);
        Assert.NotNull(infoA.ResourceRespawns);

        int mb = b.Mark();
        b.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = "Map_0_0", InitialX = 2, InitialY = -3 });
        // A newcomer receives a join for each player already present, at that player's position (A
        // at x 1), and those already present receive the newcomer's join.
        var seen = b.WaitFor<STCJoinRoom>(mb);
        Assert.Equal("A", seen.Username);
        Assert.Equal(1f, seen.X);
        var joined = a.WaitFor<STCJoinRoom>(ma);
        Assert.Equal("B", joined.Username);
        // After a short pause, neither client has received a join naming itself.
        Thread.Sleep(200);
        Assert.DoesNotContain(b.All<STCJoinRoom>(), j => j.Username == "B");
        Assert.DoesNotContain(a.All<STCJoinRoom>(), j => j.Username == "A");

        // Single positions and position sequences are both relayed to the others in the room.
        a.Send(new CTSUpdatePosition { Username = "A", X = 4, Y = -3, isRight = true });
        Assert.Equal(4f, b.WaitFor<STCUpdatePosition>(mb).X);
        a.Send(new CTSSendSequencePositions { Username = "A", Sequence = new[] { new SequencePosition { X = 5, Y = -3 } } });
        Assert.Equal("A", b.WaitFor<STCSendSequencePositions>(mb).Username);

        // Room chat reaches every player in the room, the sender included.
        b.Send(new CTSSendRoomMessage { Message = "hello" });
        Assert.Equal("B", a.WaitFor<STCSendRoomMessage>(ma).Username);
        Assert.Equal("hello", b.WaitFor<STCSendRoomMessage>(mb).Message);

        ma = a.Mark();
        // Joining another room sends a leave to the old room and stores the new one as LastRoom.
        b.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = "Map_1_0" });
        Assert.Equal("B", a.WaitFor<STCLeaveRoom>(ma).Username);
        Assert.Equal("Map_1_0", host.Query(s => s.FindAccount("B").LastRoom));

        // The next login starts where the player left.
        b.Send(new CTSEndSession());
        Assert.True(b.WaitClosed());
        using var b2 = ServerWireClient.ConnectAsGuest(host);
        // LastRoom is what the next login reports.
        Assert.Equal("Map_1_0", b2.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = "B", Password = "b" }).User.LastRoom);
    }

    [Fact]
    public void EndSessionTakesThePlayerOutOfTheRoom()
    {
        using var host = StartServer(o => o.WithAccount("A", "a").WithAccount("B", "b"));
        using var a = Login(host, "A", "a");
        using var b = Login(host, "B", "b");
        Join(a, "Map_0_0");
        Join(b, "Map_0_0");
        int ma = a.Mark();
        // Ending a session sends a leave to the room, closes the socket and removes the session.
        b.Send(new CTSEndSession());
        Assert.Equal("B", a.WaitFor<STCLeaveRoom>(ma).Username);
        Assert.True(b.WaitClosed());
        Assert.True(host.WaitUntil(s => s.Sessions.All(x => x.Username != "B")));
    }

    [Fact]
    public void ClosingTheSocketOnPurposeLeavesAtOnce()
    {
        // The game sends CTSEndSession and closes at once; the frame may be lost with the close.
        using var host = StartServer(o => o.WithAccount("A", "a").WithAccount("B", "b"));
        using var a = Login(host, "A", "a");
        var b = Login(host, "B", "b");
        Join(a, "Map_0_0");
        Join(b, "Map_0_0");
        int ma = a.Mark();
        b.Dispose();
        // The leave still arrives within 3 s and the session is gone.
        Assert.Equal("B", a.WaitFor<STCLeaveRoom>(ma, timeoutMs: 3000).Username);
        Assert.True(host.WaitUntil(s => s.Sessions.All(x => x.Username != "B")));
    }

    [Fact]
    public void OnlyStaffCanKick()
    {
        using var host = StartServer(o => o.WithAccount("Mod", "m").WithRole("Mod", EnumUserRole.ANIMATOR).WithAccount("A", "a").WithAccount("B", "b"));
        using var mod = Login(host, "Mod", "m");
        using var a = Login(host, "A", "a");
        using var b = Login(host, "B", "b");
        Join(a, "Map_0_0");
        Join(b, "Map_0_0");

        int mb = b.Mark();
        // A kick from a non-staff player sends nothing within 300 ms and leaves the target
        // connected.
        a.Send(new CTSKickCommand { To = "B", Message = "go" });
        Thread.Sleep(300);
        Assert.Empty(b.Since(mb).OfType<STCKickCommand>());
        Assert.False(b.IsClosed);

        // Kicking a name that is not online answers the sender with a system message naming it.
        Assert.Equal(ServerLoc.T("en", "chat.not_online", "Zed"), mod.Ask<STCSendSystemMessage>(new CTSKickCommand { To = "Zed", Message = "x" }).Message);

        int ma = a.Mark();
        // The target name matches without regard to case. The kick carries sender and message,
        // then the target's socket closes and the room gets a leave.
        mod.Send(new CTSKickCommand { To = "b", Message = "spam" });
        var kick = b.WaitFor<STCKickCommand>(mb);
        Assert.Equal("Mod", kick.From);
        Assert.Equal("spam", kick.Message);
        Assert.True(b.WaitClosed());
        Assert.Equal("B", a.WaitFor<STCLeaveRoom>(ma).Username);
        Assert.Contains("CTSKickCommand", host.ReceivedTypeNames("Mod"));
    }

    [Fact]
    public void ADroppedPlayerResumesInItsRoomWithItsToken()
    {
        using var host = StartServer(o => o.WithAccount("A", "a").WithAccount("B", "b"));
        string token;
        var a = ServerWireClient.ConnectAsGuest(host);
        token = a.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = "A", Password = "a" }).Jwt;
        using var b = Login(host, "B", "b");
        Join(a, "Map_0_0", 3, -3);
        Join(b, "Map_0_0");

        int mb = b.Mark();
        // DropSocket cuts A's connection from the server side. The session is kept and marked as
        // waiting for resume.
        Assert.True(host.DropSocket("A"));
        Assert.True(a.WaitClosed());
        a.Dispose();
        Assert.True(host.WaitUntil(s => s.Sessions.Any(x => x.Username == "A" && x.IsWaitingForResume)));

        using var back = ServerWireClient.ConnectAsGuest(host);
        int mr = back.Mark();
        // A token login on a fresh connection brings back A's room and position through
        // STCSessionResumed.
        back.Send(new CTSLoginFromJWT { Jwt = token });
        var resumed = back.WaitFor<STCSessionResumed>(mr);
        Assert.True(resumed.SameRoom);
        Assert.Equal("Map_0_0", resumed.Room);
        Assert.Equal(3f, resumed.X);
        // The login info the client skips after a resume follows it.
        var info = back.WaitFor<STCSendLoginInfo>(mr);
        Assert.Equal("A", info.User.Username);
        Assert.True(back.Received.IndexOf(resumed) < back.Received.IndexOf(info));

        // Still in the room: B saw no leave, and B's chat reaches A.
        b.Send(new CTSSendRoomMessage { Message = "still here?" });
        Assert.Equal("still here?", back.WaitFor<STCSendRoomMessage>(mr).Message);
        Assert.Empty(b.Since(mb).OfType<STCLeaveRoom>());
    }

    [Fact]
    public void ADroppedPlayerLeavesTheRoomWhenTheWindowIsOver()
    {
        // With a 0.5 s reconnect window, a dropped player who does not return gets a leave
        // broadcast and loses the session.
        using var host = StartServer(o => { o.WithAccount("A", "a").WithAccount("B", "b"); o.SoftReconnectSeconds = 0.5; });
        var a = Login(host, "A", "a");
        using var b = Login(host, "B", "b");
        Join(a, "Map_0_0");
        Join(b, "Map_0_0");
        int mb = b.Mark();
        Assert.True(host.DropSocket("A"));
        a.Dispose();
        Assert.Equal("A", b.WaitFor<STCLeaveRoom>(mb, timeoutMs: 5000).Username);
        Assert.True(host.WaitUntil(s => s.Sessions.All(x => x.Username != "A")));
    }

    [Fact]
    public void TokensCarryTheNameAndExpire()
    {
        var tokens = new JwtTokens(new byte[32]);
        var now = DateTimeOffset.FromUnixTimeSeconds(1_700_000_000);
        string t = tokens.Issue("Bob", now);
        // An issued token has three dot-separated parts and is still valid one day later.
        Assert.Equal(3, t.Split('.').Length);
        Assert.True(tokens.TryValidate(t, out string name, out _, now.AddDays(1)));
        Assert.Equal("Bob", name);
        // One second past Lifetime, validation fails with the reason "expired".
        Assert.False(tokens.TryValidate(t, out _, out string reason, now.Add(tokens.Lifetime).AddSeconds(1)));
        Assert.Equal("expired", reason);
        // A JwtTokens with a different key rejects the token with the reason "bad signature".
        Assert.False(new JwtTokens(new byte[32].Select(_ => (byte)1).ToArray()).TryValidate(t, out _, out reason, now));
        Assert.Equal("bad signature", reason);
    }
}

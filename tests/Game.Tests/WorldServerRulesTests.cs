using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GameServer;
using Xunit;

/// <summary>The server stand-in's rules for the world and social jobs (W1–W10), over its socket.</summary>
public class WorldServerRulesTests
{
    /// <summary>
    /// Sets the options' Log to null before starting.
    /// </summary>
    private static GameServerHost StartServer(GameServerOptions options) { options.Log = null; return GameServerHost.Start(0, options); }

    private static ServerWireClient In(GameServerHost host, string name, string room = "Map_0_0")
    {
        var c = ServerWireClient.ConnectAsGuest(host);
        c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = name, Password = name });
        if (room != null) c.Ask<STCSendInfoRoom>(new CTSJoinRoom { Username = name, Room = room });
        return c;
    }

    [Fact]
    public void APlainPlayerIsRefusedTheStaffCommandsButMayChangeItself()
    {
        // al and cy are plain players and an is an animator. cy only observes the room, so the
        // packets that reach it show which requests the server carried out.
        using var host = StartServer(new GameServerOptions().WithAccount("al", "al").WithAccount("cy", "cy").WithAccount("an", "an").WithRole("an", EnumUserRole.ANIMATOR));
        using var al = In(host, "al");
        using var cy = In(host, "cy");
        using var an = In(host, "an");
        int mark = cy.Mark();
        var red = new CharacterEffect { EffectType = ApplyEffectType.SET_COLOR, stringValue = "#FF0000" };
        // Every request from plain player al is a staff action or targets another player. None of
        // them may produce a room packet.
        foreach (object refused in new object[]
        {
            new CTSApplyEffect { Username = "cy", characterEffect = red },
            new CTSTeleportMapCommand { Username = "cy", Map = "Map_1_0", X = 1, Y = 1 },
            new CTSTeleportP2PCommand { UsernameFrom = "cy", UsernameTo = "al" },
            new CTSSendStaffMessage { Message = "x" },
            new CTSStartEvent { Name = "x", DurationMinutes = 1 },
            new CTSSetPlayerTeam { To = "cy", ColorTeam = "red" },
            new CTSAddBotRoom { Playername = "bot" },
            new CTSSpecialCommand { SpecialCommandEnum = SkSpecialCommand.GIFT_RAIN },
            new CTSChangeAtmosphere { AtmosphereMode = EnumAtmosphereMode.LIGHTING },
            new CTSMuteCommand { Username = "cy", TimeSeconds = 60 },
        }) al.Send(refused);
        // An animator may run events but not move or change other players.
        an.Send(new CTSTeleportMapCommand { Username = "cy", Map = "Map_1_0", X = 1, Y = 1 });
        an.Send(new CTSApplyEffect { Username = "cy", characterEffect = red });
        // The start event is the one staff action the animator is allowed. Its arrival at cy also
        // shows that the two earlier requests from an were handled first.
        an.Send(new CTSStartEvent { Name = "race", DurationMinutes = 1 });
        Assert.Equal("an", cy.WaitFor<STCStartEvent>(mark).From);

        // Paint buckets and water change the player itself.
        al.Send(new CTSApplyEffect { Username = "al", characterEffect = red });
        // The same effect is allowed when al targets itself.
        Assert.Equal("al", cy.WaitFor<STCApplyEffect>(mark).To);
        // The pause gives any refused request time to produce a stray packet. The next check then
        // confirms none arrived, and that al's start event did not produce a second STCStartEvent.
        Thread.Sleep(200);
        Assert.DoesNotContain(cy.Since(mark), p => p is STCTeleportMapCommand || p is STCTeleportP2PCommand || p is STCSendStaffMessage || p is STCSetPlayerTeam
            || p is STCJoinRoom j && j.Username == "bot" || p is STCRoomServerPrefabCreate || p is STCChangeAtmosphere || p is STCMuteCommand || p is STCApplyEffect a && a.To == "cy");
        Assert.Single(cy.Since(mark).OfType<STCStartEvent>());
    }

    [Fact]
    public void TheWorldMapsTeleportUsesAPotionAndGlobalChatIsForStaffFromTenPlayers()
    {
        using var host = StartServer(new GameServerOptions().WithAccount("al", "al").WithAccount("mo", "mo").WithRole("mo", EnumUserRole.MODO));
        using var al = In(host, "al");
        using var mo = In(host, "mo");
        host.Run(s => s.FindAccount("al").ItemsInventory.Clear());
        // With an empty inventory this first teleport is refused, so exactly one teleport reply
        // arrives, the one after the potion is added.
        al.Send(new CTSTeleportMapCommand { Username = "al", Map = "Map_2_0" });
        host.Run(s => s.FindAccount("al").ItemsInventory.Add(new GdbCharacterInventoryItem { type = "resource", sprite_id = (int)EnumRessourcesSpriteId.TELEPORT_POTION, quantity = 1 }));
        al.Send(new CTSTeleportMapCommand { Username = "al", Map = "Map_2_0" });
        Assert.Equal("Map_2_0", al.WaitFor<STCTeleportMapCommand>().Map);
        Thread.Sleep(200);
        Assert.Single(al.All<STCTeleportMapCommand>());
        // The potion is used up and no empty item stays behind in the inventory.
        Assert.Empty(host.Query(s => s.FindAccount("al").ItemsInventory));
        // A moderator moves itself without one.
        Assert.Equal("Map_1_0", mo.Ask<STCTeleportMapCommand>(new CTSTeleportMapCommand { Username = "mo", Map = "Map_1_0" }).Map);

        al.Send(new CTSSendGlobalMessage { Message = "few of us" });
        Assert.Equal("few of us", mo.WaitFor<STCSendGlobalMessage>().Message);
        var crowd = new List<ServerWireClient>();
        try
        {
            // Adds guest connections until the world's player total reaches the global-chat
            // threshold. After that, a plain player's global message is dropped while a
            // moderator's still goes out.
            while (host.Query(s => s.BuildWorldPlayersCounter().GameTotalPlayers) < GameServerState.GlobalChatForAllBelowPlayers)
                crowd.Add(ServerWireClient.ConnectAsGuest(host));
            int mark = mo.Mark();
            al.Send(new CTSSendGlobalMessage { Message = "too many" });
            mo.Send(new CTSSendGlobalMessage { Message = "staff" });
            Assert.Equal("staff", mo.WaitFor<STCSendGlobalMessage>(mark).Message);
            Thread.Sleep(200);
            // Exactly one global message reached mo after the mark: its own "staff" message and
            // not al's.
            Assert.Single(mo.Since(mark).OfType<STCSendGlobalMessage>());
        }
        finally { crowd.ForEach(c => c.Dispose()); }
    }

    [Fact]
    public void GuildsFollowTheCataloguesRules()
    {
        var options = new GameServerOptions();
        foreach (string n in new[] { "lea", "off", "mem", "out" }) options.WithAccount(n, n);
        using var host = StartServer(options);
        // Guild tests need no room, so each client only logs in.
        using var lea = In(host, "lea", null);
        using var off = In(host, "off", null);
        using var mem = In(host, "mem", null);
        using var guest = ServerWireClient.ConnectAsGuest(host);
        // Sends a request and returns the text of the guild error it gets back.
        string Error(ServerWireClient c, object request) => c.Ask<STCGuild_Error>(request).message;

        Assert.Equal(ServerLoc.T("en", "guild.guest"), Error(guest, new CTSGuild_Create { name = "Guests", tag = "GU" }));
        Assert.Equal("Guild tag must be 2-5 chars.", Error(lea, new CTSGuild_Create { name = "Night Owls", tag = "toolong" }));
        string uuid = lea.Ask<STCGuild_Sync>(new CTSGuild_Create { name = "Night Owls", tag = "owl" }).guild.uuid;
        // The tag "OWL" clashes with "owl", so tags are compared without regard to case.
        Assert.Equal(ServerLoc.T("en", "guild.tag_taken"), Error(off, new CTSGuild_Create { name = "Other", tag = "OWL" }));
        foreach (var c in new[] { off, mem })
        {
            lea.Send(new CTSGuild_Invite { targetPlayername = c == off ? "off" : "mem" });
            c.WaitFor<STCGuild_InviteReceived>();
            c.Ask<STCGuild_Sync>(new CTSGuild_RespondInvite { guildUuid = uuid, accept = true });
        }
        // Waits for the sync in which off holds role 2, so the officer checks below run against an
        // up-to-date state.
        lea.Ask<STCGuild_Sync>(new CTSGuild_SetRole { targetPlayername = "off", role = GuildCatalog.RoleOfficer }, x => x.members.Any(m => m.playername == "off" && m.role == 2));

        Assert.Equal(ServerLoc.T("en", "guild.no_invite_perm"), Error(mem, new CTSGuild_Invite { targetPlayername = "out" }));
        // SetRole cannot make someone leader, and the leader cannot simply leave the guild.
        Assert.Equal(ServerLoc.T("en", "guild.invalid_role"), Error(lea, new CTSGuild_SetRole { targetPlayername = "mem", role = GuildCatalog.RoleLeader }));
        Assert.Equal(ServerLoc.T("en", "guild.leader_leave"), Error(lea, new CTSGuild_Leave()));
        Assert.Equal(ServerLoc.T("en", "guild.only_leader_disband"), Error(off, new CTSGuild_Disband()));
        Assert.Equal(ServerLoc.T("en", "guild.player_already"), Error(off, new CTSGuild_Invite { targetPlayername = "mem" }));
        // After mem's promotion every member has role 2 or higher. An officer cannot kick a fellow
        // officer.
        lea.Ask<STCGuild_Sync>(new CTSGuild_SetRole { targetPlayername = "mem", role = GuildCatalog.RoleOfficer }, x => x.members.All(m => m.role >= 2));
        Assert.Equal(ServerLoc.T("en", "guild.cannot_kick"), Error(off, new CTSGuild_Kick { targetPlayername = "mem" }));

        // Disbanding empties everyone's guild.
        int mark = mem.Mark();
        lea.Send(new CTSGuild_Disband());
        // Disbanding sends the other members a sync with an empty guild uuid and removes the guild
        // from the server.
        Assert.True(string.IsNullOrEmpty(mem.WaitFor<STCGuild_Sync>(mark).guild.uuid));
        Assert.Empty(host.Query(s => s.Guilds));
    }
}

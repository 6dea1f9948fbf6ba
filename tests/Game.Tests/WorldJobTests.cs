using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// World and social jobs (W1–W10) played against the server stand-in through the start's commands:
/// bob in the game, alice a second player on the server's socket (one game a process).
/// </summary>
public class WorldJobTests
{
    private const string ChatLog = "CanvasInterface/goScrollView/m_TextComponent";

    /// <summary>
    /// Creates the server with bob and alice, both using password "secret", and gives bob the
    /// requested role. The optional before callback runs against the server state before bob logs
    /// in, so seeded data is already in place when his session loads.
    /// </summary>
    private static GameRun Boot(EnumUserRole bobRole, System.Action<GameServerState> before = null)
    {
        var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret").WithAccount("alice", "secret").WithRole("bob", bobRole));
        if (before != null) game.Server.Run(before);
        return game.LoginAs("bob", "secret");
    }

    /// <summary>
    /// Logs alice in over a separate guest socket and joins her at x 2, y -3. Each Ask blocks until
    /// the named reply arrives, so the client is already in the room when it is returned.
    /// </summary>
    private static ServerWireClient Alice(GameRun game, string room = "Map_0_0")
    {
        var c = ServerWireClient.ConnectAsGuest(game.Server);
        c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = "alice", Password = "secret" });
        c.Ask<STCSendInfoRoom>(new CTSJoinRoom { Username = "alice", Room = room, InitialX = 2, InitialY = -3 });
        return c;
    }

    /// <summary>
    /// Types the whole line into the chat input and presses Return, which sends it as a message or
    /// runs it as a slash command.
    /// </summary>
    private static void Chat(GameRun game, string text)
    {
        game.Do("type CanvasInterface/goInputMessage " + text);
        game.Do("key Return");
    }

    /// <summary>
    /// Polls the text dump of the screen node at path for up to 5 seconds. It returns false instead
    /// of throwing, so callers wrap it in Assert.True.
    /// </summary>
    private static bool Shows(GameRun game, string path, string text) => game.WaitFor(() => game.Screen(path).Contains(text), 5f);

    [Fact]
    public void W1_W10_EnterARoomSeeOthersMovesLeavesMapEdgeWeatherAndZoom()
    {
        // Bob is an admin here because the /testmeteo step later in this test needs a staff role.
        using var game = Boot(EnumUserRole.ADMIN);
        using var alice = Alice(game);
        Assert.True(game.WaitFor(() => CharacterContainer.Find("alice") != null));
        Assert.Contains("alice", game.Screen("CanvasInterface/PanelPlayersList"));

        // A position packet from alice should move her character on bob's screen. Waiting for x
        // above 4.5 gives the interpolation time to get close to the target of 5.
        alice.Send(new CTSUpdatePosition { Username = "alice", X = 5, Y = -3, isRight = true });
        Assert.True(game.WaitFor(() => CharacterContainer.Find("alice").transform.position.x > 4.5f));
        int mark = alice.Mark();
        game.Do("key D 0.3");
        // The game keeps running while alice waits: the walk's later positions go out after the key is up.
        Assert.True(game.WaitFor(() => alice.Received.Skip(mark).OfType<STCSendSequencePositions>().Any(p => p.Username == "bob" && p.Sequence.Last().X > 1f)));

        // Alice leaves for Map_1_0, so she must vanish from both bob's scene and his players list.
        alice.Ask<STCSendInfoRoom>(new CTSJoinRoom { Username = "alice", Room = "Map_1_0", InitialX = 0, InitialY = -3 });
        Assert.True(game.WaitFor(() => CharacterContainer.Find("alice") == null && !game.Screen("CanvasInterface/PanelPlayersList").Contains("alice")));

        // Walking right over the edge of Map_0_0 loads Map_1_0, where alice stands.
        mark = alice.Mark();
        // A 1.2 s walk takes bob past the right edge of Map_0_0. The mark taken just before lets
        // the check find the STCJoinRoom for bob that alice receives on arrival.
        game.Do("key D 1.2");
        Assert.True(game.WaitFor(() => Engine.GetAccount().roomName == "Map_1_0" && CharacterContainer.Find("alice") != null));
        Assert.Equal("bob", alice.WaitFor<STCJoinRoom>(mark).Username);

        // An admin's /testmeteo sets everyone's weather.
        Chat(game, "/testmeteo LIGHTING");
        // This reuses the earlier mark. The weather packet is the first STCChangeAtmosphere alice
        // receives after that mark.
        Assert.Equal(EnumAtmosphereMode.LIGHTING, alice.WaitFor<STCChangeAtmosphere>(mark).AtmosphereMode);
        Assert.True(Shows(game, ChatLog, "bob modified weather to LIGHTING"));
        // Reads the private static field by reflection, which confirms that the client-side
        // weather state changed and not only the chat line.
        Assert.Equal(EnumAtmosphereMode.LIGHTING, typeof(AtmosphereBox).GetField("currentMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));

        // The mouse wheel zooms, within the screen's limits (100–200 on 1920×1080).
        game.Do("scroll 0.1");
        Assert.True(game.WaitFor(() => Engine.Main.GetGameAreaZoomPixelsPerUnit() > 140f));
        // A large wheel step in either direction clamps to the upper limit, and the opposite step
        // clamps to the lower one.
        game.Do("scroll 5");
        Assert.True(game.WaitFor(() => Engine.Main.GetGameAreaZoomPixelsPerUnit() == 200f));
        game.Do("scroll -5");
        Assert.True(game.WaitFor(() => Engine.Main.GetGameAreaZoomPixelsPerUnit() == 100f));
    }

    [Fact]
    public void W2_TheWorldMapCountsPlayersPerTileAndATeleportPotionTakesThePlayerThere()
    {
        // Before login, bob's inventory is replaced with a single teleport potion, so the
        // inventory panel has exactly one item cell to click.
        using var game = Boot(EnumUserRole.USER, s => s.FindAccount("bob").ItemsInventory = new System.Collections.Generic.List<GdbCharacterInventoryItem> { new GdbCharacterInventoryItem
            { uuid = "potion", playername = "bob", type = "resource", sprite_id = (int)EnumRessourcesSpriteId.TELEPORT_POTION, quantity = 1 } });
        using var alice = Alice(game, "Map_2_0");
        game.Do("click CanvasInterface/goButtonOpenInventory");
        game.Do("click CanvasInterface/PanelInventory/goItemsCellsContainer/UIInventoryItem(Clone)");
        // Using the potion opens the world map panel with its grid of tile cells.
        game.Do("click CanvasInterface/InventoryItemPreviewPanel/goUseButton");
        // Rows run from y 3 down to 0, columns from x -3 to 2: Map_2_0 is the 24th tile.
        string tile = "CanvasInterface/PanelWorldMap/goGridLayout/UICellWorldMap(Clone)[23]";
        // Worked index: Map_2_0 is on row y 0, the fourth row (index 3), and column x 2, the sixth
        // column (index 5). With six columns that gives 3 × 6 + 5 = 23.
        Assert.True(Shows(game, tile, "[2, 0]"));
        // The counter shows the one player on that tile, alice.
        Assert.True(Shows(game, tile, "goTextPlayersCounter: 1"));

        game.Do("wait 0.1");
        game.Do("click " + tile + "/goTeleportButton");
        Assert.True(game.WaitFor(() => Engine.GetAccount().roomName == "Map_2_0" && CharacterContainer.Find("alice") != null));
        // Teleporting spends the potion, so the server now counts zero potions for bob.
        Assert.Equal(0, game.Server.Query(s => CommonUtilityInventory.GetTotalItemQuantity(s.FindAccount("bob").ItemsInventory, "resource", (int)EnumRessourcesSpriteId.TELEPORT_POTION)));
        // The tile is entered at y 0: the character falls onto the ground line (about 0.8 s).
        Assert.True(game.WaitFor(() => CharacterContainer.Mine.transform.position.y == -3f, 1.5f), "not landed");
        // /pos prints bob's position locally, which checks that he landed at x 0 on the ground
        // line.
        Chat(game, "/pos");
        Assert.True(Shows(game, ChatLog, "Character Position: 0.000 -3.000"));
    }

    [Fact]
    public void W3_W4_W5_W6_ChatTypingSmileysPosturesMessagesAndChatHelpers()
    {
        using var game = Boot(EnumUserRole.ADMIN);
        using var alice = Alice(game);
        Assert.True(game.WaitFor(() => CharacterContainer.Find("alice") != null));
        // Energy regeneration is set to 0 so the energy values below are exact. The setting is
        // static and shared, so the finally block restores it even if an assertion fails.
        float regen = CommonSettings.AMOUNT_ENERGY_GAIN_PER_LOOP;
        CommonSettings.AMOUNT_ENERGY_GAIN_PER_LOOP = 0;
        try
        {
            // W3: typing shows, Return sends; the line, the bubble, one energy spent.
            int mark = alice.Mark();
            game.Do("type CanvasInterface/goInputMessage hello alice");
            // Typing alone, before Return is pressed, already sends a writing indicator to the
            // room.
            Assert.True(alice.WaitFor<STCWritingRoomMessage>(mark).IsWriting);
            game.Do("key Return");
            Assert.Equal("hello alice", alice.WaitFor<STCSendRoomMessage>(mark).Message);
            Assert.True(Shows(game, ChatLog, "bob: hello alice"));
            Assert.True(Shows(game, "CanvasInterface/PanelUIGame", "goTextMessage: hello alice"));
            // Exactly one message cost has been taken from the maximum, because regeneration
            // cannot refill it.
            Assert.Equal(CommonSettings.DEFAULT_MAX_ENERGY - CommonSettings.AMOUNT_ENERGY_SEND_MESSAGE, Engine.Main.GetEnergy());
            Engine.GetAccount().Energy = 0.5f;
            // With only 0.5 energy the line is not sent, and the text stays in the input box.
            Chat(game, "no energy");
            Assert.Contains("goInputMessage: no energy", game.Screen("CanvasInterface/goInputMessage"));
            Engine.GetAccount().Energy = CommonSettings.DEFAULT_MAX_ENERGY;
            game.Do("key Return");
            // Alice's writing flag makes the typing indicator appear in bob's game panel.
            alice.Send(new CTSWritingRoomMessage { IsWriting = true });
            Assert.True(Shows(game, "CanvasInterface/PanelUIGame", "goWritingText"));

            // W4: global, private both ways, staff for staff only.
            Chat(game, "/global hello world");
            Assert.Equal("hello world", alice.WaitFor<STCSendGlobalMessage>(mark).Message);
            Chat(game, "/p alice psst");
            // The filter on From matches bob's private message even if other private traffic
            // reaches alice.
            Assert.Equal("psst", alice.WaitFor<STCSendPrivateMessage>(mark, p => p.From == "bob").Message);
            // A bare /p with no target still clears the input instead of leaving the command in
            // it.
            Chat(game, "/p");
            Assert.DoesNotContain("goInputMessage: /p", game.Screen("CanvasInterface/goInputMessage"));
            alice.Send(new CTSSendPrivateMessage { To = "bob", Message = "hi bob" });
            Assert.True(Shows(game, ChatLog, "From alice: hi bob"));
            Chat(game, "/staff staff only");
            Assert.True(Shows(game, ChatLog, "[Staff] bob: staff only"));
            // Alice has no staff role, so she receives no staff messages at all, while bob, an
            // admin, sees his own.
            Assert.Empty(alice.All<STCSendStaffMessage>());

            // W5: a smiley and postures, both ways.
            game.Do("click CanvasInterface/PanelSmileys/goGridLayout/UIButtonItemPanelSmileys(Clone)");
            Assert.Equal(128, alice.WaitFor<STCSendPlayerSmiley>(mark).IndexSmiley);
            Assert.True(game.WaitFor(() => Object.FindObjectsByType<UICharacterSmileyPrefab>().Length > 0));
            alice.Send(new CTSSetPosture { PostureId = "sit" });
            // A posture sent by alice shows up on bob's copy of her character.
            Assert.True(game.WaitFor(() => CharacterContainer.Find("alice").GetComponent<PlatformerCharacter2DCustom>().IsSitting));
            Chat(game, "/sleep");
            // The /sleep command goes out as bob's posture, and his own character shows the sleep
            // icon.
            alice.WaitFor<STCSetPosture>(mark, p => p.Playername == "bob" && p.PostureId == "sleep");
            Assert.True(game.WaitFor(() => CharacterContainer.Mine.goZzzIcon.activeSelf));

            // W6: local lines only, and the history under Up/Down.
            Chat(game, "/version");
            Chat(game, "/fps");
            Assert.True(Shows(game, ChatLog, "Client Version: " + CommonSettings.VERSION));
            Assert.True(Shows(game, ChatLog, "Average FPS: "));
            // Return on the empty input, followed by Up, walks back through the sent lines from
            // newest to oldest. Down twice moves past the newest line and back to an empty input.
            game.Do("key Return");
            game.Do("key UpArrow");
            Assert.Contains("goInputMessage: /fps", game.Screen("CanvasInterface/goInputMessage"));
            game.Do("key UpArrow");
            Assert.Contains("goInputMessage: /version", game.Screen("CanvasInterface/goInputMessage"));
            game.Do("key DownArrow");
            game.Do("key DownArrow");
            Assert.DoesNotContain("goInputMessage: /", game.Screen("CanvasInterface/goInputMessage"));
            // Only "hello alice" reached the server as a room message. The slash commands and the
            // line refused for lack of energy were never sent as room messages.
            Assert.Equal(1, game.Server.ReceivedTypeNames("bob").Count(t => t == "CTSSendRoomMessage"));
        }
        finally { CommonSettings.AMOUNT_ENERGY_GAIN_PER_LOOP = regen; }
    }

    [Fact]
    public void W7_W8_AProfileFillsTheChatAndGameMasterCommandsShowTheirEffect()
    {
        using var game = Boot(EnumUserRole.ADMIN);
        using var alice = Alice(game);
        Assert.True(game.WaitFor(() => CharacterContainer.Find("alice") != null));

        // W7: clicking alice opens her profile; a command button fills the chat.
        game.Do("click character__alice__*");
        Assert.True(Shows(game, "CanvasInterface/PanelProfilPlayerCharacter", "goTextUsername: alice"));
        string buttons = game.Screen("CanvasInterface/PanelProfilPlayerCharacter/goGridLayout");
        Assert.Contains("/mute", buttons);
        // Finds which line of the button dump ends in ": /big" and uses that line's index as the
        // clone index. This relies on the dump listing buttons in child order.
        int big = buttons.Split('\n').ToList().FindIndex(l => l.TrimEnd().EndsWith(": /big"));
        game.Do("click CanvasInterface/PanelProfilPlayerCharacter/goGridLayout/UIButtonAdaptableSize(Clone)[" + big + "]");
        Assert.Contains("goInputMessage: /big alice", game.Screen("CanvasInterface/goInputMessage"));

        // W8: the effect shows on alice for everyone in the room.
        int mark = alice.Mark();
        game.Do("key Return");
        // The /big effect doubles alice's scale on bob's screen, and alice also receives it as a
        // SET_SIZE effect.
        Assert.True(game.WaitFor(() => CharacterContainer.Find("alice").transform.localScale.x == 2f));
        Assert.Equal(ApplyEffectType.SET_SIZE, alice.WaitFor<STCApplyEffect>(mark).characterEffect.EffectType);
        Chat(game, "/opacity alice 0.5");
        Assert.Equal(0.5f, alice.WaitFor<STCApplyEffect>(mark, e => e.characterEffect.EffectType == ApplyEffectType.SET_OPACITY).characterEffect.floatValue);
        Chat(game, "/setsize alice big");
        // A non-numeric size is rejected locally with the usage line.
        Assert.True(Shows(game, ChatLog, "Usage: /setsize [playername] 0.5"));
        Chat(game, "/team alice red");
        Assert.True(Shows(game, ChatLog, "bob changed team of alice to red"));
        Chat(game, "/startevent race 5");
        Chat(game, "/addpoints red 3");
        Chat(game, "/showscore");
        Chat(game, "/endevent");
        // The score line names alice as captain, because she was put on team red just before.
        Assert.True(Shows(game, ChatLog, "Team red with captain alice got 3"));
        Assert.True(Shows(game, ChatLog, "bob stoped event race"));
        Chat(game, "/addbot botty");
        Assert.True(game.WaitFor(() => CharacterContainer.Find("botty") != null));
        Chat(game, "/delbot botty");
        Assert.True(game.WaitFor(() => CharacterContainer.Find("botty") == null));
        Chat(game, "/raingift");
        // /raingift spawns at least one room server prefab in bob's scene.
        Assert.True(game.WaitFor(() => Object.FindObjectsByType<RoomServerPrefab>().Length > 0));
        Chat(game, "/mute alice 60");
        Assert.Equal(60f, alice.WaitFor<STCMuteCommand>(mark).TimeSeconds);
        int muted = alice.Mark();
        alice.Send(new CTSSendRoomMessage { Message = "can I talk?" });
        // A muted alice gets a system message back, and none of her room messages are echoed to
        // her.
        alice.WaitFor<STCSendSystemMessage>(muted);
        Assert.Empty(alice.Since(muted).OfType<STCSendRoomMessage>());
        Chat(game, "/tpmap alice Map_1_0");
        Assert.Equal("Map_1_0", alice.WaitFor<STCTeleportMapCommand>(mark).Map);
        // Alice performs the join herself, as her client would after a teleport command, so the
        // next team change reaches her in the other room.
        alice.Ask<STCSendInfoRoom>(new CTSJoinRoom { Username = "alice", Room = "Map_1_0", InitialX = 0, InitialY = -3 });
        Chat(game, "/team alice blue");
        Assert.Equal("blue", alice.WaitFor<STCSetPlayerTeam>(mark, t => t.ColorTeam == "blue").ColorTeam);
        game.Do("wait 0.3");
        // The short wait lets any late handlers run before the log is checked for null-reference
        // errors.
        Assert.DoesNotContain(game.Log, l => l.Contains("NullReferenceException"));
    }

    [Fact]
    public void W9_AGuildIsCreatedJoinedRankedGivenAMotdTransferredAndLeftByKickAndInvite()
    {
        using var game = Boot(EnumUserRole.USER);
        using var alice = Alice(game);
        const string panel = "CanvasInterface/PanelGuild";
        // G opens the guild panel, where bob creates a guild. The title shows the tag in upper
        // case and his rank.
        game.Do("key G");
        game.Do("type " + panel + "/createNameInput Night Owls");
        game.Do("type " + panel + "/createTagInput owl");
        game.Do("click " + panel + "/createButton");
        Assert.True(Shows(game, panel + "/titleLabel", "[OWL] Night Owls  (Leader)"));

        int mark = alice.Mark();
        game.Do("type " + panel + "/inviteInput alice");
        game.Do("click " + panel + "/inviteButton");
        // Alice accepts using the guild uuid taken from the invite packet she received.
        alice.Send(new CTSGuild_RespondInvite { guildUuid = alice.WaitFor<STCGuild_InviteReceived>(mark).invite.guild_uuid, accept = true });
        Assert.True(Shows(game, panel + "/membersContent", "alice - Member"));

        // Members are listed by name: alice's row comes first.
        game.Do("click " + panel + "/membersContent/memberRowPrefab(Clone)[0]");
        game.Do("click " + panel + "/promoteButton");
        Assert.True(Shows(game, panel + "/membersContent", "alice - Officer"));
        game.Do("type " + panel + "/motdInput Meet at the castle");
        game.Do("click " + panel + "/setMotdButton");
        Assert.True(Shows(game, panel + "/motdLabel", "Meet at the castle"));
        // Transferring leadership to the selected alice drops bob to Officer, and alice's sync
        // then carries the leader role.
        game.Do("click " + panel + "/transferLeaderButton");
        Assert.True(Shows(game, panel + "/titleLabel", "(Officer)"));
        alice.WaitFor<STCGuild_Sync>(mark, x => x.myRole == GuildCatalog.RoleLeader);

        // The new leader kicks bob, invites him back; he declines.
        alice.Send(new CTSGuild_Kick { targetPlayername = "bob" });
        Assert.True(Shows(game, ChatLog, "You were kicked from the guild."));
        // Once bob is kicked he has no guild, so the title falls back to the plain "Guild" label.
        Assert.True(game.WaitFor(() => game.Screen(panel + "/titleLabel").EndsWith(": Guild")));
        alice.Send(new CTSGuild_Invite { targetPlayername = "bob" });
        Assert.True(Shows(game, panel + "/invitesContent", "[OWL] Night Owls - from alice"));
        game.Do("click " + panel + "/invitesContent/inviteRowPrefab(Clone)");
        game.Do("click " + panel + "/declineInviteButton");
        // Declining leaves the server with no pending invites and bob still without a guild.
        Assert.True(game.Server.WaitUntil(s => s.GuildInvites.Count == 0 && s.GuildOf("bob") == null));
        game.Do("key G");
        // Pressing G again closes the panel, so the title label is no longer in the dump.
        Assert.DoesNotContain("titleLabel", game.Screen(panel));
    }
}

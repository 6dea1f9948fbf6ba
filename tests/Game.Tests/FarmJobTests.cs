/*
 * Plays farming, gathering, decoration and bucket and jail jobs against an in-process
 * GameServerHost, checking the game client, the server state and what a second player receives.
 * Prepare writes an account's next login position and whole inventory straight into server state
 * before the login; Join logs a raw ServerWireClient in and places it in a room. Answer sends a
 * packet followed by a room message carrying a unique probe, and returns the packets of one type
 * that arrived before that probe's echo, so a refused request shows as an empty list. Counts are
 * read on both sides, the client's Engine account and the server's account via Query, so facts can
 * check that the two agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Farming and world objects (F1–F4) played against the server stand-in; a second player (ann) watches over the wire.</summary>
public class FarmJobTests
{
    /// <summary>
    /// Every fact starts from the same two accounts, bob and ann, both with the password "secret"
    /// that Join uses.
    /// </summary>
    private static GameServerOptions Options() => new GameServerOptions { Log = null }.WithAccount("bob", "secret").WithAccount("ann", "secret");

    /// <summary>Where the account's next login starts (beside the object of the job), and what it carries (nothing else).</summary>
    private static void Prepare(GameServerHost server, string name, string room, float x, params (EnumRessourcesSpriteId item, int quantity)[] items)
    {
        // Run changes the server's state directly; clearing the inventory first makes the listed
        // items the only ones carried.
        server.Run(st =>
        {
            ServerAccount a = st.FindAccount(name);
            a.LastRoom = room;
            a.LastX = x;
            // Every start is at y = -3, the same height Join uses when entering a room.
            a.LastY = -3f;
            a.ItemsInventory.Clear();
            CommonUtilityInventory.AddInventoryResourceItemMemoryOnly(a.ItemsInventory, name,
                items.Select(i => new SkChestGain { Type = "resource", Value = ((int)i.item).ToString(), Quantity = i.quantity }).ToArray());
        });
    }

    private static ServerWireClient Join(GameServerHost server, string name, string room, float x)
    {
        // Each wire client connects as a guest, logs in, then joins the room; Ask waits for the
        // reply, so the client is in the room on return.
        var c = ServerWireClient.ConnectAsGuest(server);
        c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = name, Password = "secret" });
        c.Ask<STCSendInfoRoom>(new CTSJoinRoom { Username = name, Room = room, InitialX = x, InitialY = -3f });
        return c;
    }

    private static int Count(List<GdbCharacterInventoryItem> items, EnumRessourcesSpriteId item) => CommonUtilityInventory.GetTotalItemQuantity(items, "resource", (int)item);
    private static int ServerCount(GameServerHost server, string name, EnumRessourcesSpriteId item) => server.Query(st => Count(st.FindAccount(name).ItemsInventory, item));

    /// <summary>Sends, then a room message the server echoes: the T that arrived before the echo (none when refused).</summary>
    private static List<T> Answer<T>(ServerWireClient c, object packet)
    {
        // The mark is taken before sending, so Since(mark) holds only what this exchange produced.
        int mark = c.Mark();
        c.Send(packet);
        // A fresh GUID makes the probe text unique, so an echo from an earlier call cannot be
        // mistaken for this one.
        string probe = "probe " + Guid.NewGuid().ToString("N");
        c.Send(new CTSSendRoomMessage { Message = probe });
        c.WaitFor<STCSendRoomMessage>(mark, m => m.Message == probe);
        // Replies to the packet must come before the echo of the probe sent after it, so
        // everything up to the echo belongs to the request and anything later does not.
        return c.Since(mark).TakeWhile(o => !(o is STCSendRoomMessage m && m.Message == probe)).OfType<T>().ToList();
    }

    [Fact]
    public void F1_PlantPadlockFertilizeAndHarvestAPlotTheRoomSees()
    {
        using var game = GameRun.WithServer(Options());
        Prepare(game.Server, "bob", "Map_0_0", 2f, (EnumRessourcesSpriteId.SEED_ECALYPTUS, 2), (EnumRessourcesSpriteId.WOODEN_PADLOCK, 1), (EnumRessourcesSpriteId.DIVINE_FERTILIZER, 1));
        game.LoginAs("bob", "secret");
        using var ann = Join(game.Server, "ann", "Map_0_0", 5f);
        PlayerPlant plot = InteractiveDecorSID.Find("Map_0_0_Plot1").GetComponent<PlayerPlant>();

        // The half-second wait lets the client settle beside the plot before E interacts with it.
        game.Do("wait 0.5");
        game.Do("key E");
        game.Do("wait 0.2");
        // The seed panel shows the 2 eucalyptus seeds prepared above.
        Assert.Contains("goTextQuantity: 2", game.Screen("CanvasInterface/PanelSeedSelection"));
        game.Do("click CanvasInterface/PanelSeedSelection/goItemsCellsContainer/UIInventoryItem(Clone)");
        Assert.True(game.WaitFor(() => plot.GetSeedId() == EnumRessourcesSpriteId.SEED_ECALYPTUS), "not planted");
        Assert.Equal("bob", ann.WaitFor<STCDecors_PlantSeedOnInteractiveDecor>().Username);

        // With the seed planted, the next E applies the padlock bob carries and the one after that
        // the fertilizer.
        game.Do("key E");
        Assert.True(game.WaitFor(() => plot.HasPadlock()), "not padlocked");
        game.Do("key E");
        // Divine fertilizer (×80 as shown below) makes the plant ripe within the 5 given to
        // WaitFor.
        Assert.True(game.WaitFor(() => plot.HasBeenFertilized() && plot.IsRipeForHarvest(), 5f), "not ripe");
        Assert.Contains("Plant locked for", game.Screen());
        Assert.Contains("Growth speed ×80!", game.Screen());
        // Zero left on the server shows the fertilizer was spent there, not only on the client.
        Assert.Equal(0, ServerCount(game.Server, "bob", EnumRessourcesSpriteId.DIVINE_FERTILIZER));

        game.Do("wait 0.2");
        game.Do("key E");
        Assert.True(game.WaitFor(() => plot.IsEmptyPlot(), 5f), "not harvested");
        var harvest = ann.WaitFor<STCDecors_HarvestInteractiveDecor>();
        Assert.Equal("bob", harvest.Playername);
        Assert.Contains(harvest.Rewards, g => g.Value == "0");
        // One of the 2 seeds was spent planting, so at least 2 afterwards means the harvest gave
        // seeds back.
        Assert.True(Count(Engine.GetAccount().ItemsInventory, EnumRessourcesSpriteId.SEED_ECALYPTUS) >= 2);
        Assert.Equal(Count(Engine.GetAccount().ItemsInventory, EnumRessourcesSpriteId.SEED_ECALYPTUS), ServerCount(game.Server, "bob", EnumRessourcesSpriteId.SEED_ECALYPTUS));
    }

    [Fact]
    public void F1_PlotRulesSeedsOwnersPadlockRipeness()
    {
        // Only the server is started here; both players are raw wire clients, so plot rules are
        // checked packet by packet.
        using var server = GameServerHost.Start(0, Options());
        Prepare(server, "bob", "Map_0_0", 2f, (EnumRessourcesSpriteId.SEED_ECALYPTUS, 1), (EnumRessourcesSpriteId.WOODEN_PADLOCK, 1));
        Prepare(server, "ann", "Map_0_0", 3f, (EnumRessourcesSpriteId.WOODEN_PADLOCK, 1));
        using var bob = Join(server, "bob", "Map_0_0", 2f);
        using var ann = Join(server, "ann", "Map_0_0", 3f);
        // The plot P1 must be registered with the server before any planting packet can refer to
        // it.
        Answer<object>(bob, new CTSDecors_RegisterPlantPlots { IDSIDs = new[] { "P1" } });
        var seed = new GdbCharacterInventoryItem { type = "resource", sprite_id = (int)EnumRessourcesSpriteId.SEED_ECALYPTUS, quantity = 1 };

        // ann carries no eucalyptus seed, so her planting gets no broadcast, while bob's gets
        // exactly one and uses up his only seed.
        Assert.Empty(Answer<STCDecors_PlantSeedOnInteractiveDecor>(ann, new CTSDecors_PlantSeedItemOnInteractiveDecor { IDSID = "P1", gdbCharacterInventoryItem = seed }));
        Assert.Single(Answer<STCDecors_PlantSeedOnInteractiveDecor>(bob, new CTSDecors_PlantSeedItemOnInteractiveDecor { IDSID = "P1", gdbCharacterInventoryItem = seed }));
        Assert.Equal(0, ServerCount(server, "bob", EnumRessourcesSpriteId.SEED_ECALYPTUS));
        // Only the plot's planter may lock it, and an unripe plant cannot be chopped, even by its
        // planter.
        Assert.Empty(Answer<STCDecors_LockPlant>(ann, new CTSDecors_LockPlant { IDSID = "P1", padlockSpriteId = (int)EnumRessourcesSpriteId.WOODEN_PADLOCK }));
        Assert.Empty(Answer<STCDecors_StartChopPlant>(bob, new CTSDecors_StartChopPlant { IDSID = "P1", toolSpriteId = -1 }));
        Assert.Single(Answer<STCDecors_LockPlant>(bob, new CTSDecors_LockPlant { IDSID = "P1", padlockSpriteId = (int)EnumRessourcesSpriteId.WOODEN_PADLOCK }));

        // Eucalyptus is preferred on Map_0_0 (MapPlantingCatalog): 45 s at 0.75 grows in 34 s.
        Assert.Equal(34, server.Query(st => GameServerState.PlotGrowthSeconds("Map_0_0", st.FindPlot("Map_0_0", "P1"))));
        // Backdating the planting time by the full 34 s growth makes the plant ripe without
        // waiting.
        server.Run(st => st.FindPlot("Map_0_0", "P1").PlantedAt = GameServerState.DbNow().AddSeconds(-34));
        // Rejoining sends ann the room's state, which now shows the eucalyptus on the plot.
        Assert.Equal(EnumRessourcesSpriteId.SEED_ECALYPTUS, ann.Ask<STCSendInfoRoom>(new CTSJoinRoom { Username = "ann", Room = "Map_0_0", InitialX = 3f }).InteractiveDecors.Single().RessourceSpriteId);
        // ann may not chop bob's plant; bob may.
        Assert.Empty(Answer<STCDecors_StartChopPlant>(ann, new CTSDecors_StartChopPlant { IDSID = "P1", toolSpriteId = -1 }));
        Assert.Single(Answer<STCDecors_StartChopPlant>(bob, new CTSDecors_StartChopPlant { IDSID = "P1", toolSpriteId = -1 }));
        bob.Ask<STCDecors_HarvestInteractiveDecor>(new CTSDecors_TryHarvestInteractiveDecor { IDSID = "P1" });
        Assert.True(ServerCount(server, "bob", EnumRessourcesSpriteId.SEED_ECALYPTUS) >= 1);
        // After the harvest the plot is free again on the server.
        Assert.False(server.Query(st => st.FindPlot("Map_0_0", "P1").IsPlanted));
    
    }

    [Fact]
    public void F2_GatherAnOreNodeWhichRespawns()
    {
        using var game = GameRun.WithServer(Options());
        Prepare(game.Server, "bob", "Map_-1_0", -2f, (EnumRessourcesSpriteId.DIAMOND_PICKAXE, 1));
        game.LoginAs("bob", "secret");
        using var ann = Join(game.Server, "ann", "Map_-1_0", -3f);
        // Each node is found by the resource it gives, expecting exactly one iron and one orange
        // node in the room.
        InteractiveNaturalResource iron = UnityEngine.Object.FindObjectsByType<InteractiveNaturalResource>().Single(n => n.resourceGainSpriteId == EnumRessourcesSpriteId.IRON_ROCK);
        InteractiveNaturalResource orange = UnityEngine.Object.FindObjectsByType<InteractiveNaturalResource>().Single(n => n.resourceGainSpriteId == EnumRessourcesSpriteId.ORANGE_ROCK);

        // ann works the node next to bob's: bob sees her at it.
        ann.Send(new CTSCharacterStartHarvestingResource { username = "ann", predictablePrefabId = orange.GetPredictableMultiplayerUniqueId(), resourceSpriteId = (int)EnumRessourcesSpriteId.ORANGE_ROCK, toolSpriteId = -1 });
        Assert.True(game.WaitFor(() => !orange.IsAvailableForGather()), "ann's harvest not seen");

        game.Do("key E");
        // E gathers the nearby iron node with the diamond pickaxe from Prepare, waiting up to 6
        // for one iron rock.
        Assert.True(game.WaitFor(() => Count(Engine.GetAccount().ItemsInventory, EnumRessourcesSpriteId.IRON_ROCK) == 1, 6f), "no iron rock won");
        Assert.False(iron.IsAvailableForGather());
        Assert.Equal(1, ServerCount(game.Server, "bob", EnumRessourcesSpriteId.IRON_ROCK));
        var pickUp = ann.WaitFor<STCCharacterPickUpResource>();
        // The expected respawn is now plus the item's respawn seconds; the timestamp was set a
        // little earlier, so it must fall within 5 below that.
        double respawn = GameServerState.UnixNow() + CommonSettings.GetInventoryItemBySpriteId("resource", (int)EnumRessourcesSpriteId.IRON_ROCK).naturalResourceRespawnSeconds;
        Assert.InRange(pickUp.nextRespawnServerTimestamp, respawn - 5, respawn);

        // The node is empty for ann too until then, and a joiner learns when it comes back.
        string id = iron.GetPredictableMultiplayerUniqueId();
        // The emptied node refuses ann's harvest until it comes back.
        Assert.Empty(Answer<STCCharacterStartHarvestingResource>(ann, new CTSCharacterStartHarvestingResource { username = "ann", predictablePrefabId = id, resourceSpriteId = (int)EnumRessourcesSpriteId.IRON_ROCK, toolSpriteId = -1 }));
        var info = ann.Ask<STCSendInfoRoom>(new CTSJoinRoom { Username = "ann", Room = "Map_-1_0", InitialX = -3f });
        // A fresh join carries the same respawn time for the iron node and marks the orange node
        // as still being harvested.
        Assert.Equal(pickUp.nextRespawnServerTimestamp, info.ResourceRespawns.Single(r => r.predictablePrefabId == id).nextRespawnServerTimestamp);
        Assert.True(info.ResourceRespawns.Single(r => r.predictablePrefabId == orange.GetPredictableMultiplayerUniqueId()).isHarvesting);
    }

    [Fact]
    public void F3_PlaceADecorationTheRoomSeesUntilItExpires()
    {
        using var game = GameRun.WithServer(Options());
        // The first item usable as a Christmas decoration is used, so the fact follows whatever
        // the catalogue lists there.
        InventoryItemSetting ornament = CommonSettings.GetServerInventoryItemSettings().First(s => s.usableFor == EnumInventoryItemUsableFor.ChristmasDecoration);
        Prepare(game.Server, "bob", "Map_1_0", 3f, ((EnumRessourcesSpriteId)ornament.SpriteId, 1));
        game.LoginAs("bob", "secret");
        using var ann = Join(game.Server, "ann", "Map_1_0", 5f);

        // Open the inventory, select the only item, use it, then confirm the placed decoration's
        // position.
        game.Do("click CanvasInterface/goButtonOpenInventory");
        game.Do("click CanvasInterface/PanelInventory/goItemsCellsContainer/UIInventoryItem(Clone)");
        game.Do("click CanvasInterface/InventoryItemPreviewPanel/goUseButton");
        game.Do("click StickyDecorationPrefab(Clone)/goConfirmPositionButton");
        var placed = ann.WaitFor<STCCharacterPlaceStickyDecoration>();
        Assert.Equal(("bob", ornament.SpriteId), (placed.username, placed.spriteId));
        // It sticks inside the decoration zone beside the table, at the point nearest bob.
        Assert.True(StickyDecorationCollider.GetStickyDecorationColliderCloserTo(placed.x, placed.y).GetComponent<Collider2D>().OverlapPoint(new Vector2(placed.x, placed.y)));
        Assert.True(game.WaitFor(() => UnityEngine.Object.FindObjectsByType<StickyDecorationPrefab>().Any(d => d.GetUsername() == "bob")), "decoration not shown");
        // A new joiner also receives the decoration in the room info.
        Assert.Single(ann.Ask<STCSendInfoRoom>(new CTSJoinRoom { Username = "ann", Room = "Map_1_0", InitialX = 5f }).StickyDecorations);

        // ann's request to place wood gets no broadcast.
        Assert.Empty(Answer<STCCharacterPlaceStickyDecoration>(ann, new CTSCharacterPlaceStickyDecoration { username = "ann", spriteId = (int)EnumRessourcesSpriteId.WOOD, x = 5f, y = 0f }));
        // Expiry is driven by the time passed in: 60 s before the expiry age the decoration stays,
        // and 1 s past it the decoration is removed for the client and for new joiners.
        game.Server.Run(st => st.RemoveExpiredStickyDecorations(DateTime.UtcNow.AddSeconds(CommonSettings.ORNAMENT_EXPIRY_AFTER_SECONDS - 60)));
        Assert.True(game.WaitFor(() => UnityEngine.Object.FindObjectsByType<StickyDecorationPrefab>().Length == 1, 1f));
        game.Server.Run(st => st.RemoveExpiredStickyDecorations(DateTime.UtcNow.AddSeconds(CommonSettings.ORNAMENT_EXPIRY_AFTER_SECONDS + 1)));
        Assert.True(game.WaitFor(() => UnityEngine.Object.FindObjectsByType<StickyDecorationPrefab>().Length == 0), "decoration not removed");
        Assert.Empty(ann.Ask<STCSendInfoRoom>(new CTSJoinRoom { Username = "ann", Room = "Map_1_0", InitialX = 5f }).StickyDecorations);
    }

    [Fact]
    public void F4_WaterFillsBucketsAPaintBucketColoursAndJailHoldsUntilRelease()
    {
        using var game = GameRun.WithServer(Options().WithRole("ann", EnumUserRole.MODO));
        game.Server.Run(st => st.FindAccount("bob").LastX = -8f); // the kit's two empty buckets, by the sea
        game.LoginAs("bob", "secret");
        // The buckets fill on the client first; WaitUntil then waits for the server to agree, and
        // no empty bucket may be left there.
        Assert.True(game.WaitFor(() => Count(Engine.GetAccount().ItemsInventory, EnumRessourcesSpriteId.BUCKET_FULL_WATER) == 2), "buckets not filled");
        Assert.True(game.Server.WaitUntil(st => Count(st.FindAccount("bob").ItemsInventory, EnumRessourcesSpriteId.BUCKET_FULL_WATER) == 2));
        Assert.Equal(0, ServerCount(game.Server, "bob", EnumRessourcesSpriteId.BUCKET_EMPTY));

        // ann, a moderator, stands in the jail of Map_-2_0; first she sends bob by the pink paint bucket.
        using var ann = Join(game.Server, "ann", "Map_-2_0", -7f);
        // ann, a moderator, teleports bob onto the pink paint bucket in Map_0_0.
        ann.Send(new CTSTeleportMapCommand { Username = "bob", Map = "Map_0_0", X = -3f, Y = -3f });
        Assert.True(game.WaitFor(() => Engine.GetAccount().Effects.Count == 1), "not painted");
        Assert.Equal("#FF00E6", Engine.GetAccount().Effects[0].characterEffect.stringValue);
        // The client sends the bucket's colour on every physics step in it; it is applied once.
        game.Do("wait 0.5");
        // Half a second of physics steps in the bucket must still leave a single effect.
        Assert.Single(Engine.GetAccount().Effects);

        // /jail: bob lands beside ann, in the jail, and its countdown starts.
        ann.Send(new CTSTeleportMapCommand { Username = "bob", Map = "Map_-2_0", X = -7f, Y = -3f });
        Assert.True(game.WaitFor(() => game.Screen("CanvasInterface/PanelSpecialMapInfo").Contains("You are in jail")), "no jail countdown");
        // ann receives bob's arrival in her room, still carrying the pink effect.
        Assert.Equal("#FF00E6", ann.WaitFor<STCJoinRoom>(0, j => j.Username == "bob").Effects.Single().characterEffect.stringValue);
        // Freeing bob before the jail time is up leaves him where he is, at x = -7.
        game.Do("call CanvasInterface.FreeSomeone bob");
        game.Do("wait 0.5");
        Assert.Equal(-7f, CharacterContainer.Mine.transform.position.x);
        // Backdating the jail start by the full JailSeconds makes the next release call succeed.
        game.Server.Run(st => st.FindOpenSession("bob").JailedAt = DateTime.UtcNow.AddSeconds(-GameServerState.JailSeconds));
        game.Do("call CanvasInterface.FreeSomeone bob");
        // Release moves bob out of the jail to x beyond 7, and the jail countdown text goes away.
        Assert.True(game.WaitFor(() => CharacterContainer.Mine != null && CharacterContainer.Mine.transform.position.x > 7f), "not released");
        Assert.DoesNotContain("You are in jail", game.Screen("CanvasInterface/PanelSpecialMapInfo"));
    }
}

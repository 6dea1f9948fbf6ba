/*
 * These tests start a host with accounts ann and cid (cid as ANIMATOR) and send raw client
 * messages over the socket. They check that requests the sender cannot back with items, money or
 * rights leave the server's accounts unchanged. Login puts a player in a room. Item builds a
 * resource item by name, and Gain wraps that item as a chest gain for the merchant messages.
 */
using System.Linq;
using GameServer;
using Xunit;

/// <summary>The server stand-in's refusals and limits for the items and trade jobs (I1–I9), spoken to over its socket.</summary>
public class ItemRulesTests
{
    private static GameServerHost StartServer()
        => GameServerHost.Start(0, new GameServerOptions { Log = null }.WithAccount("ann", "secret").WithAccount("cid", "secret").WithRole("cid", EnumUserRole.ANIMATOR));

    private static ServerWireClient Login(GameServerHost host, string name, string room = GameServerState.StartRoom)
    {
        var c = ServerWireClient.ConnectAsGuest(host);
        c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = name, Password = "secret" });
        c.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = room, InitialX = 0, InitialY = -3 });
        return c;
    }

    /// <summary>
    /// Looks up the sprite id by name with First, so an unknown name throws.
    /// </summary>
    private static GdbCharacterInventoryItem Item(string name, int quantity)
        => new GdbCharacterInventoryItem { type = "resource", sprite_id = CommonSettings.GetServerInventoryItemSettings().First(x => x.Name == name).SpriteId, quantity = quantity };

    private static SkChestGain Gain(string name, int quantity = 1) => SkChestGain.CreateFrom(Item(name, quantity));

    [Fact]
    public void WhatThePlayerDoesNotHoldIsRefusedAndTheBagSentBack()
    {
        using var host = StartServer();
        using var ann = Login(host, "ann");
        int wood = Item("Wood", 1).sprite_id;
        int Wood() => host.Query(st => GameServerState.CountItems(st.FindAccount("ann"), "resource", wood));

        // Removing 21 Wood when 20 are held is refused, and the synced bag in the reply still
        // shows 20.
        Assert.Equal(20, ann.Ask<STCSyncInventory>(new CTSManualRemoveInventoryItem { GdbCharacterInventoryItem = Item("Wood", 21) }).ItemsInventory.Sum(i => i.sprite_id == wood ? i.quantity : 0));
        // Using and crafting an Iron Axe that ann neither holds nor can make each come back as an
        // inventory sync, not an error.
        ann.Ask<STCSyncInventory>(new CTSManualUseInventoryItem { inventoryItemUsed = Item("Iron Axe", 1) });
        ann.Ask<STCSyncInventory>(new CTSCrafting_SuccessfullyCraftedItem { recipeName = "Iron Axe", resultItemSpriteId = Item("Iron Axe", 1).sprite_id, craftQuantity = 1 });
        // Two wooden axes need 20 wood and ann keeps 19; one paid for needs more gold than she has.
        ann.Send(new CTSManualRemoveInventoryItem { GdbCharacterInventoryItem = Item("Wood", 1) });
        ann.Ask<STCSyncInventory>(new CTSCrafting_SuccessfullyCraftedItem { recipeName = "Wooden Axe", resultItemSpriteId = Item("Wooden Axe", 1).sprite_id, craftQuantity = 2 });
        host.Run(st => st.FindAccount("ann").Money = 1);
        // With 1 gold, the paid craft cannot be afforded.
        ann.Ask<STCSyncInventory>(new CTSCrafting_SuccessfullyCraftedItem { recipeName = "Wooden Axe", resultItemSpriteId = Item("Wooden Axe", 1).sprite_id, craftQuantity = 1, hasPaidForCraft = true });
        // Pastel is offered an axe ann doesn't hold, then a mushroom she can't afford at 1 gold,
        // then Wood.
        ann.Ask<STCSyncInventory>(new CTSCommerce_SellItemToNPC { npcName = "Pastel", gain = Gain("Iron Axe"), quantityToRemove = 1 });
        ann.Ask<STCSyncInventory>(new CTSCommerce_BuyItemFromNPC { npcName = "Pastel", gain = Gain("Red Mushroom") });
        host.Run(st => st.FindAccount("ann").Money = 100);
        ann.Ask<STCSyncInventory>(new CTSCommerce_BuyItemFromNPC { npcName = "Pastel", gain = Gain("Wood") });
        // Nineteen Wood and 100 gold show that only the single removal of one Wood went through.
        Assert.Equal((19, 100), (Wood(), host.Query(st => st.FindAccount("ann").Money)));

    }

    [Fact]
    public void TheMarketplaceAndTheExchangeKeepToWhatEachSideHolds()
    {
        using var host = StartServer();
        using var ann = Login(host, "ann");
        using var cid = Login(host, "cid");
        // Eleven stones are more than the ten ann holds, so the listing fails.
        var listed = ann.Ask<STCMarketplace_CreateListing>(new CTSMarketplace_CreateListing { itemType = "resource", itemSpriteId = Item("Stone", 1).sprite_id, quantity = 11, unitPrice = 5, durationDays = 30 });
        Assert.False(listed.success);
        // The fee is computed for 50 gold, quantity 10 and 7 days, matching the request.
        listed = ann.Ask<STCMarketplace_CreateListing>(new CTSMarketplace_CreateListing { itemType = "resource", itemSpriteId = Item("Stone", 1).sprite_id, quantity = 10, unitPrice = 50, durationDays = 7 });
        Assert.Equal(MarketplaceCatalog.ComputeListingFee(50, 10, 7), listed.listingFeePaid);
        // Ann can't buy her own listing, and cid's 100 gold can't pay 10 × 50.
        Assert.False(ann.Ask<STCMarketplace_Buy>(new CTSMarketplace_Buy { listingUuid = listed.listing.uuid }).success);
        Assert.False(cid.Ask<STCMarketplace_Buy>(new CTSMarketplace_Buy { listingUuid = listed.listing.uuid }).success);
        Assert.Equal(1, ann.Ask<STCMarketplace_MyListings>(new CTSMarketplace_MyListings()).usedSlots);

        // Ann accepts giving 10 stone she no longer holds: the trade comes back cancelled to both.
        var trade = new CTSCommerce_SendExchangeOfferToPlayer
        {
            playerNameDestOffer = "cid", itemsSenderOffer = new[] { Item("Stone", 10) }, itemsDestOffer = new GdbCharacterInventoryItem[0],
            moneyDestOffer = 5, isSenderAcceptingCurrentOffer = true, isDestAcceptingCurrentOffer = true,
        };
        int mark = cid.Mark();
        var back = ann.Ask<STCCommerce_SendExchangeOfferToPlayer>(trade);
        // All of ann's stone is now listed, so the server turns her acceptance into a decline in
        // the reply.
        Assert.True(back.isSenderDecliningCurrentOffer && !back.isSenderAcceptingCurrentOffer);
        Assert.True(cid.WaitFor<STCCommerce_SendExchangeOfferToPlayer>(mark).isDestDecliningCurrentOffer);
        // Cid's money is unchanged, so the 5 gold in the offer never moved.
        Assert.Equal(100, host.Query(st => st.FindAccount("cid").Money));
    }

    [Fact]
    public void GiftsFallOnAGameMastersCommandAndOpenOnce()
    {
        using var host = StartServer();
        using var ann = Login(host, "ann");
        using var cid = Login(host, "cid", "Map_1_0");
        // Ann and cid each send the command from different rooms, and ann is then checked to have
        // received exactly one gift creation since she connected.
        ann.Send(new CTSSpecialCommand { SpecialCommandEnum = SkSpecialCommand.GIFT_RAIN });
        cid.Send(new CTSSpecialCommand { SpecialCommandEnum = SkSpecialCommand.GIFT_RAIN });
        var gift = ann.WaitFor<STCRoomServerPrefabCreate>();
        cid.WaitFor<STCRoomServerPrefabCreate>();
        Assert.Single(ann.Since(0).OfType<STCRoomServerPrefabCreate>());

        var opened = ann.Ask<STCRoomServerPrefabDestroy>(new CTSRoomServerPrefabPlayerInteract { GOSID = gift.GOSID });
        Assert.Equal(("ann", gift.GOSID), (opened.playername, opened.GOSID));
        // Only the money gains are summed, and the server account must show 100 plus that sum.
        int money = opened.Gains.Where(g => g.Type == SkChestGain.TYPE_MONEY).Sum(g => g.Quantity);
        Assert.Equal(100 + money, host.Query(st => st.FindAccount("ann").Money));
        int mark = ann.Mark();
        ann.Send(new CTSRoomServerPrefabPlayerInteract { GOSID = gift.GOSID });
        // The listings request acts as a barrier: its reply comes after the second interact is
        // handled, so any destroy would already be after the mark.
        ann.Ask<STCMarketplace_MyListings>(new CTSMarketplace_MyListings());
        Assert.Empty(ann.Since(mark).OfType<STCRoomServerPrefabDestroy>());
    }
}

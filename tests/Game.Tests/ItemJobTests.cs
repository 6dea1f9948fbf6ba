/*
 * These tests log bob in through LoginAt, drive the client UI by path strings with game.Do and
 * game.Screen, and then read the server's copy of the same accounts with Server, Query and
 * WaitUntil. Most checks compare the client's view with the server's count, so both sides have to
 * agree after every job. Id turns an item name into its sprite id, and Held and HeldHere count a
 * resource on the server account and on the client account. Ann opens a separate wire connection
 * for a second or third player. That player sends protocol messages directly instead of using a
 * UI.
 */
using System;
using System.Linq;
using GameServer;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Items and trade jobs (I1–I9) played against the server stand-in, through the start's commands.</summary>
public class ItemJobTests
{
    /// <summary>
    /// Root path of the inventory panel; Cell and several assertions build their paths from it.
    /// </summary>
    private const string Bag = "CanvasInterface/PanelInventory";
    /// <summary>
    /// Path of the i-th cloned inventory cell in panel order; the tests expect Cell(0) to hold Wood
    /// and Cell(1) to hold Stone in the starting bag.
    /// </summary>
    private static string Cell(int i) => Bag + "/goItemsCellsContainer/UIInventoryItem(Clone)[" + i + "]";
    /// <summary>
    /// Uses First, so a name missing from the item settings throws instead of returning a default
    /// id.
    /// </summary>
    private static int Id(string itemName) => CommonSettings.GetServerInventoryItemSettings().First(x => x.Name == itemName).SpriteId;
    /// <summary>
    /// Server-side count on a ServerAccount; HeldHere below counts the same resource in the
    /// client's own inventory.
    /// </summary>
    private static int Held(ServerAccount a, string itemName) => GameServerState.CountItems(a, "resource", Id(itemName));
    private static int HeldHere(string itemName) => CommonUtilityInventory.GetTotalItemQuantity(Engine.GetAccount().ItemsInventory, "resource", Id(itemName));

    /// <summary>Logs bob in where the server places him (the room and spot of his next login).</summary>
    private static GameRun LoginAt(string room, float x, Action<ServerAccount> setup = null)
    {
        // All three accounts exist in every run so that I7 and I8 can bring in ann and cid; only
        // bob is given a role.
        var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret").WithAccount("ann", "secret").WithAccount("cid", "secret").WithRole("bob", EnumUserRole.ADMIN));
        // The spot is written into bob's account before the login, so the login reply places him
        // there; setup lets a test change the account first, as I6 does with money.
        game.Server.Run(st =>
        {
            ServerAccount bob = st.FindAccount("bob");
            bob.LastRoom = room;
            bob.LastX = x;
            setup?.Invoke(bob);
        });
        return game.LoginAs("bob", "secret");
    }

    /// <summary>
    /// Runs the read inside a server query on the named account, which defaults to bob.
    /// </summary>
    private static T Server<T>(GameRun game, Func<ServerAccount, T> read, string name = "bob") => game.Server.Query(st => read(st.FindAccount(name)));

    /// <summary>A second player (ann unless another name is given) on her own socket, in the room.</summary>
    private static ServerWireClient Ann(GameServerHost host, string room, string name = "ann")
    {
        // Each Ask waits for its reply type, so by the time this returns the player is logged in
        // and inside the room at (0, -3).
        var c = ServerWireClient.ConnectAsGuest(host);
        c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = name, Password = "secret" });
        c.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = room, InitialX = 0, InitialY = -3 });
        return c;
    }

    /// <summary>Presses the key of the action button once the button of the object nearby shows, and looks at what opens.</summary>
    private static void PressNear(GameRun game, string key)
    {
        // An action button appears only when bob stands next to an interactive object; the wait
        // allows up to 5 and fails the test otherwise.
        Assert.True(game.WaitFor(() => UnityEngine.Object.FindObjectsByType<UIMapElementActionButton>().Length > 0, 5));
        game.Do("key " + key);
        game.Do("wait 0.2");
    }

    /// <summary>
    /// Text of the chat scroll view, which the tests poll for server notices.
    /// </summary>
    private static string Chat(GameRun game) => game.Screen("CanvasInterface/goScrollView/m_TextComponent");

    [Fact]
    public void I1_I3_TheBagShowsItsStacksAndDeletesAQuantity()
    {
        using var game = LoginAt(GameServerState.StartRoom, 0);
        game.Do("click CanvasInterface/goButtonOpenInventory");
        string bag = game.Screen(Bag);
        // Every login in these tests starts with 100 money, which later arithmetic builds on.
        Assert.Contains("goMoneyText: 100", bag);
        Assert.Contains("goWeightText: " + CommonSettings.GetInventoryTotalWeight(Engine.GetAccount().ItemsInventory), bag);
        Assert.Contains("goMaxWeightText: / " + CommonSettings.GetMaxWeight(1), bag);
        Assert.Contains("goTextQuantity: 20", game.Screen(Cell(0)));

        game.Do("click " + Cell(0));
        Assert.Contains("goItemName: Wood", game.Screen("CanvasInterface/InventoryItemPreviewPanel"));
        game.Do("click CanvasInterface/InventoryItemPreviewPanel/goDeleteButton");
        const string quantity = "CanvasInterface/QuantityItemSelectionPanel";
        // A quantity of 0 leaves the confirm button inactive, so the click reports that there is
        // no active object.
        game.Do("type " + quantity + "/goQuantityInputField 0");
        Assert.Contains("no active object", game.Do("click " + quantity + "/goConfirmButton"));
        // 50 is more than the stack holds, so the field is clamped back to the stack size of 20.
        game.Do("type " + quantity + "/goQuantityInputField 50");
        Assert.Contains("goQuantityInputField: 20", game.Screen(quantity));
        game.Do("type " + quantity + "/goQuantityInputField 5");
        game.Do("click " + quantity + "/goConfirmButton");

        // The client updates at once; the server removal arrives asynchronously, so the server
        // side is polled with WaitUntil.
        Assert.Contains("goTextQuantity: 15", game.Screen(Cell(0)));
        Assert.True(game.Server.WaitUntil(st => Held(st.FindAccount("bob"), "Wood") == 15));

        // A second stack right after: the panel opens again with its confirm button.
        game.Do("click " + Cell(1));
        game.Do("click CanvasInterface/InventoryItemPreviewPanel/goDeleteButton");
        game.Do("type " + quantity + "/goQuantityInputField 3");
        game.Do("click " + quantity + "/goConfirmButton");
        Assert.Contains("goTextQuantity: 7", game.Screen(Cell(1)));
        Assert.True(game.Server.WaitUntil(st => Held(st.FindAccount("bob"), "Stone") == 7));
        // The log is scanned because reopening the panel for a second stack is the step that could
        // throw.
        Assert.DoesNotContain(game.Log, l => l.Contains("NullReferenceException"));
    }

    [Fact]
    public void I2_I4_ItemsAreUsedFromThePreviewAndFromTheActionBar()
    {
        using var game = LoginAt(GameServerState.StartRoom, 0);
        game.Do("click CanvasInterface/goButtonOpenInventory");
        game.Do("click " + Cell(4));
        Assert.Contains("goItemName: Heal Potion", game.Screen("CanvasInterface/InventoryItemPreviewPanel"));
        game.Do("click CanvasInterface/InventoryItemPreviewPanel/goUseButton");
        // The notice names the item and the room; the start room shows up as «Map [0, 0]».
        Assert.True(game.WaitFor(() => Chat(game).Contains("bob used an item «Heal Potion» in room «Map [0, 0]»!")));
        // One potion is left on the server, so the starting bag held two.
        Assert.Equal(1, Server(game, a => Held(a, "Heal Potion")));

        game.Do("click " + Cell(8));
        Assert.Contains("goItemName: Green Paint Bucket", game.Screen("CanvasInterface/InventoryItemPreviewPanel"));
        game.Do("click CanvasInterface/InventoryItemPreviewPanel/goUseButton");
        // The paint bucket shows up as a character effect whose string value is the colour
        // #00FF00, and its last unit is used up.
        Assert.True(game.WaitFor(() => Engine.GetAccount().Effects.Any(e => e.characterEffect.stringValue == "#00FF00")));
        Assert.Equal(0, Server(game, a => Held(a, "Green Paint Bucket")));

        // Dropping on ActionBarSlot1 is stored on the server at ActionBar[1], matched here by
        // sprite id.
        game.Do("drag " + Cell(5) + " CanvasInterface/PanelActionBar/ActionBarSlot1");
        Assert.Contains("NameLabel: Energy Potion", game.Screen("CanvasInterface/PanelActionBar/ActionBarSlot1"));
        Assert.True(game.Server.WaitUntil(st => st.FindAccount("bob").ActionBar?[1].itemSpriteId == Id("Energy Potion")));
        // Alpha2 fires the slot filled above; the server count falls to 1 as the potion is used.
        game.Do("key Alpha2");
        Assert.True(game.Server.WaitUntil(st => Held(st.FindAccount("bob"), "Energy Potion") == 1));
    }

    /// <summary>
    /// True only when the cursor's x lies inside the middle 60% of the green zone, between 20% and
    /// 80% of its width from the zone's anchored x. For example, a zone at 100 with width 50
    /// accepts 110 &lt; x &lt; 140.
    /// </summary>
    private static bool CursorInGreen(PanelCraftingTable panel)
    {
        float x = panel.goMiniGameCursor.GetComponent<RectTransform>().anchoredPosition.x;
        RectTransform green = panel.goMiniGameGreenZone.GetComponent<RectTransform>();
        return x > green.anchoredPosition.x + green.sizeDelta.x * 0.2f && x < green.anchoredPosition.x + green.sizeDelta.x * 0.8f;
    }

    [Fact]
    public void I5_CraftingAtTheAnvilByTheMiniGameAndByPaying()
    {
        // This room and spot put bob next to the anvil.
        using var game = LoginAt("Map_-2_0", -1);
        PressNear(game, "E");
        const string table = "CanvasInterface/PanelCraftingTable";
        string row = table + "/goRecipesContainer/UICraftingRecipeItem(Clone)[0]";
        Assert.Contains("goRecipeName: Wooden Axe", game.Screen(row));
        // Shows the wood held (20) against the wood the recipe needs (10).
        Assert.Contains("goTextQuantity: 20/10", game.Screen(row));

        game.Do("click " + row + "/goButtonCraft");
        // Each mini-game step waits up to 5 for the cursor to be inside the green zone, then
        // presses Space once.
        for (int step = 0; step < CraftingBatch.MiniGameStepsAtOne; step++)
        {
            Assert.True(game.WaitFor(() => CursorInGreen(PanelCraftingTable.Instance), 5));
            game.Do("key Space");
        }
        Assert.Contains("goMiniGameResultText: Success", game.Screen(table));
        Assert.True(game.WaitFor(() => HeldHere("Wooden Axe") == 1));
        Assert.Equal(1, Server(game, a => Held(a, "Wooden Axe")));

        game.Do("click " + row + "/goButtonCraft");
        // Paying skips the mini-game; the expected cost comes from the same price function applied
        // to this recipe at quantity 1.
        game.Do("click " + table + "/goButtonPayForCraft");
        int price = CraftingBatch.GetInstantCraftPrice(RecipeCatalog.BuildAll().First(r => r.recipeName == "Wooden Axe"), 1);
        Assert.True(game.WaitFor(() => HeldHere("Wooden Axe") == 2 && Engine.GetAccount().money == 100 - price));
        // Two crafts at 10 wood each use all 20, and only the paid craft costs money.
        Assert.Equal((2, 0, 100 - price), Server(game, a => (Held(a, "Wooden Axe"), Held(a, "Wood"), a.Money)));
        // No wood left: the recipe's craft button is off.
        Assert.False(Commands.Find(row + "/goButtonCraft").GetComponent<Button>().interactable);
    }

    [Fact]
    public void I6_BuyingAndSellingAtTheMerchant()
    {
        int price = CommonSettings.GetInventoryItemPrice("resource", Id("Red Mushroom"), "BUY");
        // Starting with price + 1 leaves exactly 1 after the first purchase, so the second
        // purchase must be refused; x 6.5 stands at the merchant.
        using var game = LoginAt(GameServerState.StartRoom, 6.5f, a => a.Money = price + 1);
        PressNear(game, "F");
        const string shop = "CanvasInterface/PanelMerchant";
        string buy = shop + "/goItemsCellsContainerToBuy/UIInventoryItem(Clone)[0]/goButtonActionWithText";
        Assert.Contains("goButtonActionWithText: " + price, game.Screen(shop));

        game.Do("click " + buy);
        Assert.Contains("goMoneyText: 1", game.Screen(shop));
        // Six mushrooms after one purchase means the bag started with five.
        Assert.True(game.Server.WaitUntil(st => st.FindAccount("bob").Money == 1 && Held(st.FindAccount("bob"), "Red Mushroom") == 6));
        game.Do("click " + buy);
        Assert.Contains("Not enough money!", game.Screen("CanvasInterface/PanelAlert"));

        // The first sellable cell is Wood; one unit is sold, taking 20 down to 19.
        game.Do("click " + shop + "/goItemsCellsContainerToSell/UIInventoryItem(Clone)[0]/goButtonActionWithText");
        int sold = CommonSettings.GetInventoryItemPrice("resource", Id("Wood"), "SELL");
        Assert.True(game.Server.WaitUntil(st => st.FindAccount("bob").Money == 1 + sold && Held(st.FindAccount("bob"), "Wood") == 19));
        Assert.Contains("goMoneyText: " + (1 + sold), game.Screen(shop));
    }

    [Fact]
    public void I7_ListingBuyingCollectingAndCancellingOnTheMarketplace()
    {
        // This room and spot put bob next to the marketplace.
        using var game = LoginAt("Map_-3_0", 2);
        using var ann = Ann(game.Server, "Map_-3_0");
        const string market = "CanvasInterface/PanelMarketplace";
        PressNear(game, "E");
        Assert.Contains("goListingsSlotsCounter: 0/25", game.Screen(market));
        game.Do("click " + market + "/myListingsButton");
        game.Do("click CanvasInterface/goButtonOpenInventory");
        // Cell(1) selects the Stone stack for the listing form.
        game.Do("click " + Cell(1));
        game.Do("type " + market + "/qtyInput 4");
        game.Do("type " + market + "/priceInput 6");
        game.Do("click " + market + "/listButton");
        // The fee is computed for price 6, quantity 4 and 30 days, the duration this listing is
        // expected to use.
        int fee = MarketplaceCatalog.ComputeListingFee(6, 4, 30);
        Assert.True(game.WaitFor(() => Chat(game).Contains("Listed! Fee: " + fee + "g")));
        Assert.True(game.WaitFor(() => game.Screen(market).Contains("x4 @ 6g (total 24g) · ACTIVE")));

        // Only stone is listed, so "wood" finds nothing, while the upper-case "STO" still matches
        // the stone listing.
        Assert.Empty(ann.Ask<STCMarketplace_Browse>(new CTSMarketplace_Browse { search = "wood", pageSize = 40 }).listings);
        GdbMarketplaceListing listing = ann.Ask<STCMarketplace_Browse>(new CTSMarketplace_Browse { search = "STO", pageSize = 40 }).listings.Single();
        STCMarketplace_Buy bought = ann.Ask<STCMarketplace_Buy>(new CTSMarketplace_Buy { listingUuid = listing.uuid });
        Assert.True(bought.success);
        // Ann pays 4 × 6 = 24 out of her 100.
        Assert.Equal(100 - 24, bought.moneyLeft);
        // The seller's payout is computed separately from the 24 paid, and the tests use it for
        // bob's collection.
        int payout = MarketplaceCatalog.ComputeSellerPayout(6, 4);
        Assert.True(game.WaitFor(() => Chat(game).Contains("Sold! Collect +" + payout + "g in Sell Listings")));

        game.Do("click " + market + "/myListingsButton");
        Assert.True(game.WaitFor(() => game.Screen(market).Contains("SOLD x4 · collect " + payout + "g")));
        // On a sold row, the action button collects the payout.
        game.Do("click " + market + "/listingsContent/listingRowPrefab(Clone)/actionButton");
        Assert.True(game.WaitFor(() => Chat(game).Contains("Collected +" + payout + "g!")));
        // Bob's money is now the starting 100 minus the listing fee plus the collected payout.
        Assert.Contains("goMoneyText: " + (100 - fee + payout), game.Screen(Bag));

        game.Do("click " + Cell(1));
        game.Do("type " + market + "/qtyInput 1");
        game.Do("type " + market + "/priceInput 5");
        game.Do("click " + market + "/listButton");
        Assert.True(game.WaitFor(() => game.Screen(market).Contains("x1 @ 5g")));
        // On an active row, the same action button cancels the listing, and the chat reports that
        // the items came back.
        game.Do("click " + market + "/listingsContent/listingRowPrefab(Clone)/actionButton");
        Assert.True(game.WaitFor(() => Chat(game).Contains("Items returned")));
        // Stone is 10 − 4 sold = 6, because the cancelled unit came back; the second listing fee
        // is still deducted.
        Assert.Equal((6, 100 - fee + payout - MarketplaceCatalog.ComputeListingFee(5, 1, 30)), Server(game, a => (Held(a, "Stone"), a.Money)));
        // Ann holds her 10 stone plus the 4 she bought.
        Assert.Equal(14, Server(game, a => Held(a, "Stone"), "ann"));
    }

    [Fact]
    public void I8_ExchangingItemsForMoneyWithAnotherPlayer()
    {
        using var game = LoginAt(GameServerState.StartRoom, 0);
        using var ann = Ann(game.Server, GameServerState.StartRoom);
        // The /exchange command needs ann's character to already be shown on bob's client.
        Assert.True(game.WaitFor(() => CharacterContainer.Find("ann") != null));
        game.Do("type CanvasInterface/goInputMessage /exchange ann");
        game.Do("key Return");
        // Ann's copy of the offer names her as the sender and bob as the destination.
        var opened = ann.WaitFor<STCCommerce_SendExchangeOfferToPlayer>();
        Assert.Equal(("ann", "bob"), (opened.playerNameSenderOffer, opened.playerNameDestOffer));

        // Each offers items and money: bob 2 Wood and 5 gold (typed), ann 1 Stone and 10 gold.
        const string exchange = "CanvasInterface/PanelExchangePlayers";
        // Mark records the current message position, so the WaitFor calls after it look only at
        // newer messages.
        int mark = ann.Mark();
        // Each click on the Wood cell adds one unit, so two clicks offer 2.
        game.Do("click " + Cell(0));
        game.Do("click " + Cell(0));
        game.Do("type " + exchange + "/goPlayerMeMoneyText 5");
        // In ann's view, bob's side is the destination side: one stack of quantity 2 and 5 money.
        var offered = ann.WaitFor<STCCommerce_SendExchangeOfferToPlayer>(mark, o => o.itemsDestOffer.Length == 1 && o.itemsDestOffer[0].quantity == 2 && o.moneyDestOffer == 5);
        var annOffer = new CTSCommerce_SendExchangeOfferToPlayer
        {
            playerNameDestOffer = "bob", itemsDestOffer = offered.itemsDestOffer, moneyDestOffer = 5, moneySenderOffer = 10, isSenderDecliningCurrentOffer = true,
            itemsSenderOffer = new[] { new GdbCharacterInventoryItem { playername = "ann", type = "resource", sprite_id = Id("Stone"), quantity = 1 } },
        };
        // The first send sets ann's side (1 Stone, 10 gold) while declining, so nothing is
        // accepted yet.
        ann.Send(annOffer);
        Assert.True(game.WaitFor(() => game.Screen(exchange).Contains("goPlayerDestMoneyText: 10")));

        // Ann accepts, then bob, each once; leaving bob's money field (unchanged) keeps ann's acceptance.
        annOffer.isSenderDecliningCurrentOffer = false;
        annOffer.isSenderAcceptingCurrentOffer = true;
        ann.Send(annOffer);
        Assert.True(game.WaitFor(() => PanelExchangePlayers.Instance.goDestAcceptingOfferIcon.activeSelf));
        game.Do("click " + exchange + "/goAcceptDealButton");

        Assert.True(game.WaitFor(() => Chat(game).Contains("Exchange completed")));
        // Bob ends with 20 − 2 Wood, 10 + 1 Stone and 100 − 5 + 10 money.
        Assert.Equal((18, 11, 105), (HeldHere("Wood"), HeldHere("Stone"), Engine.GetAccount().money));
        Assert.Equal((18, 11, 105), Server(game, a => (Held(a, "Wood"), Held(a, "Stone"), a.Money)));
        // Ann mirrors bob: 20 + 2 Wood, 10 − 1 Stone and 100 − 10 + 5 money.
        Assert.Equal((22, 9, 95), Server(game, a => (Held(a, "Wood"), Held(a, "Stone"), a.Money), "ann"));

        // A second exchange, with another player, offers to that player.
        using var cid = Ann(game.Server, GameServerState.StartRoom, "cid");
        Assert.True(game.WaitFor(() => CharacterContainer.Find("cid") != null));
        game.Do("type CanvasInterface/goInputMessage /exchange cid");
        game.Do("key Return");
        cid.WaitFor<STCCommerce_SendExchangeOfferToPlayer>();
        mark = cid.Mark();
        game.Do("click " + Cell(0));
        // The new exchange starts empty and reaches cid rather than ann, so one click offers
        // quantity 1.
        Assert.Equal(1, cid.WaitFor<STCCommerce_SendExchangeOfferToPlayer>(mark, o => o.itemsDestOffer.Length == 1).itemsDestOffer[0].quantity);
    }

    [Fact]
    public void I9_TheChestTheGiftsFromTheSkyAndGainsAreCredited()
    {
        // x −2.5 puts bob next to the chest.
        using var game = LoginAt(GameServerState.StartRoom, -2.5f);
        // A one-second refill makes the chest-available message arrive within the 5-second wait
        // below.
        game.Server.Run(st => st.ChestRefillSeconds = 1);
        PressNear(game, "E");
        Assert.True(game.WaitForLog("RECV: STCOpenChest"));
        Assert.True(game.WaitFor(() => UnityEngine.Object.FindObjectsByType<UICanvasGainItem>().Length > 0));
        // Opening the chest raised bob's money above the starting 100, and the client and server
        // agree on the new amount.
        Assert.True(Engine.GetAccount().money > 100);
        Assert.Equal(Engine.GetAccount().money, Server(game, a => a.Money));
        Assert.True(game.WaitForLog("RECV: STCSendChestAvailable", 5));

        game.Do("type CanvasInterface/goInputMessage /raingift");
        game.Do("key Return");
        Assert.True(game.WaitFor(() => UnityEngine.Object.FindObjectsByType<PrefabInteractiveGiftMap>().Length == 1));
        PrefabInteractiveGiftMap gift = UnityEngine.Object.FindObjectsByType<PrefabInteractiveGiftMap>()[0];
        // Moving the character onto the gift and waiting 0.2 puts it in range, so E interacts with
        // the gift.
        CharacterContainer.Mine.transform.position = gift.transform.position;
        game.Do("wait 0.2");
        game.Do("key E");
        Assert.True(game.WaitFor(() => UnityEngine.Object.FindObjectsByType<PrefabInteractiveGiftMap>().Length == 0));
        Assert.True(game.WaitFor(() => Engine.GetAccount().money == Server(game, a => a.Money)));
        // Opening the gift removes it from the server's gift list for the start room.
        Assert.Empty(game.Server.Query(st => st.Gifts[GameServerState.StartRoom]));

        // WinGains credits the open session directly, and Value carries the sprite id as a string;
        // 3 Wood brings 20 up to 23.
        game.Server.Run(st => st.WinGains(st.FindOpenSession("bob"), new[] { new SkChestGain { Type = "resource", Value = Id("Wood").ToString(), Quantity = 3 } }));
        Assert.True(game.WaitFor(() => HeldHere("Wood") == 23));
        Assert.Equal(23, Server(game, a => Held(a, "Wood")));
    }
}

/*
 * Runs the merchant panel. OpenShowAndSetup stores the target NPC, then shows and refreshes the
 * panel. Refresh rebuilds the buy grid from the NPC's catalog and the sell grid from the account
 * inventory, then marks Lumin seed cells as in or out of stock. TryBuyItem and TrySellItem change
 * money and inventory on the client, send a commerce message to the server, record analytics and
 * refresh. TryGetBuyCellRect finds a shown buy cell by its sprite id.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;


public class PanelMerchant : PanelBase
{
    /// <summary>
    /// Assigned in Awake, so it holds the most recently awakened instance.
    /// </summary>
    public static PanelMerchant Main;

    public GameObject goItemsCellsContainerToBuy;
    public GameObject goItemsCellsContainerToSell;

    public GameObject goMoneyText;

    /// <summary>
    /// The NPC whose shop is open; while it is null, Refresh does nothing.
    /// </summary>
    private GameObject goTarget;

    int TOTAL_CELLS_PER_ROW = 7;

    protected override void Awake()
    {
        base.Awake();
        Main = this;
    }

    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// Refresh takes the buy list from CommonSettings, looked up by the target's username.
    /// </summary>
    public void OpenShowAndSetup(GameObject goTargetNPC, List<GdbCharacterInventoryItem> itemsToBuy)
    {
        goTarget = goTargetNPC;
        Show();
        Refresh();
   }

    public void Refresh()
    {
        // Leaves the grids unchanged when there is no account, no inventory list or no target.
        if (Engine.GetAccount() == null || Engine.GetAccount().ItemsInventory == null || goTarget == null)
        {
            return;
        }
        goMoneyText.GetComponent<TextMeshProUGUI>().text = Engine.GetAccount().money.ToString();
        string npcName = GetCurrentNPCName();
        List<GdbCharacterInventoryItem> merchantItemsToBuy = CommonSettings.GetNPCMerchantItemsForSale(npcName);
        PanelInventory.FillUpGameObjectGridLayoutWithGdbCharacterInventoryItems(goItemsCellsContainerToBuy, merchantItemsToBuy, "BUY", TryBuyItem);
        // Must follow the buy grid fill, because it reads the cells that fill just created.
        ApplyLuminSeedStockVisuals(npcName);

        List<GdbCharacterInventoryItem> accountCharacterInventoryItems = Engine.GetAccount().ItemsInventory;
        PanelInventory.FillUpGameObjectGridLayoutWithGdbCharacterInventoryItems(goItemsCellsContainerToSell, accountCharacterInventoryItems, "SELL", TrySellItem);

        // Runs after every buy and sell, since both call Refresh.
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    void ApplyLuminSeedStockVisuals(string npcName)
    {
        if (goItemsCellsContainerToBuy == null || !MapPlantingCatalog.IsLuminMerchant(npcName))
        {
            return;
        }

        // Passing false skips inactive cells.
        var cells = goItemsCellsContainerToBuy.GetComponentsInChildren<UIInventoryItem>(false);
        if (cells == null)
        {
            return;
        }

        for (int i = 0; i < cells.Length; i++)
        {
            UIInventoryItem uiItem = cells[i];
            if (uiItem == null)
            {
                continue;
            }
            SkChestGain gain = uiItem.GetSkChestGain();
            // Cells whose gain value is not an integer sprite id keep their current stock look.
            if (gain == null || string.IsNullOrEmpty(gain.Value) || !int.TryParse(gain.Value, out int spriteId))
            {
                continue;
            }
            // Stock depends on completed quests, checked through the HasPlayerDoneQuestKey
            // predicate.
            bool inStock = MapPlantingCatalog.IsLuminSeedInStock(spriteId, QuestsManager.HasPlayerDoneQuestKey);
            uiItem.SetMerchantInStock(inStock);
        }
    }

    /// <summary>
    /// Returns false when the panel is hidden, has no cells or finds no match. A spriteId of 0 or
    /// below matches the first cell with any parseable id; a spriteId of 12 matches only a cell
    /// whose value is "12".
    /// </summary>
    public bool TryGetBuyCellRect(int spriteId, out RectTransform target)
    {
        target = null;
        if (IsHidden() || goItemsCellsContainerToBuy == null)
        {
            return false;
        }

        var cells = goItemsCellsContainerToBuy.GetComponentsInChildren<UIInventoryItem>(false);
        if (cells == null || cells.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < cells.Length; i++)
        {
            UIInventoryItem uiItem = cells[i];
            if (uiItem == null)
            {
                continue;
            }
            SkChestGain gain = uiItem.GetSkChestGain();
            if (gain == null || string.IsNullOrEmpty(gain.Value) || !int.TryParse(gain.Value, out int id))
            {
                continue;
            }
            if (spriteId <= 0 || id == spriteId)
            {
                target = uiItem.transform as RectTransform;
                break;
            }
        }

        return target != null;
    }

    public string GetCurrentNPCName()
    {
        // Null when no target is set.
        return goTarget?.GetComponent<CharacterContainer>().GetUsername();
    }

    public string GetCurrentNPCTargetGameObjectName()
    {
        // The GameObject name, unlike the username above.
        return goTarget?.GetComponent<CharacterContainer>()?.name;
    }

    /// <summary>
    /// Returns false on every path, including a successful purchase.
    /// </summary>
    public bool TryBuyItem(GameObject gameOBjectItem)
    {
        if (GuestGate.Block("shop_buy"))
        {
            return false;
        }
        UIInventoryItem uiItem = gameOBjectItem.GetComponent<UIInventoryItem>();
        SkChestGain gain = uiItem.GetSkChestGain();
        if (gain == null || string.IsNullOrEmpty(gain.Value) || !int.TryParse(gain.Value, out int spriteId))
        {
            return false;
        }
        string npcName = GetCurrentNPCName();
        // The stock check runs before any money is touched, so an out-of-stock seed costs nothing.
        if (MapPlantingCatalog.IsLuminMerchant(npcName) &&
            !MapPlantingCatalog.IsLuminSeedInStock(spriteId, QuestsManager.HasPlayerDoneQuestKey))
        {
            PanelAlert.Instance?.ShowWithMessage("No stock, try again later");
            return false;
        }
        try
        {
            int price = CommonSettings.GetInventoryItemPrice(gain.Type, spriteId, "BUY");
            // If this throws NoMoneyException, the item is not added and nothing is sent; the
            // catch shows the alert.
            Engine.GetAccount().RemoveMoneyFrontendOnly(price);
            Engine.GetAccount().AddInventoryResourceItemFrontendOnly(new[] { gain });
            AudioManager.Instance.PlaySfx(EnumSfx.SPEND_MONEY_COIN_BUY_STUFF);
            Engine.Main.SendClass(new CTSCommerce_BuyItemFromNPC { npcName = npcName, gain = uiItem.GetSkChestGain() });
            GameAnalytics.Record("shop_buy",
                "item", gain.Value,
                "item_type", gain.Type,
                "price", price);
            GameAnalytics.RecordOnce("ga_once_first_purchase",
                "first_purchase",
                "item", gain.Value);
            Refresh();
        }
        catch (NoMoneyException)
        {
            PanelAlert.Instance?.ShowWithMessage(Translate.Get("Not enough money!"));
            GameAnalytics.Record("shop_buy_fail", "reason", "no_money");
        }
        return false;
    }

    /// <summary>
    /// Sells one unit per click, with no stock check, and returns false like TryBuyItem.
    /// </summary>
    public bool TrySellItem(GameObject gameObjectItem)
    {
        if (GuestGate.Block("shop_sell"))
        {
            return false;
        }
        UIInventoryItem uiItem = gameObjectItem.GetComponent<UIInventoryItem>();
        SkChestGain gain = uiItem.GetSkChestGain();
        // Lowers the gain's Quantity by one, for example from 3 to 2, before the sale is priced
        // and sent.
        gain.Quantity = gain.Quantity - 1;
        int price = CommonSettings.GetInventoryItemPrice(gain.Type, int.Parse(gain.Value), "SELL");
        Engine.GetAccount().AddMoneyFrontendOnly(price);
        AudioManager.Instance.PlaySfx(EnumSfx.WON_COIN);
        // Casts the integer sprite id to the enum the inventory expects.
        Engine.GetAccount().RemoveInventoryItemFrontendOnly((EnumRessourcesSpriteId)int.Parse(gain.Value), 1);
        Engine.Main.SendClass(new CTSCommerce_SellItemToNPC { npcName = GetCurrentNPCName(), quantityToRemove = 1, gain = uiItem.GetSkChestGain() });
        GameAnalytics.Record("shop_sell", "item", gain.Value, "price", price);
        // Rebuilds both grids, so the sold unit leaves the sell grid.
        Refresh();
        return false;
    }


}

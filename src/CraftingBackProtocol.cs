/*
 * Serializable crafting messages. A CTS craft request names the recipe, result sprite, target
 * crafting table, payment flag and quantity. The STC result adds the player, room, gained item and
 * money figures. A CTS/STC pair switches a craft channel on a table on or off.
 */
using Newtonsoft.Json;

//gdbsave
//EDITGDB

[System.Serializable]
public class CTSCrafting_SuccessfullyCraftedItem
{
    public string recipeName;
    public int resultItemSpriteId;
    public string goTargetCraftingTable;
    public bool hasPaidForCraft;
    public int craftQuantity; // number of items to craft in one go

    public CTSCrafting_SuccessfullyCraftedItem()
    {
    }
}

[System.Serializable]
public class STCCrafting_SuccessfullyCraftedItem
{
    public string playername;
    public string goTargetCraftingTable;
    public string roomName; // ajout de la forge pour affichage

    public string recipeName;
    public SkChestGain resultItem;
    public int resultItemSpriteId;
    public int moneyPaidForCraft;
    /// <summary>
    /// Defaults to -1, so an instance whose sender never sets it carries -1 rather than a zero
    /// balance.
    /// </summary>
    public int moneyLeft = -1;

    public STCCrafting_SuccessfullyCraftedItem()
    {
    }
}

[System.Serializable]
public class CTSCrafting_CraftChannel
{
    public bool isActive;
    public string goTargetCraftingTable;
}

[System.Serializable]
public class STCCrafting_CraftChannel
{
    public string playername;
    public string roomName;
    public bool isActive;
}

/*
 * Serializable trade messages: buying from and selling to an NPC by name with a SkChestGain, and a
 * player-to-player exchange. Each exchange message carries both players' offered inventory items
 * and money, plus accept and decline flags for each side. One message therefore holds the whole
 * state of an offer. A separate decision pair carries the outcome that closes the exchange.
 */
using Newtonsoft.Json;

//gdbnosave

[System.Serializable]
public class CTSCommerce_BuyItemFromNPC
{
    public string npcName;
    public SkChestGain gain;

    public CTSCommerce_BuyItemFromNPC()
    {
    }
}

[System.Serializable]
public class STCCommerce_BuyItemFromNPC
{
    public string npcName;
    public string playername;
    public SkChestGain gain;

    public STCCommerce_BuyItemFromNPC()
    {
    }
}

[System.Serializable]
public class CTSCommerce_SellItemToNPC
{
    public string npcName;
    public SkChestGain gain;
    /// <summary>
    /// Only the sell request carries a quantityToRemove. The buy request sends the gain alone.
    /// </summary>
    public int quantityToRemove;

    public CTSCommerce_SellItemToNPC()
    {
    }
}

[System.Serializable]
public class STCCommerce_SellItemToNPC
{
    public string npcName;
    public string playername;
    public SkChestGain gain;

    public STCCommerce_SellItemToNPC()
    {
    }
}

[System.Serializable]
public class CTSCommerce_SendExchangeOfferToPlayer
{
    public string playerNameDestOffer;
    public GdbCharacterInventoryItem[] itemsDestOffer;
    public GdbCharacterInventoryItem[] itemsSenderOffer;

    public int moneyDestOffer;
    public int moneySenderOffer;
    /// <summary>
    /// Accept and decline are separate bools for each side, so one message can set both, one or
    /// neither for a given player.
    /// </summary>
    public bool isDestDecliningCurrentOffer;
    public bool isDestAcceptingCurrentOffer;

    public bool isSenderDecliningCurrentOffer;
    public bool isSenderAcceptingCurrentOffer;

    public CTSCommerce_SendExchangeOfferToPlayer()
    {
    }
}

[System.Serializable]
public class STCCommerce_SendExchangeOfferToPlayer
{
    public string playerNameSenderOffer; // fill in autoresponse
    public string playerNameDestOffer;
    public GdbCharacterInventoryItem[] itemsDestOffer;
    public GdbCharacterInventoryItem[] itemsSenderOffer;

    public int moneyDestOffer;
    public int moneySenderOffer;
    public bool isDestDecliningCurrentOffer;
    public bool isDestAcceptingCurrentOffer;

    public bool isSenderDecliningCurrentOffer;
    public bool isSenderAcceptingCurrentOffer;

    public STCCommerce_SendExchangeOfferToPlayer()
    {
    }
}

[System.Serializable]
public class CTSCommerce_SendExchangeOfferDecision
{
    /// <summary>
    /// These are two independent bools rather than one, so a decision can be neither accepted nor
    /// declined. The STC reply carries isOfferCancelled in place of a declined flag.
    /// </summary>
    public bool isOfferAccepted;
    public bool isOfferDeclined;

    public CTSCommerce_SendExchangeOfferDecision()
    {
    }
}

[System.Serializable]
public class STCCommerce_SendExchangeOfferDecision
{
    public bool isOfferCancelled;
    public bool isOfferAccepted;
    public string playerNameDestOffer; // fill in autoresponse
    public string playerNameSenderOffer;
    public GdbCharacterInventoryItem[] itemsDestOffer;
    public GdbCharacterInventoryItem[] itemsSenderOffer;

    public int moneyDestOffer;
    public int moneySenderOffer;

    public STCCommerce_SendExchangeOfferDecision()
    {
    }
}

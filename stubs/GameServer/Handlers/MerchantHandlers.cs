// Stand-in for the game's server: buying from and selling to an NPC merchant (job I6).
// The client changes its own money and bag first; the server applies the same change to the
// account, at the game's prices (CommonSettings.GetInventoryItemPrice), when the NPC stands in the
// player's room (Data/npcs.json) and sells that item (CommonSettings.GetNPCMerchantItemsForSale),
// and shows the room the trade (STCCommerce_*: the reward arc, the coins); the gold paid counts for
// quests. A refused trade gets the bag back as the server has it.
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        /// <summary>The NPC of that name standing on the session's map tile, or null.</summary>
        private RaNPCS NpcInRoom(ServerSession s, string npcName)
        {
            if (s.Room == null || !GameFormula.TryParseRoomTile(s.Room, out int x, out int y)) return null;
            return Catalogues.Npcs.FirstOrDefault(n => n.name == npcName && n.tile_x == x && n.tile_y == y);
        }

        void On(ServerSession s, CTSCommerce_BuyItemFromNPC p)
        {
            if (s.IsGuest || p.gain == null) return;
            ServerAccount a = s.Account;
            int quantity = System.Math.Max(1, p.gain.Quantity);
            bool sold = int.TryParse(p.gain.Value, out int spriteId) && NpcInRoom(s, p.npcName) != null
                && CommonSettings.GetNPCMerchantItemsForSale(p.npcName).Any(i => i.type == p.gain.Type && i.sprite_id == spriteId);
            int price = sold ? CommonSettings.GetInventoryItemPrice(p.gain.Type, spriteId, "BUY") * quantity : 0;
            if (!sold || a.Money < price)
            {
                Log(s + ": purchase of " + p.gain.Value + " from " + p.npcName + " refused (" + (sold ? "not enough money" : "not sold here") + ")");
                SyncInventory(s);
                return;
            }
            a.Money -= price;
            ReportQuestEvent(s, QuestObjectiveType.SpendMoney, "", price);
            var gain = new SkChestGain { Type = p.gain.Type, Value = spriteId.ToString(), Quantity = quantity, Metadata = p.gain.Metadata ?? "" };
            GrantItems(s, new[] { gain });
            Log(a.Username + " bought " + quantity + " x " + spriteId + " from " + p.npcName + " for " + price + "g (" + a.Money + "g left)");
            SendToRoom(s.Room, new STCCommerce_BuyItemFromNPC { npcName = p.npcName, playername = a.Username, gain = gain });
        }

        void On(ServerSession s, CTSCommerce_SellItemToNPC p)
        {
            if (s.IsGuest || p.gain == null) return;
            ServerAccount a = s.Account;
            int quantity = p.quantityToRemove;
            bool held = int.TryParse(p.gain.Value, out int spriteId) && NpcInRoom(s, p.npcName) != null
                && CommonSettings.GetInventoryItemBySpriteId(p.gain.Type, spriteId) != null;
            if (!held || !TryRemoveItems(s, p.gain.Type, spriteId, quantity))
            {
                Log(s + ": sale of " + p.gain.Value + " to " + p.npcName + " refused");
                SyncInventory(s);
                return;
            }
            int price = CommonSettings.GetInventoryItemPrice(p.gain.Type, spriteId, "SELL") * quantity;
            a.Money += price;
            Log(a.Username + " sold " + quantity + " x " + spriteId + " to " + p.npcName + " for " + price + "g (" + a.Money + "g now)");
            SendToRoom(s.Room, new STCCommerce_SellItemToNPC
            {
                npcName = p.npcName,
                playername = a.Username,
                gain = new SkChestGain { Type = SkChestGain.TYPE_MONEY, Value = price.ToString(), Quantity = price },
            });
        }
    }
}

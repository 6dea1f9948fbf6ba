// Stand-in for the game's server: the bag (jobs I1–I4).
// A new account starts with a plain kit of the game's own items (StartingKit) so the bag, the
// preview, the action bar and the crafting tables have something to show. CTSManualUseInventoryItem
// takes one unit off and tells everyone (STCManualUseInventoryItem: the global line, the eat pose
// in the room); the item's effect on HP and energy is the server's copy of what the client did.
// CTSManualRemoveInventoryItem takes the quantity off;
// a request for an item not held is answered with the bag as the server has it (STCSyncInventory).
// CTSSyncActionBar keeps the bar, sent back after each login (STCSyncActionBar).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
    public partial class ServerAccount
    {
        /// <summary>The 20 action-bar slots as the client last synced them; null until the first sync.</summary>
        public SpellCatalog.ActionBarSlotDto[] ActionBar;
    }

    public partial class GameServerState
    {
        /// <summary>What a new character carries: item names of CommonSettings' item list and their quantities.</summary>
        public static readonly (string name, int quantity)[] StartingKit =
        {
            ("Wood", 20), ("Stone", 10), ("Red Mushroom", 5), ("Young Orange Flower", 4),
            ("Heal Potion", 2), ("Energy Potion", 2), ("Speed Potion", 1), ("Teleportation Potion", 1),
            ("Green Paint Bucket", 1), ("Size Up Potion", 1), ("Teal Ornament", 2),
            ("Empty Wooden Bucket", 2),
        };

        public static void GiveStartingKit(ServerAccount a)
        {
            a.ItemsInventory = new List<GdbCharacterInventoryItem>();
            foreach (var (name, quantity) in StartingKit)
            {
                InventoryItemSetting setting = CommonSettings.GetServerInventoryItemSettings().First(x => x.Name == name);
                AddItems(a, new SkChestGain { Type = setting.InventoryItemType, Value = setting.SpriteId.ToString(), Quantity = quantity });
            }
        }

        /// <summary>Credits gains the way the client does (stacks by the item's max stack); money gains go to the purse.</summary>
        public static void AddItems(ServerAccount a, params SkChestGain[] gains)
        {
            foreach (SkChestGain g in gains)
            {
                if (g == null) continue;
                if (g.Type == SkChestGain.TYPE_MONEY) a.Money += g.Quantity;
                else CommonUtilityInventory.AddInventoryResourceItemMemoryOnly(a.ItemsInventory, a.Username, new[] { g });
            }
        }

        public static int CountItems(ServerAccount a, string type, int spriteId)
            => CommonUtilityInventory.GetTotalItemQuantity(a.ItemsInventory, type, spriteId);

        /// <summary>Takes the quantity off when the player holds it all; false (nothing taken) otherwise.</summary>
        public bool TryRemoveItems(ServerSession s, string type, int spriteId, int quantity)
        {
            if (quantity <= 0 || CountItems(s.Account, type, spriteId) < quantity) return false;
            CommonUtilityInventory.RemoveInventoryItemMemoryOnly(s.Account.ItemsInventory, type, spriteId, quantity);
            RecordInventoryChange(s, type, spriteId, -quantity);
            return true;
        }

        public void SyncInventory(ServerSession s)
        {
            s.Send(new STCSyncInventory { ItemsInventory = s.Account.ItemsInventory });
        }

        void On(ServerSession s, CTSManualUseInventoryItem p)
        {
            GdbCharacterInventoryItem used = p.inventoryItemUsed;
            if (s.IsGuest || used == null) return;
            InventoryItemSetting setting = CommonSettings.GetInventoryItemBySpriteId(used.type, used.sprite_id);
            if (setting == null || !TryRemoveItems(s, used.type, used.sprite_id, 1))
            {
                Log(s + ": use of " + used.type + " " + used.sprite_id + " refused (not held)");
                SyncInventory(s);
                return;
            }
            ServerAccount a = s.Account;
            float amount;
            float.TryParse(setting.usableParam, NumberStyles.Float, CultureInfo.InvariantCulture, out amount);
            switch (setting.usableFor)
            {
                case EnumInventoryItemUsableFor.HealLife: a.HP = Math.Min(a.MaxHP, a.HP + amount); break;
                case EnumInventoryItemUsableFor.RegenEnergy: a.Energy = Math.Min(CommonSettings.DEFAULT_MAX_ENERGY, a.Energy + amount); break;
            }
            Log(a.Username + " used " + setting.Name + " (" + setting.usableFor + ")");
            SendToAll(new STCManualUseInventoryItem
            {
                playername = a.Username,
                roomName = s.Room ?? "",
                jsonInventoryItemUsageMetadata = p.jsonInventoryItemUsageMetadata ?? "",
                inventoryItemUsed = new GdbCharacterInventoryItem { type = used.type, sprite_id = used.sprite_id, quantity = 1, playername = a.Username, uuid = used.uuid, metadata = used.metadata },
            });
        }

        void On(ServerSession s, CTSManualRemoveInventoryItem p)
        {
            GdbCharacterInventoryItem item = p.GdbCharacterInventoryItem;
            if (s.IsGuest || item == null) return;
            if (!TryRemoveItems(s, item.type, item.sprite_id, item.quantity))
            {
                Log(s + ": removal of " + item.quantity + " x " + item.type + " " + item.sprite_id + " refused");
                SyncInventory(s);
                return;
            }
            Log(s.Username + " threw away " + item.quantity + " x " + item.type + " " + item.sprite_id);
        }

        void On(ServerSession s, CTSSyncActionBar p)
        {
            if (s.IsGuest || p.slots == null || p.slots.Length != SpellCatalog.ActionBarSlots) return;
            s.Account.ActionBar = p.slots;
        }

        [ServerHook(ServerHook.AfterLogin)]
        void SendActionBar(ServerSession s, bool resumed)
        {
            if (s.Account.ActionBar != null)
                s.Send(new STCSyncActionBar { playername = s.Username, slots = s.Account.ActionBar });
        }
    }
}

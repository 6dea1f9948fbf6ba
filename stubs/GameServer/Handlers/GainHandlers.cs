// Stand-in for the game's server: rewards that fall on players (job I9).
// - WinGains credits an account and shows the room the reward arc (STCWinGain; the pets' fights
//   give theirs this way).
// - The public chest of a map tile that has one (MapSpecialObjectCatalog) starts full; CTSOpenChest
//   empties it for ChestRefillSeconds and credits the opener (STCOpenChest to the room), then the
//   room hears it is full again (STCSendChestAvailable).
// - Gifts from the sky (STCRoomServerPrefabCreate at an ItemSpawnPoint) fall every GiftIntervalSeconds
//   into an occupied room without one, and into every occupied room on a game master's /raingift
//   (CTSSpecialCommand GIFT_RAIN). The first player to open one (CTSRoomServerPrefabPlayerInteract)
//   gets its gains (STCRoomServerPrefabDestroy to the room).
// What a chest or a gift holds is drawn from the game's item catalogue by the items' drop ratio.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        public double ChestRefillSeconds = 600;
        public double GiftIntervalSeconds = 300;

        /// <summary>Rooms whose public chest was opened and is not full yet.</summary>
        private readonly HashSet<string> m_EmptyChests = new HashSet<string>();
        /// <summary>Gifts lying in each room, by room name.</summary>
        public readonly Dictionary<string, List<STCRoomServerPrefabCreate>> Gifts = new Dictionary<string, List<STCRoomServerPrefabCreate>>();
        private bool m_GiftTimerStarted;
        private int m_NextGiftId;

        private static readonly InventoryItemTypeEnum[] s_LootTypes =
        {
            InventoryItemTypeEnum.Wood, InventoryItemTypeEnum.Ore, InventoryItemTypeEnum.Herb, InventoryItemTypeEnum.Vegetable,
            InventoryItemTypeEnum.Fruit, InventoryItemTypeEnum.Food, InventoryItemTypeEnum.Seed, InventoryItemTypeEnum.Fish, InventoryItemTypeEnum.Potion,
        };

        /// <summary>Some gold and <paramref name="items"/> different items, each picked by its drop ratio, 1 to 3 of each.</summary>
        public SkChestGain[] RollGains(int items, int minMoney, int maxMoney)
        {
            List<InventoryItemSetting> pool = Catalogues.InventoryItemSettings.Where(x => s_LootTypes.Contains(x.itemType)).ToList();
            var gains = new List<SkChestGain> { new SkChestGain { Type = SkChestGain.TYPE_MONEY, Value = "0", Quantity = NextRandom(minMoney, maxMoney + 1) } };
            for (int n = 0; n < items && pool.Count > 0; n++)
            {
                double roll = m_Random.NextDouble() * pool.Sum(x => x.DropRatio);
                InventoryItemSetting pick = pool.SkipWhile(x => (roll -= x.DropRatio) > 0).FirstOrDefault() ?? pool[pool.Count - 1];
                pool.Remove(pick);
                gains.Add(new SkChestGain { Type = pick.InventoryItemType, Value = pick.SpriteId.ToString(), Quantity = NextRandom(1, 4) });
            }
            return gains.ToArray();
        }

        /// <summary>Credits the gains to the player and shows the room the arc (from the pet when one is named).</summary>
        public void WinGains(ServerSession s, SkChestGain[] gains, int dbIdPet = 0)
        {
            GrantItems(s, gains);
            SendToRoom(s.Room, new STCWinGain { Username = s.Username, Gains = gains, DbIdPet = dbIdPet });
        }

        private static bool HasPublicChest(string room)
        {
            MapSpecialObjectCatalog.Entry chest = MapSpecialObjectCatalog.Get(MapSpecialObjectCatalog.KeyPublicChest);
            return chest != null && GameFormula.TryParseRoomTile(room, out int x, out int y) && chest.locations.Any(l => l.tileX == x && l.tileY == y);
        }

        public bool IsChestAvailable(string room) => HasPublicChest(room) && !m_EmptyChests.Contains(room);

        [ServerHook(ServerHook.FillRoomInfo)]
        void FillChestAndGifts(ServerSession s, STCSendInfoRoom info)
        {
            info.isPublicChestAvailable = IsChestAvailable(info.RoomName);
            if (Gifts.TryGetValue(info.RoomName, out List<STCRoomServerPrefabCreate> gifts)) info.ServerPrefabs = gifts.ToArray();
        }

        void On(ServerSession s, CTSOpenChest p)
        {
            if (s.IsGuest || s.Room == null || !IsChestAvailable(s.Room)) return;
            string room = s.Room;
            m_EmptyChests.Add(room);
            SkChestGain[] gains = RollGains(3, 20, 50);
            GrantItems(s, gains);
            Log(s.Username + " opened the chest of " + room);
            SendToRoom(room, new STCOpenChest { Username = s.Username, Gains = gains });
            Host.Schedule(TimeSpan.FromSeconds(ChestRefillSeconds), st =>
            {
                st.m_EmptyChests.Remove(room);
                st.SendToRoom(room, new STCSendChestAvailable { StringId = "public" });
            });
        }

        /// <summary>Drops a gift in the room, for everyone there to see.</summary>
        public STCRoomServerPrefabCreate DropGift(string room)
        {
            var gift = new STCRoomServerPrefabCreate { ItemMapTypeId = SkRoomServerPrefabTypeId.GIFT_FROM_SKY, RandIndex = NextRandom(0, 1000), GOSID = "gift" + ++m_NextGiftId };
            if (!Gifts.TryGetValue(room, out List<STCRoomServerPrefabCreate> list)) Gifts[room] = list = new List<STCRoomServerPrefabCreate>();
            list.Add(gift);
            Log("a gift falls in " + room);
            SendToRoom(room, gift);
            return gift;
        }

        private IEnumerable<string> OccupiedRooms => OnlineSessions.Where(x => x.Account != null && x.Room != null).Select(x => x.Room).Distinct().ToList();

        [ServerHook(ServerHook.AfterJoinRoom)]
        void StartGiftTimer(ServerSession s, string previousRoom)
        {
            if (m_GiftTimerStarted) return;
            m_GiftTimerStarted = true;
            Host.Schedule(TimeSpan.FromSeconds(GiftIntervalSeconds), st => st.GiftTick());
        }

        private void GiftTick()
        {
            List<string> rooms = OccupiedRooms.Where(r => !Gifts.TryGetValue(r, out var l) || l.Count == 0).ToList();
            if (rooms.Count > 0) DropGift(rooms[NextRandom(0, rooms.Count)]);
            Host.Schedule(TimeSpan.FromSeconds(GiftIntervalSeconds), st => st.GiftTick());
        }

        void On(ServerSession s, CTSSpecialCommand p)
        {
            if (s.Role < EnumUserRole.ANIMATOR || p.SpecialCommandEnum != SkSpecialCommand.GIFT_RAIN)
            {
                Log(s + ": special command " + p.SpecialCommandEnum + " refused");
                return;
            }
            foreach (string room in OccupiedRooms) DropGift(room);
        }

        void On(ServerSession s, CTSRoomServerPrefabPlayerInteract p)
        {
            if (s.IsGuest || s.Room == null || !Gifts.TryGetValue(s.Room, out List<STCRoomServerPrefabCreate> gifts)) return;
            STCRoomServerPrefabCreate gift = gifts.FirstOrDefault(g => g.GOSID == p.GOSID);
            if (gift == null) return;
            gifts.Remove(gift);
            SkChestGain[] gains = RollGains(1, 5, 15);
            GrantItems(s, gains);
            Log(s.Username + " opened " + gift.GOSID + " in " + s.Room);
            SendToRoom(s.Room, new STCRoomServerPrefabDestroy { GOSID = gift.GOSID, Gains = gains, playername = s.Username });
        }
    }
}

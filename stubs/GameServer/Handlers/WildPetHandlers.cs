// Stand-in for the game's server: the wild pets of the rooms (job P3).
// A map tile's wild pets come from the game's spawn tables: WildPetSpawnCatalog (WildPetSettings'
// spawns as RaMonsterSpawnSettings) picks the race and level range by rate, ResolveAppearance the
// colours and eyes, WildPetLootCatalog the extra loot; the tile's quota is GetMaxWildForTile; its
// favourite and usual foods are crops the game's seeds grow. A
// room is filled up to its quota when a player enters it with nobody else there (so nobody misses a
// pet in the snapshot), and a pet killed or captured is replaced after RespawnSeconds: the room sees
// it come out of the foliage (STCSocketViewPlantGeneratingPetTriggerEnter). Pets wander on the
// clients by the server clock. A pet hit by a player aggroes him (STCWildPetAggroTarget); once a
// second each aggroed pet that is not frozen throws a ball at its first target's lead team pet or at
// the player (STCPetAttackAction), every AttackIntervalSeconds. Leaving the room or dying drops the
// aggro. A captured pet disappears for the others (STCWildPetForceDisappears).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    /// <summary>A wild pet living in a room (the server's side of STCSendInfoRoom_WildPets).</summary>
    public sealed class ServerWildPet
    {
        public int DbId;
        public string Room;
        public string Race;
        public string SkinSettings;
        public int EyeStyle;
        public float EyeHue;
        public int XP;
        public float MaxHP;
        public float HP;
        public int Seed;
        public DateTime CreatedAt;
        public float InitialX, InitialY;
        public float Friendly, Full;
        public GdbCharacterInventoryItem[] FavFood = new GdbCharacterInventoryItem[0];
        public GdbCharacterInventoryItem[] UsualFood = new GdbCharacterInventoryItem[0];
        public string AdditionalRewardsJson;
        /// <summary>Players this pet fights, the first one being its target.</summary>
        public readonly List<string> Aggro = new List<string>();
        public DateTime LastAttackAt;
        /// <summary>Damage dealt to it by each team pet (uuid), for the XP they share when it dies.</summary>
        public readonly Dictionary<string, float> OwnedPetDamage = new Dictionary<string, float>();
        /// <summary>Killed or captured: gone from the room.</summary>
        public bool Gone;

        public int Level => GameFormula.GetLevelFromXP(XP);
        public bool Alive => !Gone && HP > 0f;
        public string Target => Aggro.Count > 0 ? Aggro[0] : null;

        public STCSendInfoRoom_WildPets ToPacket()
        {
            return new STCSendInfoRoom_WildPets
            {
                IdDb = DbId,
                RoomName = Room,
                Race = Race,
                SkinSettings = SkinSettings,
                EyeStyle = EyeStyle,
                EyeHue = EyeHue,
                XP = XP,
                HP = MaxHP,
                CurrentHP = HP,
                Seed = Seed,
                CreatedAt = CreatedAt,
                InitialX = InitialX,
                InitialY = InitialY,
                FriendlyPercentage = Friendly,
                FullPercentage = Full,
                FavFoodItems = FavFood,
                UsualFoodItems = UsualFood,
            };
        }
    }

    public partial class GameServerState
    {
        /// <summary>A killed or captured wild pet is replaced after this many seconds.</summary>
        public const double WildRespawnSeconds = 30;
        /// <summary>An aggroed wild pet throws a ball at most this often.</summary>
        public const double WildAttackIntervalSeconds = 3;

        /// <summary>Wild pets by room name.</summary>
        public readonly Dictionary<string, List<ServerWildPet>> WildPets = new Dictionary<string, List<ServerWildPet>>(StringComparer.Ordinal);
        private int m_NextWildPetId;
        private bool m_PetsTickStarted;

        public List<ServerWildPet> WildPetsIn(string room)
        {
            if (string.IsNullOrEmpty(room)) return new List<ServerWildPet>();
            if (!WildPets.TryGetValue(room, out List<ServerWildPet> list)) WildPets[room] = list = new List<ServerWildPet>();
            return list;
        }

        /// <summary>The living wild pet of that id in the room, or null.</summary>
        public ServerWildPet FindWildPet(string room, int dbId)
        {
            return WildPetsIn(room).FirstOrDefault(w => w.DbId == dbId && w.Alive);
        }

        /// <summary>The tile's spawn quota, 0 for a room without wild pets in the game's tables.</summary>
        public static int WildQuota(string room)
        {
            if (!GameFormula.TryParseRoomTile(room, out int x, out int y)) return 0;
            if (WildPetSpawnCatalog.GetForTile(GameFormula.RoomTileWorldName, x, y).Count == 0) return 0;
            return WildPetSpawnCatalog.GetMaxWildForTile(GameFormula.RoomTileWorldName, x, y);
        }

        /// <summary>A new wild pet for the room from its tile's spawn rules, or null if the tile has none.</summary>
        public ServerWildPet SpawnWildPet(string room)
        {
            if (!GameFormula.TryParseRoomTile(room, out int x, out int y)) return null;
            RaMonsterSpawnSettings spawn = WildPetSpawnCatalog.PickWeightedForTile(GameFormula.RoomTileWorldName, x, y, NextRandom);
            if (spawn == null) return null;
            WildPetSpawnCatalog.ResolveAppearance(spawn, NextRandom, out string skin, out RewardSetting[] colorRewards, out int eyeStyle, out float eyeHue);
            int level = NextRandom(Math.Max(1, spawn.min_level), Math.Max(1, spawn.max_level) + 1);
            int xp = GameFormula.GetXPForLevel(level);
            float half = CommonSettings.MAP_X_SIZE_FLOAT / 2f - 2f;
            List<InventoryItemSetting> foods = EdibleFoods();
            var picked = foods.OrderBy(_ => NextRandom(0, 1 << 30)).Take(3).ToList();
            var pet = new ServerWildPet
            {
                DbId = ++m_NextWildPetId,
                Room = room,
                Race = spawn.race,
                SkinSettings = skin,
                EyeStyle = eyeStyle,
                EyeHue = eyeHue,
                XP = xp,
                MaxHP = GameFormula.GetPetLifeFromXP(xp),
                Seed = NextRandom(1, int.MaxValue),
                CreatedAt = DateTime.UtcNow,
                InitialX = (float)(NextRandom(0, 1001) / 1000.0 * 2 * half - half),
                InitialY = StartY + 1f,
                FavFood = picked.Take(1).Select(f => FoodItem(f)).ToArray(),
                UsualFood = picked.Skip(1).Select(f => FoodItem(f)).ToArray(),
                AdditionalRewardsJson = WildPetSpawnCatalog.MergeAdditionalRewardsJson(spawn, colorRewards),
            };
            pet.HP = pet.MaxHP;
            WildPetsIn(room).Add(pet);
            return pet;
        }

        /// <summary>
        /// What a wild pet likes to eat: the vegetables and fruits the game's seeds grow
        /// (CommonPlantsSeedsSettings), so a player can grow its food.
        /// </summary>
        public static List<InventoryItemSetting> EdibleFoods()
        {
            return CommonPlantsSeedsSettings.SeedsList
                .Select(CommonPlantsSeedsSettings.GetPlantExtraSetting)
                .Where(plant => plant != null)
                .SelectMany(plant => plant.GainsSettings)
                .Select(g => CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(g.InventoryItemType, g.SpriteId))
                .Where(i => i != null && (i.itemType == InventoryItemTypeEnum.Vegetable || i.itemType == InventoryItemTypeEnum.Fruit))
                .GroupBy(i => i.SpriteId).Select(g => g.First())
                .ToList();
        }

        private static GdbCharacterInventoryItem FoodItem(InventoryItemSetting f)
        {
            return new GdbCharacterInventoryItem { type = f.InventoryItemType, sprite_id = f.SpriteId, quantity = 1, metadata = "" };
        }

        /// <summary>Fills the room's wild pets up to its quota (dead and captured ones drop out first).</summary>
        public void TopUpWildPets(string room)
        {
            List<ServerWildPet> list = WildPetsIn(room);
            list.RemoveAll(w => !w.Alive);
            int quota = WildQuota(room);
            while (list.Count < quota && SpawnWildPet(room) != null) { }
        }

        [ServerHook(ServerHook.FillRoomInfo)]
        void FillRoomWildPets(ServerSession s, STCSendInfoRoom info)
        {
            EnsurePetsTick();
            string room = info.RoomName ?? s.Room;
            if (!SessionsInRoom(room).Any(o => o != s && o.Account != null)) TopUpWildPets(room);
            info.Pets = WildPetsIn(room).Where(w => w.Alive).Select(w => w.ToPacket()).ToArray();
        }

        [ServerHook(ServerHook.BeforeLeaveRoom)]
        void DropWildAggroOnLeave(ServerSession s, string room)
        {
            if (s.Username != null) DropWildAggro(room, s.Username);
        }

        /// <summary>The room's wild pets stop fighting this player; the room hears of each new target.</summary>
        public void DropWildAggro(string room, string username)
        {
            foreach (ServerWildPet w in WildPetsIn(room).Where(w => w.Alive && w.Aggro.Contains(username, StringComparer.OrdinalIgnoreCase)).ToList())
            {
                string before = w.Target;
                w.Aggro.RemoveAll(n => string.Equals(n, username, StringComparison.OrdinalIgnoreCase));
                if (before != w.Target)
                    SendToRoom(room, new STCWildPetAggroTarget { ServerDBPetId = w.DbId, CurrentPlayernamePetTarget = w.Target });
            }
        }

        /// <summary>The player joins the pet's fight; the room hears when the pet's target changes.</summary>
        public void AddWildAggro(ServerWildPet w, string username)
        {
            if (string.IsNullOrEmpty(username) || w.Aggro.Contains(username, StringComparer.OrdinalIgnoreCase)) return;
            w.Aggro.Add(username);
            if (w.Aggro.Count == 1)
                SendToRoom(w.Room, new STCWildPetAggroTarget { ServerDBPetId = w.DbId, CurrentPlayernamePetTarget = w.Target });
        }

        /// <summary>The pet leaves the room for good; a new one takes its place later.</summary>
        public void RemoveWildPet(ServerWildPet w)
        {
            w.Gone = true;
            WildPetsIn(w.Room).Remove(w);
            Host.Schedule(TimeSpan.FromSeconds(WildRespawnSeconds), state => state.RespawnWildPet(w.Room));
        }

        private void RespawnWildPet(string room)
        {
            if (WildPetsIn(room).Count(w => w.Alive) >= WildQuota(room)) return;
            ServerWildPet pet = SpawnWildPet(room);
            if (pet != null) SendToRoom(room, new STCSocketViewPlantGeneratingPetTriggerEnter { Pet = pet.ToPacket() });
        }

        /// <summary>
        /// The pet throws a ball at its target: the target's first living team pet (lowest slot), else
        /// the player. Every client of the room plays the throw; the one hit reports it.
        /// </summary>
        public void WildAttack(ServerWildPet w)
        {
            string target = w.Target;
            if (target == null) return;
            w.LastAttackAt = DateTime.UtcNow;
            GdbCharacterPet lead = FindAccount(target)?.OwnedPets
                .Where(p => p != null && p.IsOnTeam() && p.IsAlive())
                .OrderBy(p => p.team_slot)
                .FirstOrDefault();
            SendToRoom(w.Room, new STCPetAttackAction
            {
                PetDbId = w.DbId,
                TargetPlayername = target,
                TargetOwnedPetUuid = lead?.uuid,
                TargetPetDbId = 0,
            });
        }

        private void EnsurePetsTick()
        {
            if (m_PetsTickStarted) return;
            m_PetsTickStarted = true;
            Host.Schedule(TimeSpan.FromSeconds(1), state => state.PetsTick());
        }

        /// <summary>Once a second: aggroed wild pets attack, team pets out of combat heal.</summary>
        private void PetsTick()
        {
            DateTime now = DateTime.UtcNow;
            foreach (KeyValuePair<string, List<ServerWildPet>> room in WildPets)
            {
                var present = new HashSet<string>(SessionsInRoom(room.Key).Where(x => x.Username != null).Select(x => x.Username), StringComparer.OrdinalIgnoreCase);
                foreach (ServerWildPet w in room.Value.Where(w => w.Alive && w.Aggro.Count > 0).ToList())
                {
                    if (!present.Contains(w.Target))
                    {
                        DropWildAggro(room.Key, w.Target);
                        continue;
                    }
                    if (IsWildPetFrozen(w.DbId) || (now - w.LastAttackAt).TotalSeconds < WildAttackIntervalSeconds) continue;
                    WildAttack(w);
                }
            }
            TeamPetsRegenTick(now);
            Host.Schedule(TimeSpan.FromSeconds(1), state => state.PetsTick());
        }
    }
}

// Stand-in for the game's server: plant plots (job F1).
// The clients of a room register its plots after each snapshot (CTSDecors_RegisterPlantPlots). A
// registered, empty plot takes a seed its planter owns (one is spent); a growing plant takes one
// fertilizer (PlantFertilizerCatalog) and one padlock, put on by its owner or on a Nature plot
// (PlantPadlockCatalog: until it runs out only the locker may harvest); a ripe plant
// (GameFormula.GetPlantGrowthSeconds on the room's tile, sped up by the fertilizer) is harvested
// or chopped after a channel started with CTSDecors_StartChopPlant, which rolls
// CommonPlantsSeedsSettings' rewards into the harvester's inventory and empties the plot. Every
// change goes to the whole room; STCSendInfoRoom.InteractiveDecors lists the planted plots. A
// request the rules refuse gets no answer (logged). Planting and harvesting give profession XP;
// planting, fertilizing, locking and harvesting count for quests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
    /// <summary>One plant plot of a room, as the server knows it.</summary>
    public sealed class PlantPlot
    {
        public string IDSID;
        /// <summary>The planter (or the padlock's locker on a Nature plot); null while empty.</summary>
        public string Owner;
        public EnumRessourcesSpriteId Seed = EnumRessourcesSpriteId.NONE;
        public DateTime PlantedAt;
        public int FertilizerSpriteId;
        public DateTime? FertilizedAt;
        public int PadlockSpriteId;
        public DateTime? PadlockLockedAt;
        public string PadlockLocker;
        /// <summary>Who runs the harvest channel (CTSDecors_StartChopPlant), null when nobody.</summary>
        public string ChoppingBy;

        public bool IsPlanted => Seed != EnumRessourcesSpriteId.NONE;
    }

    public partial class GameServerState
    {
        /// <summary>Plots by room, then by IDSID.</summary>
        public readonly Dictionary<string, Dictionary<string, PlantPlot>> PlantPlots = new Dictionary<string, Dictionary<string, PlantPlot>>(StringComparer.Ordinal);

        /// <summary>Now, to the second the client's date strings carry (for stamps; the rules compare with the exact time, as the client does).</summary>
        public static DateTime DbNow()
        {
            DateTime now = DateTime.UtcNow;
            return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        /// <summary>The "yyyy-MM-dd HH:mm:ss" UTC string CommonUtility.ConvertStringDateTimeDBToDateTime reads.</summary>
        public static string DbTime(DateTime utc) => utc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Rolls reward settings: each comes with its ratio (0 counts as certain) and then 1 to
        /// MaxQuantity of its item; rolls of the same item are summed.
        /// </summary>
        public SkChestGain[] RollRewards(IEnumerable<RewardSetting> settings)
        {
            var gains = new List<SkChestGain>();
            foreach (RewardSetting r in settings ?? Enumerable.Empty<RewardSetting>())
            {
                if (r == null || r.MaxQuantity < 1) continue;
                double chance = r.OptionalOverrideRatioRarity > 0 ? r.OptionalOverrideRatioRarity : 1.0;
                if (m_Random.NextDouble() >= chance) continue;
                int quantity = NextRandom(1, r.MaxQuantity + 1);
                string type = string.IsNullOrEmpty(r.InventoryItemType) ? "resource" : r.InventoryItemType;
                string value = r.SpriteId.ToString(CultureInfo.InvariantCulture);
                SkChestGain same = gains.FirstOrDefault(g => g.Type == type && g.Value == value);
                if (same != null) same.Quantity += quantity;
                else gains.Add(new SkChestGain { Type = type, Value = value, Quantity = quantity, Metadata = "" });
            }
            return gains.ToArray();
        }

        public PlantPlot FindPlot(string room, string idsid)
        {
            if (room == null || idsid == null || !PlantPlots.TryGetValue(room, out var plots)) return null;
            return plots.TryGetValue(idsid, out PlantPlot plot) ? plot : null;
        }

        /// <summary>Seconds the plot's seed takes to grow in the room (the client's own formula, no bonus).</summary>
        public static int PlotGrowthSeconds(string room, PlantPlot plot)
        {
            GameFormula.TryParseRoomTile(room, out int x, out int y);
            return GameFormula.GetPlantGrowthSeconds(plot.Seed, x, y, 0f);
        }

        public static bool IsPlotRipe(string room, PlantPlot plot, DateTime now)
        {
            return plot.IsPlanted && CommonPlantsSeedsSettings.GetPlantExtraSetting(plot.Seed) != null
                && PlantFertilizerCatalog.IsRipe(plot.PlantedAt, now, PlotGrowthSeconds(room, plot), plot.FertilizerSpriteId, plot.FertilizedAt);
        }

        public static bool IsPadlockActive(PlantPlot plot, DateTime now) => PlantPadlockCatalog.IsProtectionActive(plot.PadlockSpriteId, plot.PadlockLockedAt, now);

        public static STCDecors_PlantSeedOnInteractiveDecor PlotState(PlantPlot plot)
        {
            return new STCDecors_PlantSeedOnInteractiveDecor
            {
                Username = plot.Owner,
                IDSID = plot.IDSID,
                RessourceSpriteId = plot.Seed,
                PlantedAt = DbTime(plot.PlantedAt),
                FertilizerAppliedSpriteId = plot.FertilizerSpriteId,
                FertilizedAt = plot.FertilizedAt.HasValue ? DbTime(plot.FertilizedAt.Value) : "",
                PadlockSpriteId = plot.PadlockSpriteId,
                PadlockLockedAt = plot.PadlockLockedAt.HasValue ? DbTime(plot.PadlockLockedAt.Value) : "",
            };
        }

        private bool HoldsResource(ServerSession s, int spriteId) => CommonUtilityInventory.GetTotalItemQuantity(s.Account.ItemsInventory, "resource", spriteId) >= 1;

        /// <summary>The plot of the sender's room a request names, or null (logged) when the request cannot be for one.</summary>
        private PlantPlot PlotFor(ServerSession s, string idsid, string what)
        {
            PlantPlot plot = s.IsGuest ? null : FindPlot(s.Room, idsid);
            if (plot == null) Log(s + ": " + what + " refused: no plot " + idsid + " in " + s.Room);
            return plot;
        }

        private void RefusePlot(ServerSession s, string what, PlantPlot plot, string why) => Log(s + ": " + what + " on " + plot.IDSID + " refused: " + why);

        void On(ServerSession s, CTSDecors_RegisterPlantPlots p)
        {
            if (s.Room == null || p.IDSIDs == null) return;
            if (!PlantPlots.TryGetValue(s.Room, out var plots)) PlantPlots[s.Room] = plots = new Dictionary<string, PlantPlot>(StringComparer.Ordinal);
            foreach (string id in p.IDSIDs)
                if (!string.IsNullOrEmpty(id) && !plots.ContainsKey(id)) plots[id] = new PlantPlot { IDSID = id };
        }

        void On(ServerSession s, CTSDecors_PlantSeedItemOnInteractiveDecor p)
        {
            PlantPlot plot = PlotFor(s, p.IDSID, "plant");
            if (plot == null) return;
            int seed = p.gdbCharacterInventoryItem?.sprite_id ?? -1;
            if (plot.IsPlanted) { RefusePlot(s, "plant", plot, "taken by " + plot.Owner); return; }
            if (!CommonPlantsSeedsSettings.IsPlantableSeed(seed) || !HoldsResource(s, seed)) { RefusePlot(s, "plant", plot, "no seed " + seed); return; }

            TakeItems(s, seed, 1);
            plot.Owner = s.Username;
            plot.Seed = (EnumRessourcesSpriteId)seed;
            plot.PlantedAt = DbNow();
            plot.FertilizerSpriteId = 0;
            plot.FertilizedAt = null;
            plot.PadlockSpriteId = 0;
            plot.PadlockLockedAt = null;
            plot.PadlockLocker = null;
            plot.ChoppingBy = null;
            SendToRoom(s.Room, PlotState(plot));
            GrantPlantXp(s, seed);
            ReportQuestEvent(s, QuestObjectiveType.PlantSeed, seed.ToString());
        }

        void On(ServerSession s, CTSDecors_FertilizePlant p)
        {
            PlantPlot plot = PlotFor(s, p.IDSID, "fertilize");
            if (plot == null) return;
            if (!plot.IsPlanted || IsPlotRipe(s.Room, plot, DateTime.UtcNow)) { RefusePlot(s, "fertilize", plot, "not growing"); return; }
            if (PlantFertilizerCatalog.IsFertilizer(plot.FertilizerSpriteId)) { RefusePlot(s, "fertilize", plot, "already fertilized"); return; }
            if (!PlantFertilizerCatalog.IsFertilizer(p.fertilizerSpriteId) || !HoldsResource(s, p.fertilizerSpriteId)) { RefusePlot(s, "fertilize", plot, "no fertilizer " + p.fertilizerSpriteId); return; }

            TakeItems(s, p.fertilizerSpriteId, 1);
            DateTime now = DbNow();
            plot.FertilizerSpriteId = p.fertilizerSpriteId;
            plot.FertilizedAt = now;
            SendToRoom(s.Room, new STCDecors_FertilizePlant
            {
                IDSID = plot.IDSID,
                Username = s.Username,
                FertilizedAt = DbTime(now),
                fertilizerSpriteId = p.fertilizerSpriteId,
                growthSpeedMultiplier = PlantFertilizerCatalog.GetGrowthSpeedMultiplier(p.fertilizerSpriteId),
            });
            bool ownLocked = IsPadlockActive(plot, now) && string.Equals(plot.PadlockLocker, s.Username, StringComparison.OrdinalIgnoreCase);
            ReportQuestEvent(s, QuestObjectiveType.FertilizePlant, p.fertilizerSpriteId + (ownLocked ? "|locked" : "") + "|seed:" + (int)plot.Seed);
        }

        void On(ServerSession s, CTSDecors_LockPlant p)
        {
            PlantPlot plot = PlotFor(s, p.IDSID, "padlock");
            if (plot == null) return;
            if (!plot.IsPlanted || IsPlotRipe(s.Room, plot, DateTime.UtcNow)) { RefusePlot(s, "padlock", plot, "not growing"); return; }
            if (IsPadlockActive(plot, DateTime.UtcNow)) { RefusePlot(s, "padlock", plot, "already locked by " + plot.PadlockLocker); return; }
            if (!MapPlantingCatalog.IsWorldPlanter(plot.Owner) && !string.Equals(plot.Owner, s.Username, StringComparison.OrdinalIgnoreCase)) { RefusePlot(s, "padlock", plot, "planted by " + plot.Owner); return; }
            if (!PlantPadlockCatalog.IsPadlock(p.padlockSpriteId) || !HoldsResource(s, p.padlockSpriteId)) { RefusePlot(s, "padlock", plot, "no padlock " + p.padlockSpriteId); return; }

            TakeItems(s, p.padlockSpriteId, 1);
            DateTime now = DbNow();
            plot.PadlockSpriteId = p.padlockSpriteId;
            plot.PadlockLockedAt = now;
            plot.PadlockLocker = s.Username;
            // Locking a Nature plot makes the locker its owner, as the client shows it.
            plot.Owner = s.Username;
            SendToRoom(s.Room, new STCDecors_LockPlant
            {
                IDSID = plot.IDSID,
                Username = s.Username,
                padlockSpriteId = p.padlockSpriteId,
                LockedAt = DbTime(now),
                protectionSeconds = PlantPadlockCatalog.GetProtectionDurationSeconds(p.padlockSpriteId),
            });
            ReportQuestEvent(s, QuestObjectiveType.LockPlant, p.padlockSpriteId + "|seed:" + (int)plot.Seed);
        }

        /// <summary>Why the player may not harvest the plot now, or null.</summary>
        private string WhyNoHarvest(ServerSession s, PlantPlot plot, DateTime now)
        {
            if (!IsPlotRipe(s.Room, plot, now)) return "not ripe";
            if (IsPadlockActive(plot, now) && !string.Equals(plot.PadlockLocker, s.Username, StringComparison.OrdinalIgnoreCase))
                return "padlocked by " + plot.PadlockLocker;
            return null;
        }

        void On(ServerSession s, CTSDecors_StartChopPlant p)
        {
            PlantPlot plot = PlotFor(s, p.IDSID, "harvest");
            if (plot == null) return;
            string why = WhyNoHarvest(s, plot, DateTime.UtcNow);
            if (why == null && plot.ChoppingBy != null && plot.ChoppingBy != s.Username) why = "being harvested by " + plot.ChoppingBy;
            if (why == null && p.toolSpriteId >= 0 && (!CommonSettings.PLANT_WOOD_AXE_SPRITE_IDS_BEST_FIRST.Contains(p.toolSpriteId) || !HoldsResource(s, p.toolSpriteId)))
                why = "no axe " + p.toolSpriteId;
            if (why != null) { RefusePlot(s, "harvest", plot, why); return; }

            if (p.toolSpriteId >= 0) GdbCharacterInventoryItemLocalManager.UpdateToolDurabilityOnHarvestStart(s.Account.ItemsInventory, p.toolSpriteId);
            plot.ChoppingBy = s.Username;
            SendToRoom(s.Room, new STCDecors_StartChopPlant { IDSID = plot.IDSID, username = s.Username, toolSpriteId = p.toolSpriteId });
        }

        void On(ServerSession s, CTSDecors_CancelChopPlant p)
        {
            PlantPlot plot = PlotFor(s, p.IDSID, "cancel harvest");
            if (plot == null || plot.ChoppingBy != s.Username) return;
            plot.ChoppingBy = null;
            SendToRoom(s.Room, new STCDecors_CancelChopPlant { IDSID = plot.IDSID, username = s.Username });
        }

        void On(ServerSession s, CTSDecors_TryHarvestInteractiveDecor p)
        {
            PlantPlot plot = PlotFor(s, p.IDSID, "harvest");
            if (plot == null) return;
            string why = plot.ChoppingBy != s.Username ? "no harvest started" : WhyNoHarvest(s, plot, DateTime.UtcNow);
            if (why != null) { RefusePlot(s, "harvest", plot, why); return; }

            SkChestGain[] rewards = RollRewards(CommonPlantsSeedsSettings.GetPlantExtraSetting(plot.Seed)?.GainsSettings);
            GrantItems(s, rewards);
            Log(s.Username + " harvested " + plot.Seed + " on " + plot.IDSID + ": " + string.Join(", ", rewards.Select(g => g.Quantity + "x" + g.Value)));
            var harvested = new STCDecors_HarvestInteractiveDecor { IDSID = plot.IDSID, Playername = s.Username, Rewards = rewards };
            PlantPlots[s.Room][plot.IDSID] = new PlantPlot { IDSID = plot.IDSID };
            SendToRoom(s.Room, harvested);
            GrantHarvestXp(s, (int)plot.Seed, plot.Owner);
            foreach (SkChestGain reward in rewards) ReportQuestEvent(s, QuestObjectiveType.Harvest, reward.Value, reward.Quantity);
        }

        [ServerHook(ServerHook.FillRoomInfo)]
        private void FillRoomPlots(ServerSession s, STCSendInfoRoom info)
        {
            if (s.Room == null || !PlantPlots.TryGetValue(s.Room, out var plots)) return;
            info.InteractiveDecors = plots.Values.Where(p => p.IsPlanted).Select(PlotState).ToArray();
        }

        /// <summary>A harvest channel ends when its player leaves the room.</summary>
        [ServerHook(ServerHook.BeforeLeaveRoom)]
        private void CancelChopsOnLeave(ServerSession s, string room)
        {
            if (room == null || !PlantPlots.TryGetValue(room, out var plots)) return;
            foreach (PlantPlot plot in plots.Values.Where(p => p.ChoppingBy == s.Username))
            {
                plot.ChoppingBy = null;
                SendToRoom(room, new STCDecors_CancelChopPlant { IDSID = plot.IDSID, username = s.Username }, s);
            }
        }
    }
}

// Stand-in for the game's server: the account's stat counters and the achievements counted on them
// (job G6), and the inventory changes that feed both the stats and the quests' collect objectives.
// Stats follow the game's server model (SvAccount.AddOrSubtractInventoryItemToBackendOnly: items
// added / removed, in total and per sprite). When a stat reaches an achievement's target the player
// gets STCAchievementsReadyToClaimAchievement; PanelAchievements asks for the list
// (CTSAchievementsRequestLoadAll) and claims (CTSAchievementsClaimAchievement), which pays
// AchievementCatalog.Rewards and is announced to everyone.
//
// Entry point for the other groups' handlers, after they changed a player's ItemsInventory:
//   RecordInventoryChange(s, itemType, spriteId, +added / -removed)
// or let GrantItems / TakeItems change it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        public static int CountItems(ServerAccount a, int spriteId)
        {
            return a.ItemsInventory.Where(i => i != null && i.sprite_id == spriteId).Sum(i => i.quantity);
        }

        /// <summary>Puts the gains in the player's bag (money in the purse, as AddItems) and records the items.</summary>
        public void GrantItems(ServerSession s, IEnumerable<SkChestGain> gains)
        {
            ServerAccount a = s.Account;
            foreach (SkChestGain gain in gains)
            {
                if (gain == null || gain.Quantity <= 0 || !int.TryParse(gain.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int sprite)) continue;
                AddItems(a, gain);
                if (gain.Type != SkChestGain.TYPE_MONEY) RecordInventoryChange(s, gain.Type, sprite, gain.Quantity);
            }
        }

        /// <summary>Takes items of that sprite out of the player's bag (of the type it is stacked under) and records it.</summary>
        public void TakeItems(ServerSession s, int spriteId, int quantity)
        {
            ServerAccount a = s.Account;
            string type = a.ItemsInventory.FirstOrDefault(i => i != null && i.sprite_id == spriteId)?.type ?? SkChestGain.TYPE_RESOURCE;
            CommonUtilityInventory.RemoveInventoryItemMemoryOnly(a.ItemsInventory, type, spriteId, quantity);
            RecordInventoryChange(s, type, spriteId, -quantity);
        }

        /// <summary>
        /// After the player's bag changed: the stats the achievements count (a target reached is
        /// told to the player), and collect objectives the bag now fulfils.
        /// </summary>
        public void RecordInventoryChange(ServerSession s, string itemType, int spriteId, int delta)
        {
            ServerAccount a = s?.Account;
            if (a == null || a.IsGuest || delta == 0) return;
            string sprite = spriteId.ToString(CultureInfo.InvariantCulture);
            if (delta > 0)
            {
                a.Stats.IncrementStat(SvCharacterStatsKeyStats.ITEMS_ADDED_TO_INVENTORY, (ulong)delta);
                a.Stats.IncrementStat(SvCharacterStatsKeyStats.ITEMS_ADDED_TO_INVENTORY_SUFFIX + sprite, (ulong)delta);
            }
            else
            {
                a.Stats.IncrementStat(SvCharacterStatsKeyStats.ITEMS_REMOVED_FROM_INVENTORY, (ulong)-delta);
                a.Stats.IncrementStat(SvCharacterStatsKeyStats.ITEMS_REMOVED_FROM_INVENTORY_SUFFIX + sprite, (ulong)-delta);
            }
            TellAchievementsReached(s);
            if (delta > 0) RefreshQuestProgress(s);
        }

        private static string Now() => CommonUtility.ConvertDateTimeToISO8601String(DateTime.UtcNow);

        private void TellAchievementsReached(ServerSession s)
        {
            ServerAccount a = s.Account;
            foreach (GdbAchievement achievement in Catalogues.Achievements)
            {
                if (a.Achievements.ContainsKey(achievement.uuid) || a.Stats.GetStat(achievement.stat_target_key) < achievement.stat_target_value) continue;
                var reached = new GdbCharacterAchievement
                {
                    uuid = Guid.NewGuid().ToString("D"),
                    playername = a.Username,
                    achievement_uuid = achievement.uuid,
                    progress = (int)Math.Min(int.MaxValue, achievement.stat_target_value),
                    state = "unlocked",
                    unlocked_at = DateTime.UtcNow,
                    created = DateTime.UtcNow,
                    modified = DateTime.UtcNow,
                };
                a.Achievements[achievement.uuid] = reached;
                s.Send(new STCAchievementsReadyToClaimAchievement
                {
                    playername = a.Username,
                    achievement_uuid = achievement.uuid,
                    achievement = SkAchievement.FromGdb(achievement, s.ClientLanguage),
                    characterAchievement = SkCharacterAchievement.FromGdb(reached),
                });
                Log(a.Username + " reached achievement " + achievement.uuid);
            }
        }

        void On(ServerSession s, CTSAchievementsRequestLoadAll p)
        {
            ServerAccount a = s.Account;
            if (a == null) return;
            string now = Now();
            s.Send(new STCAchievementsLoadAll
            {
                playername = a.Username,
                achievements = Catalogues.Achievements.Select(x => SkAchievement.FromGdb(x, s.ClientLanguage)).ToList(),
                characterAchievements = a.Achievements.Values.Select(SkCharacterAchievement.FromGdb).ToList(),
                characterStats = a.Stats.GetAllStats().Select(kv => new SkCharacterStat
                {
                    uuid = kv.Key,
                    playername = a.Username,
                    stat_key = kv.Key,
                    stat_value = kv.Value,
                    created = now,
                    modified = now,
                }).ToList(),
            });
        }

        /// <summary>
        /// A claim of a reached, unclaimed achievement pays its reward and is announced to everyone
        /// (the client posts it and shows the gains in the claimer's room). Any other claim is only
        /// logged: the client announces every claim answer it gets, and asks for the list again,
        /// which puts the row back as it is.
        /// </summary>
        void On(ServerSession s, CTSAchievementsClaimAchievement p)
        {
            ServerAccount a = s.Account;
            if (a == null) return;
            GdbAchievement achievement = Catalogues.Achievements.FirstOrDefault(x => x.uuid == p.achievement_uuid);
            a.Achievements.TryGetValue(p.achievement_uuid ?? "", out GdbCharacterAchievement reached);
            string refusal = a.IsGuest ? "guest" : achievement == null ? "unknown achievement"
                : reached == null ? "target not reached" : reached.reward_claimed_at != default ? "already claimed" : null;
            if (refusal != null)
            {
                Log(a.Username + " claim of " + p.achievement_uuid + " refused: " + refusal);
                return;
            }
            reached.reward_claimed_at = DateTime.UtcNow;
            reached.modified = DateTime.UtcNow;
            reached.state = "claimed";
            SkChestGain[] gains = AchievementCatalog.Rewards(achievement);
            a.Money += gains.Where(g => g.Type == SkChestGain.TYPE_MONEY).Sum(g => g.Quantity);
            GrantItems(s, gains.Where(g => g.Type != SkChestGain.TYPE_MONEY));
            SendToAll(new STCAchievementsClaimAchievement
            {
                nameroom = s.Room ?? "",
                playername = a.Username,
                achievement_uuid = achievement.uuid,
                gains = gains,
                success = true,
                message = "",
                characterAchievement = SkCharacterAchievement.FromGdb(reached),
            });
            Log(a.Username + " claimed achievement " + achievement.uuid);
        }
    }
}

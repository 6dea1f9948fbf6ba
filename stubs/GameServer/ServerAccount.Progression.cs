// Stand-in for the game's server: what an account keeps of its progression (jobs G1-G6, Q1-Q4),
// in memory only: skill points, profession XP, spell cooldowns, stat counters and achievement
// claims. XP, money, the wardrobe and the quest progress are ServerAccount's own fields.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class ServerAccount
    {
        /// <summary>Points allocated per skill (SkillCatalog ids).</summary>
        public readonly Dictionary<string, int> SkillPoints = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>XP per profession (ProfessionCatalog ids).</summary>
        public readonly Dictionary<string, int> ProfessionXp = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>When each spell may be cast again (UTC).</summary>
        public readonly Dictionary<string, DateTime> SpellReadyAt = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Protection spell: hits are blocked until then (UTC).</summary>
        public DateTime ProtectedUntil;

        /// <summary>The game's stat counters (SvCharacterStatsKeyStats keys) that achievements count.</summary>
        public readonly SvCharacterStats Stats = new SvCharacterStats();

        /// <summary>Achievements reached (ready to claim told) or claimed, by achievement uuid.</summary>
        public readonly Dictionary<string, GdbCharacterAchievement> Achievements = new Dictionary<string, GdbCharacterAchievement>();

        public int TotalSkillPoints => SkillCatalog.TotalPointsForLevel(Level);

        public int SpentSkillPoints
        {
            get
            {
                int spent = 0;
                foreach (int points in SkillPoints.Values) spent += Math.Max(0, points);
                return spent;
            }
        }

        public float GetSkillBonusPercent(string skillId) => SkillCatalog.GetBonusPercent(SkillPoints, skillId);

        /// <summary>Max HP with the skill and worn-cloth bonuses, as the client's Account.GetPlayerMaxHP.</summary>
        public float GetMaxHP()
        {
            return GameFormula.GetPlayerMaxHP(GetSkillBonusPercent(SkillCatalog.MaxHp)
                + ClothAffixRuntime.GetBonusPercent(SkinConfig, Wardrobe, "max_hp"));
        }
    }
}

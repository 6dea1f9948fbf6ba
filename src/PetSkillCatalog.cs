/*
 * Fixed catalog of pet passive skills, built once into a case-insensitive id lookup, plus helpers
 * for a pet's allocation of points per skill id. Allocations move as a JSON object of id to points
 * through ParseSkillsJson and ToSkillsJson. GetBonusPercent reads one skill's bonus from an
 * allocation via Get, and GetSpent totals the points in it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>Tiered pet passives. Each point adds percentPerPoint, capped at maxPoints.</summary>
public static class PetSkillCatalog
{
    /// <summary>
    /// Members have explicit numbers 0 to 5, so reordering them does not change their values.
    /// </summary>
    public enum Category
    {
        Offense = 0,
        Crit = 1,
        Defense = 2,
        Affinity = 3,
        Utility = 4,
        Vitality = 5
    }

    public class SkillDef
    {
        public string id;
        public string displayName;
        public string description;
        public Category category;
        public float percentPerPoint;
        public int maxPoints;
    }

    /// <summary>
    /// Every SkillDef receives this as maxPoints through Add; at 1% per point, each skill tops out
    /// at 40%.
    /// </summary>
    public const int MaxPointsPerSkill = 40;

    /// <summary>
    /// These ids are the keys of _byId and the keys GetBonusPercent looks up in an allocation; all
    /// 30 are registered in Build.
    /// </summary>
    public const string Damage = "pet_damage";
    public const string CritChance = "pet_crit_chance";
    public const string CritDamage = "pet_crit_damage";
    public const string Accuracy = "pet_accuracy";
    public const string AttackSpeed = "pet_attack_speed";
    public const string VsHigher = "pet_vs_higher";
    public const string VsLower = "pet_vs_lower";
    public const string Dodge = "pet_dodge";
    public const string Armor = "pet_armor";
    public const string Block = "pet_block";
    public const string Tenacity = "pet_tenacity";
    public const string FireDamage = "pet_fire_damage";
    public const string IceDamage = "pet_ice_damage";
    public const string NatureDamage = "pet_nature_damage";
    public const string WaterDamage = "pet_water_damage";
    public const string ArcaneDamage = "pet_arcane_damage";
    public const string FireResist = "pet_fire_resist";
    public const string IceResist = "pet_ice_resist";
    public const string NatureResist = "pet_nature_resist";
    public const string MaxHp = "pet_max_hp";
    public const string HpRegen = "pet_hp_regen";
    public const string SitRegen = "pet_sit_regen";
    public const string LifeSteal = "pet_lifesteal";
    public const string XpGain = "pet_xp_gain";
    public const string FeedBonus = "pet_feed_bonus";
    public const string CaptureAssist = "pet_capture_assist";
    public const string AggroHold = "pet_aggro_hold";
    public const string MoveOrbit = "pet_move_orbit";
    public const string Execute = "pet_execute";
    public const string FirstStrike = "pet_first_strike";

    /// <summary>
    /// Built once when the type initializes. Its comparer makes lookups ignore case, so PET_DAMAGE
    /// finds pet_damage.
    /// </summary>
    private static readonly Dictionary<string, SkillDef> _byId = Build();

    private static Dictionary<string, SkillDef> Build()
    {
        Dictionary<string, SkillDef> d = new Dictionary<string, SkillDef>(StringComparer.OrdinalIgnoreCase);
        // Every entry here uses 1% per point. An id added twice keeps only the later entry,
        // because Add writes through the indexer.
        Add(d, Damage, "Power", "+1% pet ball damage per point.", Category.Offense, 1f);
        Add(d, CritChance, "Sharp Eye", "+1% crit chance per point.", Category.Crit, 1f);
        Add(d, CritDamage, "Brutal", "+1% crit damage per point.", Category.Crit, 1f);
        Add(d, Accuracy, "Focus", "+1% hit reliability / less variance floor per point.", Category.Offense, 1f);
        Add(d, AttackSpeed, "Fury Tempo", "+1% attack cadence feel per point.", Category.Offense, 1f);
        Add(d, VsHigher, "Giant Hunter", "+1% damage vs higher-level wilds per point.", Category.Offense, 1f);
        Add(d, VsLower, "Bully", "+1% damage vs lower-level wilds per point.", Category.Offense, 1f);
        Add(d, Execute, "Finisher", "+1% damage vs wilds under 30% HP per point.", Category.Offense, 1f);
        Add(d, FirstStrike, "Ambush", "+1% damage on opening hits per point.", Category.Offense, 1f);
        Add(d, Dodge, "Evasion", "+1% dodge chance vs wild balls per point.", Category.Defense, 1f);
        Add(d, Armor, "Hide", "-1% incoming damage per point.", Category.Defense, 1f);
        Add(d, Block, "Guard", "+1% chance to halve a hit per point.", Category.Defense, 1f);
        Add(d, Tenacity, "Grit", "+1% resistance to freeze/lock feel per point.", Category.Defense, 1f);
        Add(d, FireDamage, "Fire Fang", "+1% fire damage per point.", Category.Affinity, 1f);
        Add(d, IceDamage, "Frost Bite", "+1% ice damage per point.", Category.Affinity, 1f);
        Add(d, NatureDamage, "Vine Lash", "+1% nature damage per point.", Category.Affinity, 1f);
        Add(d, WaterDamage, "Tide Strike", "+1% water damage per point.", Category.Affinity, 1f);
        Add(d, ArcaneDamage, "Arcane Spark", "+1% arcane damage per point.", Category.Affinity, 1f);
        Add(d, FireResist, "Ash Skin", "+1% fire resist per point.", Category.Affinity, 1f);
        Add(d, IceResist, "Warm Core", "+1% ice resist per point.", Category.Affinity, 1f);
        Add(d, NatureResist, "Herb Ward", "+1% nature resist per point.", Category.Affinity, 1f);
        Add(d, MaxHp, "Bulk", "+1% max HP per point.", Category.Vitality, 1f);
        Add(d, HpRegen, "Recovery", "+1% out-of-combat regen per point.", Category.Vitality, 1f);
        Add(d, SitRegen, "Rest", "+1% /sit-style pet regen per point.", Category.Vitality, 1f);
        Add(d, LifeSteal, "Drain", "+1% heal on hit (tiny) per point.", Category.Vitality, 1f);
        Add(d, XpGain, "Quick Learner", "+1% XP from feed & combat per point.", Category.Utility, 1f);
        Add(d, FeedBonus, "Gourmet", "+1% feed XP / friendship feel per point.", Category.Utility, 1f);
        Add(d, CaptureAssist, "Bond", "+1% capture assist aura per point.", Category.Utility, 1f);
        Add(d, AggroHold, "Taunt", "+1% threat hold / focus feel per point.", Category.Utility, 1f);
        Add(d, MoveOrbit, "Swift Orbit", "+1% combat orbit responsiveness per point.", Category.Utility, 1f);
        return d;
    }

    /// <summary>
    /// pct defaults to 1 and maxPoints is always MaxPointsPerSkill, so per-skill caps cannot differ
    /// without changing this method.
    /// </summary>
    private static void Add(Dictionary<string, SkillDef> d, string id, string name, string desc, Category cat, float pct = 1f)
    {
        d[id] = new SkillDef
        {
            id = id,
            displayName = name,
            description = desc,
            category = cat,
            percentPerPoint = pct,
            maxPoints = MaxPointsPerSkill
        };
    }

    /// <summary>
    /// Hands out the catalog's own SkillDef objects, whose public fields are writable, so changing
    /// one changes it for every later Get.
    /// </summary>
    public static IEnumerable<SkillDef> All()
    {
        return _byId.Values;
    }

    /// <summary>
    /// Returns null for a null or empty id, and for an id not in the catalog; matching ignores
    /// case.
    /// </summary>
    public static SkillDef Get(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        return _byId.TryGetValue(id, out SkillDef d) ? d : null;
    }

    /// <summary>
    /// Returns an empty case-insensitive map for null, empty, "[]", JSON null, or text that does
    /// not deserialize as an object of id to integer. Entries with an empty key or points of 0 or
    /// less are dropped. Ids are not checked against the catalog and points are not capped, so
    /// {"pet_damage":55,"pet_dodge":0} gives pet_damage = 55.
    /// </summary>
    public static Dictionary<string, int> ParseSkillsJson(string json)
    {
        Dictionary<string, int> result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrEmpty(json) || json == "[]")
        {
            return result;
        }
        try
        {
            Dictionary<string, int> parsed = JsonConvert.DeserializeObject<Dictionary<string, int>>(json);
            if (parsed != null)
            {
                foreach (KeyValuePair<string, int> kv in parsed)
                {
                    if (!string.IsNullOrEmpty(kv.Key) && kv.Value > 0)
                    {
                        result[kv.Key] = kv.Value;
                    }
                }
                return result;
            }
        }
        catch
        {
            // Fall through with empty dictionary.
        }
        return result;
    }

    /// <summary>
    /// Null or empty input gives "{}", which ParseSkillsJson reads back as an empty map.
    /// </summary>
    public static string ToSkillsJson(Dictionary<string, int> skills)
    {
        if (skills == null || skills.Count == 0)
        {
            return "{}";
        }
        return JsonConvert.SerializeObject(skills);
    }

    /// <summary>Bonus in percent: allocated points (capped at the skill's max) times percentPerPoint.</summary>
    public static float GetBonusPercent(Dictionary<string, int> allocated, string skillId)
    {
        if (allocated == null || string.IsNullOrEmpty(skillId))
        {
            return 0f;
        }
        SkillDef def = Get(skillId);
        if (def == null)
        {
            return 0f;
        }
        // This lookup uses the allocation's own comparer, so case is ignored only if the
        // allocation was built case-insensitive, as ParseSkillsJson builds it.
        if (!allocated.TryGetValue(skillId, out int pts) || pts <= 0)
        {
            return 0f;
        }
        // Example: 55 points on pet_damage are cut to 40, giving 40 * 1 = 40 percent.
        if (pts > def.maxPoints)
        {
            pts = def.maxPoints;
        }
        return pts * def.percentPerPoint;
    }

    /// <summary>
    /// Sums every value, counting negatives as 0, without checking ids or caps, so {pet_damage: 55,
    /// x: -2} gives 55. Null gives 0.
    /// </summary>
    public static int GetSpent(Dictionary<string, int> allocated)
    {
        int s = 0;
        if (allocated == null)
        {
            return 0;
        }
        foreach (KeyValuePair<string, int> kv in allocated)
        {
            s += Math.Max(0, kv.Value);
        }
        return s;
    }
}

/*
 * Defines the skills in code as SkillDef records keyed by string id, builds them once into a
 * case-insensitive table, and turns a character's allocated points into bonuses. Build registers
 * each id constant with a display name, description, category and per-point value. Get and All
 * read that table, and TotalPointsForLevel gives the point budget for a level. GetBonusPercent
 * caps a skill's allocated points at its maximum and multiplies by the per-point value.
 * MultFromPercentBonus turns that percent into a multiplier.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Code-authored skill definitions.
/// </summary>
public static class SkillCatalog
{
    /// <summary>
    /// Used for grouping only; nothing in this class filters or computes by category.
    /// </summary>
    public enum SkillCategory
    {
        Combat,
        Mobility,
        Survival,
        Economy,
        Crafting,
        Pets,
        Exploration,
        Social
    }

    /// <summary>
    /// One skill's fixed definition. maxPoints caps how many allocated points GetBonusPercent
    /// counts, and percentPerPoint is what each counted point adds.
    /// </summary>
    [Serializable]
    public class SkillDef
    {
        public string id;
        public string displayName;
        public string description;
        public SkillCategory category;
        /// <summary>% effect each allocated skill point adds (additive stacking).</summary>
        public float percentPerPoint;
        public int maxPoints;
    }

    /// <summary>
    /// Points granted per level above 1; TotalPointsForLevel multiplies by it.
    /// </summary>
    public const int PointsPerLevel = 2;
    /// <summary>
    /// Default cap passed to Add; no skill overrides it, so every cap is 50.
    /// </summary>
    public const int MaxPointsPerSkill = 50;

    // --- Section 1: Combat ---
    public const string CritChance = "crit_chance";
    public const string CritDamage = "crit_damage";
    public const string BallDamage = "ball_damage";
    public const string BallSpeed = "ball_speed";
    public const string FireDamage = "fire_damage";
    public const string IceDamage = "ice_damage";
    public const string NatureDamage = "nature_damage";
    public const string VsHigherLevel = "vs_higher_level";
    public const string VsLowerLevel = "vs_lower_level";
    public const string IncomingDamageReduce = "incoming_damage_reduce";
    public const string SpellCooldownReduce = "spell_cooldown_reduce";
    public const string SpellEnergyCostReduce = "spell_energy_cost_reduce";

    // --- Section 1b: Mobility / player physics ---
    public const string MoveSpeed = "move_speed";
    public const string JumpHeight = "jump_height";
    public const string FallDamageReduce = "fall_damage_reduce";
    public const string DashDuration = "dash_duration";
    /// <summary>
    /// Burden Bearer: +% move speed while the inventory is full.
    /// </summary>
    public const string OverweightMoveSpeed = "overweight_move_speed";

    // --- Section 2: Survival & Regen ---
    public const string MaxHp = "max_hp";
    public const string HpRegen = "hp_regen";
    public const string SitRegen = "sit_regen";
    public const string EnergyRegen = "energy_regen";
    public const string MaxEnergy = "max_energy";
    public const string CombatLockoutReduce = "combat_lockout_reduce";

    // --- Section 3: Economy & Inventory ---
    public const string GoldFind = "gold_find";
    public const string LootQty = "loot_qty";
    public const string MerchantBuyDiscount = "merchant_buy_discount";
    public const string MerchantSellBonus = "merchant_sell_bonus";
    public const string MarketplaceFeeReduce = "marketplace_fee_reduce";
    public const string QuestGoldBonus = "quest_gold_bonus";
    public const string InventoryCapacity = "inventory_capacity";
    public const string MarketplaceSlots = "marketplace_slots";

    // --- Section 4: Crafting, Tools & Pets ---
    public const string HarvestSpeed = "harvest_speed";
    public const string HarvestYield = "harvest_yield";
    public const string CraftSpeed = "craft_speed";
    public const string CraftCrit = "craft_crit";
    public const string ToolDurability = "tool_durability";
    public const string PetDamage = "pet_damage";
    public const string PetMaxHp = "pet_max_hp";
    public const string PetRegen = "pet_regen";
    public const string FeedEfficiency = "feed_efficiency";
    public const string PetXpGain = "pet_xp_gain";

    // --- Section 5: Exploration & Social ---
    /// <summary>Player XP gain percentage.</summary>
    public const string XpGain = "xp_gain";
    public const string MapReveal = "map_reveal";
    public const string ChestLuck = "chest_luck";
    public const string WildSpawnNotice = "wild_spawn_notice";
    public const string TeleportCostReduce = "teleport_cost_reduce";
    public const string ChatEnergyReduce = "chat_energy_reduce";
    public const string SmileCooldownReduce = "smile_cooldown_reduce";
    public const string TradeTaxReduce = "trade_tax_reduce";

    /// <summary>
    /// Built once on first use of the class. Callers share these SkillDef instances, so changing a
    /// field on one returned by Get changes it for everyone.
    /// </summary>
    private static readonly Dictionary<string, SkillDef> _byId = Build();

    private static Dictionary<string, SkillDef> Build()
    {
        // Keys ignore case, so Get("CRIT_CHANCE") finds the crit_chance entry.
        var d = new Dictionary<string, SkillDef>(StringComparer.OrdinalIgnoreCase);

        // Assigns through the indexer, so registering an id twice keeps the later definition
        // instead of throwing. pct defaults to 1 per point.
        void Add(string id, string name, string desc, SkillCategory cat, float pct = 1f, int max = MaxPointsPerSkill)
        {
            d[id] = new SkillDef
            {
                id = id,
                displayName = name,
                description = desc,
                category = cat,
                percentPerPoint = pct,
                maxPoints = max
            };
        }

        // Description text is for display only; the numeric effect comes from pct, so changing one
        // does not change the other.
        Add(CritChance, "Critical Chance", "+1% chance of critical ball hits per point.", SkillCategory.Combat);
        Add(CritDamage, "Critical Power", "+1% critical damage per point.", SkillCategory.Combat);
        Add(BallDamage, "Ball Damage", "+1% magic ball damage per point.", SkillCategory.Combat);
        Add(BallSpeed, "Ball Speed", "+1% projectile speed per point.", SkillCategory.Combat);
        Add(FireDamage, "Fire Affinity", "+1% fire-type damage per point.", SkillCategory.Combat);
        Add(IceDamage, "Ice Affinity", "+1% ice-type damage / freeze feel per point.", SkillCategory.Combat);
        Add(NatureDamage, "Nature Affinity", "+1% nature-type damage per point.", SkillCategory.Combat);
        Add(VsHigherLevel, "Giant Slayer", "+1% damage vs higher-level wilds per point.", SkillCategory.Combat);
        Add(VsLowerLevel, "Bully", "+1% damage vs lower-level wilds per point.", SkillCategory.Combat);
        Add(IncomingDamageReduce, "Tough Skin", "-1% incoming damage per point.", SkillCategory.Combat);
        Add(SpellCooldownReduce, "Quick Cast", "-1% spell cooldowns per point.", SkillCategory.Combat);
        Add(SpellEnergyCostReduce, "Efficient Mind", "-1% spell energy cost per point.", SkillCategory.Combat);

        Add(MoveSpeed, "Swift Feet", "+1% move speed per point.", SkillCategory.Mobility);
        Add(JumpHeight, "Spring Legs", "+1% jump height per point.", SkillCategory.Mobility);
        Add(FallDamageReduce, "Soft Landing", "-1% fall damage per point.", SkillCategory.Mobility);
        Add(DashDuration, "Long Dash", "+1% dash spell duration per point.", SkillCategory.Mobility);
        // Two per point, so the 50-point cap gives 100 percent.
        Add(OverweightMoveSpeed, "Burden Bearer", "+2% move speed while inventory is full (after other bonuses/maluses).",
            SkillCategory.Mobility, pct: 2f);

        Add(MaxHp, "Vitality", "+1% max HP per point.", SkillCategory.Survival);
        Add(HpRegen, "Recovery", "+1% HP regen per point.", SkillCategory.Survival);
        Add(SitRegen, "Meditation", "+1% /sit regen per point.", SkillCategory.Survival);
        Add(EnergyRegen, "Stamina Flow", "+1% energy regen per point.", SkillCategory.Survival);
        Add(MaxEnergy, "Deep Reserves", "+1% max energy per point.", SkillCategory.Survival);
        Add(CombatLockoutReduce, "Battle Ready", "-1% combat regen lockout per point.", SkillCategory.Survival);

        Add(GoldFind, "Gold Finder", "+1% gold from rewards per point.", SkillCategory.Economy);
        Add(LootQty, "Scavenger", "+1% loot quantity luck per point.", SkillCategory.Economy);
        Add(MerchantBuyDiscount, "Haggler", "-1% NPC buy prices per point.", SkillCategory.Economy);
        Add(MerchantSellBonus, "Salesman", "+1% NPC sell prices per point.", SkillCategory.Economy);
        Add(MarketplaceFeeReduce, "Broker", "-1% marketplace listing fees per point.", SkillCategory.Economy);
        Add(QuestGoldBonus, "Quest Purse", "+1% quest gold per point.", SkillCategory.Economy);
        // pct is 5 and the text speaks of weight units, so GetBonusPercent returns a flat amount
        // despite its name: 10 points give 50.
        Add(InventoryCapacity, "Strong Back", "+5 max inventory weight per point.", SkillCategory.Economy, pct: 5f);
        // Uses the default pct, so 3 points give 3, read as slots rather than percent.
        Add(MarketplaceSlots, "Extra Shelf", "+1 marketplace listing slot per point.", SkillCategory.Economy);
        Add(HarvestSpeed, "Green Thumb", "+1% harvest speed per point.", SkillCategory.Crafting);
        Add(HarvestYield, "Bountiful", "+1% harvest yield chance per point.", SkillCategory.Crafting);
        Add(CraftSpeed, "Artisan", "+1% craft speed per point.", SkillCategory.Crafting);
        Add(CraftCrit, "Masterwork", "+1% chance of craft bonus per point.", SkillCategory.Crafting);
        Add(ToolDurability, "Careful Hands", "+1% tool durability per point.", SkillCategory.Crafting);
        Add(PetDamage, "Pet Power", "+1% team pet damage per point.", SkillCategory.Pets);
        Add(PetMaxHp, "Pet Vitality", "+1% team pet max HP per point.", SkillCategory.Pets);
        Add(PetRegen, "Pet Recovery", "+1% team pet regen per point.", SkillCategory.Pets);
        Add(FeedEfficiency, "Chef", "+1% feed friendship gain per point.", SkillCategory.Pets);
        Add(PetXpGain, "Pet Mentor", "+1% pet XP gain per point.", SkillCategory.Pets);
        Add(XpGain, "Scholar", "+1% player XP gain per point.", SkillCategory.Exploration);
        Add(MapReveal, "Pathfinder", "+1% map discovery / hint clarity per point.", SkillCategory.Exploration);
        Add(ChestLuck, "Lucky Chest", "+1% public chest luck per point.", SkillCategory.Exploration);
        Add(WildSpawnNotice, "Tracker", "+1% wild awareness (UI ping feel) per point.", SkillCategory.Exploration);
        Add(TeleportCostReduce, "Waypoint", "-1% teleport item cost feel per point.", SkillCategory.Exploration);
        Add(ChatEnergyReduce, "Socialite", "-1% chat energy cost per point.", SkillCategory.Social);
        Add(SmileCooldownReduce, "Expressive", "-1% emote cooldown per point.", SkillCategory.Social);
        Add(TradeTaxReduce, "Fair Deal", "-1% future trade tax per point.", SkillCategory.Social);

        return d;
    }

    /// <summary>
    /// Exposes the dictionary's live value collection; its order is not guaranteed to match
    /// registration order.
    /// </summary>
    public static IEnumerable<SkillDef> All() => _byId.Values;

    public static SkillDef Get(string id)
    {
        // Needed because Dictionary.TryGetValue throws on a null key; unknown ids give null rather
        // than an exception.
        if (string.IsNullOrEmpty(id)) return null;
        return _byId.TryGetValue(id, out var d) ? d : null;
    }

    /// <summary>
    /// Skill points earned by character level (1→0 … 50→98).
    /// </summary>
    public static int TotalPointsForLevel(int level)
    {
        // Levels below 1 are raised to 1, so level 0 or -3 give 0 points. There is no upper clamp:
        // level 60 gives 118.
        if (level < 1) level = 1;
        return (level - 1) * PointsPerLevel;
    }

    public static float GetBonusPercent(Dictionary<string, int> allocated, string skillId)
    {
        // Returns 0 for a null map, an unknown skill or non-positive points. Otherwise points are
        // capped at maxPoints: 60 points in crit_chance count as 50 and give 50. The definition
        // lookup ignores case, but the allocated lookup uses the caller's dictionary comparer, so
        // a key cased differently from skillId can be missed. Reduction skills still return a
        // positive value, and the sign is left to callers.
        if (allocated == null || string.IsNullOrEmpty(skillId)) return 0f;
        var def = Get(skillId);
        if (def == null) return 0f;
        if (!allocated.TryGetValue(skillId, out var pts) || pts <= 0) return 0f;
        if (pts > def.maxPoints) pts = def.maxPoints;
        return pts * def.percentPerPoint;
    }

    /// <summary>
    /// Turns a percent into a multiplier: 25 gives 1.25, 0 gives 1, and -40 gives 0.6.
    /// </summary>
    public static float MultFromPercentBonus(float bonusPercent) => 1f + bonusPercent / 100f;
}

/*
 * Defines the profession system: which professions exist and are active, how cumulative XP maps to
 * levels 1 to 50, and how much XP gathering, planting, harvesting and crafting grant. The static
 * constructor fills four lookup tables before any member is used. At load, ApplyToItemSettings
 * stamps crafted item settings with a profession, a required level and craft XP. BindAllRecipes
 * then copies those values onto recipes by result sprite id. CanCraft and GetCraftLockedText check
 * them against a player's XP-by-profession dictionary, and the grant getters return base XpGrant
 * values that ApplyLevelGap can scale.
 */
using System;
using System.Collections.Generic;

public static class ProfessionCatalog
{
    public const int MinLevel = 1;
    public const int MaxLevel = 50;

    public const string Farmer = "farmer";
    public const string Alchemist = "alchemist";
    public const string Lumberjack = "lumberjack";
    public const string Miner = "miner";
    public const string Baker = "baker";
    public const string Fisherman = "fisherman";
    public const string Hunter = "hunter";
    public const string Fishmonger = "fishmonger";

    /// <summary>
    /// Keyed by profession id case-insensitively, so "Farmer" and "farmer" find the same
    /// definition.
    /// </summary>
    private static readonly Dictionary<string, ProfessionDef> Defs = new Dictionary<string, ProfessionDef>(
        StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds one base grant per gatherable item type; GetGatherGrant adjusts it per resource.
    /// </summary>
    private static readonly Dictionary<InventoryItemTypeEnum, XpGrant> GatherByType =
        new Dictionary<InventoryItemTypeEnum, XpGrant>();
    /// <summary>
    /// Keyed by the seed sprite id cast to int. Seed writes this table and HarvestPlantBySeed
    /// together, so both share the profession and content level.
    /// </summary>
    private static readonly Dictionary<int, XpGrant> PlantBySeed = new Dictionary<int, XpGrant>();
    private static readonly Dictionary<int, XpGrant> HarvestPlantBySeed = new Dictionary<int, XpGrant>();

    static ProfessionCatalog()
    {
        AddDef(Farmer,      "Farmer",      "Plant and harvest crops.");
        AddDef(Alchemist,   "Alchemist",   "Gather herbs and brew potions.");
        AddDef(Lumberjack,  "Lumberjack",  "Plant and fell wood trees.");
        AddDef(Miner,       "Miner",       "Mine ores and smelt metal.");
        AddDef(Baker,       "Baker",       "Mill, prep, and bake food (MillPress / KitchenTable / BakeryOven).");

        // These three are registered but inactive: AllActive skips them, and CanCraft ignores any
        // requirement that names them.
        AddDef(Fisherman,   "Fisherman",   "Catch fish (coming later).",         active: false);
        AddDef(Hunter,      "Hunter",      "Hunt wilds for hides and meat (coming later).", active: false);
        AddDef(Fishmonger,  "Fishmonger",  "Prepare fish (coming later).",       active: false);

        // --- Gather by item type ---
        Gather(InventoryItemTypeEnum.Ore,           Miner,     xp: 10, contentLevel: 1);
        Gather(InventoryItemTypeEnum.Herb,          Alchemist, xp: 6,  contentLevel: 1);
        Gather(InventoryItemTypeEnum.Wood,          Lumberjack, xp: 8, contentLevel: 1);
        Gather(InventoryItemTypeEnum.Vegetable,     Farmer,     xp: 5, contentLevel: 1);
        Gather(InventoryItemTypeEnum.Fruit,         Farmer,     xp: 5, contentLevel: 1);

        // --- Plants by seed sprite (plant XP, harvest XP) ---
        Seed(EnumRessourcesSpriteId.SEED_ECALYPTUS,   Farmer, plantXp: 5,  harvestXp: 8,  contentLevel: 1);
        Seed(EnumRessourcesSpriteId.SEED_TOMATO,      Farmer, plantXp: 5,  harvestXp: 8,  contentLevel: 1);
        Seed(EnumRessourcesSpriteId.SEED_TREE_WOOD,         Lumberjack, plantXp: 7,  harvestXp: 12, contentLevel: 2);
        Seed(EnumRessourcesSpriteId.SEED_TREE_OLIVE,        Farmer,     plantXp: 6,  harvestXp: 10, contentLevel: 2);
        Seed(EnumRessourcesSpriteId.SEED_TREE_GARLIC,       Farmer,     plantXp: 5,  harvestXp: 8,  contentLevel: 1);
        Seed(EnumRessourcesSpriteId.SEED_TREE_CAROTTE,      Farmer,     plantXp: 5,  harvestXp: 8,  contentLevel: 1);
        Seed(EnumRessourcesSpriteId.SEED_TREE_SUGAR_CANE,   Farmer,     plantXp: 6,  harvestXp: 9,  contentLevel: 2);
        Seed(EnumRessourcesSpriteId.SEED_TREE_CORN,         Farmer,     plantXp: 6,  harvestXp: 9,  contentLevel: 2);
        Seed(EnumRessourcesSpriteId.SEED_TREE_RYE,          Farmer,     plantXp: 6,  harvestXp: 9,  contentLevel: 2);
        Seed(EnumRessourcesSpriteId.SEED_TREE_WHEAT,        Farmer,     plantXp: 6,  harvestXp: 9,  contentLevel: 2);
        Seed(EnumRessourcesSpriteId.SEED_TREE_VANILLA,      Farmer,     plantXp: 7,  harvestXp: 11, contentLevel: 3);
        Seed(EnumRessourcesSpriteId.SEED_TREE_LETTUCE,      Farmer,     plantXp: 5,  harvestXp: 8,  contentLevel: 1);
        Seed(EnumRessourcesSpriteId.SEED_TREE_CUCUMBER,     Farmer,     plantXp: 5,  harvestXp: 8,  contentLevel: 1);
        Seed(EnumRessourcesSpriteId.SEED_TREE_ONION,        Farmer,     plantXp: 5,  harvestXp: 8,  contentLevel: 1);
        Seed(EnumRessourcesSpriteId.SEED_TREE_SUNFLOWER,    Farmer,     plantXp: 6,  harvestXp: 10, contentLevel: 2);
    }

    private static void AddDef(string id, string displayName, string description, bool active = true)
    {
        // Stores by indexer, so a second AddDef with the same id, in any letter case, replaces the
        // first.
        Defs[id] = new ProfessionDef
        {
            id = id,
            displayName = displayName,
            description = description,
            active = active
        };
    }

    private static void Gather(InventoryItemTypeEnum itemType, string professionId, int xp, int contentLevel)
    {
        GatherByType[itemType] = new XpGrant
        {
            professionId = professionId,
            xp = xp,
            contentLevel = contentLevel
        };
    }

    private static void Seed(EnumRessourcesSpriteId seed, string professionId, int plantXp, int harvestXp,
        int contentLevel)
    {
        int id = (int)seed;
        PlantBySeed[id] = new XpGrant
        {
            professionId = professionId,
            xp = plantXp,
            contentLevel = contentLevel
        };
        HarvestPlantBySeed[id] = new XpGrant
        {
            professionId = professionId,
            xp = harvestXp,
            contentLevel = contentLevel
        };
    }

    public static IEnumerable<ProfessionDef> AllActive()
    {
        // Yields only the definitions flagged active, which are the five registered without
        // active: false.
        foreach (var kv in Defs)
        {
            if (kv.Value.active)
                yield return kv.Value;
        }
    }

    public static ProfessionDef Get(string id)
    {
        if (string.IsNullOrEmpty(id))
            return null;
        return Defs.TryGetValue(id, out var def) ? def : null;
    }

    public static bool IsActive(string id)
    {
        var def = Get(id);
        return def != null && def.active;
    }

    /// <summary>Cumulative XP floor for <paramref name="level"/> (1 = 0, 2 = 50, 3 = 150, ...).</summary>
    public static int TotalXpForLevel(int level)
    {
        // With n = level − 1, the floor is 25·n·(n+1): level 4 gives 25·3·4 = 300 and level 50
        // gives 61250. Levels above MaxLevel clamp, so level 60 also returns 61250.
        if (level <= 1)
            return 0;
        if (level > MaxLevel)
            level = MaxLevel;
        int n = level - 1;
        return 25 * n * (n + 1);
    }

    public static int GetLevelFromXp(int xp)
    {
        if (xp < 0)
            xp = 0;
        int level = 1;
        // Walks the levels upward and stops at the first floor the XP has not reached. 149 XP
        // passes level 2 (50) but not level 3 (150), giving 2. Any XP of 61250 or more stays at
        // MaxLevel.
        for (int lv = 2; lv <= MaxLevel; lv++)
        {
            if (xp < TotalXpForLevel(lv))
                break;
            level = lv;
        }

        return level;
    }

    public static int GetXp(Dictionary<string, int> xpByProfession, string professionId)
    {
        if (xpByProfession == null || string.IsNullOrEmpty(professionId))
            return 0;
        // Negative stored XP counts as zero. A missing dictionary, id or entry also gives zero,
        // which GetLevelFromXp turns into level 1.
        return xpByProfession.TryGetValue(professionId, out int xp) ? Math.Max(0, xp) : 0;
    }

    public static int GetLevel(Dictionary<string, int> xpByProfession, string professionId)
    {
        return GetLevelFromXp(GetXp(xpByProfession, professionId));
    }

    /// <summary>XP multiplier vs content level gap (positive = character higher).</summary>
    public static int ApplyLevelGap(int baseXp, int professionLevel, int contentLevel)
    {
        if (baseXp <= 0)
            return 0;
        // Bands are checked from the largest positive gap down: over 15 gives 10%, 9 to 15 gives
        // 35%, and below −5 gives 115%. Gaps from −5 to 8 keep the base. Example: base 8 with
        // profession 12 and content 2 gives a gap of 10, and 8 × 0.35 = 2.8 floors to 2.
        int gap = professionLevel - contentLevel;
        float mult = 1f;
        if (gap > 15)
            mult = 0.1f;
        else if (gap > 8)
            mult = 0.35f;
        else if (gap < -5)
            mult = 1.15f;

        int result = (int)Math.Floor(baseXp * mult);
        // Any positive base grants at least 1 after scaling, so base 5 at a gap of 20 (0.5,
        // floored to 0) still gives 1.
        return result < 1 ? 1 : result;
    }

    /// <summary>
    /// Min profession level to craft from tier (1 → Lv1, 2 → Lv6, 3 → Lv12, 4 → Lv20, 5+ → Lv30).
    /// </summary>
    public static int RequiredLevelFromItemLevel(int itemLevel)
    {
        // Zero and negative tiers are treated as tier 1.
        if (itemLevel <= 1)
            return 1;
        if (itemLevel == 2)
            return 6;
        if (itemLevel == 3)
            return 12;
        if (itemLevel == 4)
            return 20;
        return 30;
    }

    public static int CraftXpFromItemLevel(int itemLevel, int ingredientCount)
    {
        // Inputs below 1 count as 1, so the smallest result is 15. A tier 3 recipe with two
        // ingredients gives 8 + 15 + 4 = 27.
        int level = itemLevel < 1 ? 1 : itemLevel;
        int ing = ingredientCount < 1 ? 1 : ingredientCount;
        return 8 + level * 5 + ing * 2;
    }

    /// <summary>Bind profession + unlock XP to crafted item JSON after load.</summary>
    public static void ApplyToItemSettings(List<InventoryItemSetting> items)
    {
        if (items == null)
            return;

        for (int i = 0; i < items.Count; i++)
        {
            InventoryItemSetting settings = items[i];
            // Only crafted items, meaning those with a recipe string and a crafting table, are
            // considered. An item that already names a profession keeps its loaded values.
            if (settings == null || string.IsNullOrEmpty(settings.recipeString) || !settings.craftingTableType.HasValue)
                continue;
            if (!string.IsNullOrEmpty(settings.professionId))
                continue;

            string profession = InferCraftProfession(settings);
            if (string.IsNullOrEmpty(profession))
                continue;

            settings.professionId = profession;
            // Required level and XP are set only together with an inferred profession, so items
            // with no inferred profession stay as they were.
            settings.professionRequiredLevel = RequiredLevelFromItemLevel(settings.level);
            settings.professionXp = CraftXpFromItemLevel(settings.level, CountIngredients(settings.recipeString));
        }
    }

    private static string InferCraftProfession(InventoryItemSetting item)
    {
        // The checks run in priority order and the first match wins, so a potion made at a kitchen
        // table goes to Alchemist, not Baker.
        if (item.craftingTableType == CraftingTableType.AlchemyTable || item.itemType == InventoryItemTypeEnum.Potion)
            return Alchemist;

        if (string.Equals(item.Name, "Herbs", StringComparison.OrdinalIgnoreCase))
            return Alchemist;

        if (item.craftingTableType == CraftingTableType.BakeryOven
            || item.craftingTableType == CraftingTableType.KitchenTable
            || item.craftingTableType == CraftingTableType.MillPress
            || item.itemType == InventoryItemTypeEnum.Food)
            return Baker;

        if (item.itemType == InventoryItemTypeEnum.Ore)
            return Miner;

        if (item.itemType == InventoryItemTypeEnum.Wood)
            return Lumberjack;

        // Vegetable, herb and fruit items with a sprite id from 140 up to 194 go to Baker. Other
        // items of those types fall through to null and stay unbound.
        if (item.SpriteId >= 140 && item.SpriteId < 195
            && (item.itemType == InventoryItemTypeEnum.Vegetable
                || item.itemType == InventoryItemTypeEnum.Herb
                || item.itemType == InventoryItemTypeEnum.Fruit))
            return Baker;

        return null;
    }

    private static int CountIngredients(string recipeString)
    {
        if (string.IsNullOrEmpty(recipeString))
            return 1;
        // Counts '+' separators plus one, so "a+b+c" gives 3 and a string with no '+' counts as
        // one ingredient.
        int count = 1;
        for (int i = 0; i < recipeString.Length; i++)
        {
            if (recipeString[i] == '+')
                count++;
        }
        return count;
    }

    /// <summary>Bind unlock profession from recipe resultItem settings (after UpdateSettings).</summary>
    public static void BindRecipe(CraftingRecipe recipe)
    {
        if (recipe == null || recipe.resultItem == null)
            return;
        // Looks up the result among "resource" settings. If those settings carry no profession,
        // the recipe is left unchanged, so crafted items only pick one up once ApplyToItemSettings
        // has run on those settings.
        var settings = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", recipe.resultItem.sprite_id);
        if (settings == null || string.IsNullOrEmpty(settings.professionId))
            return;
        recipe.requiredProfessionId = settings.professionId;
        recipe.requiredProfessionLevel = settings.professionRequiredLevel;
        recipe.professionXp = settings.professionXp;
    }

    public static void BindAllRecipes(List<CraftingRecipe> recipes)
    {
        if (recipes == null)
            return;
        for (int i = 0; i < recipes.Count; i++)
            BindRecipe(recipes[i]);
    }

    public static bool CanCraft(Dictionary<string, int> xpByProfession, CraftingRecipe recipe)
    {
        // A requirement of level 1 or below is always met, because the lowest level GetLevel
        // returns is 1.
        if (recipe == null || string.IsNullOrEmpty(recipe.requiredProfessionId) || recipe.requiredProfessionLevel <= 1)
            return true;
        // Unknown and inactive professions never block crafting, since IsActive returns false for
        // both.
        if (!IsActive(recipe.requiredProfessionId))
            return true;
        // Example: a level 6 requirement with 149 XP gives level 2, so the recipe is locked.
        int level = GetLevel(xpByProfession, recipe.requiredProfessionId);
        return level >= recipe.requiredProfessionLevel;
    }

    public static string GetCraftLockedText(Dictionary<string, int> xpByProfession, CraftingRecipe recipe, string lang = "en")
    {
        // A null recipe or one with no requirement passes CanCraft, so past this point the recipe
        // has a required profession.
        if (CanCraft(xpByProfession, recipe))
            return null;
        var def = Get(recipe.requiredProfessionId);
        // Uses the localized profession name when a definition exists, otherwise the raw id.
        string profession = def != null ? CatalogLoc.Profession(lang, def.id, def.displayName) : recipe.requiredProfessionId;
        int have = GetLevel(xpByProfession, recipe.requiredProfessionId);
        return ServerLoc.T(lang, "craft.requires", profession, recipe.requiredProfessionLevel, have);
    }

    public static XpGrant GetGatherGrant(int spriteId)
    {
        var settings = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", spriteId);
        // The base grant comes from the resource's item type, so every resource of one type shares
        // a base. Types without a gather entry, or sprites without settings, return null.
        if (settings == null || !GatherByType.TryGetValue(settings.itemType, out var grant) || grant == null)
            return null;

        int xp = grant.xp;
        // Adds half the gathering duration using integer division: ore at 10 XP with a 7-second
        // gather grants 10 + 3 = 13.
        if (settings.gatheringDurationInSeconds.HasValue && settings.gatheringDurationInSeconds.Value > 0)
            xp += settings.gatheringDurationInSeconds.Value / 2;

        // Builds a new grant so the shared table entry is not altered. A positive settings.level
        // overrides the table's content level.
        return new XpGrant
        {
            professionId = grant.professionId,
            xp = xp,
            contentLevel = settings.level > 0 ? settings.level : grant.contentLevel
        };
    }

    public static XpGrant GetPlantGrant(int seedSpriteId)
    {
        // Returns the stored table instance itself, while the gather and harvest getters build a
        // fresh XpGrant.
        return PlantBySeed.TryGetValue(seedSpriteId, out var grant) ? grant : null;
    }

    public static XpGrant GetPlantHarvestGrant(int seedSpriteId, string ownedBy)
    {
        if (!HarvestPlantBySeed.TryGetValue(seedSpriteId, out var grant) || grant == null)
            return null;

        // Plants owned by "Nature", matched case-insensitively, give 40% of the harvest XP,
        // floored with a minimum of 1, so 12 becomes 4 and 8 becomes 3. Any other owner, including
        // null, gets the full amount.
        bool wildHarvest = string.Equals(ownedBy, "Nature", StringComparison.OrdinalIgnoreCase);
        return new XpGrant
        {
            professionId = grant.professionId,
            xp = wildHarvest ? Math.Max(1, (int)Math.Floor(grant.xp * 0.4f)) : grant.xp,
            contentLevel = grant.contentLevel
        };
    }

    public class ProfessionDef
    {
        public string id;
        public string displayName;
        public string description;
        public bool active;
    }

    /// <summary>
    /// This grant record is shared by the gather, plant and harvest tables. xp is the amount before
    /// any level-gap scaling, and contentLevel is the tier of the gathered or planted content.
    /// </summary>
    public class XpGrant
    {
        public string professionId;
        public int xp;
        public int contentLevel;
    }
}

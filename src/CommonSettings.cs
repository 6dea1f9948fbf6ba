/*
 * Holds the game's shared settings as static fields and constants, along with static helpers that
 * derive values from them. The settings cover network hosts, map bounds, energy and HP rates, pet
 * slot limits and tool priorities. The core is a built-in item catalog:
 * GetServerInventoryItemSettings builds it once, gives each entry a sprite id by its list
 * position, and fills two caches. One cache is the list; the other is a dictionary keyed by (type,
 * sprite id), which the lookup, price, weight and loot-roll helpers read through
 * GetInventoryItemLookupDictionary. The first lookup builds the catalog, so no separate
 * initialization call is needed. Loot helpers turn reward settings into SkChestGain entries,
 * either by independent per-unit rolls or by weighted slot rolls.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Every member is static, so the two catalog caches below are shared by all callers in the
/// process.
/// </summary>
public class CommonSettings {

    /// <summary>
    /// Compared as floats, 1.1017 is above the 1.1013 value in the next field, so this build's own
    /// version is not below the minimum it declares.
    /// </summary>
    public static float VERSION = 1.1017f;
    public static float SERVER_MINIMUM_CLIENT_REQUIRED_VERSION = 1.1013f;

    public static string ENV = "PRODUCTION";

    /// <summary>
    /// Base for API calls. It is separate from REAL_WEBSITE_BASE_URL, which is the base the three
    /// URL builders below use for player-facing pages.
    /// </summary>
    public static string API_WEBSITE_BASE_URL = "https://www.gameportal.example/api/";
    public static string EXTERNAL_ADRESS = "servergamesecure.gameportal.example";
    public static string EXTERNAL_ADRESS_2 = "servergamesecure2.gameportal.example";
    public static string REAL_WEBSITE_BASE_URL = "https://www.gameportal.example";
    public static string SERVERGAME_PATH_PFX_TLS_WSS = "c://cert.pfx";
    public static string SERVERGAME_PASSWORD_PFX_TLS_WSS = "<PFX_PASSWORD>";
    public static string DISCORD_URL = "https://discord.gameportal.example";
    /// <summary>
    /// One comma-separated string with no spaces around the commas, so any code splitting it must
    /// split on ',' exactly for each class name to match.
    /// </summary>
    public static string LOG_FILTER_OUT_SOCKET_CLASSES = "CTSSendSequencePositions,STCSendSequencePositions,CTSUpdatePosition,STCUpdatePosition,STCSendPlayerHP";

    public static int SOCKET_SERVER_PORT = 9875;

    /// <summary>
    /// 19.2 by 10.8 is a 16:9 ratio.
    /// </summary>
    public static float MAP_X_SIZE_FLOAT = 19.2f;
    public static float MAP_Y_SIZE_FLOAT = 10.8f;

    public static float MARGIN_WHEN_CHARACTER_APPEARS_ON_MAP = 0.1f;

    /// <summary>
    /// Plain strings, so renaming a layer in the Unity project means changing the matching string
    /// here too.
    /// </summary>
    public static string LAYER_PETS = "Pets";
    public static string LAYER_PLAYERS = "Players";
    public static string LAYER_BEHIND_PLAYERS = "BehindPlayers";
    /// <summary>
    /// At 2 energy every 0.25 s, energy refills at 8 per second, so an empty bar reaches
    /// DEFAULT_MAX_ENERGY (100) in 12.5 s. A ball throw at 5 costs the gain of 2.5 loops, and a
    /// message or a jump costs half a loop each.
    /// </summary>
    public static float AMOUNT_ENERGY_GAIN_PER_LOOP = 2;
    public static float TIME_BETWEEN_EACH_ENERGY_GAIN_LOOP = 0.25f;
    public static float AMOUNT_ENERGY_THROW_BALL = 5;
    public static float AMOUNT_ENERGY_SEND_MESSAGE = 1;
    public static float AMOUNT_ENERGY_JUMP = 1;

    /// <summary>
    /// HP regenerates 1 point per 1-second loop; the sit multiplier of 2 would double that rate to
    /// 2 per second, and the lockout holds 8 seconds.
    /// </summary>
    public static float TIME_BETWEEN_EACH_HP_GAIN_LOOP = 1f;
    public static float AMOUNT_HP_GAIN_PER_LOOP = 1f;
    public static float HP_REGEN_SIT_SPEED_MULTIPLIER = 2f;
    public static float HP_REGEN_COMBAT_LOCKOUT_SECONDS = 8f;
    /// <summary>
    /// Initialized from a const, which C# substitutes at compile time, so the later declaration of
    /// DEFAULT_MAX_ENERGY does not matter here and this field starts at 100.
    /// </summary>
    public static float MAX_PLAYER_HP = DEFAULT_MAX_ENERGY;

    /// <summary>Prefer higher pickaxe tier when multiple owned.</summary>
    public static readonly int[] NATURAL_RESOURCE_PICKAXE_SPRITE_IDS_BEST_FIRST = {
        (int)EnumRessourcesSpriteId.DIAMOND_PICKAXE,
        (int)EnumRessourcesSpriteId.GOLD_PICKAXE,
        (int)EnumRessourcesSpriteId.IRON_PICKAXE,
        (int)EnumRessourcesSpriteId.WOODEN_PICKAXE
    };
    /// <summary>
    /// As a multiplier, 2.5 turns a 4-second duration into 10 seconds. Because this is a const, its
    /// value is copied into callers at compile time.
    /// </summary>
    public const float NATURAL_RESOURCE_HAND_GATHER_DURATION_MULTIPLIER = 2.5f;

    /// <summary>Chance (%) to get one extra Stone on top of copper/iron ore (same stack if present in rewards).</summary>
    public const float ORE_MINE_BONUS_STONE_CHANCE_PERCENT = 8f;
    /// <summary>Chance (%) to get one extra Rock Salt on top of copper/iron ore.</summary>
    public const float ORE_MINE_BONUS_ROCK_SALT_CHANCE_PERCENT = 4f;
    /// <summary>Chance (%) to get one extra Purple Crystal Cluster on top of diamond gem mines.</summary>
    public const float DIAMOND_MINE_BONUS_PURPLE_CRYSTAL_CHANCE_PERCENT = 18f;

    /// <summary>
    /// Const like the odds below it: the integer is compiled into every reader, so changing it
    /// takes effect only in code rebuilt against this class.
    /// </summary>
    public const int FULL_WATER_BUCKET_TO_WATER_QUANTITY = 3;
    /// <summary>
    /// Sand odds when entering a lake, river, or the ocean with the empty bucket in your bag.
    /// </summary>
    public const int ENTER_WATER_SAND_UNLUCKY_ODDS = 3;
    /// <summary>Rock Salt chance when you enter water with an empty bucket equipped.</summary>
    public const int ENTER_WATER_ROCK_SALT_UNLUCKY_ODDS = 40;
    /// <summary>Prefer higher plant-wood tier first when owned.</summary>
    public static readonly int[] PLANT_WOOD_AXE_SPRITE_IDS_BEST_FIRST = {
        (int)EnumRessourcesSpriteId.DIAMOND_AXE,
        (int)EnumRessourcesSpriteId.GOLD_AXE,
        (int)EnumRessourcesSpriteId.IRON_AXE,
        (int)EnumRessourcesSpriteId.WOODEN_AXE
    };
    /// <summary>
    /// The chop duration is 5 s and the hand chop 6 s, one second apart; plant hand harvest is 2 s.
    /// </summary>
    public const float PLANT_WOOD_CHOP_DURATION_SECONDS = 5f;
    public const float PLANT_WOOD_HAND_CHOP_DURATION_SECONDS = 6f;
    public const float PLANT_HAND_HARVEST_DURATION_SECONDS = 2f;

    /// <summary>
    /// Normalizes the language code first, so the same value both picks the slug and forms the path
    /// segment. The result is base + "/" + lang + "/" + slug; for a normalized code xx and slug
    /// abc, that gives base/xx/abc.
    /// </summary>
    public static string BuildWebsiteRegisterUrl(string langCode) {
        string lang = LocaleCatalog.Normalize(langCode);
        string slug = LocaleCatalog.GetRegisterSlug(lang);
        return REAL_WEBSITE_BASE_URL + "/" + lang + "/" + slug;
    }

    /// <summary>
    /// Same shape as the register URL, but the slug comes from the play lookup, so each language
    /// can use its own path word.
    /// </summary>
    public static string BuildWebsitePlayUrl(string langCode) {
        string lang = LocaleCatalog.Normalize(langCode);
        string slug = LocaleCatalog.GetPlaySlug(lang);
        return REAL_WEBSITE_BASE_URL + "/" + lang + "/" + slug;
    }

    /// <summary>
    /// Has no slug and keeps the trailing slash, so the result is base/lang/.
    /// </summary>
    public static string BuildWebsiteHomeUrl(string langCode) {
        string lang = LocaleCatalog.Normalize(langCode);
        return REAL_WEBSITE_BASE_URL + "/" + lang + "/";
    }

    /// <summary>
    /// True only for the tree-wood seed id; every other value, including ids that match no seed,
    /// returns false.
    /// </summary>
    public static bool IsPlantWoodChopSeed(int seedSpriteId) {
        return seedSpriteId == (int)EnumRessourcesSpriteId.SEED_TREE_WOOD;
    }

    /// <summary>
    /// The same check for callers that hold the enum. Both overloads compare against the same
    /// member, so adding another choppable seed means changing both.
    /// </summary>
    public static bool IsPlantWoodChopSeed(EnumRessourcesSpriteId seed) {
        return seed == EnumRessourcesSpriteId.SEED_TREE_WOOD;
    }

    /// <summary>Grace period (seconds) after a connection drop (reconnect/network hiccup).</summary>
    public const float SOFT_RECONNECT_GRACE_SECONDS = 20f;

    /// <summary>Owned team/storage pet cap increases at this level (both limits together).</summary>
    public const int PROGRESSION_SLOT_UNLOCK_LEVEL = 5;
    /// <summary>Max team pets at or above <see cref="PROGRESSION_SLOT_UNLOCK_LEVEL"/>.</summary>
    public const int MAX_OWNED_TEAM_PETS = 2;
    /// <summary>Max team pets below <see cref="PROGRESSION_SLOT_UNLOCK_LEVEL"/>.</summary>
    public const int MAX_OWNED_TEAM_PETS_BEFORE_UNLOCK = 1;
    /// <summary>Max storage pets at or above <see cref="PROGRESSION_SLOT_UNLOCK_LEVEL"/> (server-enforced).</summary>
    public const int MAX_OWNED_STORAGE_PETS = 10;
    /// <summary>Max storage pets below <see cref="PROGRESSION_SLOT_UNLOCK_LEVEL"/>.</summary>
    public const int MAX_OWNED_STORAGE_PETS_BEFORE_UNLOCK = 5;

    /// <summary>Hint about the team slots gained at <see cref="PROGRESSION_SLOT_UNLOCK_LEVEL"/>.</summary>
    public static string GetOwnedTeamSlotsUnlockHint(int playerLevel) {
        // At or above level 5, both slot limits are already at their maximum, so the hint states
        // the cap instead of a future unlock.
        if (playerLevel >= PROGRESSION_SLOT_UNLOCK_LEVEL)
            return "Max team size";
        // 2 - 1 = 1, giving "+1 team slot unlocked at Level 5". The gain is computed from the
        // constants, so the text follows any change to them.
        int gained = MAX_OWNED_TEAM_PETS - MAX_OWNED_TEAM_PETS_BEFORE_UNLOCK;
        return "+" + gained + " team slot unlocked at Level " + PROGRESSION_SLOT_UNLOCK_LEVEL;
    }

    /// <summary>Même chose pour le stockage.</summary>
    public static string GetOwnedStorageSlotsUnlockHint(int playerLevel) {
        // Uses the same >= threshold as the team hint and as the max-storage method below, so the
        // hint and the enforced cap switch at the same level.
        if (playerLevel >= PROGRESSION_SLOT_UNLOCK_LEVEL)
            return "Max storage size";
        // 10 - 5 = 5, giving "+5 storage slots unlocked at Level 5".
        int gained = MAX_OWNED_STORAGE_PETS - MAX_OWNED_STORAGE_PETS_BEFORE_UNLOCK;
        return "+" + gained + " storage slots unlocked at Level " + PROGRESSION_SLOT_UNLOCK_LEVEL;
    }

    /// <summary>-1 = not in active team and shows in storage grid.</summary>
    public const int OWNED_PET_SLOT_STORAGE = -1;

    /// <summary>Player energy maximum.</summary>
    public const float DEFAULT_MAX_ENERGY = 100f;

    /// <summary>
    /// Uses &lt; so that level 5 itself gets the larger cap, matching the &gt;= test in the hint
    /// methods. Level 4 returns 1 and level 5 returns 2. Zero or negative levels fall into the
    /// lower tier.
    /// </summary>
    public static int GetMaxOwnedTeamPets(int playerLevel) {
        if (playerLevel < PROGRESSION_SLOT_UNLOCK_LEVEL)
            return MAX_OWNED_TEAM_PETS_BEFORE_UNLOCK;
        return MAX_OWNED_TEAM_PETS;
    }

    /// <summary>
    /// Same threshold as the team cap: below level 5 returns 5 storage pets, level 5 and up returns
    /// 10.
    /// </summary>
    public static int GetMaxOwnedStoragePets(int playerLevel) {
        if (playerLevel < PROGRESSION_SLOT_UNLOCK_LEVEL)
            return MAX_OWNED_STORAGE_PETS_BEFORE_UNLOCK;
        return MAX_OWNED_STORAGE_PETS;
    }

    /// <summary>Carrying speed multiplier when overweight.</summary>
    public const float OVERWEIGHT_MOVE_SPEED_MULTIPLIER = 0.5f;

    /// <summary>
    /// Both spell effects last one second.
    /// </summary>
    public const float SPELL_PROTECTION_DURATION = 1f;
    public const float SPELL_FREEZE_DURATION = 1f;

    /// <summary>
    /// 3600 seconds is one hour; the atmosphere interval of 300 seconds is five minutes.
    /// </summary>
    public static int CONST_SECONDS_BETWEEN_XP = 3600;
    public static int TIME_SECONDS_BETWEEN_ATMO_CHANGE = 300;

    /// <summary>
    /// -32768 to 32767 is the signed 16-bit range, equal to short.MinValue and short.MaxValue.
    /// </summary>
    public static int MAX_ORDER_IN_LAYER = 32767;
    public static int MIN_ORDER_IN_LAYER = -32768;

    /// <summary>
    /// Equals int.MaxValue, 2147483647. Adding to it wraps to a negative number under C#'s default
    /// unchecked arithmetic.
    /// </summary>
    public static int MAX_INT_UNITY = int.MaxValue;

    public static string INTERACTIVE_DECOR_TYPE_PLAYERPLANT = "PLAYER_PLANT";
    /// <summary>
    /// Also the ceiling that GetMaxWeight clamps the level to. Since PROGRESSION_SLOT_UNLOCK_LEVEL
    /// is also 5, the pet slot unlock lands on this same level.
    /// </summary>
    public const int MAX_LEVEL_PLAYER = 5;

    /// <summary>
    /// Sixteen colours, grouped by the inline markers into five skin, five blush and six tan
    /// shades. Each is a "#RRGGBB" string with exactly six hex digits after the '#'.
    /// </summary>
    public static string[] SKIN_COLORS_ENABLED_LIST = new string[] { /* Skin */ "#F3C2A9", "#FFBFA5", "#F3C2B6", "#FFD9CC", "#B28C65",
        /* Blush */ "#FFBFB2", "#BF997F", "#A98F71", "#D09B6B", "#D08F68",
        /* Tan */ "#987968",  "#796044", "#795244", "#664435", "#554435", "#3C3335"
    };

    /// <summary>
    /// The per-character rate alone gives 15 seconds for a 100-character message; the 10-second
    /// value is a separate minimum.
    /// </summary>
    public static float MINIMUM_BUBBLE_SECONDS_WAITING_TIME_BEFORE_HIDE = 10; //10 seconds..
    public static float BUBBLE_SECONDS_WAITING_PER_CHAR = 0.15f; //0.15 seconds per character...

    /// <summary>
    /// Every enabled tile name "Map_x_y" below has x in -3..2 and y in 0..3, so it fits these
    /// bounds. Only 11 of the 24 cells in that range are listed as enabled.
    /// </summary>
    public static int MIN_MAP_CELL_X = -3;
    public static int MAX_MAP_CELL_X = 2;
    public static int MIN_MAP_CELL_Y = 0;
    public static int MAX_MAP_CELL_Y = 3;

    /// <summary>Must match server <c>map_start</c>.</summary>
    public static List<string> ENABLED_MAP_TILES_NAMES_LIST = new List<string> {
        "Map_-3_0",
        "Map_-2_0",
        "Map_-1_0",
        "Map_0_0",
        "Map_1_0",
        "Map_2_0",
        "Map_-2_1",
        "Map_-1_1",
        "Map_0_1",
        "Map_0_2",
        "Map_0_3",
    };

    /// <summary>
    /// Each name is a tile name plus a suffix. IsEnabledMapName checks this list alongside the
    /// plain tiles.
    /// </summary>
    public static List<string> ENABLED_NAMED_MAP_NAMES_LIST = new List<string>{
        "Map_-3_0_CraftingHouse",
        "Map_-3_0_PetHouse"
    };

    /// <summary>
    /// Exact, case-sensitive match, because List&lt;string&gt;.Contains uses default string
    /// equality, so "map_0_0" is rejected. Null or empty is rejected before either list is
    /// searched.
    /// </summary>
    public static bool IsEnabledMapName(string mapName) {
        if (string.IsNullOrEmpty(mapName))
            return false;
        return ENABLED_MAP_TILES_NAMES_LIST.Contains(mapName) || ENABLED_NAMED_MAP_NAMES_LIST.Contains(mapName);
    }

    #region SETTINGS LOADED FROM WS SERVER.

    #region base_wild_items.json (prices / caps - server)

    /// <summary>
    /// Filled only at the end of GetServerInventoryItemSettings and read through
    /// GetInventoryItemLookupDictionary. The tuple key pairs the type string with the sprite id, so
    /// lookups need both to match.
    /// </summary>
    private static Dictionary<(string type, int spriteId), InventoryItemSetting> _cachedInventoryItemLookup = null;

    #endregion

    /// <summary>
    /// 86400 = 24 × 3600. The ornament expiry below reads this non-const field, and static
    /// initializers run in textual order, so this line must stay above it; declared later, it would
    /// still be 0 when the expiry is computed. 30 × 86400 = 2,592,000 seconds.
    /// </summary>
    public static int SECONDS_ONE_DAY = 86400;
    // 30 days in seconds.
    public static int ORNAMENT_EXPIRY_AFTER_SECONDS = (SECONDS_ONE_DAY * 30);

    // Lazy-loaded cache, built once on first call.
    private static List<InventoryItemSetting> _cachedInventoryItemSettings = null;

    /// <summary>
    /// Five "resource" entries with sprite ids 0 to 4, each with its own cap. The two loot helpers
    /// read MaxQuantity differently: one uses it as the number of independent trials, the other as
    /// a per-sprite cap across weighted slots.
    /// </summary>
    public static List<RewardSetting> MONSTERS_REWARDS_BASICS_RESSOURCES = new List<RewardSetting> {
        new RewardSetting { InventoryItemType = "resource", SpriteId = 1, MaxQuantity = 3 },
        new RewardSetting { InventoryItemType = "resource", SpriteId = 3, MaxQuantity = 1 },
        new RewardSetting { InventoryItemType = "resource", SpriteId = 2, MaxQuantity = 2 },
        new RewardSetting { InventoryItemType = "resource", SpriteId = 4, MaxQuantity = 2 },
        new RewardSetting { InventoryItemType = "resource", SpriteId = 0, MaxQuantity = 1 },
    };

    /// <summary>
    /// Nine enum values. The array's length is fixed, and readonly only stops the field from being
    /// reassigned; its elements can still be written.
    /// </summary>
    public static readonly EnumRessourcesSpriteId[] BUSH_FORAGE_SPRITE_IDS = {
        EnumRessourcesSpriteId.MONSTAGO_LEAF,
        EnumRessourcesSpriteId.STONE,
        EnumRessourcesSpriteId.RED_MUSHROOM,
        EnumRessourcesSpriteId.YOUNG_ORANGE_FLOWER,
        EnumRessourcesSpriteId.SEED_ECALYPTUS,
        EnumRessourcesSpriteId.DIRT_PILE,
        EnumRessourcesSpriteId.GREEN_LEAF,
        EnumRessourcesSpriteId.WHITE_FLOWER,
        EnumRessourcesSpriteId.HONEY
    };

    #endregion

    #region FIXED SETTINGS (used by the game, from the main server..)

    /// <summary>
    /// HEAVY_ITEM, RARE_ITEM and UNIQUE_ITEM all equal 1, so they compare equal, and converting 1
    /// back to this enum cannot tell them apart. Casting a member to int gives the stack size
    /// shown.
    /// </summary>
    public enum MaxStackableItemsEnum
    {
        HEAVY_ITEM = 1, //Unique item: Eg: Sword, Shield, Helmet...
        RARE_ITEM = 1, //Eg: Very rare item, potion, flag...
        UNIQUE_ITEM = 1, //Eg: Money.. Very easy to get and common item.
        LIGHT_AND_EASY_TO_GET_MANY = 100, //Eg: Rock, leaves..
        HEAVY_AND_EASY_TO_GET_MANY = 50, //Eg: Raw Iron/Diamonds.... must be crafted to use it!
        SUPERLIGHT_AND_EASY_TO_GET_MANY = 200, //Eg: Rock, leaves..
    }

    /// <summary>
    /// data for cloths - base skeleton clothes ids.
    /// </summary>
    /// <param name="clothType"></param>
    /// <returns></returns>
    public static List<List<int>> getChestClothes(EnumClothType clothType)
    {
        // Builds a new nested list on each call, where index i holds the cloth ids for level i +
        // 1. A caller may edit the result without affecting later calls.
        List<List<int>> chestClothes = new List<List<int>>();
        switch (clothType)
        {
            case EnumClothType.HAT:
                chestClothes.Add(new List<int> { 1 }); // [0] = lvl 1
                chestClothes.Add(new List<int> { }); // [1] = lvl 2
                chestClothes.Add(new List<int> { }); // [2] = lvl 3
                // Levels 2 and 3 are empty, so after the level-1 hat, hats reappear only at level
                // 4. An empty inner list still takes up its index, which keeps index equal to
                // level - 1 for the levels after it.
                chestClothes.Add(new List<int> { 2, 3 }); // [3] = lvl 4
                chestClothes.Add(new List<int> { 4}); // [4] = lvl 5
                break;

            // Only three levels, so for levels 4 and 5 getChestClothesPerLevel falls past the end
            // and returns an empty list.
            case EnumClothType.HAIRCUP:
                chestClothes.Add(new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9}); // [0] = lvl 1
                chestClothes.Add(new List<int> { 10, 11, 12, 13, 14, 20, 24, 25, 26, 27}); // [1] = lvl 2
                chestClothes.Add(new List<int> { 15, 16, 17, 18, 19, 21, 22, 23, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43 }); // [2] = lvl 3

                break;

            case EnumClothType.GLASSES:
                chestClothes.Add(new List<int> { 1 }); // [0] = lvl 1
                chestClothes.Add(new List<int> { 2, 3 }); // [1] = lvl 2
                chestClothes.Add(new List<int> { 4, 5 }); // [2] = lvl 3
                chestClothes.Add(new List<int> { 6, 7 }); // [3] = lvl 4
                chestClothes.Add(new List<int> { 8 }); // [4] = lvl 5
                break;

            // All five capes sit at level 5, behind four empty levels.
            case EnumClothType.CAPE:
                chestClothes.Add(new List<int> { }); // [0] = lvl 1
                chestClothes.Add(new List<int> { }); // [1] = lvl 2
                chestClothes.Add(new List<int> { }); // [2] = lvl 3
                chestClothes.Add(new List<int> { }); // [3] = lvl 4
                chestClothes.Add(new List<int> { 1, 2, 3, 4, 5 }); // [4] = lvl 5
                break;

            // Ids are not ordered by level: id 3 is in level 2 while ids 1, 2, 4 and 5 are in
            // level 1, so a level can't be inferred from an id's size.
            case EnumClothType.TSHIRT:
                chestClothes.Add(new List<int> { 1, 2, 4, 5 }); // [0] = lvl 1
                chestClothes.Add(new List<int> { 3, 6, 7, 8, 9, 10 }); // [1] = lvl 2
                chestClothes.Add(new List<int> { 11, 13 }); // [2] = lvl 3
                chestClothes.Add(new List<int> { 14, 15, 16 }); // [3] = lvl 4
                break;

            case EnumClothType.LEFT_GLOVE:
                chestClothes.Add(new List<int> { 1 }); // [0] = lvl 1
                chestClothes.Add(new List<int> { 2, 3 }); // [1] = lvl 2
                chestClothes.Add(new List<int> { 4 }); // [2] = lvl 3
                chestClothes.Add(new List<int> { 5, 6 }); // [3] = lvl 4
                break;

            // Three levels, with id 11 placed in level 1. An id missing from every row, such as 9,
            // makes getLevelForChestCloth return -1.
            case EnumClothType.PANTS:
                chestClothes.Add(new List<int> { 1, 2, 3, 4, 11 }); // [0] = lvl 1
                chestClothes.Add(new List<int> { 5, 6, 7 }); // [1] = lvl 2
                chestClothes.Add(new List<int> { 8, 10 }); // [2] = lvl 3
                break;

            // Ids 1 and 2 are level 4 and id 3 is level 5, while the two lowest levels use ids 4
            // to 7, and level 3 is empty.
            case EnumClothType.LEFT_SHOE:
                chestClothes.Add(new List<int> { 4, 5 }); // [0] = lvl 1
                chestClothes.Add(new List<int> { 6, 7 }); // [1] = lvl 2
                chestClothes.Add(new List<int> { }); // [2] = lvl 3
                chestClothes.Add(new List<int> { 1, 2 }); // [3] = lvl 4
                chestClothes.Add(new List<int> { 3 }); // [4] = lvl 5
                break;


            // Unlisted types fall through to an empty outer list. The per-level method then
            // returns an empty list and the level lookup returns -1.
            default:
                break;

        }

        return chestClothes;
    }

    /// <summary>
    /// data for cloth - base skeleton clothes ids..
    /// Chest_CLOTHING_LEVEL_1, Chest_CLOTHING_LEVEL_2, Chest_CLOTHING_LEVEL_3...
    /// </summary>
    /// <param name="clothType"></param>
    /// <param name="level"></param>
    /// <returns></returns>
    public static List<int> getChestClothesPerLevel(EnumClothType clothType, int level = 1)
    {
        // Level 0 or below is treated as level 1. There is no upper clamp; the bounds check below
        // handles levels that are too high.
        if (level <= 0) level = 1;  //security, if level == 0, then set 1 = Chest_CLOTHING_LEVEL_1

        List<List<int>> chestClothes = new List<List<int>>();
        chestClothes = getChestClothes(clothType);

        // Level is 1-based, hence index level - 1. For example, GLASSES level 2 returns {2, 3},
        // while PANTS level 4 is past the 3 levels defined and returns a new empty list.
        if (level <= chestClothes.Count && chestClothes[level - 1] != null) return chestClothes[level - 1];
        else return new List<int>();   //empty list.
    }


    /// <summary>
    /// data for cloth level pack // minLevel, maxLevel,
    /// </summary>
    /// <param name="clothType"></param>
    /// <param name="clothId"></param>
    public static int getLevelForChestCloth(EnumClothType clothType, int clothId = -1)
    {
        List<List<int>> chestClothes = new List<List<int>>();
        chestClothes = getChestClothes(clothType);

        // Scans the levels in order and returns the first match, 1-based. HAT id 3 is at index 3
        // and returns level 4. HAT id 5 is in no level and returns -1, which is also the result
        // for the default id of -1.
        for (int i = 0; i < chestClothes.Count; i++)
        {
            if (chestClothes[i].Contains(clothId)) return i + 1;  //+1 because the index starts at 0 in chestclothes..
        }

        return -1;  //not found..
    }
    #endregion

    #region NPC MERCHANT SELL SETTINGS - NORMALLY NEVER RELOADED (Until next client install)
    /// <summary>
    /// List of items NPC can sell for each NPC merchant..
    /// </summary>
    /// <returns></returns>

    //MENU PER NPC
    public static List<GdbCharacterInventoryItem> GetNPCMerchantItemsForSale(string npcName)  //Kiro - Lumin - Pastel..
    {
        // Matches the name exactly and case-sensitively. An unknown name returns an empty list,
        // not null, and each call builds new item objects.
        List<GdbCharacterInventoryItem> list = new List<GdbCharacterInventoryItem>();

        switch (npcName)
        {
            case "Kiro":
                list.Add(GdbCharacterInventoryItem.OneRessourceItem(EnumRessourcesSpriteId.STONE));  //Stone to sell..
                list.Add(GdbCharacterInventoryItem.OneRessourceItem(EnumRessourcesSpriteId.MILK));
                list.Add(GdbCharacterInventoryItem.OneRessourceItem(EnumRessourcesSpriteId.EGG));
                break;
            case "Lumin":
                // This case fills the list through the planting catalog, which is passed the list
                // to append to, so its items end up in the same list the other cases fill.
                MapPlantingCatalog.AppendLuminSeedShopItems(list);
                break;
            case "Pastel":
                list.Add(GdbCharacterInventoryItem.OneRessourceItem(EnumRessourcesSpriteId.RED_MUSHROOM));
                list.Add(GdbCharacterInventoryItem.OneRessourceItem(EnumRessourcesSpriteId.YOUNG_ORANGE_FLOWER));
                break;
            default:
                break;
        }
        return list;
    }
    #endregion

    /// <summary>
    /// Building the catalog is what fills the lookup, so the first lookup anywhere triggers
    /// construction of the full item list. The null test is on the lookup, not on the settings
    /// list.
    /// </summary>
    private static Dictionary<(string type, int spriteId), InventoryItemSetting> GetInventoryItemLookupDictionary() {
        if (_cachedInventoryItemLookup == null)
            GetServerInventoryItemSettings();
        return _cachedInventoryItemLookup;
    }

    /// <summary>
    /// Returns null for any (type, spriteId) pair that is not in the catalog. The type must match
    /// InventoryItemType exactly, because the tuple key compares strings with default equality.
    /// </summary>
    public static InventoryItemSetting GetInventoryItemBySpriteId(string type, int spriteId) {
        var dict = GetInventoryItemLookupDictionary();
        if (!dict.TryGetValue((type, spriteId), out InventoryItemSetting item))
            return null;
        return item;
    }

    /// <summary>
    /// Used for creating and loading inventory items (crafting, coffer etc..)
    /// </summary>
    /// <returns></returns>
    public static List<InventoryItemSetting> GetServerInventoryItemSettings() {
        // Once built, every call returns the same list instance. A caller that adds or removes
        // entries therefore changes the list for all later callers, but the lookup dictionary is
        // not rebuilt to match.
        if (_cachedInventoryItemSettings != null)
            return _cachedInventoryItemSettings;

        // Sprite ids come from list order alone: each entry takes the next value of nextSpriteId, starting
        // at 0. Inserting, removing or reordering an entry shifts the id of every entry after it.
        // That changes which item each "@N" in a recipe string points to, and which item each
        // sprite id held elsewhere resolves to. For example, "Wood" is the sixteenth entry, so it
        // gets id 15, and "10x@15" in the tool recipes reads as ten of it. New entries therefore
        // belong at the end.
        int nextSpriteId = 0;
        //SEEDS - VEGETABLE - MUSHROOM - STONE
        List<InventoryItemSetting> settings = new List<InventoryItemSetting> {


            InventoryItemSetting.Create("Seed Ecalyptus", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(45),
            InventoryItemSetting.Create("Monstago Leaf", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),

            InventoryItemSetting.Create("Red Mushroom", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 2),  //mushroom
            InventoryItemSetting.Create("Stone", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),
            InventoryItemSetting.Create("Young Orange Flower", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Empty Bucket", nextSpriteId++, InventoryItemTypeEnum.Buckets, 1),
            InventoryItemSetting.Create("Green Paint Bucket", nextSpriteId++, InventoryItemTypeEnum.Buckets, 1).SetIsUsableFor(EnumInventoryItemUsableFor.SetPlayerEffectColor, value: "#00FF00"),
            InventoryItemSetting.Create("Pink Paint Bucket", nextSpriteId++, InventoryItemTypeEnum.Buckets, 1).SetIsUsableFor(EnumInventoryItemUsableFor.SetPlayerEffectColor, value: "#FF00E6"),
            InventoryItemSetting.Create("Blue Paint Bucket", nextSpriteId++, InventoryItemTypeEnum.Buckets, 1).SetIsUsableFor(EnumInventoryItemUsableFor.SetPlayerEffectColor, value: "#0000FF"),

            InventoryItemSetting.Create("White Flower", nextSpriteId++, InventoryItemTypeEnum.Herb, 2),
            InventoryItemSetting.Create("Dirt Pile", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),
            InventoryItemSetting.Create("Green Leaf", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Flower Stem", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Tomato", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Tomato Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(90),
            InventoryItemSetting.Create("Wood", nextSpriteId++, InventoryItemTypeEnum.Wood, 1),
            InventoryItemSetting.Create("Tree Wood Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(180),
            //POTIONS
            InventoryItemSetting.Create("Red Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 1),
            InventoryItemSetting.Create("Orange Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 1),
            InventoryItemSetting.Create("Green Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 2),
            InventoryItemSetting.Create("Teal Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 2),
            InventoryItemSetting.Create("Blue Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 3),
            InventoryItemSetting.Create("Dark Blue Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 3),
            InventoryItemSetting.Create("Pink Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 2),
            InventoryItemSetting.Create("Heal Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 4).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "100"),
            InventoryItemSetting.Create("Brown Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 1),

            InventoryItemSetting.Create("Experience Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 5),
            InventoryItemSetting.Create("Red Jug", nextSpriteId++, InventoryItemTypeEnum.Potion, 1),
            InventoryItemSetting.Create("Gold Ring Flask", nextSpriteId++, InventoryItemTypeEnum.Potion, 5),
            InventoryItemSetting.Create("Transparency Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 4).SetIsUsableFor(EnumInventoryItemUsableFor.Transparency, value: "0.5").SetRecipeString("2x@24+2x@33", CraftingTableType.AlchemyTable),

            InventoryItemSetting.Create("Speed Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChangeCharacterSpeed, value: "10.010"),
            InventoryItemSetting.Create("Size Up Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 1).SetIsUsableFor(EnumInventoryItemUsableFor.SizeUp, value: "1.25").SetRecipeString("2x@24+2x@19", CraftingTableType.AlchemyTable),

            InventoryItemSetting.Create("Pink Swirly Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 2),
            InventoryItemSetting.Create("Teleportation Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 3).SetIsUsableFor(EnumInventoryItemUsableFor.Teleportation, value: ""),
            InventoryItemSetting.Create("Energy Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 2).SetIsUsableFor(EnumInventoryItemUsableFor.RegenEnergy, value: "100"),
            InventoryItemSetting.Create("Size down Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 2).SetIsUsableFor(EnumInventoryItemUsableFor.SizeDown, value: "0.25").SetRecipeString("2x@24+2x@17", CraftingTableType.AlchemyTable),

            InventoryItemSetting.Create("Moon Potion", nextSpriteId++, InventoryItemTypeEnum.Potion, 2),
            InventoryItemSetting.Create("Blue Triangle", nextSpriteId++, InventoryItemTypeEnum.Potion, 2),
            InventoryItemSetting.Create("Light Blue Flask", nextSpriteId++, InventoryItemTypeEnum.Potion, 1),

            InventoryItemSetting.Create("Yellow Sand Pile", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),
            InventoryItemSetting.Create("Beige Sand Pile", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),
            InventoryItemSetting.Create("Grey Plate", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),

            InventoryItemSetting.Create("Empty Wooden Bucket", nextSpriteId++, InventoryItemTypeEnum.Buckets, 1),
            InventoryItemSetting.Create("Full Water Bucket", nextSpriteId++, InventoryItemTypeEnum.Buckets, 1),

            InventoryItemSetting.Create("Wooden Axe", nextSpriteId++, InventoryItemTypeEnum.Tools, 1).SetDurabilityUsage(2).SetSpeedHarvestMultiplier(20).SetRecipeString("10x@15", CraftingTableType.AnvilTable),
            InventoryItemSetting.Create("Wooden Pickaxe", nextSpriteId++, InventoryItemTypeEnum.Tools, 1).SetDurabilityUsage(2).SetSpeedHarvestMultiplier(20).SetRecipeString("10x@15", CraftingTableType.AnvilTable),
            InventoryItemSetting.Create("Wooden Sword", nextSpriteId++, InventoryItemTypeEnum.Tools, 1).SetDurabilityUsage(2).SetSpeedHarvestMultiplier(20).SetRecipeString("20x@15", CraftingTableType.AnvilTable),

            InventoryItemSetting.Create("Iron Axe", nextSpriteId++, InventoryItemTypeEnum.Tools, 1).SetDurabilityUsage(1).SetSpeedHarvestMultiplier(30).SetRecipeString("8x@15+3x@76", CraftingTableType.AnvilTable),
            InventoryItemSetting.Create("Iron Pickaxe", nextSpriteId++, InventoryItemTypeEnum.Tools, 1).SetDurabilityUsage(1).SetSpeedHarvestMultiplier(30).SetRecipeString("8x@15+3x@76+1x@45", CraftingTableType.AnvilTable),
            InventoryItemSetting.Create("Iron Sword", nextSpriteId++, InventoryItemTypeEnum.Tools, 2).SetDurabilityUsage(1).SetSpeedHarvestMultiplier(30).SetRecipeString("15x@15+10x@76", CraftingTableType.AnvilTable),

            InventoryItemSetting.Create("Gold Axe", nextSpriteId++, InventoryItemTypeEnum.Tools, 3).SetDurabilityUsage(0.5f).SetSpeedHarvestMultiplier(50),
            InventoryItemSetting.Create("Gold Pickaxe", nextSpriteId++, InventoryItemTypeEnum.Tools, 3).SetDurabilityUsage(0.5f).SetSpeedHarvestMultiplier(50),
            InventoryItemSetting.Create("Gold Sword", nextSpriteId++, InventoryItemTypeEnum.Tools, 3).SetDurabilityUsage(0.5f).SetSpeedHarvestMultiplier(50),

            InventoryItemSetting.Create("Diamond Axe", nextSpriteId++, InventoryItemTypeEnum.Tools, 5).SetDurabilityUsage(0.25f).SetSpeedHarvestMultiplier(75),
            InventoryItemSetting.Create("Diamond Pickaxe", nextSpriteId++, InventoryItemTypeEnum.Tools, 5).SetDurabilityUsage(0.25f).SetSpeedHarvestMultiplier(75),
            InventoryItemSetting.Create("Diamond Sword", nextSpriteId++, InventoryItemTypeEnum.Tools, 5).SetDurabilityUsage(0.25f).SetSpeedHarvestMultiplier(75),

            InventoryItemSetting.Create("Iron Rock", nextSpriteId++, InventoryItemTypeEnum.Ore, 1).SetIsNaturalResource(30, 5, -1),
            InventoryItemSetting.Create("Gold Rock", nextSpriteId++, InventoryItemTypeEnum.Ore, 1).SetIsNaturalResource(60, 10, -1),
            InventoryItemSetting.Create("Emerald Rock", nextSpriteId++, InventoryItemTypeEnum.Ore, 1).SetIsNaturalResource(120, 20, -1),
            InventoryItemSetting.Create("Orange Rock", nextSpriteId++, InventoryItemTypeEnum.Ore, 1).SetIsNaturalResource(80, 5, -1),

            InventoryItemSetting.Create("Diamond Gem", nextSpriteId++, InventoryItemTypeEnum.Ore, 2).SetIsNaturalResource(100, 15, -1),
            InventoryItemSetting.Create("Orange Gem", nextSpriteId++, InventoryItemTypeEnum.Ore, 2).SetIsNaturalResource(80, 5, -1),
            InventoryItemSetting.Create("Green Gem", nextSpriteId++, InventoryItemTypeEnum.Ore, 2).SetIsNaturalResource(80, 10, -1),
            InventoryItemSetting.Create("Purple Crystal Cluster", nextSpriteId++, InventoryItemTypeEnum.Ore, 3),
            InventoryItemSetting.Create("Grey Rock Cluster", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),
            InventoryItemSetting.Create("Red Ore Pile", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),

            InventoryItemSetting.Create("Green Ore Pile", nextSpriteId++, InventoryItemTypeEnum.Ore, 2).SetIsNaturalResource(100, 10, -1),
            InventoryItemSetting.Create("Red Crystal Cluster", nextSpriteId++, InventoryItemTypeEnum.Ore, 3),
            InventoryItemSetting.Create("Cyan Egg Diamond", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Brown Ore Pile", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),
            InventoryItemSetting.Create("Jade Ore", nextSpriteId++, InventoryItemTypeEnum.Ore, 2).SetIsNaturalResource(80, 10, -1),

            InventoryItemSetting.Create("Blue Ore", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Pink Ore", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Black Ore", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Brown Ore", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Cyan Triangular Gem", nextSpriteId++, InventoryItemTypeEnum.Ore, 3),

            //Ingots
            InventoryItemSetting.Create("Iron Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2)
                .SetRecipeString("1x@56", CraftingTableType.Furnace)
                .SetProfession("miner", 1),
            InventoryItemSetting.Create("Gold Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 3),
            InventoryItemSetting.Create("Emerald Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 3),
            InventoryItemSetting.Create("Copper Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Dark Black Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),

            InventoryItemSetting.Create("Amethyst Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 4),
            InventoryItemSetting.Create("Jade Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 4),
            InventoryItemSetting.Create("Bronze Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Light Gold Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 3),
            InventoryItemSetting.Create("Dark Black Iron Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),

            InventoryItemSetting.Create("Copper Ingot Alt", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Blue Ocean Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Aluminium Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Diamond Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Red Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),

            InventoryItemSetting.Create("Olive Green Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Gold Ingot Row2", nextSpriteId++, InventoryItemTypeEnum.Ore, 3),
            InventoryItemSetting.Create("Blue Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Gold Ingot Row2 Alt", nextSpriteId++, InventoryItemTypeEnum.Ore, 3),
            InventoryItemSetting.Create("Brown Ingot", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),

            //Ornements de Noël (Décoration > Christmas)
            InventoryItemSetting.Create("Teal Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 2).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Yellow Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 2).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Orange Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 2).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Red Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 2).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Dark Grey Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 2).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Lime Green Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 2).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Light Blue Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 2).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Red Ornament Row2", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 2).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Gold Ornament Row2 Alt2", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 3).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Orange Red Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Purple Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Olive Green Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Teal Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Purple Ornament Alt", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Pink Red Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Green Ornament Alt", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("White Silver Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@6", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Red Heart Ornament Yellow Border", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Yellow Ornament Alt2", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Grey Angel Ornament Alt", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Green Thin Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Bue Moon Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@7", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Heart Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@7", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Blue Gift Box Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@7", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Light Blue Ornament Angel", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Teal Snowflake Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Blue Ornament Stars", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Gold Ornament Snowflake", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Brown Ornament Chevron", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Green Christmas Tree Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Green Christmas Tree2 Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Green Bell Ornament Flower", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Teal Ornament Stripes", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Purple Flower Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Pink Star Ornament", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Green Ornament Swirl", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Green Bell Ornament Star", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Orange Red Bow", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Holly Sprig Berries", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetRecipeString("10x@15+1x@8", CraftingTableType.StickyDecorationTable).SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Blue Gift Box Orange Ribbon", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Orange Balloon", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Orange Yellow Firecracker", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Martini Glass Olive", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),
            InventoryItemSetting.Create("Yellow Candle Flame", nextSpriteId++, InventoryItemTypeEnum.SmallDecoration, 1).SetIsUsableFor(EnumInventoryItemUsableFor.ChristmasDecoration, value: "").SetExpiry(ORNAMENT_EXPIRY_AFTER_SECONDS),

            //Food
            InventoryItemSetting.Create("Flatbread", nextSpriteId++, InventoryItemTypeEnum.Food, 1).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "1").SetRecipeString("1x@160+1x@163", CraftingTableType.BakeryOven).SetProfession("baker", 1),
            InventoryItemSetting.Create("White Bread", nextSpriteId++, InventoryItemTypeEnum.Food, 1).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "5").SetRecipeString("2x@160+1x@163+1x@170+1x@187", CraftingTableType.BakeryOven).SetProfession("baker", 3),
            InventoryItemSetting.Create("Baguette", nextSpriteId++, InventoryItemTypeEnum.Food, 1).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "5").SetRecipeString("3x@160+2x@163+1x@170+1x@187", CraftingTableType.BakeryOven).SetProfession("baker", 3),
            InventoryItemSetting.Create("Pita Bread", nextSpriteId++, InventoryItemTypeEnum.Food, 1).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "5").SetRecipeString("2x@160+1x@163+1x@170+1x@168", CraftingTableType.BakeryOven).SetProfession("baker", 3),
            InventoryItemSetting.Create("Roti", nextSpriteId++, InventoryItemTypeEnum.Food, 1).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "5").SetRecipeString("2x@160+1x@163+1x@167", CraftingTableType.BakeryOven).SetProfession("baker", 1),
            InventoryItemSetting.Create("Sourdough Bread", nextSpriteId++, InventoryItemTypeEnum.Food, 2).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "10").SetRecipeString("3x@160+2x@163+1x@171+1x@187", CraftingTableType.BakeryOven).SetProfession("baker", 8),
            InventoryItemSetting.Create("Rye Bread", nextSpriteId++, InventoryItemTypeEnum.Food, 2).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "10").SetRecipeString("2x@161+1x@160+2x@163+1x@170+1x@187", CraftingTableType.BakeryOven).SetProfession("baker", 8),
            InventoryItemSetting.Create("Ciabatta", nextSpriteId++, InventoryItemTypeEnum.Food, 2).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "10").SetRecipeString("3x@160+2x@163+1x@170+1x@168+1x@187", CraftingTableType.BakeryOven).SetProfession("baker", 8),
            InventoryItemSetting.Create("Bagel", nextSpriteId++, InventoryItemTypeEnum.Food, 2).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "10").SetRecipeString("2x@160+1x@163+1x@170+1x@187+1x@186", CraftingTableType.BakeryOven).SetProfession("baker", 6),
            InventoryItemSetting.Create("Cornbread", nextSpriteId++, InventoryItemTypeEnum.Food, 2).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "15").SetRecipeString("2x@162+1x@160+1x@164+1x@166+1x@167", CraftingTableType.BakeryOven).SetProfession("baker", 6),
            InventoryItemSetting.Create("Pretzel", nextSpriteId++, InventoryItemTypeEnum.Food, 2).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "20").SetRecipeString("3x@160+1x@163+1x@170+1x@167+1x@188", CraftingTableType.BakeryOven).SetProfession("baker", 12),
            InventoryItemSetting.Create("Focaccia", nextSpriteId++, InventoryItemTypeEnum.Food, 2).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "15").SetRecipeString("3x@160+2x@163+1x@170+2x@168+1x@173+1x@187", CraftingTableType.BakeryOven).SetProfession("baker", 8),
            InventoryItemSetting.Create("Naan", nextSpriteId++, InventoryItemTypeEnum.Food, 3).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "20").SetRecipeString("2x@160+1x@165+1x@170+1x@167+1x@174", CraftingTableType.BakeryOven).SetProfession("baker", 12),
            InventoryItemSetting.Create("Garlic Bread", nextSpriteId++, InventoryItemTypeEnum.Food, 3).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "20").SetRecipeString("1x@142+2x@167+2x@174", CraftingTableType.BakeryOven).SetProfession("baker", 12),
            InventoryItemSetting.Create("Brioche", nextSpriteId++, InventoryItemTypeEnum.Food, 3).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "20").SetRecipeString("3x@160+1x@164+2x@166+2x@167+1x@186+1x@170", CraftingTableType.BakeryOven).SetProfession("baker", 16),
            InventoryItemSetting.Create("Croissant", nextSpriteId++, InventoryItemTypeEnum.Food, 4).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "50").SetRecipeString("3x@160+4x@167+1x@164+1x@166+1x@170+1x@186+1x@188", CraftingTableType.BakeryOven).SetProfession("baker", 22),
            InventoryItemSetting.Create("Cheese Bread", nextSpriteId++, InventoryItemTypeEnum.Food, 3).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "30").SetRecipeString("2x@160+2x@176+1x@164+1x@166+1x@170+1x@167", CraftingTableType.BakeryOven).SetProfession("baker", 16),
            InventoryItemSetting.Create("Concha", nextSpriteId++, InventoryItemTypeEnum.Food, 4).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "50").SetRecipeString("3x@160+2x@167+2x@166+1x@164+2x@186+1x@183+1x@170", CraftingTableType.BakeryOven).SetProfession("baker", 22),
            InventoryItemSetting.Create("Banh Mi", nextSpriteId++, InventoryItemTypeEnum.Food, 3).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "30").SetRecipeString("1x@142+1x@178+1x@179+1x@180+1x@182+1x@173", CraftingTableType.KitchenTable).SetProfession("baker", 16),
            InventoryItemSetting.Create("Deluxe Sandwich", nextSpriteId++, InventoryItemTypeEnum.Food, 5).SetIsUsableFor(EnumInventoryItemUsableFor.HealLife, value: "100").SetRecipeString("1x@141+2x@177+1x@176+1x@181+1x@13+1x@182+1x@180+1x@185+1x@166", CraftingTableType.KitchenTable).SetProfession("baker", 30),
            //Ingredient monde réel
            InventoryItemSetting.Create("Flour", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1).SetRecipeString("2x@189", CraftingTableType.MillPress).SetProfession("baker", 1),
            InventoryItemSetting.Create("Rye Flour", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1).SetRecipeString("2x@190", CraftingTableType.MillPress).SetProfession("baker", 1),
            InventoryItemSetting.Create("Cornmeal", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1).SetRecipeString("2x@191", CraftingTableType.MillPress).SetProfession("baker", 1),
            InventoryItemSetting.Create("Water", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Milk", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Yogurt", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1).SetRecipeString("2x@164", CraftingTableType.KitchenTable).SetProfession("baker", 1),
            InventoryItemSetting.Create("Egg", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Butter", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1).SetRecipeString("2x@164", CraftingTableType.KitchenTable).SetProfession("baker", 1),
            InventoryItemSetting.Create("Olive Oil", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1).SetRecipeString("3x@192", CraftingTableType.MillPress).SetProfession("baker", 1),
            InventoryItemSetting.Create("Sugar Container", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Yeast", nextSpriteId++, InventoryItemTypeEnum.Herb, 1).SetRecipeString("1x@160+1x@163+1x@186", CraftingTableType.KitchenTable).SetProfession("baker", 4),
            InventoryItemSetting.Create("Sourdough Starter", nextSpriteId++, InventoryItemTypeEnum.Herb, 1).SetRecipeString("1x@160+1x@163+1x@170", CraftingTableType.KitchenTable).SetProfession("baker", 8),
            InventoryItemSetting.Create("Salt Container", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Herbs", nextSpriteId++, InventoryItemTypeEnum.Herb, 1).SetRecipeString("2x@11+1x@12", CraftingTableType.KitchenTable),
            InventoryItemSetting.Create("Garlic", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Olives", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Cheese", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1).SetRecipeString("2x@164+1x@187", CraftingTableType.KitchenTable).SetProfession("baker", 8),
            InventoryItemSetting.Create("Meat", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Pork", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Carrot", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Cucumber", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Lettuce", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Onion", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Vanilla", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Honey", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Tomato Sauce", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1).SetRecipeString("3x@13+1x@187+1x@182", CraftingTableType.KitchenTable).SetProfession("baker", 8),
            InventoryItemSetting.Create("Sugar Cubes", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1).SetRecipeString("2x@193", CraftingTableType.MillPress).SetProfession("baker", 1),
            InventoryItemSetting.Create("Coarse Salt", nextSpriteId++, InventoryItemTypeEnum.Herb, 1).SetRecipeString("1x@194", CraftingTableType.MillPress).SetProfession("baker", 1),
            InventoryItemSetting.Create("Pink Salt", nextSpriteId++, InventoryItemTypeEnum.Herb, 1).SetRecipeString("2x@194+1x@2", CraftingTableType.MillPress).SetProfession("baker", 12),
            InventoryItemSetting.Create("Wheat", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Rye", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Corn", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Olive", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Sugar Cane", nextSpriteId++, InventoryItemTypeEnum.Vegetable, 1),
            InventoryItemSetting.Create("Rock Salt", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),
            InventoryItemSetting.Create("Olive Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(900),
            InventoryItemSetting.Create("Garlic Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(100),
            InventoryItemSetting.Create("Carrot Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(150),
            InventoryItemSetting.Create("Sugar Cane Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(480),
            InventoryItemSetting.Create("Corn Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(300),
            InventoryItemSetting.Create("Rye Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(360),
            InventoryItemSetting.Create("Wheat Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(420),
            InventoryItemSetting.Create("Vanilla Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(1800),
            InventoryItemSetting.Create("Lettuce Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(80),
            InventoryItemSetting.Create("Cucumber Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(180),
            InventoryItemSetting.Create("Onion Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(120),
            InventoryItemSetting.Create("Sunflower Seed", nextSpriteId++, InventoryItemTypeEnum.Seed, 1).SetGrowthTotalSeconds(600),
            InventoryItemSetting.Create("Sunflower", nextSpriteId++, InventoryItemTypeEnum.Herb, 2),
            InventoryItemSetting.Create("Red Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Blue Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Green Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Yellow Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Orange Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Purple Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Pink Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Brown Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Black Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("White Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Gray Feather", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Red Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Blue Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Green Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Yellow Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Orange Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Purple Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Pink Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Brown Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Black Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("White Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),
            InventoryItemSetting.Create("Gray Fur", nextSpriteId++, InventoryItemTypeEnum.Herb, 1),

            InventoryItemSetting.Create("Claw", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),
            InventoryItemSetting.Create("Animal Bone", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),
            InventoryItemSetting.Create("Hollow Bone", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),
            InventoryItemSetting.Create("Rib Bone", nextSpriteId++, InventoryItemTypeEnum.Ore, 1),
            InventoryItemSetting.Create("Animal Tooth", nextSpriteId++, InventoryItemTypeEnum.Ore, 2),

            //FERTILIZATION
            InventoryItemSetting.Create("Simple Fertilizer", nextSpriteId++, InventoryItemTypeEnum.Herb, 1).SetRecipeString("4x@10+3x@11+1x@2", CraftingTableType.LiquidMixingTable).SetProfession("farmer", 1),
            InventoryItemSetting.Create("Double Fertilizer", nextSpriteId++, InventoryItemTypeEnum.Herb, 5).SetRecipeString("2x@235", CraftingTableType.LiquidMixingTable).SetProfession("farmer", 3),
            InventoryItemSetting.Create("Triple Fertilizer", nextSpriteId++, InventoryItemTypeEnum.Herb, 15).SetRecipeString("2x@236", CraftingTableType.LiquidMixingTable).SetProfession("farmer", 8),
            InventoryItemSetting.Create("Magic Fertilizer", nextSpriteId++, InventoryItemTypeEnum.Herb, 35).SetRecipeString("2x@237+4x@207+2x@184+3x@9", CraftingTableType.LiquidMixingTable).SetProfession("farmer", 18),
            InventoryItemSetting.Create("Divine Fertilizer", nextSpriteId++, InventoryItemTypeEnum.Herb, 60).SetRecipeString("2x@238+1x@60+4x@183+2x@63+1x@207", CraftingTableType.LiquidMixingTable).SetProfession("farmer", 30),

            //PADLOCKS
            InventoryItemSetting.Create("Wooden Padlock", nextSpriteId++, InventoryItemTypeEnum.Tools, 1).SetRecipeString("1x@15", CraftingTableType.AnvilTable),
            InventoryItemSetting.Create("Iron Padlock", nextSpriteId++, InventoryItemTypeEnum.Tools, 10).SetRecipeString("1x@240+2x@76", CraftingTableType.AnvilTable),
            InventoryItemSetting.Create("Gold Padlock", nextSpriteId++, InventoryItemTypeEnum.Tools, 25).SetRecipeString("1x@241+4x@77+2x@76", CraftingTableType.AnvilTable),
            InventoryItemSetting.Create("Diamond Padlock", nextSpriteId++, InventoryItemTypeEnum.Tools, 45).SetRecipeString("1x@242+3x@89+1x@60", CraftingTableType.AnvilTable),
            InventoryItemSetting.Create("Eternal Padlock", nextSpriteId++, InventoryItemTypeEnum.Tools, 75).SetRecipeString("1x@243+5x@89+5x@63+2x@60", CraftingTableType.AnvilTable),
        };

        // Apply per-item profession thresholds.
        ProfessionCatalog.ApplyToItemSettings(settings);
        // The list is cached only after ProfessionCatalog has adjusted it, so cached items already
        // carry their profession thresholds. To trace the ids further: Iron Ingot is the
        // seventy-seventh entry and gets 76, so the Iron Axe recipe "8x@15+3x@76" reads as eight
        // Wood and three Iron Ingot, and the ingot's own "1x@56" points at Iron Rock.
        _cachedInventoryItemSettings = settings;

        // Build lookup dictionary
        _cachedInventoryItemLookup = new Dictionary<(string, int), InventoryItemSetting>();
        // Uses indexer assignment instead of Add, so if two entries share a (type, spriteId) key,
        // the later one replaces the earlier instead of throwing.
        foreach (var item in settings) {
            var key = (item.InventoryItemType, item.SpriteId);
            _cachedInventoryItemLookup[key] = item;
        }

        return _cachedInventoryItemSettings;
    }

    /// <summary>
    /// Use this method to get the InventoryItemSetting for a given type and sprite Id..
    /// </summary>
    /// <param name="itemType"></param>
    /// <param name="spriteId"></param>
    /// <returns></returns>
    public static InventoryItemSetting GetInventoryItemSettingForTypeAndSpriteId(string itemType, int spriteId) {
        // Same lookup as GetInventoryItemBySpriteId. The price, weight and loot helpers below go
        // through this one, and it builds the catalog on first use.
        var dict = GetInventoryItemLookupDictionary();
        if (!dict.TryGetValue((itemType, spriteId), out InventoryItemSetting item))
            return null;
        return item;
    }

    // Vente simple au marchand: 10% du prix d'achat.
    // Si le prix d'achat d'un item est 100 coins, il vaut 10 coins a la vente.
    // Plancher a 1 coin.
    public static int GetInventoryItemPrice(string itemType, int spriteId, string mode_BUY_or_SELL_or_NONE = "NONE") {
        // Unknown items price at 0 in every mode, including SELL, so the 1-coin floor applies only
        // to known items.
        InventoryItemSetting item = GetInventoryItemSettingForTypeAndSpriteId(itemType, spriteId);
        if (item == null)
            return 0;
        double value = 0;
        // Only the exact string "SELL" gives the reduced price; "BUY", "NONE" or any other text
        // returns the full MoneyValue. MoneyValue 100 sells for 10. A value of 4 gives 0.4, which
        // rounds to 0 and is raised to 1. A value of 25 gives 2.5, which Math.Round rounds to the
        // even 2, and 15 gives 1.5, which also rounds to 2.
        if (mode_BUY_or_SELL_or_NONE == "SELL") {
            value = Math.Max(Math.Round((double)(item.MoneyValue / 10f)), 1d);
        }
        else value = item.MoneyValue;
        // The cast to int truncates toward zero; in SELL mode the value is already whole after
        // Math.Round.
        return (int)value;
    }

    // Poids porte de base + palier de bonus par niveau (niveau limite a MAX_LEVEL_PLAYER).
    public static int GetMaxWeight(int playerLevel, int extraCapacityFromSkills = 0) {
        // The level is clamped to 1..MAX_LEVEL_PLAYER before scaling, so capacity runs from 1160
        // at level 1 or below to 1800 at level 5 or above. For example, level 3 with a 200 skill
        // bonus gives 1000 + 480 + 200 = 1680.
        int baseW = 1000;
        int perLv = 160;
        int lvl = Math.Max(1, Math.Min(playerLevel, MAX_LEVEL_PLAYER));
        int max = baseW + (lvl * perLv);
        // Only a positive bonus is added; zero or a negative skill value leaves the level-based
        // capacity unchanged.
        if (extraCapacityFromSkills > 0)
            max += extraCapacityFromSkills;
        return max;
    }

    /// <summary>Total weight carried. Unknown items are skipped.</summary>
    public static int GetInventoryTotalWeight(IList<GdbCharacterInventoryItem> items) {
        // Null or empty input weighs 0.
        if (items == null || items.Count == 0)
            return 0;

        int total = 0;
        for (int i = 0; i < items.Count; i++) {
            GdbCharacterInventoryItem row = items[i];
            // Null rows are skipped instead of throwing.
            if (row == null)
                continue;
            InventoryItemSetting item = GetInventoryItemSettingForTypeAndSpriteId(row.type, row.sprite_id);
            // Unknown items add nothing instead of failing, so a row whose sprite id is not in the
            // catalog lowers the total without any error.
            if (item == null)
                continue;
            // Weight is per unit and is multiplied by the stack quantity, so 12 units of weight 5
            // add 60. The sum is a plain int, so it wraps if it overflows.
            total += item.Weight * row.quantity;
        }
        return total;
    }

    /// <summary>True when carried weight is at or above the capacity threshold.</summary>
    public static bool IsInventoryAtOrOverMaxWeight(IList<GdbCharacterInventoryItem> items, int playerLevel, int extraCapacityFromSkills = 0) {
        // Equality counts as over: a total of exactly 1160 at level 1 with no bonus returns true.
        return GetInventoryTotalWeight(items) >= GetMaxWeight(playerLevel, extraCapacityFromSkills);
    }

    /// <summary>
    /// format in number of hours, then minutes, then seconds...
    /// </summary>
    /// <param name="totalSeconds"></param>
    /// <returns></returns>
    public static string FormatTimeRemaining(int totalSeconds) {
        // Zero and negative totals both print "0s".
        if (totalSeconds <= 0) return "0s";

        // Hours are not capped at 24, so 90000 seconds prints "25h".
        int hours = totalSeconds / 3600;
        int minutes = (totalSeconds % 3600) / 60;
        int seconds = totalSeconds % 60;

        System.Text.StringBuilder result = new System.Text.StringBuilder();

        // Zero parts are dropped, but smaller non-zero parts are kept: 3725 prints "1h2m5s", 3605
        // prints "1h5s" and 3600 prints "1h".
        if (hours > 0) {
            result.Append(hours).Append("h");
            if (minutes > 0) result.Append(minutes).Append("m");
            if (seconds > 0) result.Append(seconds).Append("s");
        }
        else if (minutes > 0) {
            // With no hours, 125 prints "2m5s" and 120 prints "2m".
            result.Append(minutes).Append("m");
            if (seconds > 0) result.Append(seconds).Append("s");
        }
        else {
            // Reached only with less than a minute, where seconds is positive because totalSeconds
            // > 0 was already checked, so the output is never empty.
            result.Append(seconds).Append("s");
        }

        return result.ToString();
    }

    public static List<SkChestGain> GetGainsFromRewardsSettings(List<RewardSetting> rewardsSettings) {
        // Rolls each reward separately with MaxQuantity independent trials, each succeeding at the
        // item's DropRatio or at the positive override. The count for each reward is therefore a
        // binomial draw. A null rewardsSettings throws at the foreach.
        List<SkChestGain> gains = new List<SkChestGain>();
        // A new System.Random is created per call.
        System.Random rnd = new System.Random();

        foreach (RewardSetting previewGainSetting in rewardsSettings) {
            int qty_obtained = 0;
            for (int i = 0; i < previewGainSetting.MaxQuantity; i++) {
                // Looked up inside the trial loop; an unknown item makes every trial a miss, and
                // that reward adds nothing.
                InventoryItemSetting item = GetInventoryItemSettingForTypeAndSpriteId(previewGainSetting.InventoryItemType, previewGainSetting.SpriteId);
                if (item != null) {//item exists..
                    double a = rnd.NextDouble(); //Retourne un nombre aléatoire de type double, compris entre 0.0 et 1.0 (exclusif).
                    double chance = item.DropRatio;
                    // A positive override replaces DropRatio; 0 or a negative override keeps the
                    // item's own ratio.
                    if (previewGainSetting.OptionalOverrideRatioRarity > 0)
                        chance = previewGainSetting.OptionalOverrideRatioRarity;
                    // NextDouble returns a value in [0, 1), so a chance of 1 or more always
                    // succeeds and a chance of 0 succeeds only on an exact 0.0 draw. For example,
                    // chance 0.5 with MaxQuantity 3 yields 0 to 3 units, each with a one-in-two
                    // chance.
                    if (a <= chance) qty_obtained++;
                }
            } //gain !

            // Rewards with a zero count are left out. The gain's Type here is always "resource",
            // whatever InventoryItemType the reward had, and Value holds the sprite id as text.
            if (qty_obtained > 0) {
                gains.Add(new SkChestGain() { Quantity = qty_obtained, Type = "resource", Value = previewGainSetting.SpriteId.ToString() });
            }
        }
        return gains;
    }

    /// <summary>Seed drops from soil chest/loot must make progress (min +1 seed of that sprite).</summary>
    public static void EnsureMinimumPlantSeedGain(List<SkChestGain> gains, int seedSpriteId, int minQuantity = 1) {
        // Does nothing for a null list, a non-positive minimum or a negative sprite id. Otherwise
        // it edits the list in place and returns nothing.
        if (gains == null || minQuantity <= 0 || seedSpriteId < 0)
            return;
        string valueStr = seedSpriteId.ToString();
        int total = 0;
        SkChestGain target = null;
        for (int i = 0; i < gains.Count; i++) {
            SkChestGain g = gains[i];
            // Matches on Type "resource" and the id as decimal text, the same shape the loot
            // helpers produce. Null entries are skipped.
            if (g == null || g.Type != "resource" || g.Value != valueStr)
                continue;
            total += g.Quantity;
            if (target == null)
                target = g;
        }
        // Returns when the matching entries already add up to enough, even if the quantity is
        // split over several of them.
        if (total >= minQuantity)
            return;
        // Adds only the shortfall. One matching entry with Quantity 0 and minQuantity 1 gets +1;
        // with no match at all, a new entry of quantity 1 is appended.
        int add = minQuantity - total;
        // The whole shortfall goes to the first matching entry, so the list keeps its entry count.
        if (target != null) {
            target.Quantity += add;
            return;
        }
        gains.Add(new SkChestGain { Type = "resource", Value = valueStr, Quantity = add });
    }

    /// <summary>
    /// One pet kill: 0 to 2 weighted rolls (see <see cref="RollMonsterLootSlotCount"/>).
    /// Each roll adds one item whose sprite is still under its MaxQuantity; duplicate rolls stack quantity.
    /// Stops early when nothing can be rolled anymore.
    /// </summary>
    public static List<SkChestGain> GetMonsterLootGainsFromRewardsSettings(List<RewardSetting> rewardsSettings) {
        // Keyed by sprite id alone, so two rewards with the same sprite but different item types
        // share one entry and one cap count.
        Dictionary<int, SkChestGain> merged = new Dictionary<int, SkChestGain>();
        // Null or empty pools return an empty list before any random draw.
        if (rewardsSettings == null || rewardsSettings.Count == 0)
            return new List<SkChestGain>();

        System.Random rnd = new System.Random();
        // The slot count is drawn first; 0 slots (40% of kills) skips the loop and returns an
        // empty list.
        int slotCount = RollMonsterLootSlotCount(rnd);
        for (int slot = 0; slot < slotCount; slot++) {
            // The candidate pool is rebuilt for every slot, because a sprite that reached its cap
            // in an earlier slot must drop out.
            var resourceWeights = new List<(RewardSetting reward, double weight)>();
            double totalWeight = 0d;

            foreach (RewardSetting rewardSetting in rewardsSettings) {
                if (rewardSetting == null)
                    continue;

                InventoryItemSetting item = GetInventoryItemSettingForTypeAndSpriteId(
                    rewardSetting.InventoryItemType, rewardSetting.SpriteId);
                if (item == null)
                    continue;

                int alreadyObtained = merged.TryGetValue(rewardSetting.SpriteId, out SkChestGain current) ? current.Quantity : 0;
                // A MaxQuantity of 0 or less is treated as 1, so every listed known reward with a
                // positive weight can drop at least once.
                int maxQuantity = Math.Max(1, rewardSetting.MaxQuantity);
                if (alreadyObtained >= maxQuantity)
                    continue;

                // A positive override replaces DropRatio as the weight, the same rule the per-unit
                // helper uses for its chance.
                double weight = rewardSetting.OptionalOverrideRatioRarity > 0
                    ? rewardSetting.OptionalOverrideRatioRarity
                    : item.DropRatio;
                // A zero-weight entry would never win the cumulative scan, so it is left out of
                // the total.
                if (weight <= 0d)
                    continue;
                resourceWeights.Add((rewardSetting, weight));
                totalWeight += weight;
            }

            // Ends early when every reward is capped, unknown or weightless, so fewer items than
            // slots may be returned.
            if (resourceWeights.Count == 0 || totalWeight <= 0d)
                break;

            // Scales a [0, 1) draw to the total weight. For example, weights 0.5, 0.3 and 0.2 sum
            // to 1.0, and a roll of 0.65 passes 0.5, stops at 0.8 and picks the second reward.
            double roll = rnd.NextDouble() * totalWeight;
            double cumulative = 0d;
            // Defaults to the last candidate so that rounding in the running sum can never leave
            // chosen unset.
            RewardSetting chosen = resourceWeights[resourceWeights.Count - 1].reward;
            foreach (var entry in resourceWeights) {
                cumulative += entry.weight;
                if (roll <= cumulative) {
                    chosen = entry.reward;
                    break;
                }
            }
            // A repeat pick raises the existing entry's Quantity. The pool check above keeps that
            // quantity at or below the reward's cap, which is at least 1.
            if (merged.TryGetValue(chosen.SpriteId, out SkChestGain existing)) {
                existing.Quantity++;
            }
            else {
                merged[chosen.SpriteId] = new SkChestGain {
                    Quantity = 1,
                    Type = "resource",
                    Value = chosen.SpriteId.ToString()
                };
            }
        }

        // The dictionary values are copied into a new list; each gain has Type "resource" and the
        // sprite id as text.
        return merged.Values.ToList();
    }

    public static List<SkChestGain> GetMonstersRewardsByMonsterType(string monstername, string additionalRewardsJson = null) {
        // First merges the pet's loot pool with any extra JSON rewards, then runs the weighted
        // slot rolls on the merged pool.
        var rewardsSettings = GetMonstersRewardsSettingsByMonsterType(monstername, additionalRewardsJson);
        return GetMonsterLootGainsFromRewardsSettings(rewardsSettings);
    }

    /// <summary>
    /// Raw loot pool for one wild pet kill, from <see cref="WildPetLootCatalog"/>.
    /// </summary>
    public static List<RewardSetting> GetMonstersRewardsSettingsByMonsterType(string monstername, string additionalRewardsJson = null) {
        // Passes straight through; the merging happens in WildPetLootCatalog.
        return WildPetLootCatalog.GetMergedRewards(monstername, additionalRewardsJson);
    }

    /// <summary>
    /// 0, 1, or 2 loot slots per monster kill.
    /// </summary>
    public static int RollMonsterLootSlotCount(System.Random rnd) {
        // A null generator is replaced with a new one, so callers may pass none.
        if (rnd == null)
            rnd = new System.Random();
        // The draw is in [0, 1): below 0.40 gives 0 slots, from 0.40 to just under 0.90 gives 1,
        // and 0.90 or above gives 2. For example, 0.37 gives 0, 0.40 gives 1 and 0.95 gives 2.
        double d = rnd.NextDouble();
        // 40% / 50% / 10%
        if (d < 0.40)
            return 0;
        if (d < 0.90)
            return 1;
        return 2;
    }
}

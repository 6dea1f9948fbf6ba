/*
 * Holds the fixed planting data for a handful of world map tiles, plus the rules for how "Nature"
 * auto-plants and what the Lumin merchant sells. `_byTile` is built once by `Build` and read
 * through `GetOrDefault`. For a tile not in the table, `GetOrDefault` makes a temporary entry that
 * gives every seed in `CommonPlantsSeedsSettings.SeedsList` a weight of 1. `RollSeed`,
 * `GetSeedPriorityOrder`, `IsPreferredSeed` and `OrderInventorySeedsByMapPriority` all work from a
 * tile's weighted seed list. `TryGetNearestPlantingTile` scans only the tiles in the table. The
 * other members are stand-alone formulas for auto-plant timing and capacity, seed shop prices and
 * Lumin stock gating.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class MapPlantingCatalog
{
    /// <summary>
    /// Pairs a seed with a relative weight. Weights only mean something next to the other weights
    /// on the same tile. They need not add up to 100.
    /// </summary>
    public class SeedWeight
    {
        public EnumRessourcesSpriteId Seed;
        public int Weight;

        public SeedWeight()
        {
        }

        public SeedWeight(EnumRessourcesSpriteId seed, int weight)
        {
            Seed = seed;
            Weight = weight;
        }
    }

    /// <summary>
    /// One tile's seed table. `TileX`/`TileY` repeat the coordinates held in the dictionary key, so
    /// distance code can read them straight from the entry.
    /// </summary>
    public class MapEntry
    {
        public int TileX;
        public int TileY;
        public SeedWeight[] Seeds;
    }

    /// <summary>
    /// Filled once during type initialisation. Keys come from `TileKey`, so every lookup must build
    /// its key the same way.
    /// </summary>
    private static readonly Dictionary<string, MapEntry> _byTile = Build();

    /// <summary>Plot owner name used for world Nature plants.</summary>
    public const string WorldPlanterUsername = "Nature";

    /// <summary>Growth multiplier applied to a tile's preferred seeds (25% faster).</summary>
    public const float PreferredSeedGrowthMultiplier = 0.75f;

    /// <summary>Expected seconds per map plot at up to 25 online. Scaled by player count.</summary>
    public const double AutoPlantBaselineExpectedSeconds = 300.0;

    /// <summary>
    /// Floor for `GetAutoPlantExpectedSeconds`, applied after the player-count factor.
    /// </summary>
    public const double AutoPlantMinExpectedSeconds = 150.0;

    /// <summary>Minimum delay before Nature may replant an emptied plot.</summary>
    public const double AutoPlantPlotCooldownSeconds = 180.0;

    /// <summary>Never let Nature claim everything on busy maps.</summary>
    public const float AutoPlantMaxNatureOccupancy = 0.55f;

    /// <summary>Message shown when the seed merchant has no stock.</summary>
    public const string NpcSeedOutOfStockMessage = "No stock, try again later";

    /// <summary>
    /// Compared case-insensitively by `IsLuminMerchant`.
    /// </summary>
    public const string LuminMerchantName = "Lumin";

    /// <summary>Expected seconds between Nature plants on one empty plot for the current player count.</summary>
    public static double GetAutoPlantExpectedSeconds(int onlinePlayers)
    {
        // Negative counts are clamped so they fall into the lowest band, the one with the slowest
        // planting.
        if (onlinePlayers < 0)
            onlinePlayers = 0;

        // The factor scales the 300 s baseline. For example, 3 players give 600 s, 10 give 300 s,
        // 40 give 210 s and 60 give 165 s.
        double factor;
        if (onlinePlayers <= 5)
            factor = 2.0;
        else if (onlinePlayers <= 25)
            factor = 1.0;
        else if (onlinePlayers <= 50)
            factor = 0.7;
        else
            factor = 0.55;

        // The result never drops below `AutoPlantMinExpectedSeconds`.
        return Math.Max(
            AutoPlantMinExpectedSeconds,
            AutoPlantBaselineExpectedSeconds * factor);
    }

    /// <summary>Max map plots Nature may occupy at once for a given registered plot count.</summary>
    public static int GetAutoPlantMaxNatureCount(int registeredPlotCount)
    {
        // With no registered plots Nature may occupy none.
        if (registeredPlotCount <= 0)
            return 0;

        // When there are at least two plots, one is held back so that Nature can never fill every
        // plot.
        int reserved = registeredPlotCount > 1 ? 1 : 0;
        // For example, 3 plots give round(1.65) = 2, and 20 plots give 11. The cap is raised to 1
        // so a single small map still gets one Nature plot.
        int cap = (int)Math.Round(registeredPlotCount * AutoPlantMaxNatureOccupancy);
        if (cap < 1)
            cap = 1;

        // For example, 2 plots give cap 1 and limit 2 - 1 = 1, so the result is 1. A single plot
        // reserves nothing, so the result is 1.
        return Math.Min(cap, registeredPlotCount - reserved);
    }

    public static bool IsWorldPlanter(string ownedBy)
    {
        // Case-insensitive match, so "nature" also counts as the world planter. A null owner does
        // not match.
        return string.Equals(ownedBy, WorldPlanterUsername, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Shop seed buy price from grow time (same ranges as server GetSeedNpcBuyPrice).</summary>
    public static int GetSeedNpcBuyPrice(int growTotalSeconds)
    {
        // Non-positive times get the same price as the lowest band. Each threshold is an inclusive
        // upper bound, so 100 s falls into the `<= 130` band and costs 5.
        if (growTotalSeconds <= 0)
            return 2;

        if (growTotalSeconds <= 50)
            return 2;
        if (growTotalSeconds <= 90)
            return 3;
        if (growTotalSeconds <= 130)
            return 5;
        if (growTotalSeconds <= 200)
            return 6;
        if (growTotalSeconds <= 330)
            return 12;
        if (growTotalSeconds <= 450)
            return 15;
        if (growTotalSeconds <= 520)
            return 18;
        if (growTotalSeconds <= 650)
            return 28;
        if (growTotalSeconds <= 1000)
            return 35;

        // Anything over 1000 s costs 70.
        return 70;
    }

    /// <summary>
    /// Lumin NPC stock tiers. Unlocks use quest-state keys, not quest ids.
    ///   — Always:            eucalyptus, tomato, wood, lettuce
    ///   — After first_strike: garlic, carrot, sugar cane, corn, rye, wheat, cucumber, onion
    ///   — After first_planting: olive, vanilla, sunflower
    /// </summary>
    public enum LuminSeedStockTier
    {
        Always = 0,
        AfterFirstStrike = 1,
        AfterFirstPlanting = 2
    }

    /// <summary>Which stock tier a ressource seed belongs to for Lumin.</summary>
    public static LuminSeedStockTier GetLuminSeedStockTier(EnumRessourcesSpriteId seed)
    {
        // The lists here must match the shop lines in `AppendLuminSeedShopItems`. Otherwise a
        // listed seed would land in an unexpected tier.
        switch (seed)
        {
            case EnumRessourcesSpriteId.SEED_ECALYPTUS:
            case EnumRessourcesSpriteId.SEED_TOMATO:
            case EnumRessourcesSpriteId.SEED_TREE_WOOD:
            case EnumRessourcesSpriteId.SEED_TREE_LETTUCE:
                return LuminSeedStockTier.Always;

            case EnumRessourcesSpriteId.SEED_TREE_GARLIC:
            case EnumRessourcesSpriteId.SEED_TREE_CAROTTE:
            case EnumRessourcesSpriteId.SEED_TREE_SUGAR_CANE:
            case EnumRessourcesSpriteId.SEED_TREE_CORN:
            case EnumRessourcesSpriteId.SEED_TREE_RYE:
            case EnumRessourcesSpriteId.SEED_TREE_WHEAT:
            case EnumRessourcesSpriteId.SEED_TREE_CUCUMBER:
            case EnumRessourcesSpriteId.SEED_TREE_ONION:
                return LuminSeedStockTier.AfterFirstStrike;

            case EnumRessourcesSpriteId.SEED_TREE_OLIVE:
            case EnumRessourcesSpriteId.SEED_TREE_VANILLA:
            case EnumRessourcesSpriteId.SEED_TREE_SUNFLOWER:
                return LuminSeedStockTier.AfterFirstPlanting;

            default:
                // Default to "after planting" for any seed not categorised yet.
                return LuminSeedStockTier.AfterFirstPlanting;
        }
    }

    /// <summary>
    /// Client mirror of server stock gates.
    /// </summary>
    /// <param name="spriteId">Sprite id used as the inventory seed sprite.</param>
    /// <param name="hasFinishedQuestKey">Returns true when the named quest-state key is finished
    /// on the character. When null, only "always" tier seeds are in stock.</param>
    public static bool IsLuminSeedInStock(int spriteId, Func<string, bool> hasFinishedQuestKey)
    {
        // Sprite ids outside the enum are never gated, so they report as in stock.
        if (!Enum.IsDefined(typeof(EnumRessourcesSpriteId), spriteId))
            return true;

        var seed = (EnumRessourcesSpriteId)spriteId;
        var invItem = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(
            "resource",
            spriteId);
        // Only items configured as resource seeds are subject to Lumin's tiers. Anything else
        // passes through as in stock.
        if (invItem == null || invItem.itemType != InventoryItemTypeEnum.Seed)
            return true;

        var tier = GetLuminSeedStockTier(seed);
        if (tier == LuminSeedStockTier.Always)
            return true;
        // Without a quest lookup only the Always tier can be confirmed.
        if (hasFinishedQuestKey == null)
            return false;

        // Each tier checks only its own key, so `AfterFirstPlanting` does not also require
        // `first_strike` here.
        if (tier == LuminSeedStockTier.AfterFirstStrike)
            return hasFinishedQuestKey("first_strike");

        return hasFinishedQuestKey("first_planting");
    }

    public static bool IsLuminMerchant(string npcName)
    {
        return string.Equals(npcName, LuminMerchantName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Appends Lumin's direct seed line to the items for sale.</summary>
    public static void AppendLuminSeedShopItems(List<GdbCharacterInventoryItem> itemsForSale)
    {
        // Appends all 15 seed items every time, with no quest check. Per-character availability
        // comes from `IsLuminSeedInStock`.
        if (itemsForSale == null)
            return;

        // Always available in the Lumin shop.
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_ECALYPTUS));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_LETTUCE));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TOMATO));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_WOOD));

        // After first_strike.
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_GARLIC));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_ONION));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_CAROTTE));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_CUCUMBER));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_CORN));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_RYE));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_WHEAT));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_SUGAR_CANE));

        // After first_planting.
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_SUNFLOWER));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_OLIVE));
        itemsForSale.Add(GdbCharacterInventoryItem.OneRessourceItem(
            EnumRessourcesSpriteId.SEED_TREE_VANILLA));
    }

    private static string TileKey(int tileX, int tileY)
    {
        // Builds keys such as "-1_0" for (-1, 0). The separator keeps (1, 10) and (11, 0) from
        // colliding.
        return tileX + "_" + tileY;
    }

    private static void AddMap(Dictionary<string, MapEntry> dict, int x, int y, params SeedWeight[] weights)
    {
        // Adding the same tile again replaces the earlier entry. The `params` array is stored as
        // the entry's `Seeds` without a copy.
        dict[TileKey(x, y)] = new MapEntry { TileX = x, TileY = y, Seeds = weights };
    }

    private static Dictionary<string, MapEntry> Build()
    {
        var dict = new Dictionary<string, MapEntry>();
        // Nine tiles are registered. Weights are relative: tile (0,0) totals 105, so eucalyptus
        // rolls 65 out of 105.
        AddMap(dict, 0, 0,
            new SeedWeight(EnumRessourcesSpriteId.SEED_ECALYPTUS, 65),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_SUNFLOWER, 12),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TOMATO, 10),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_LETTUCE, 8),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WOOD, 5),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_CAROTTE, 5));
        AddMap(dict, 1, 0,
            new SeedWeight(EnumRessourcesSpriteId.SEED_TOMATO, 25),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WHEAT, 20),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WOOD, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_CORN, 12),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_CAROTTE, 10),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_ONION, 8),
            new SeedWeight(EnumRessourcesSpriteId.SEED_ECALYPTUS, 5),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_GARLIC, 5));
        AddMap(dict, 0, 1,
            new SeedWeight(EnumRessourcesSpriteId.SEED_TOMATO, 25),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_LETTUCE, 20),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_CUCUMBER, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_ECALYPTUS, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_CAROTTE, 10),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_ONION, 10),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WOOD, 5));
        AddMap(dict, -1, 0,
            new SeedWeight(EnumRessourcesSpriteId.SEED_ECALYPTUS, 30),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TOMATO, 25),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_RYE, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WHEAT, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WOOD, 15));
        AddMap(dict, -1, 1,
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WOOD, 35),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_OLIVE, 25),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TOMATO, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_SUGAR_CANE, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_ECALYPTUS, 10));
        AddMap(dict, 2, 0,
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WOOD, 30),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_SUGAR_CANE, 20),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_VANILLA, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TOMATO, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_CORN, 10),
            new SeedWeight(EnumRessourcesSpriteId.SEED_ECALYPTUS, 10));
        AddMap(dict, -2, 0,
            new SeedWeight(EnumRessourcesSpriteId.SEED_ECALYPTUS, 35),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TOMATO, 20),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_GARLIC, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_ONION, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WOOD, 15));
        AddMap(dict, -2, 1,
            new SeedWeight(EnumRessourcesSpriteId.SEED_TOMATO, 25),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WHEAT, 20),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WOOD, 20),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_CAROTTE, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_LETTUCE, 10),
            new SeedWeight(EnumRessourcesSpriteId.SEED_ECALYPTUS, 10));
        AddMap(dict, -3, 0,
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_WOOD, 30),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_OLIVE, 25),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TREE_VANILLA, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_ECALYPTUS, 15),
            new SeedWeight(EnumRessourcesSpriteId.SEED_TOMATO, 15));
        return dict;
    }

    private static MapEntry GetOrDefault(int tileX, int tileY)
    {
        MapEntry entry;
        // Known tiles return the shared cached entry.
        if (_byTile.TryGetValue(TileKey(tileX, tileY), out entry))
            return entry;

        // Unknown tile: roll from all configured seeds (equal weight).
        var fallback = new List<SeedWeight>();
        // The fallback is rebuilt on every call and is never added to `_byTile`. All weights are
        // 1, so every configured seed is equally likely, and `IsPreferredSeed` treats each of them
        // as preferred.
        foreach (var seed in CommonPlantsSeedsSettings.SeedsList)
            fallback.Add(new SeedWeight(seed, 1));

        return new MapEntry
        {
            TileX = tileX,
            TileY = tileY,
            Seeds = fallback.ToArray()
        };
    }

    public static EnumRessourcesSpriteId[] GetSeedPriorityOrder(int tileX, int tileY)
    {
        // `OrderByDescending` is stable, so tied weights keep their declared order. On tile (0,1)
        // cucumber (15) stays ahead of eucalyptus (15).
        return GetOrDefault(tileX, tileY).Seeds
            .OrderByDescending(s => s.Weight)
            .Select(s => s.Seed)
            .ToArray();
    }

    /// <summary>
    /// Nearest map tile that can produce this seed (weighted), by Manhattan distance.
    /// </summary>
    public static bool TryGetNearestPlantingTile(
        int fromTileX,
        int fromTileY,
        EnumRessourcesSpriteId? seedFilter,
        out int tileX,
        out int tileY,
        out int distance)
    {
        // These are the outputs when nothing is found: (0, 0) with distance `int.MaxValue`.
        tileX = 0;
        tileY = 0;
        distance = int.MaxValue;

        int bestX = 0;
        int bestY = 0;
        int bestDist = int.MaxValue;
        bool found = false;

        // Updates the captured best-so-far variables. An entry with no seeds is skipped in both
        // passes.
        void Consider(MapEntry entry, bool requiresSeed)
        {
            if (entry == null || entry.Seeds == null || entry.Seeds.Length == 0)
                return;

            // In the filtered pass a tile qualifies if it lists the seed at all. Weight plays no
            // part, so even a zero-weight entry counts.
            if (requiresSeed && seedFilter.HasValue)
            {
                bool possible = false;
                for (int i = 0; i < entry.Seeds.Length; i++)
                {
                    if (entry.Seeds[i] != null && entry.Seeds[i].Seed == seedFilter.Value)
                    {
                        possible = true;
                        break;
                    }
                }

                if (!possible)
                    return;
            }

            // Manhattan distance. For example, from (3, 0) looking for vanilla, tile (2, 0) scores
            // 1 and tile (-3, 0) scores 6.
            int d = Math.Abs(entry.TileX - fromTileX) + Math.Abs(entry.TileY - fromTileY);
            // Strict `<` keeps the first tile met on a tie, which depends on dictionary
            // enumeration order.
            if (!found || d < bestDist)
            {
                found = true;
                bestDist = d;
                bestX = entry.TileX;
                bestY = entry.TileY;
            }
        }

        // First pass: only tiles that list the requested seed.
        if (seedFilter.HasValue)
        {
            foreach (var entry in _byTile.Values)
                Consider(entry, true);
        }

        // Second pass, which also runs when there is no filter: the nearest tile of any kind. This
        // means a seed no tile lists still yields a tile.
        if (!found)
        {
            foreach (var entry in _byTile.Values)
                Consider(entry, false);
        }

        // Only reached when every tile entry lacks seeds.
        if (!found)
            return false;

        tileX = bestX;
        tileY = bestY;
        distance = bestDist;
        return true;
    }

    /// <summary>True when this seed is among the site's favourites for that tile.</summary>
    public static bool IsPreferredSeed(int tileX, int tileY, EnumRessourcesSpriteId seed)
    {
        var e = GetOrDefault(tileX, tileY);
        if (e.Seeds == null || e.Seeds.Length == 0)
            return false;

        // The cutoff is half the top weight, rounded up and at least 1. On (0,0) the top weight is
        // 65, giving a cutoff of 33, so only eucalyptus qualifies. On (1,0) the top weight is 25,
        // giving 13, so tomato, wheat and wood qualify but corn (12) does not.
        var maxW = e.Seeds.Max(s => s.Weight);
        var minPreferred = Math.Max(1, (int)Math.Ceiling(maxW * 0.5));
        // If a seed appears twice, only its first entry is checked.
        var found = e.Seeds.FirstOrDefault(s => s.Seed == seed);
        return found != null && found.Weight >= minPreferred;
    }

    public static float GetGrowthMultiplier(int tileX, int tileY, EnumRessourcesSpriteId seed)
    {
        // Preferred seeds get the 0.75 factor. Everything else, including seeds absent from the
        // tile, gets 1.
        if (!IsPreferredSeed(tileX, tileY, seed))
            return 1f;

        return PreferredSeedGrowthMultiplier;
    }

    /// <param name="randomInclusiveMinExclusiveMax">Pass UnityEngine.Random.Range(min, max).</param>
    public static EnumRessourcesSpriteId RollSeed(int tileX, int tileY,
        Func<int, int, int> randomInclusiveMinExclusiveMax)
    {
        var entry = GetOrDefault(tileX, tileY);
        // Negative weights count as 0 in both the total and the running sum, so they can never be
        // picked.
        int total = entry.Seeds.Sum(s => Math.Max(0, s.Weight));
        // An empty or all-zero table falls back to eucalyptus.
        if (total <= 0)
            return EnumRessourcesSpriteId.SEED_ECALYPTUS;

        // The callback must return a value in [0, total).
        int roll = randomInclusiveMinExclusiveMax(0, total);
        int acc = 0;
        foreach (var sw in entry.Seeds)
        {
            // Cumulative pick. On (1,0), with total 100, a roll of 30 passes tomato (acc 25) and
            // stops at wheat (acc 45).
            acc += Math.Max(0, sw.Weight);
            if (roll < acc)
                return sw.Seed;
        }

        // Reached only when the callback returns a value at or above `total`.
        return entry.Seeds[entry.Seeds.Length - 1].Seed;
    }

    /// <summary>
    /// Reorders plantable seeds for the planting modal: favourites first, but every
    /// inventory seed stays so others can still plant what they own.
    /// </summary>
    public static List<T> OrderInventorySeedsByMapPriority<T>(
        int tileX, int tileY,
        IEnumerable<T> items,
        Func<T, int> spriteIdSelector)
    {
        // Lower index means higher weight on this tile.
        var priority = GetSeedPriorityOrder(tileX, tileY);

        return items.OrderBy(item =>
        {
            int id = spriteIdSelector(item);
            // Casting an int to the enum always succeeds. Ids not in the priority list simply get
            // no index.
            var enumId = (EnumRessourcesSpriteId)id;
            int index = Array.IndexOf(priority, enumId);
            if (index >= 0)
                return index;

            // Items the tile does not list sort after every listed seed. `OrderBy` is stable, so
            // those items keep their input order. This assumes a tile lists fewer than 1000 seeds.
            return 1000;
        }).ToList();
    }
}

/*
 * Holds a fixed table of special map objects (crafting stations, public chest, pet storage and
 * marketplace), each with a display name, aliases and one or more tile positions on the world
 * named "Map". Build fills the table once during static initialization. Get, GetDisplayName and
 * TryGetNearest all resolve through it by key. KeyFor turns a CraftingTableType into that key, so
 * a caller holding a table type can chain KeyFor into Get or TryGetNearest. Aliases are stored on
 * each entry, but the lookups here match only the key.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Canonical crafting / special-object entries for the player map's "Special" tab.
///
/// Keys match <see cref="CraftingTableType"/> (server enum string) plus supported tab labels.
///
/// Locations are <c>(tileX, tileY)</c> on the <strong>Map</strong> world.
/// </summary>
public static class MapSpecialObjectCatalog
{
    public const string KeyLiquidMixingTable = "LiquidMixingTable";
    public const string KeyCraftingTable = "CraftingTable";
    public const string KeyAnvilTable = "AnvilTable";
    public const string KeyFurnace = "Furnace";
    public const string KeyAlchemyTable = "AlchemyTable";
    public const string KeyStickyDecorationTable = "StickyDecorationTable";
    public const string KeyBakeryOven = "BakeryOven";
    public const string KeyKitchenTable = "KitchenTable";
    public const string KeyMillPress = "MillPress";
    public const string KeyPublicChest = "PublicChest";
    public const string KeyMarketplace = "Marketplace";
    public const string KeyPetStorage = "PetStorage";

    /// <summary>
    /// Because Build fills this during static initialization, every public lookup sees the complete
    /// table. The case-insensitive comparer makes "furnace" and "FURNACE" both resolve to the
    /// Furnace entry.
    /// </summary>
    private static readonly Dictionary<string, Entry> _byKey = Build();

    private static Dictionary<string, Entry> Build()
    {
        var d = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        // This helper wraps each (tileX, tileY) pair as a Location on "Map" and replaces a null
        // alias array with an empty one. It stores by indexer, so a repeated key replaces the
        // earlier entry instead of throwing.
        void Add(string key, string displayName, string[] aliases, params (int tileX, int tileY)[] tiles)
        {
            var e = new Entry { key = key, displayName = displayName, aliases = aliases ?? Array.Empty<string>() };
            foreach (var t in tiles)
                e.locations.Add(new Location { worldName = "Map", tileX = t.tileX, tileY = t.tileY });
            d[key] = e;
        }

        // --- Central cluster ---
        // Representative walkable entrance tiles.
        Add(KeyLiquidMixingTable, "Liquid Mixing Table", new[] { "Liquid Mixing Table", "liquid mixing table", KeyLiquidMixingTable },
            (2, 0));
        Add(KeyCraftingTable, "Crafting Table", new[] { "Crafting Table", "crafting table", KeyCraftingTable },
            (-2, 0));
        Add(KeyAnvilTable, "Anvil", new[] { "Anvil", "anvil", "Anvil Table", KeyAnvilTable },
            (-2, 0));
        Add(KeyFurnace, KeyFurnace, new[] { KeyFurnace, "furnace" },
            (-2, 0));
        Add(KeyAlchemyTable, "Alchemy Table", new[] { "Alchemy Table", "alchemy table", KeyAlchemyTable },
            (2, 0));
        Add(KeyStickyDecorationTable, "Decoration Table", new[] { "Decoration Table", "decoration table", "Sticky Decoration Table", KeyStickyDecorationTable },
            (1, 0));
        Add(KeyBakeryOven, "Bakery Oven", new[] { "Bakery Oven", "bakery oven", "Four", "Four boulangerie", KeyBakeryOven },
            (-3, 0));
        Add(KeyKitchenTable, "Kitchen Table", new[] { "Kitchen Table", "kitchen table", "Table de cuisine", KeyKitchenTable },
            (-3, 0));
        Add(KeyMillPress, "Mill / Press", new[] { "Mill", "Press", "Moulin", "Presse", "Flour Mill", KeyMillPress },
            (-3, 0));

        // Public / storage shapes on the same Central Map cluster as crafting tables.
        Add(KeyPublicChest, "Public Chest", new[] { "Public Chest", "public chest", "Weekly Chest", "weekly chest" },
            (0, 0), (1, 0), (2, 0), (-1, 0), (-2, 0), (-3, 0),
            (0, 1), (1, 1), (-1, 1), (-2, 1));

        Add(KeyPetStorage, "Pet Storage", new[] { "Pet Storage", "pet storage", "Pet Box", "pet box", "PC" },
            (-2, 0));
        Add(KeyMarketplace, KeyMarketplace, new[] { KeyMarketplace, "marketplace", "Auction House", "HDV", "Market" },
            (-3, 0));

        return d;
    }

    /// <summary>Map <see cref="CraftingTableType"/> enum to catalog key.</summary>
    public static string KeyFor(CraftingTableType tableType)
    {
        // Table types other than the nine listed fall back to the enum member's own name, which
        // finds an entry only if that name matches a catalog key case-insensitively.
        switch (tableType)
        {
            case CraftingTableType.LiquidMixingTable:       return KeyLiquidMixingTable;
            case CraftingTableType.CraftingTable:             return KeyCraftingTable;
            case CraftingTableType.AnvilTable:                return KeyAnvilTable;
            case CraftingTableType.Furnace:                   return KeyFurnace;
            case CraftingTableType.AlchemyTable:              return KeyAlchemyTable;
            case CraftingTableType.StickyDecorationTable:     return KeyStickyDecorationTable;
            case CraftingTableType.BakeryOven:                return KeyBakeryOven;
            case CraftingTableType.KitchenTable:              return KeyKitchenTable;
            case CraftingTableType.MillPress:                 return KeyMillPress;
            default:                                          return tableType.ToString();
        }
    }

    public static Entry Get(string key)
    {
        // The empty check comes first because Dictionary.TryGetValue throws on a null key. Null,
        // empty and unknown keys all return null.
        if (string.IsNullOrEmpty(key) || !_byKey.TryGetValue(key, out Entry entry))
            return null;
        return entry;
    }

    public static string GetDisplayName(string key)
    {
        var entry = Get(key);
        // Falls back to the key itself, so an unknown key is shown exactly as passed and a null
        // key returns null.
        return entry?.displayName ?? key;
    }

    public static IEnumerable<Entry> AllEntries()
    {
        // Returns the dictionary's live value collection of shared Entry instances, so changing
        // one changes what every later lookup returns.
        return _byKey.Values;
    }

    /// <summary>
    /// Scores each tile by Manhattan distance and keeps the first tile with the smallest score,
    /// since only a strictly smaller value replaces the best. From (0, 5) for the public chest, (0,
    /// 0) scores 5, then (0, 1) scores 4 and wins. worldName is not compared. An unknown key or an
    /// entry with no tiles returns false, with nearest null and distance int.MaxValue.
    /// </summary>
    public static bool TryGetNearest(string key, int fromTileX, int fromTileY, out Location nearest, out int distance)
    {
        nearest = null;
        distance = int.MaxValue;
        var entry = Get(key);
        if (entry == null || entry.locations == null || entry.locations.Count == 0)
            return false;
        foreach (var loc in entry.locations)
        {
            int d = Math.Abs(loc.tileX - fromTileX) + Math.Abs(loc.tileY - fromTileY);
            if (d < distance)
            {
                distance = d;
                nearest = loc;
            }
        }
        return nearest != null;
    }

    public class Location
    {
        /// <summary>
        /// Build sets this to "Map" for every location it creates.
        /// </summary>
        public string worldName;
        public int tileX;
        public int tileY;
    }

    public class Entry
    {
        public string key;
        public string displayName;
        public string[] aliases;
        /// <summary>
        /// Starts empty, so an Entry built without tiles makes TryGetNearest return false rather
        /// than throw.
        /// </summary>
        public List<Location> locations = new List<Location>();
    }
}

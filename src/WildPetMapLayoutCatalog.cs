/*
 * Fixed table of wild-pet spawn settings per map tile: slot count, respawn time per rarity, caps
 * on simultaneous rare and uncommon spawns, and spawn anchor positions. The table is built once
 * into a dictionary keyed by the tile pair. GetForTile returns the entry, or a fresh fallback with
 * the Fallback values and no anchors. GetRespawnSeconds picks the time for a rarity from a layout.
 */
using System.Collections.Generic;

/// <summary>
/// Per-map wild spawn plan (x/y anchors + respawn timing).
/// </summary>
public static class WildPetMapLayoutCatalog
{
    /// <summary>Units to pull anchors inward from map edges.</summary>
    public const float MapInset = 1.5f;

    /// <summary>
    /// Used only by CreateFallback, which serves tiles with no entry in the table and a null
    /// layout.
    /// </summary>
    public const int FallbackSlotCount = 4;
    public const int FallbackCommonRespawnSeconds = 40;
    public const int FallbackUncommonRespawnSeconds = 90;
    public const int FallbackRareRespawnSeconds = 480;
    public const int FallbackMaxSimultaneousRare = 1;
    public const int FallbackMaxSimultaneousUncommon = 2;

    public class Anchor
    {
        public float X;
        public float Y;

        public Anchor()
        {
        }

        public Anchor(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public class MapLayout
    {
        public int TileX;
        public int TileY;
        public int TargetSlots;
        public int CommonRespawnSeconds;
        public int UncommonRespawnSeconds;
        public int RareRespawnSeconds;
        public int MaxSimultaneousRare;
        public int MaxSimultaneousUncommon;
        public Anchor[] Anchors;
    }

    private static readonly Dictionary<string, MapLayout> _byTile = Build();

    /// <summary>
    /// Joins the numbers with an underscore, so (-1, 0) becomes "-1_0"; the minus sign keeps
    /// negative tiles distinct from positive ones.
    /// </summary>
    private static string TileKey(int tileX, int tileY)
    {
        return tileX + "_" + tileY;
    }

    public static MapLayout GetForTile(int tileX, int tileY)
    {
        // The fallback is created anew on each call and not stored, so edits to it do not persist;
        // its Anchors array is empty, never null.
        return _byTile.TryGetValue(TileKey(tileX, tileY), out MapLayout found) && found != null ? found : CreateFallback(tileX, tileY);
    }

    public static int GetRespawnSeconds(MapLayout layout, EnumWildPetRarity rarity)
    {
        if (layout == null)
        {
            layout = CreateFallback(0, 0);
        }
        // Any rarity other than Rare or Uncommon uses the common time. Each result is at least 1
        // second; for example, Rare on tile (0, 0) gives 360.
        if (rarity == EnumWildPetRarity.Rare)
        {
            return System.Math.Max(1, layout.RareRespawnSeconds);
        }
        if (rarity == EnumWildPetRarity.Uncommon)
        {
            return System.Math.Max(1, layout.UncommonRespawnSeconds);
        }
        return System.Math.Max(1, layout.CommonRespawnSeconds);
    }

    private static MapLayout CreateFallback(int tileX, int tileY)
    {
        return new MapLayout
        {
            TileX = tileX,
            TileY = tileY,
            TargetSlots = FallbackSlotCount,
            CommonRespawnSeconds = FallbackCommonRespawnSeconds,
            UncommonRespawnSeconds = FallbackUncommonRespawnSeconds,
            RareRespawnSeconds = FallbackRareRespawnSeconds,
            MaxSimultaneousRare = FallbackMaxSimultaneousRare,
            MaxSimultaneousUncommon = FallbackMaxSimultaneousUncommon,
            Anchors = System.Array.Empty<Anchor>()
        };
    }

    /// <summary>
    /// Clamps slot and cap counts to 0 or more and respawn times to at least 1 second; a repeated
    /// tile key replaces the earlier entry.
    /// </summary>
    private static void Add(Dictionary<string, MapLayout> dict, int tileX, int tileY, int slots, int commonSec, int uncommonSec, int rareSec,
        int maxRare, int maxUncommon, params Anchor[] anchors)
    {
        dict[TileKey(tileX, tileY)] = new MapLayout
        {
            TileX = tileX,
            TileY = tileY,
            TargetSlots = System.Math.Max(0, slots),
            CommonRespawnSeconds = System.Math.Max(1, commonSec),
            UncommonRespawnSeconds = System.Math.Max(1, uncommonSec),
            RareRespawnSeconds = System.Math.Max(1, rareSec),
            MaxSimultaneousRare = System.Math.Max(0, maxRare),
            MaxSimultaneousUncommon = System.Math.Max(0, maxUncommon),
            Anchors = anchors ?? System.Array.Empty<Anchor>()
        };
    }

    private static Dictionary<string, MapLayout> Build()
    {
        Dictionary<string, MapLayout> dict = new Dictionary<string, MapLayout>();
        // In each entry, the slot count matches the number of anchors given.
        Add(dict, 0, 0, slots: 5, commonSec: 25, uncommonSec: 60, rareSec: 360, maxRare: 1, maxUncommon: 2,
            new Anchor { X = -5.5f, Y = 2.2f },
            new Anchor { X = 4.8f, Y = -1.8f },
            new Anchor { X = -2.0f, Y = -3.2f },
            new Anchor { X = 6.0f, Y = 2.5f },
            new Anchor { X = 0.5f, Y = 3.5f });
        // Uses MapInset (1.5) as the first anchor's Y; its timings and caps equal the fallback
        // values.
        Add(dict, -1, 0, slots: 4, commonSec: 40, uncommonSec: 90, rareSec: 480, maxRare: 1, maxUncommon: 2,
            new Anchor { X = -4.0f, Y = MapInset },
            new Anchor { X = 3.5f, Y = -2.0f },
            new Anchor { X = -1.5f, Y = -3.0f },
            new Anchor { X = 5.0f, Y = 2.0f });
        Add(dict, 1, 0, slots: 4, commonSec: 40, uncommonSec: 90, rareSec: 480, maxRare: 1, maxUncommon: 2,
            new Anchor { X = -5.0f, Y = 0.5f },
            new Anchor { X = 2.5f, Y = 2.8f },
            new Anchor { X = 4.5f, Y = -2.5f },
            new Anchor { X = -2.5f, Y = -2.0f });
        return dict;
    }
}

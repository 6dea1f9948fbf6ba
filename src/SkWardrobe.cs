/*
 * Keeps a character's owned clothing as per-instance items, one list per wardrobe category, and
 * adds items to it on the client side. Each item carries a cloth id, a database cloth-type string,
 * optional affix rolls and a uuid. GetList maps a cloth type to its list, creating any missing
 * lists first, and the add methods use it to replace an item with the same uuid or to append. Left
 * and right gloves share one list, as do left and right shoes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class SkClothAffixRoll
{
    public string AffixId;
    public int ValuePercent;
}

[Serializable]
public class SkWardrobeItem
{
    public string Uuid;
    public int ClothId;
    public string ClothType;
    public List<SkClothAffixRoll> Affixes;
    public int CatalogVersion;
    public long RollSeed;

    /// <summary>
    /// Kept out of JSON because it is computed from Affixes; false when the list is null or empty.
    /// </summary>
    [JsonIgnore]
    public bool HasAffixes => Affixes != null && Affixes.Count > 0;

    // Migration helper: old payload had only int ids.
    public static SkWardrobeItem FromLegacyUnlock(int clothId, string clothType)
    {
        // Leaves Uuid null, so the add methods never match it against an existing entry and always
        // append it.
        return new SkWardrobeItem
        {
            Uuid = null,
            ClothId = clothId,
            ClothType = clothType,
            Affixes = new List<SkClothAffixRoll>(),
            CatalogVersion = 0,
            RollSeed = 0
        };
    }

    // Frontend-only placeholder entries where a backend uuid isn't available.
    public static SkWardrobeItem SyntheticCosmetic(int clothId, string clothType, string syntheticUuidPrefix = "temp")
    {
        // Builds the uuid from prefix, type string and id: prefix "temp", type "hat" and id 5 give
        // "temp_hat_5". Adding the same cloth twice therefore replaces the entry rather than
        // duplicating it.
        return new SkWardrobeItem
        {
            Uuid = $"{syntheticUuidPrefix}_{clothType}_{clothId}",
            ClothId = clothId,
            ClothType = clothType,
            Affixes = new List<SkClothAffixRoll>(),
            CatalogVersion = 0,
            RollSeed = 0
        };
    }
}

[Serializable]
public class SkWardrobe
{
    public List<SkWardrobeItem> hats;
    public List<SkWardrobeItem> capes;
    public List<SkWardrobeItem> tshirts;
    public List<SkWardrobeItem> haircups;
    public List<SkWardrobeItem> pants;
    public List<SkWardrobeItem> shoes; // merged left_shoe + right_shoe
    public List<SkWardrobeItem> gloves; // merged left_glove + right_glove
    public List<SkWardrobeItem> glasses;
    public List<SkWardrobeItem> tattoos;

    /// <summary>
    /// Only fills lists that are null, as after reading a payload that lacks a category; existing
    /// contents are kept.
    /// </summary>
    public void EnsureLists()
    {
        hats ??= new List<SkWardrobeItem>();
        capes ??= new List<SkWardrobeItem>();
        tshirts ??= new List<SkWardrobeItem>();
        haircups ??= new List<SkWardrobeItem>();
        pants ??= new List<SkWardrobeItem>();
        shoes ??= new List<SkWardrobeItem>();
        gloves ??= new List<SkWardrobeItem>();
        glasses ??= new List<SkWardrobeItem>();
        tattoos ??= new List<SkWardrobeItem>();
    }

    /// <summary>
    /// Returns the live list, so additions through it change the wardrobe. Returns null for any
    /// type not listed, which each add method below checks.
    /// </summary>
    public List<SkWardrobeItem> GetList(EnumClothType enumClothType)
    {
        EnsureLists();
        switch (enumClothType)
        {
            case EnumClothType.HAT: return hats;
            case EnumClothType.HAIRCUP: return haircups;
            case EnumClothType.GLASSES: return glasses;
            case EnumClothType.CAPE: return capes;
            case EnumClothType.TSHIRT: return tshirts;
            case EnumClothType.RIGHT_GLOVE:
            case EnumClothType.LEFT_GLOVE: return gloves;
            case EnumClothType.PANTS: return pants;
            case EnumClothType.RIGHT_SHOE:
            case EnumClothType.LEFT_SHOE: return shoes;
            case EnumClothType.TATTOO_FACE: return tattoos;
            default: return null;
        }
    }

    public void AddInstanceFrontendOnly(SkWardrobeItem item)
    {
        if (item == null) return;
        // The list is chosen from the item's own ClothType string. A matching uuid replaces the
        // entry in place, while a null or empty uuid is always appended, even beside an equal
        // item.
        EnumClothType enumClothType = SvWardrobe.DbClothTypeToEnum(item.ClothType);
        var list = GetList(enumClothType);
        if (list == null) return;
        if (!string.IsNullOrEmpty(item.Uuid))
        {
            for (int i = 0; i < list.Count; i++)
            {
                var content = list[i];
                if (content != null && content.Uuid == item.Uuid)
                {
                    list[i] = item;
                    return;
                }
            }
        }
        list.Add(item);
    }

    public void AddInstanceFrontendOnly(EnumClothType enumClothType, SkWardrobeItem item)
    {
        if (item == null) return;
        // Rewrites ClothType to match the given category, keeping the old value if conversion
        // gives null. The item is changed even when it is then dropped because the category has no
        // list.
        item.ClothType = SvWardrobe.EnumClothTypeToDb(enumClothType) ?? item.ClothType;
        var list = GetList(enumClothType);
        if (list == null) return;
        if (!string.IsNullOrEmpty(item.Uuid))
        {
            for (int i = 0; i < list.Count; i++)
            {
                var content = list[i];
                if (content != null && content.Uuid == item.Uuid)
                {
                    list[i] = item;
                    return;
                }
            }
        }
        list.Add(item);
    }

    // Helper for frontend-only initial cosmetic seeding.
    public void AddIfNotExistsFrontendOnly(EnumClothType enumClothType, int idCloth)
    {
        // Deduplicates by ClothId, not uuid, so any existing instance of that cloth, with or
        // without affixes, blocks the legacy entry.
        var list = GetList(enumClothType);
        if (list == null) return;
        for (int i = 0; i < list.Count; i++)
        {
            var content = list[i];
            if (content != null && content.ClothId == idCloth)
                return;
        }
        list.Add(SkWardrobeItem.FromLegacyUnlock(idCloth, SvWardrobe.EnumClothTypeToDb(enumClothType)));
    }
}

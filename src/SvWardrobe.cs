/*
 * Holds one character's wardrobe as eight item lists, one per cloth slot, each keyed by a
 * lowercase database string. The static helpers map those strings to EnumClothType.
 * fillFromApiCall loads the lists from JSON, which may be a legacy comma-separated id string or an
 * array of item objects, and AddInstance files single items by their ClothType. exportToSocket
 * hands out copied lists plus role- or rank-based synthetic "king" items. ToSkWardrobe shares the
 * live lists, and ToWardrobeJObject writes every slot back as a JSON array under the same keys.
 * The lists are public fields, so every reader guards against null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class SvWardrobe
{
    /// <summary>
    /// These strings are both the JSON keys read and written for each slot and the ClothType values
    /// stored on items, so renaming one changes which data is found.
    /// </summary>
    public const string DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAT = "hat";
    public const string DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAIRCUP = "haircup";
    public const string DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLASSES = "glasses";
    public const string DB_CLOTH_TYPE_CHARACTER_WARDROBE_CAPE = "cape";
    public const string DB_CLOTH_TYPE_CHARACTER_WARDROBE_TSHIRT = "tshirt";
    public const string DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLOVES = "gloves";
    public const string DB_CLOTH_TYPE_CHARACTER_WARDROBE_PANT = "pant";
    public const string DB_CLOTH_TYPE_CHARACTER_WARDROBE_SHOES = "shoes";

    public const int KING_HAT_ANIMATE_FRAME_ID = 6;
    public const int KING_TSHIRT_ANIMATE_FRAME_ID = 13;
    public const int KING_PANTS_ANIMATE_FRAME_ID = 10;

    public static bool IsWardrobeClothType(string type)
    {
        // Matching is exact and case-sensitive: "Hat" or " hat" returns false, as do null and
        // empty.
        if (string.IsNullOrEmpty(type))
            return false;
        return type == DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAT
            || type == DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAIRCUP
            || type == DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLASSES
            || type == DB_CLOTH_TYPE_CHARACTER_WARDROBE_CAPE
            || type == DB_CLOTH_TYPE_CHARACTER_WARDROBE_TSHIRT
            || type == DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLOVES
            || type == DB_CLOTH_TYPE_CHARACTER_WARDROBE_PANT
            || type == DB_CLOTH_TYPE_CHARACTER_WARDROBE_SHOES;
    }

    public static string EnumClothTypeToDb(EnumClothType clothType)
    {
        switch (clothType)
        {
            case EnumClothType.HAT:
                return DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAT;
            case EnumClothType.HAIRCUP:
                return DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAIRCUP;
            case EnumClothType.GLASSES:
                return DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLASSES;
            case EnumClothType.CAPE:
                return DB_CLOTH_TYPE_CHARACTER_WARDROBE_CAPE;
            case EnumClothType.TSHIRT:
                return DB_CLOTH_TYPE_CHARACTER_WARDROBE_TSHIRT;
            // Left and right variants collapse to one database string, so the side is lost when
            // the type is stored.
            case EnumClothType.RIGHT_GLOVE:
            case EnumClothType.LEFT_GLOVE:
                return DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLOVES;
            case EnumClothType.PANTS:
                return DB_CLOTH_TYPE_CHARACTER_WARDROBE_PANT;
            case EnumClothType.RIGHT_SHOE:
            case EnumClothType.LEFT_SHOE:
                return DB_CLOTH_TYPE_CHARACTER_WARDROBE_SHOES;
            default:
                // Any value without a case, UNKNOW included, yields null, which callers must
                // handle before using the string as a key.
                return null;
        }
    }

    public static EnumClothType DbClothTypeToEnum(string clothType)
    {
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAT)
            return EnumClothType.HAT;
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAIRCUP)
            return EnumClothType.HAIRCUP;
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLASSES)
            return EnumClothType.GLASSES;
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_CAPE)
            return EnumClothType.CAPE;
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_TSHIRT)
            return EnumClothType.TSHIRT;
        // Stored gloves and shoes always come back as the left variant. RIGHT_SHOE maps to "shoes"
        // and back to LEFT_SHOE.
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLOVES)
            return EnumClothType.LEFT_GLOVE;
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_PANT)
            return EnumClothType.PANTS;
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_SHOES)
            return EnumClothType.LEFT_SHOE;
        // Null and unrecognized strings fall through every comparison and return UNKNOW.
        return EnumClothType.UNKNOW;
    }

    public void fillFromApiCall(JObject jObjectWardrobe)
    {
        // Each slot is replaced wholesale by a fresh non-null list. Earlier contents are
        // discarded, and a missing key leaves that slot empty.
        hats = getItemsPerClothType(jObjectWardrobe, DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAT);
        haircups = getItemsPerClothType(jObjectWardrobe, DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAIRCUP);
        glasses = getItemsPerClothType(jObjectWardrobe, DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLASSES);
        capes = getItemsPerClothType(jObjectWardrobe, DB_CLOTH_TYPE_CHARACTER_WARDROBE_CAPE);
        tshirts = getItemsPerClothType(jObjectWardrobe, DB_CLOTH_TYPE_CHARACTER_WARDROBE_TSHIRT);
        gloves = getItemsPerClothType(jObjectWardrobe, DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLOVES);
        pants = getItemsPerClothType(jObjectWardrobe, DB_CLOTH_TYPE_CHARACTER_WARDROBE_PANT);
        shoes = getItemsPerClothType(jObjectWardrobe, DB_CLOTH_TYPE_CHARACTER_WARDROBE_SHOES);
    }

    public void AddInstance(SkWardrobeItem item)
    {
        // Items without a ClothType are ignored silently. So are items whose ClothType matches no
        // slot, since GetListForClothType returns null for those.
        if (item == null || string.IsNullOrEmpty(item.ClothType))
            return;
        List<SkWardrobeItem> list = GetListForClothType(item.ClothType);
        if (list == null)
            return;
        // Affixes is normalized to an empty list so later readers can iterate it without a null
        // check.
        if (item.Affixes == null)
            item.Affixes = new List<SkClothAffixRoll>();
        // No duplicate check: adding the same item twice stores it twice.
        list.Add(item);
    }

    public List<SkWardrobeItem> GetListForClothType(string clothType)
    {
        // Returns the live list, so additions made by the caller change this wardrobe. A slot
        // nulled from outside is recreated and stored again here.
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAT)
            return hats ?? (hats = new List<SkWardrobeItem>());
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAIRCUP)
            return haircups ?? (haircups = new List<SkWardrobeItem>());
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLASSES)
            return glasses ?? (glasses = new List<SkWardrobeItem>());
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_CAPE)
            return capes ?? (capes = new List<SkWardrobeItem>());
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_TSHIRT)
            return tshirts ?? (tshirts = new List<SkWardrobeItem>());
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLOVES)
            return gloves ?? (gloves = new List<SkWardrobeItem>());
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_PANT)
            return pants ?? (pants = new List<SkWardrobeItem>());
        if (clothType == DB_CLOTH_TYPE_CHARACTER_WARDROBE_SHOES)
            return shoes ?? (shoes = new List<SkWardrobeItem>());
        return null;
    }

    public int CountAllItems()
    {
        // Null slots count as zero, so this total never fails on partly cleared state.
        return CountOrZero(hats)
               + CountOrZero(haircups)
               + CountOrZero(glasses)
               + CountOrZero(capes)
               + CountOrZero(tshirts)
               + CountOrZero(gloves)
               + CountOrZero(pants)
               + CountOrZero(shoes);
    }

    public static List<SkWardrobeItem> getItemsPerClothType(JObject jObjectWardrobe, string clothTypeKey)
    {
        // A missing key or a null wardrobe gives an empty list, never null.
        if (jObjectWardrobe == null || jObjectWardrobe[clothTypeKey] == null)
            return new List<SkWardrobeItem>();

        JToken jt = jObjectWardrobe[clothTypeKey];
        // Legacy format: a comma-separated string of numeric ids, each turned into an item by
        // FromLegacyUnlock.
        if (jt.Type == JTokenType.String)
        {
            string csv = (string)jt;
            if (string.IsNullOrEmpty(csv))
                return new List<SkWardrobeItem>();
            List<SkWardrobeItem> legacyList = new List<SkWardrobeItem>();
            string[] parts = csv.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                int num;
                // Example: "3, 7,,x,0" splits into "3", " 7", "x" and "0". After trimming, 3 and 7
                // become items, "x" fails to parse and 0 is skipped.
                if (int.TryParse(parts[i].Trim(), out num) && num != 0)
                    legacyList.Add(SkWardrobeItem.FromLegacyUnlock(num, clothTypeKey));
            }

            return legacyList;
        }

        if (jt.Type == JTokenType.Array)
        {
            // Elements deserialized as null stay in the list. The checks below skip them instead
            // of removing them.
            List<SkWardrobeItem> list = jt.ToObject<List<SkWardrobeItem>>() ?? new List<SkWardrobeItem>();
            for (int i = 0; i < list.Count; i++)
            {
                // Items saved without a ClothType inherit the key they were stored under.
                if (list[i] != null && string.IsNullOrEmpty(list[i].ClothType))
                    list[i].ClothType = clothTypeKey;
                if (list[i] != null && list[i].Affixes == null)
                    list[i].Affixes = new List<SkClothAffixRoll>();
            }

            return list;
        }

        // Any other token type, such as a number, an object or a JSON null value, is treated as an
        // empty slot.
        return new List<SkWardrobeItem>();
    }

    public SkWardrobe exportToSocket(EnumUserRole role, int rank)
    {
        // The copies let the synthetic items below be added without touching the stored lists.
        List<SkWardrobeItem> hatsAux = CloneItems(hats);
        List<SkWardrobeItem> haircupsAux = CloneItems(haircups);
        List<SkWardrobeItem> glassesAux = CloneItems(glasses);
        List<SkWardrobeItem> capesAux = CloneItems(capes);
        List<SkWardrobeItem> tShirtsAux = CloneItems(tshirts);
        List<SkWardrobeItem> glovesAux = CloneItems(gloves);
        List<SkWardrobeItem> pantsAux = CloneItems(pants);
        List<SkWardrobeItem> shoesAux = CloneItems(shoes);

        // The admin check comes first, so an admin of any rank gets the hat, tshirt and pants
        // exactly once. Non-admins ranked 1 to 3 get only the hat. Rank 0, negative ranks and
        // ranks above 3 get nothing extra.
        if (role == EnumUserRole.ADMIN)
        {
            hatsAux.Add(SkWardrobeItem.SyntheticCosmetic(5, DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAT, "king"));
            tShirtsAux.Add(SkWardrobeItem.SyntheticCosmetic(12, DB_CLOTH_TYPE_CHARACTER_WARDROBE_TSHIRT, "king"));
            pantsAux.Add(SkWardrobeItem.SyntheticCosmetic(9, DB_CLOTH_TYPE_CHARACTER_WARDROBE_PANT, "king"));
        }
        else if (rank > 0 && rank <= 3)
        {
            hatsAux.Add(SkWardrobeItem.SyntheticCosmetic(5, DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAT, "king"));
        }

        return new SkWardrobe
        {
            hats = hatsAux,
            haircups = haircupsAux,
            glasses = glassesAux,
            capes = capesAux,
            tshirts = tShirtsAux,
            gloves = glovesAux,
            pants = pantsAux,
            shoes = shoesAux
        };
    }

    static List<SkWardrobeItem> CloneItems(List<SkWardrobeItem> source)
    {
        // The copy is shallow: a new list holding the same item objects, so edits to an item show
        // in both lists. Null or empty input gives a fresh empty list.
        if (source == null || source.Count == 0)
            return new List<SkWardrobeItem>();
        return new List<SkWardrobeItem>(source);
    }

    public SkWardrobe ToSkWardrobe()
    {
        // Unlike exportToSocket, nothing is copied and no synthetic items are added. The result
        // shares this wardrobe's non-null lists, so changes flow both ways. A null slot gets a new
        // empty list that is not stored back.
        return new SkWardrobe
        {
            hats = hats ?? new List<SkWardrobeItem>(),
            haircups = haircups ?? new List<SkWardrobeItem>(),
            glasses = glasses ?? new List<SkWardrobeItem>(),
            capes = capes ?? new List<SkWardrobeItem>(),
            tshirts = tshirts ?? new List<SkWardrobeItem>(),
            gloves = gloves ?? new List<SkWardrobeItem>(),
            pants = pants ?? new List<SkWardrobeItem>(),
            shoes = shoes ?? new List<SkWardrobeItem>()
        };
    }

    public static JObject ToWardrobeJObject(SvWardrobe wardrobe)
    {
        JObject jObject = new JObject();
        // A null wardrobe produces an empty object, so fillFromApiCall on that result leaves every
        // slot empty.
        if (wardrobe == null)
            return jObject;
        // Every slot is written as an array, even if it was loaded from the legacy string. Reading
        // it back takes the array branch of getItemsPerClothType.
        jObject[DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAT] = JArray.FromObject(wardrobe.hats ?? new List<SkWardrobeItem>());
        jObject[DB_CLOTH_TYPE_CHARACTER_WARDROBE_HAIRCUP] = JArray.FromObject(wardrobe.haircups ?? new List<SkWardrobeItem>());
        jObject[DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLASSES] = JArray.FromObject(wardrobe.glasses ?? new List<SkWardrobeItem>());
        jObject[DB_CLOTH_TYPE_CHARACTER_WARDROBE_CAPE] = JArray.FromObject(wardrobe.capes ?? new List<SkWardrobeItem>());
        jObject[DB_CLOTH_TYPE_CHARACTER_WARDROBE_TSHIRT] = JArray.FromObject(wardrobe.tshirts ?? new List<SkWardrobeItem>());
        jObject[DB_CLOTH_TYPE_CHARACTER_WARDROBE_GLOVES] = JArray.FromObject(wardrobe.gloves ?? new List<SkWardrobeItem>());
        jObject[DB_CLOTH_TYPE_CHARACTER_WARDROBE_PANT] = JArray.FromObject(wardrobe.pants ?? new List<SkWardrobeItem>());
        jObject[DB_CLOTH_TYPE_CHARACTER_WARDROBE_SHOES] = JArray.FromObject(wardrobe.shoes ?? new List<SkWardrobeItem>());
        return jObject;
    }

    public override string ToString()
    {
        // Only per-slot counts are shown, not item details, with null slots shown as 0.
        return "hats: "
               + CountOrZero(hats)
               + " haircups: "
               + CountOrZero(haircups)
               + " glasses: "
               + CountOrZero(glasses)
               + " capes: "
               + CountOrZero(capes)
               + " tshirts: "
               + CountOrZero(tshirts)
               + " gloves: "
               + CountOrZero(gloves)
               + " pants: "
               + CountOrZero(pants)
               + " shoes: "
               + CountOrZero(shoes);
    }

    static int CountOrZero(List<SkWardrobeItem> list)
    {
        return list != null ? list.Count : 0;
    }

    /// <summary>
    /// The fields start non-null, but callers can assign null to them. The methods above guard with
    /// ?? or CountOrZero for that reason.
    /// </summary>
    public List<SkWardrobeItem> hats = new List<SkWardrobeItem>();
    public List<SkWardrobeItem> haircups = new List<SkWardrobeItem>();
    public List<SkWardrobeItem> glasses = new List<SkWardrobeItem>();
    public List<SkWardrobeItem> capes = new List<SkWardrobeItem>();
    public List<SkWardrobeItem> tshirts = new List<SkWardrobeItem>();
    public List<SkWardrobeItem> gloves = new List<SkWardrobeItem>();
    public List<SkWardrobeItem> pants = new List<SkWardrobeItem>();
    public List<SkWardrobeItem> shoes = new List<SkWardrobeItem>();
}

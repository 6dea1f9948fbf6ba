/*
 * Defines serializable records for characters, pets, inventory items, logins, guilds and guild
 * invites. It also holds static catalogs for guild rules, supported locales and marketplace fees.
 * Inventory items keep free-form JSON in metadata: ReadMetadataIfExists parses a single key, and
 * UpdateMetadata parses the JSON, sets a key and writes the whole string back. The tool durability
 * routine chains these two calls to wear one tool down. Pet food lists are also JSON strings
 * decoded on demand. The catalog methods compute results only from their arguments, constants and
 * the fixed locale table, so they can be called in any order.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

public class GdbModels
{
	public GdbModels()
	{
    }
}

[Serializable]
public class GdbCharacterPet
{
    public string uuid;
    public string playername;
    public string race;
    public string skin_config;
    public int eye_style;
    public float eye_hue;
    public int xp;
    public float current_hp;
    public int gender;
    /// <summary>
    /// 0 and 1 count as team slots and -1 as storage; any other value, such as 2, makes both
    /// IsOnTeam and IsInStorage false.
    /// </summary>
    public int team_slot;
    public int storage_order;
    public int seed;

    /// <summary>
    /// Runtime-only value, excluded from serialization by the attribute.
    /// </summary>
    [System.NonSerialized]
    public DateTime LastDamagedAtUtc;

    public string fav_food_json;
    public string usual_food_json;
    public string skills_json;
    public string spells_json;
    public string created_at;

    public bool IsOnTeam()
    {
        return team_slot >= 0 && team_slot < 2;
    }

    public bool IsInStorage()
    {
        return team_slot == -1;
    }

    public bool IsAlive()
    {
        // Strictly above zero, so a pet at exactly 0 HP counts as dead.
        return current_hp > 0;
    }

    /// <summary>
    /// Max HP and level are not stored; both are recomputed from xp through GameFormula on each
    /// call, so changing xp changes them immediately.
    /// </summary>
    public float GetMaxHP()
    {
        return GameFormula.GetPetLifeFromXP(xp);
    }

    public int GetLevel()
    {
        return GameFormula.GetLevelFromXP(xp);
    }

    public GdbCharacterInventoryItem[] GetFavFoodItems()
    {
        // As with the room pet's food getters, null, empty, a JSON null or malformed text yields
        // an empty array.
        if (string.IsNullOrEmpty(fav_food_json))
            return new GdbCharacterInventoryItem[0];

        try
        {
            return JsonConvert.DeserializeObject<GdbCharacterInventoryItem[]>(fav_food_json)
                ?? new GdbCharacterInventoryItem[0];
        }
        catch
        {
            return new GdbCharacterInventoryItem[0];
        }
    }

    public GdbCharacterInventoryItem[] GetUsualFoodItems()
    {
        if (string.IsNullOrEmpty(usual_food_json))
            return new GdbCharacterInventoryItem[0];

        try
        {
            return JsonConvert.DeserializeObject<GdbCharacterInventoryItem[]>(usual_food_json)
                ?? new GdbCharacterInventoryItem[0];
        }
        catch
        {
            return new GdbCharacterInventoryItem[0];
        }
    }


}

[Serializable]
public class GdbCharacterInventoryItem
{
    public string uuid;
    public string playername;
    public string type;
    public int sprite_id;
    public int quantity;
    public string metadata;
    public int order_index;

    /// <summary>
    /// Casts the enum to its int value and uses the int overload.
    /// </summary>
    public static GdbCharacterInventoryItem OneRessourceItem(EnumRessourcesSpriteId sprite_id)
    {
        return OneRessourceItem((int)sprite_id);
    }



    /// <summary>
    /// Returns one resource item for the given sprite id if a resource setting exists for it.
    /// Else returns null
    /// </summary>
    /// <param name="sprite_id"></param>
    /// <returns>GdbCharacterInventoryItem</returns>
    public static GdbCharacterInventoryItem OneRessourceItem(int sprite_id)
    {
        // Only sprite ids configured with type "resource" qualify; any other id gives null, so
        // callers must check before adding the item.
        var ressourceInventoryItemSetting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", sprite_id);

        if (ressourceInventoryItemSetting == null)
            return null;

        // The new item is created with quantity 1.
        return InventoryItemSetting.CreateGdbCharacterInventoryItem(sprite_id, 1);
    }

    /// <summary>
    /// Walks the JSON metadata blob and tries to convert the requested MetadataInventoryItemKey value
    /// to whatever the requested valueType is (see MetadataValueType enum). A MetadataValueType.String
    /// merely dumps the raw JSON token string; Float/Int are parsed and return null
    /// on failure. No key match or empty metadata also yields null — callers relying on defaults
    /// should coalesce with a fallback.
    /// </summary>
    public object ReadMetadataIfExists(string MetadataInventoryItemKey, MetadataValueType valueType)
    {
        return ReadMetadataIfExists(metadata, MetadataInventoryItemKey, valueType);
    }

    public static object ReadMetadataIfExists(string metadata, string MetadataInventoryItemKey, MetadataValueType valueType)
    {
        if (!string.IsNullOrEmpty(metadata))
        {
            try
            {
                // Parse errors, including metadata that is valid JSON but not an object, land in
                // the empty catch and give null.
                JObject jsonObject = JObject.Parse(metadata);

                // Lookup is by exact key. The token's text is parsed for Float and Int, so a
                // stored number or a numeric string both work; a failed parse breaks out and
                // returns null.
                if (jsonObject[MetadataInventoryItemKey] != null)
                {
                    // Get the value based on the specified type
                    string stringValue = jsonObject[MetadataInventoryItemKey].ToString();

                    // A valueType not handled here falls through the switch to the null return.
                    switch (valueType)
                    {
                        case MetadataValueType.Float:
                            if (float.TryParse(stringValue, out float floatValue))
                                return floatValue;
                            break;

                        case MetadataValueType.Int:
                            if (int.TryParse(stringValue, out int intValue))
                                return intValue;
                            break;

                        case MetadataValueType.String:
                            return stringValue;
                    }
                }
            }
            catch { }
        }

        return null;
    }

    /// <summary>
    /// Returns a JObject of currently existing metadata - contains an empty one if it does not exist yet. Use like GetMetadataObjectForUpdate().MetdataValue = 12; -> guaranteed not to be nil
    /// </summary>
    /// <returns></returns>
    public JObject GetMetadataObjectForUpdate()
    {
        // The result is a separate object: changing it does not touch metadata until its ToString
        // is assigned back, as UpdateMetadata does.
        if (string.IsNullOrEmpty(metadata))
        {
            return new JObject();
        }

        try
        {
            return JObject.Parse(metadata);
        }
        catch { }
        // Unparseable metadata is treated as empty, so the next UpdateMetadata replaces it with an
        // object holding only the new key.
        return new JObject();
    }

    /// <summary>
    /// Adds a key with the value to the metadata... or replaces the value of an existing key with value.
    /// </summary>
    /// <param name="MetadataInventoryItemKey"></param>
    /// <param name="value"></param>
    public void UpdateMetadata(string MetadataInventoryItemKey, object value)
    {
        JObject jsonObject = GetMetadataObjectForUpdate();

        // The indexer adds the key or overwrites its value while keeping other keys. For example,
        // metadata holding durability 50 updated with ("durability", 40f) then holds durability
        // 40.0.
        jsonObject[MetadataInventoryItemKey] = JToken.FromObject(value);

        metadata = jsonObject.ToString();
    }
}

public class GdbCharacterInventoryItemLocalManager
{
    /// <summary>
    /// Reduces durability of the lowest-durability tool by the tool's percentageDurabilityForEachUse.
    /// </summary>
    public static void UpdateToolDurabilityOnHarvestStart(System.Collections.Generic.List<GdbCharacterInventoryItem> inventoryItems, int toolSpriteId)
    {
        // Guard Case: Tool has no durability loss configured or durability is <= 0
        var toolSetting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", toolSpriteId);
        // The tool's setting is looked up as type "resource"; without a positive
        // percentageDurabilityForEachUse nothing changes.
        if (toolSetting == null || toolSetting.percentageDurabilityForEachUse == null || toolSetting.percentageDurabilityForEachUse.Value <= 0)
        {
            return;
        }

        // Get all tools with matching sprite_id
        var allTools = inventoryItems
            .Where(item => item.sprite_id == toolSpriteId && item.type == "resource")
            .ToList();

        if (allTools.Count == 0)
        {
            return; // No tool available
        }

        // Find the tool with lowest current durability (most damaged)
        GdbCharacterInventoryItem bestTool = null;
        float lowestDurability = float.MaxValue;

        foreach (var tool in allTools)
        {
            float currentDurability = 100f; // Default to 100%
            // A tool without a durability key, or with one that does not parse as float, counts as
            // 100.
            currentDurability = (float)(tool.ReadMetadataIfExists("durability", MetadataValueType.Float) ?? currentDurability);

            // Strict less-than keeps the first tool in list order on ties. Example: durabilities
            // 100 (no key), 60 and 35 select the one at 35.
            if (currentDurability < lowestDurability)
            {
                lowestDurability = currentDurability;
                bestTool = tool;
            }
        }

        if (bestTool == null)
        {
            return;
        }

        // Calculate new durability
        float loss = (float)toolSetting.percentageDurabilityForEachUse.Value;
        // With a loss of 10, 35 becomes 25. With a loss of 40 it would reach -5 and is floored to
        // 0 below.
        float newDurability = lowestDurability - loss;

        // Floor at 0%
        if (newDurability < 0f)
        {
            // The chosen item is updated in place inside the caller's list; nothing is returned
            // and other tools of the same sprite stay as they were.
            newDurability = 0f;
        }

        // Update the metadata
        bestTool.UpdateMetadata("durability", newDurability);

    }
}

[Serializable]
public class GdbLoginUser
{
    public string uuid;
    public string email;
    public string username;
    public string playername;
    public string passwordHash;
    public int premium_type;
    public int gender;
    public bool is_banned;
    public string country_code;
}

[Serializable]
public class GdbCharacterRow
{
    public string playername;
    public float current_x;
    public float current_y;
    public string room;
    public int money;
    public int techtron;
    public string skin_config;
    public int gender;
    public int xp;
    public float hp;
    public float energy;
}

public static class GuildCatalog
{
    /// <summary>
    /// The name, tag and motd limits below are enforced by TryNormalizeName, TryNormalizeTag and
    /// NormalizeMotd.
    /// </summary>
    public const int MaxMembers = 20;
    public const int MinNameLength = 3;
    public const int MaxNameLength = 24;
    public const int MinTagLength = 2;
    public const int MaxTagLength = 5;
    public const int MaxMotdLength = 200;
    public const int InviteExpireHours = 72;

    /// <summary>
    /// Roles are ordered integers and permission checks compare with &gt;=, so a higher number has
    /// at least the rights of a lower one.
    /// </summary>
    public const int RoleMember = 1;
    public const int RoleOfficer = 2;
    public const int RoleLeader = 3;

    public const string PermInvite = "invite";
    public const string PermKick = "kick";
    public const string PermSetMotd = "set_motd";
    public const string PermSetRole = "set_role";
    public const string PermDisband = "disband";
    public const string PermTransferLeader = "transfer_leader";

    public static string RoleLabel(int role)
    {
        switch (role)
        {
            // Any value other than 3 or 2, including 1, 0 or unknown numbers, is labelled Member.
            case RoleLeader: return "Leader";
            case RoleOfficer: return "Officer";
            default: return "Member";
        }
    }

    public static bool HasPermission(int role, string perm)
    {
        // Unknown or empty permission names are denied. Officers (2) and above may invite, kick
        // and set the motd, while set_role, disband and transfer_leader need 3 or more.
        if (string.IsNullOrEmpty(perm)) return false;
        switch (perm)
        {
            case PermInvite:
            case PermKick:
            case PermSetMotd:
                return role >= RoleOfficer;
            case PermSetRole:
            case PermDisband:
            case PermTransferLeader:
                return role >= RoleLeader;
            default:
                return false;
        }
    }

    /// <summary>
    /// Leaders can kick anyone except leaders. Officers can kick members only.
    /// </summary>
    public static bool CanKick(int actorRole, int targetRole)
    {
        // Examples: a leader kicking an officer is allowed, an officer kicking an officer or
        // anyone kicking a leader is refused, and a member actor is refused outright.
        if (actorRole < RoleOfficer) return false;
        if (targetRole >= RoleLeader) return false;
        if (actorRole == RoleOfficer && targetRole >= RoleOfficer) return false;
        return true;
    }

    /// <summary>
    /// Names allow ASCII letters, digits, space, underscore, hyphen and apostrophe; tags allow only
    /// letters and digits.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex NameRegex =
        new System.Text.RegularExpressions.Regex(@"^[A-Za-z0-9 _\-']+$", System.Text.RegularExpressions.RegexOptions.Compiled);
    private static readonly System.Text.RegularExpressions.Regex TagRegex =
        new System.Text.RegularExpressions.Regex(@"^[A-Za-z0-9]+$", System.Text.RegularExpressions.RegexOptions.Compiled);

    public static bool TryNormalizeName(string raw, out string name, out string error)
    {
        name = null;
        error = null;
        if (string.IsNullOrWhiteSpace(raw))
        {
            error = "Guild name required.";
            return false;
        }
        // Trimming happens before the length check, so "  Iron Wolves  " is accepted as the
        // 11-character "Iron Wolves". On later failures, name still holds the trimmed text.
        name = raw.Trim();
        if (name.Length < MinNameLength || name.Length > MaxNameLength)
        {
            error = $"Guild name must be {MinNameLength}-{MaxNameLength} chars.";
            return false;
        }
        if (!NameRegex.IsMatch(name))
        {
            error = "Guild name: letters, numbers, space, _ - ' only.";
            return false;
        }
        return true;
    }

    public static bool TryNormalizeTag(string raw, out string tag, out string error)
    {
        tag = null;
        error = null;
        if (string.IsNullOrWhiteSpace(raw))
        {
            error = "Guild tag required.";
            return false;
        }
        // Uppercased before the pattern check, so " ab1 " is accepted as "AB1".
        tag = raw.Trim().ToUpperInvariant();
        if (tag.Length < MinTagLength || tag.Length > MaxTagLength)
        {
            error = $"Guild tag must be {MinTagLength}-{MaxTagLength} chars.";
            return false;
        }
        if (!TagRegex.IsMatch(tag))
        {
            error = "Guild tag: letters and numbers only.";
            return false;
        }
        return true;
    }

    public static string NormalizeMotd(string raw)
    {
        if (string.IsNullOrEmpty(raw)) return "";
        string t = raw.Trim();
        // Null or empty gives "", otherwise the text is trimmed and cut to its first 200 chars;
        // this never fails.
        if (t.Length > MaxMotdLength) t = t.Substring(0, MaxMotdLength);
        return t;
    }

    public static bool IsAssignableRole(int role)
    {
        // Leader (3) does not pass this check; only 1 and 2 do.
        return role == RoleMember || role == RoleOfficer;
    }
}

[Serializable]
public class GdbGuild
{
    public string uuid;
    public string name;
    public string tag;
    public string motd;
    public string leader_playername;
    public string created_at;
    public int member_count;
}

[Serializable]
public class GdbGuildMember
{
    public string guild_uuid;
    public string playername;
    public int role;
    public string joined_at;
    public bool is_online;
}

[Serializable]
public class GdbGuildInvite
{
    public string guild_uuid;
    public string guild_name;
    public string guild_tag;
    public string playername;
    public string invited_by;
    public string created_at;
}

public static class LocaleCatalog
{
    /// <summary>
    /// Authoritative list of supported locales. Append new entries here to onboard a new language.
    /// </summary>
    public static readonly LocaleInfo[] All = new LocaleInfo[]
    {
        new LocaleInfo("en",    "English",                 "gb", "register", "play", "login", true),
        new LocaleInfo("fr",    "Français",                "fr", "inscription", "jouer", "connexion", true),
        new LocaleInfo("de",    "Deutsch",                 "de", "registrieren", "spielen", "anmelden", false),
        new LocaleInfo("es",    "Español",                 "es", "registro", "jugar", "iniciar-sesion", false),
        new LocaleInfo("pt",    "Português",               "br", "cadastro", "jogar", "entrar", true),
        new LocaleInfo("it",    "Italiano",                "it", "registrati", "gioca", "accedi", false),
        new LocaleInfo("pl",    "Polski",                  "pl", "rejestracja", "graj", "zaloguj", false),
        new LocaleInfo("ru",    "Русский",                 "ru", "registraciya", "igrat", "vhod", false),
        new LocaleInfo("tr",    "Türkçe",                  "tr", "kayit", "oyna", "giris", false),
        new LocaleInfo("id",    "Bahasa Indonesia",        "id", "daftar", "main", "masuk", false),
        new LocaleInfo("vi",    "Tiếng Việt",              "vn", "dang-ky", "choi", "dang-nhap", false),
        new LocaleInfo("th",    "ไทย",                     "th", "samakchik", "len", "khao-su", false),
        new LocaleInfo("zh-cn", "简体中文",                "cn", "zhuce", "wan", "denglu", false),
        new LocaleInfo("zh-tw", "繁體中文（台灣）",          "tw", "zhuce", "wan", "denglu", false),
        new LocaleInfo("zh-hk", "繁體中文（香港）",          "hk", "zhuce", "wan", "denglu", false),
    };

    /// <summary>
    /// Builds a new array on every access, so callers may change it without touching All.
    /// </summary>
    public static string[] Codes
    {
        get { var r = new string[All.Length]; for (int i = 0; i < All.Length; i++) r[i] = All[i].Code; return r; }
    }

    public static string[] NativeNames
    {
        get { var r = new string[All.Length]; for (int i = 0; i < All.Length; i++) r[i] = All[i].NativeName; return r; }
    }

    public static bool IsSupported(string code)
    {
        LocaleInfo ignored;
        return TryGet(Normalize(code), out ignored);
    }

    /// <summary>
    /// Normalize a raw culture code ("pt-BR", "fr-CA", "zh-Hans", "sv-SE") to a supported code.
    /// Chinese script variants collapse into regional: zh-Hans*/zh-cn&gt;zh-cn, Hant-HK/zh-hk&gt;zh-hk, Hant*/zh-tw&gt;zh-tw.
    /// Unsupported codes that share a language family (e.g. fr-CA, pt-PT) fall back to the family's primary locale;
    /// otherwise returns "en".
    /// </summary>
    public static string Normalize(string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            return "en";
        }
        // Case and separators are normalized first: "pt_BR" becomes "pt-br" and maps to "pt".
        code = code.Trim().ToLowerInvariant().Replace('_', '-');

        switch (code)
        {
            // Chinese variants
            case "zh": case "zh-hans": case "zh-hans-cn": return "zh-cn";
            case "zh-hant": case "zh-hant-tw":            return "zh-tw";
            case "zh-hant-hk":                            return "zh-hk";

            // Portuguese BR/PT collapses into pt
            case "pt-br": case "pt-pt":                   return "pt";

            // Indonesian alias
            case "in":                                    return "id";
        }

        // Prefix checks catch longer tags the switch misses, with zh-hant-hk tested before
        // zh-hant: "zh-Hant-HK-x" gives zh-hk, while "zh-Hant-MO" gives zh-tw.
        if (code.StartsWith("zh-hans", StringComparison.Ordinal))     return "zh-cn";
        if (code.StartsWith("zh-hant-hk", StringComparison.Ordinal))  return "zh-hk";
        if (code.StartsWith("zh-hant", StringComparison.Ordinal))     return "zh-tw";

        if (TryGet(code, out _))
        {
            return code;
        }

        // Fall back to language family: split on '-' and try the primary subtag.
        int dash = code.IndexOf('-');
        // Example: "fr-CA" is not listed, so its primary subtag "fr" is returned. "sv-SE" has no
        // "sv" entry and ends at "en".
        if (dash > 0)
        {
            string primary = code.Substring(0, dash);
            if (TryGet(primary, out _))
            {
                return primary;
            }
        }

        return "en";
    }

    public static bool TryGet(string code, out LocaleInfo info)
    {
        // Matching is exact and case-sensitive, so raw codes should pass through Normalize first;
        // null or empty looks up "en".
        code = string.IsNullOrEmpty(code) ? "en" : code;
        for (int i = 0; i < All.Length; i++)
        {
            if (All[i].Code == code) { info = All[i]; return true; }
        }
        // On a miss the out value is still All[0], so Get never yields null and that first slot
        // must remain the English entry.
        info = All[0]; // en
        return false;
    }

    public static LocaleInfo Get(string code)
    {
        TryGet(Normalize(code), out var info);
        return info;
    }

    public static string GetRegisterSlug(string code) => Get(code).RegisterSlug;
    public static string GetPlaySlug(string code)     => Get(code).PlaySlug;
    public static string GetLoginSlug(string code)    => Get(code).LoginSlug;
    public static string GetLocFileName(string code)  => Get(code).LocFileName;
    public static string GetNativeName(string code)  => Get(code).NativeName;

    /// <summary>
    /// Returns the locale if it has a dedicated forum, or "en" if the supplied locale does not have one.
    /// </summary>
    public static string GetForumLocale(string code)
    {
        var info = Get(code);
        // For example, "pt-BR" normalizes to pt, which has a forum, so "pt" is returned; "de" has
        // none and gives "en".
        return info.HasDedicatedForum ? info.Code : "en";
    }

    public sealed class LocaleInfo
    {
        public readonly string Code;
        public readonly string NativeName;

        /// <summary>
        /// ISO 3166-1 alpha-2 country code for the flag (e.g. "fr").
        /// </summary>
        public readonly string FlagIso2;

        public readonly string RegisterSlug;   // /<slug>
        public readonly string PlaySlug;       // /<slug>
        public readonly string LoginSlug;      // /<slug>

        public readonly bool HasDedicatedForum;

        public LocaleInfo(string code, string nativeName, string flagIso2,
            string registerSlug, string playSlug, string loginSlug, bool hasDedicatedForum)
        {
            this.Code = code;
            this.NativeName = nativeName;
            this.FlagIso2 = flagIso2;
            this.RegisterSlug = registerSlug;
            this.PlaySlug = playSlug;
            this.LoginSlug = loginSlug;
            this.HasDedicatedForum = hasDedicatedForum;
        }

        /// <summary>
        /// Hyphens become underscores, so "zh-cn" gives localizedText_zh_cn.json.
        /// </summary>
        public string LocFileName => $"localizedText_{Code.Replace('-', '_')}.json";
    }
}

public static class MarketplaceCatalog
{
    public const int MaxSlotsPerPlayerBeforeUnlock = 25;
    public const int MaxSlotsPerPlayer = 50;

    public const int DurationDaysShort = 7;
    public const int DurationDaysLong = 30;
    /// <summary>Listing fee at the moment of publish if durationDays is below 30.</summary>
    public const float ListingFeePercent7Days = 2f;
    /// <summary>Listing fee at the moment of publish if durationDays is 30 or more.</summary>
    public const float ListingFeePercent30Days = 4f;
    /// <summary>
    /// Fee and cut values are whole percentages, divided by 100 in the compute methods.
    /// </summary>
    public const float SaleCutPercent = 5f;
    public const float MinListingFeeGold = 1f;

    public const string StatusActive = "ACTIVE";
    public const string StatusSold = "SOLD";
    public const string StatusExpired = "EXPIRED";
    public const string StatusCancelled = "CANCELLED";
    public const string StatusReclaimed = "RECLAIMED";

    public static int GetMaxSlotsPerPlayer(int playerLevel, int extraSlotsFromSkills = 0)
    {
        // Example: level 4 gives 25, and level 5 with 3 extra skill slots gives 53. Zero or
        // negative extras are ignored.
        int baseSlots = playerLevel >= 5 ? MaxSlotsPerPlayer : MaxSlotsPerPlayerBeforeUnlock;
        if (extraSlotsFromSkills > 0)
        {
            baseSlots += extraSlotsFromSkills;
        }
        return baseSlots;
    }

    public static string GetSlotsUnlockHint(int playerLevel)
    {
        if (playerLevel >= 5) return "Max listing slots";
        // The level 5 threshold here must match the one in GetMaxSlotsPerPlayer.
        return "+" + MaxSlotsPerPlayerBeforeUnlock + " listing slots unlocked at Level " + 5;
    }

    public static float GetListingFeePercent(int durationDays)
    {
        // Any duration of 30 days or more uses 4%; anything shorter, including zero or negative,
        // uses 2%, so 14 days gives 2.
        return durationDays >= DurationDaysLong ? ListingFeePercent30Days : ListingFeePercent7Days;
    }

    /// <summary>
    /// Computes the listing fee charged at publish time, using the given fee percent skill reduction.
    /// </summary>
    public static int ComputeListingFee(int unitPrice, int quantity, int durationDays, float feeReduceSkillPercent = 0f)
    {
        // Price and quantity are raised to at least 1, and the product is taken as long so it
        // cannot overflow int before scaling.
        if (unitPrice < 1) unitPrice = 1;
        if (quantity < 1) quantity = 1;
        long subtotal = (long)unitPrice * quantity;
        float basePercent = GetListingFeePercent(durationDays);
        // The skill reduction scales the percent but never below 0.5%. Example: 150 x 3 for 30
        // days with a 25% reduction gives subtotal 450, percent max(0.5, 4 x 0.75) = 3, fee
        // ceil(13.5) = 14.
        float effectivePercent = Math.Max(0.5f, basePercent * (1f - feeReduceSkillPercent / 100f));
        int fee = (int)Math.Ceiling(subtotal * (effectivePercent / 100f));
        // Rounding up plus this floor means every listing pays at least 1.
        return fee < 1 ? 1 : fee;
    }

    public static int ComputeSellerPayout(int unitPrice, int quantity)
    {
        long subtotal = (long)unitPrice * quantity;
        // The 5% cut is rounded down, in the seller's favour: 99 x 3 = 297, cut floor(14.85) = 14,
        // payout 283. Negative results are clamped to 0.
        int cut = (int)Math.Floor(subtotal * (SaleCutPercent / 100f));
        int payout = (int)(subtotal - cut);
        return payout < 0 ? 0 : payout;
    }

    public static int NormalizeDurationDays(int durationDays)
    {
        // Snaps to one of the two supported durations: 45 gives 30, while 14 or 0 gives 7.
        return durationDays >= DurationDaysLong ? DurationDaysLong : DurationDaysShort;
    }
}

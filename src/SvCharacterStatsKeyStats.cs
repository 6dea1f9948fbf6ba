/*
 * Keys of the character statistics the server counts (SvCharacterStats, SvCharacterDailyStats) and
 * the achievement text shown for each. Per-item keys are a prefix followed by the item's sprite id,
 * e.g. "items_added_to_inventory_12".
 */
using System;
using System.Globalization;

public static class SvCharacterStatsKeyStats
{
    /// <summary>Total quantity of items ever added to the inventory.</summary>
    public const string ITEMS_ADDED_TO_INVENTORY = "items_added_to_inventory";
    /// <summary>Prefix of the per-item added quantity; the sprite id follows.</summary>
    public const string ITEMS_ADDED_TO_INVENTORY_SUFFIX = "items_added_to_inventory_";
    /// <summary>Total quantity of items ever removed from the inventory (used, sold, crafted, ...).</summary>
    public const string ITEMS_REMOVED_FROM_INVENTORY = "items_removed_from_inventory";
    /// <summary>Prefix of the per-item removed quantity; the sprite id follows.</summary>
    public const string ITEMS_REMOVED_FROM_INVENTORY_SUFFIX = "items_removed_from_inventory_";

    /// <summary>
    /// Achievement description for <paramref name="statKey"/> in <paramref name="lang"/> ("fr" gets
    /// French, any other language English). Per-item keys name the item from the shared item
    /// catalogue ("Collect Tomato Seed"); an unknown key is shown as its words ("world boss damage
    /// dealt" becomes "World boss damage dealt").
    /// </summary>
    public static string GetAchievementDisplayString(string statKey, string lang)
    {
        if (string.IsNullOrEmpty(statKey))
            return "";

        bool fr = !string.IsNullOrEmpty(lang) && lang.Trim().StartsWith("fr", StringComparison.OrdinalIgnoreCase);

        if (statKey == ITEMS_ADDED_TO_INVENTORY)
            return fr ? "Collecter des objets" : "Collect items";
        if (statKey == ITEMS_REMOVED_FROM_INVENTORY)
            return fr ? "Utiliser des objets" : "Use up items";

        if (TryGetItemName(statKey, ITEMS_ADDED_TO_INVENTORY_SUFFIX, fr, out string added))
            return (fr ? "Collecter " : "Collect ") + added;
        if (TryGetItemName(statKey, ITEMS_REMOVED_FROM_INVENTORY_SUFFIX, fr, out string removed))
            return (fr ? "Utiliser " : "Use up ") + removed;

        return Humanize(statKey);
    }

    /// <summary>
    /// Name of the item whose sprite id follows <paramref name="prefix"/> in the key; an id the
    /// catalogue does not know is shown as "item #id" ("objet #id" in French).
    /// </summary>
    private static bool TryGetItemName(string statKey, string prefix, bool fr, out string name)
    {
        name = null;
        if (!statKey.StartsWith(prefix, StringComparison.Ordinal))
            return false;
        if (!int.TryParse(statKey.Substring(prefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out int spriteId))
            return false;

        InventoryItemSetting setting = CommonSettings.GetInventoryItemBySpriteId("resource", spriteId);
        name = setting != null && !string.IsNullOrEmpty(setting.Name) ? setting.Name : (fr ? "objet #" : "item #") + spriteId;
        return true;
    }

    private static string Humanize(string statKey)
    {
        string words = statKey.Replace('_', ' ').Trim();
        if (words.Length == 0)
            return statKey;
        return char.ToUpperInvariant(words[0]) + words.Substring(1);
    }
}

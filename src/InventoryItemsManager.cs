/*
 * Icons of inventory items by chest-gain type and sprite id. Each icon is a sprite under
 * Resources/Sprites/items/<type>/<id> ("resource" items: Sprites/items/resource/12), loaded once
 * and cached; without the art the Unity stand-in answers with a blank placeholder.
 */
using System.Collections.Generic;
using UnityEngine;

public static class InventoryItemsManager
{
    private const string ResourcesFolder = "Sprites/items";
    private const string DefaultType = "resource";

    private static readonly Dictionary<string, Sprite> Cache = new Dictionary<string, Sprite>();

    /// <summary>Icon of a "resource" item (seeds, tools, food, potions, ...).</summary>
    public static Sprite GetSpriteById(int spriteId)
    {
        return GetSpriteByTypeAndItemId(DefaultType, spriteId);
    }

    /// <summary>
    /// Icon of item <paramref name="spriteId"/> of chest-gain type <paramref name="type"/>
    /// ("resource", "hat", ...; compared in lower case, empty means "resource"). Null for a
    /// negative id or when no sprite exists.
    /// </summary>
    public static Sprite GetSpriteByTypeAndItemId(string type, int spriteId)
    {
        if (spriteId < 0)
            return null;

        string folder = string.IsNullOrWhiteSpace(type) ? DefaultType : type.Trim().ToLowerInvariant();
        string path = ResourcesFolder + "/" + folder + "/" + spriteId;
        // A missing sprite is cached as null too, so Resources is asked once per path.
        if (Cache.TryGetValue(path, out Sprite cached))
            return cached;

        Sprite sprite = Resources.Load<Sprite>(path);
        Cache[path] = sprite;
        return sprite;
    }
}

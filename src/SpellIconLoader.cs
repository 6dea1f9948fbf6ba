/*
 * Spell icons by SpellCatalog.SpellDef.iconIndex, loaded once each from
 * Resources/SpellIcons/<index> and cached; without the art the Unity stand-in answers with a blank
 * placeholder.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SpellIconLoader
{
    private const string ResourcesFolder = "SpellIcons";

    private static readonly Dictionary<int, Sprite> Cache = new Dictionary<int, Sprite>();

    /// <summary>Icon number <paramref name="iconIndex"/>; null for a negative index (no icon set).</summary>
    public static Sprite Get(int iconIndex)
    {
        if (iconIndex < 0)
            return null;

        if (Cache.TryGetValue(iconIndex, out Sprite cached))
            return cached;

        // Missing sprites are cached as null too, so failed lookups don't hit Resources again.
        Sprite sprite = Resources.Load<Sprite>(ResourcesFolder + "/" + iconIndex);
        Cache[iconIndex] = sprite;
        return sprite;
    }
}

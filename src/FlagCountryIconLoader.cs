/*
 * Turns a two-letter country code into the sprite at Resources "Flags/<code>". Both hits and
 * misses are remembered, so each code calls Resources.Load at most once per run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads bundled country flags once from Resources/Flags/&lt;cc&gt;.
/// Keys are ISO 3166-1 alpha-2 lowercase (cr, nl, us, …).
/// </summary>
public static class FlagCountryIconLoader
{
    const string ResourcesFolder = "Flags";

    static readonly Dictionary<string, Sprite> Cache = new Dictionary<string, Sprite>();
    static readonly HashSet<string> Missing = new HashSet<string>();

    public static Sprite Load(string countryCode)
    {
        if (string.IsNullOrWhiteSpace(countryCode))
            return null;

        // Normalizes input, so " NL " becomes "nl"; anything not two characters long returns null.
        string key = countryCode.Trim().ToLowerInvariant();
        if (key.Length != 2)
            return null;

        if (Cache.TryGetValue(key, out Sprite cached))
            return cached;
        // A code that failed before returns null without trying to load it again.
        if (Missing.Contains(key))
            return null;

        Sprite s = Resources.Load<Sprite>(ResourcesFolder + "/" + key);
        if (s == null)
        {
            Missing.Add(key);
            return null;
        }

        Cache[key] = s;
        return s;
    }
}

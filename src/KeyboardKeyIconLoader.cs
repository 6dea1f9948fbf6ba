/*
 * Turns key names or KeyCodes into keyboard glyph sprites loaded from Resources and keeps each
 * result in a cache. KeyCodeToResourceName maps each KeyCode to a file name, and Load fetches the
 * sprite or returns the cached one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads native pixel keyboard glyphs from Resources/KeyboardKeys/{name} (Sprite import).
/// </summary>
public static class KeyboardKeyIconLoader
{
    private const string ResourcesFolder = "KeyboardKeys";
    private static readonly Dictionary<string, Sprite> Cache = new Dictionary<string, Sprite>();

    public static Sprite Load(string keyName)
    {
        if (string.IsNullOrEmpty(keyName))
            return null;

        string key = keyName.Trim();
        // Cache keys are trimmed but case-sensitive, so "A" and "a" are cached and loaded
        // separately.
        if (Cache.TryGetValue(key, out Sprite cached))
            return cached;

        Sprite sprite = Resources.Load<Sprite>(ResourcesFolder + "/" + key);
        // A null result is cached too, so a missing sprite is not searched for again on later
        // calls.
        Cache[key] = sprite;
        return sprite;
    }

    public static Sprite ForKeyCode(KeyCode code)
    {
        return Load(KeyCodeToResourceName(code));
    }

    public static string KeyCodeToResourceName(KeyCode code)
    {
        switch (code)
        {
            case KeyCode.LeftArrow:
                return "arrowL";
            case KeyCode.RightArrow:
                return "arrowR";
            case KeyCode.UpArrow:
                return "arrowU";
            case KeyCode.DownArrow:
                return "arrowD";
            case KeyCode.Space:
                return "space";
            case KeyCode.LeftShift:
            case KeyCode.RightShift:
                return "shift";
            case KeyCode.LeftControl:
            case KeyCode.RightControl:
                return "ctrl";
            case KeyCode.LeftAlt:
            case KeyCode.RightAlt:
                return "alt";
            case KeyCode.Escape:
                return "esc";
            case KeyCode.Tab:
                return "tab";
            default:
                // Fallback for unlisted codes. For example, A becomes "a", Alpha5 becomes "5",
                // Keypad7 becomes "7", and F1 becomes "f1".
                string name = code.ToString();
                if (name.Length == 1)
                    return name.ToLowerInvariant();
                if (name.StartsWith("Alpha") && name.Length == 6)
                    return name.Substring(5);
                // The length check limits this to single-character keypad names, so KeypadEnter
                // falls through to "keypadenter".
                if (name.StartsWith("Keypad") && name.Length == 7)
                    return name.Substring(6);
                return name.ToLowerInvariant();
        }
    }
}

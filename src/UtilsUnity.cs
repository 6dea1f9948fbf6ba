/*
 * Small helpers over Unity objects: clearing a container's children, colour and hex conversions in
 * the formats the skin strings use, server-time buckets for the pet AI, and the distance check
 * between the local player's character and an interactive object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class UtilsUnity
{
    /// <summary>
    /// Destroys every child of <paramref name="parent"/>. The children are detached first, so a
    /// list rebuilt in the same frame does not see the ones still waiting for their destruction.
    /// </summary>
    public static void DeleteAllChildren(GameObject parent)
    {
        if (parent == null)
            return;

        Transform t = parent.transform;
        List<Transform> children = new List<Transform>(t.childCount);
        for (int i = 0; i < t.childCount; i++)
            children.Add(t.GetChild(i));

        foreach (Transform child in children)
        {
            if (child == null)
                continue;
            child.SetParent(null, false);
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// "RRGGBBAA" in upper case without '#', the form of the pet palette strings (e.g.
    /// "FFE55AFF") that SkinManager.SetColorsFromString reads back.
    /// </summary>
    public static string ToHex(Color color)
    {
        return ColorUtility.ToHtmlStringRGBA(color);
    }

    /// <summary>Opaque colour of a 24-bit 0xRRGGBB value; higher bits are ignored.</summary>
    public static Color ToColor(int rgb)
    {
        return new Color32((byte)((rgb >> 16) & 0xFF), (byte)((rgb >> 8) & 0xFF), (byte)(rgb & 0xFF), 255);
    }

    /// <summary>
    /// Colour of a hex string with or without '#': "RRGGBB", "RRGGBBAA", "RGB" or "RGBA" (skin
    /// colours are "#F3C2A9", pet palettes "FFE55AFF"). An unreadable string gives white, so the
    /// sprite keeps its own colours.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        if (string.IsNullOrWhiteSpace(hex))
            return Color.white;

        string s = hex.Trim();
        if (!s.StartsWith("#", StringComparison.Ordinal))
            s = "#" + s;

        return ColorUtility.TryParseHtmlString(s, out Color color) ? color : Color.white;
    }

    /// <summary>
    /// Unix seconds of <paramref name="dateTime"/> rounded down to a multiple of
    /// <paramref name="intervalSeconds"/>: with 6, 12:00:05 and 12:00:01 fall in the same bucket.
    /// Every client reading the server clock gets the same value for the same bucket.
    /// </summary>
    public static int GetLastTimestampRoundedFromDateTime(DateTime dateTime, int intervalSeconds)
    {
        DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
        long seconds = (long)Math.Floor((utc - DateTime.UnixEpoch).TotalSeconds);
        if (intervalSeconds > 1)
            seconds -= ((seconds % intervalSeconds) + intervalSeconds) % intervalSeconds;
        return unchecked((int)seconds);
    }

    /// <summary>
    /// True when the local player's character (CharacterContainer.Mine) stands within
    /// <paramref name="distanceMax"/> of <paramref name="position"/> on the map plane. False while
    /// there is no local character.
    /// </summary>
    public static bool IsMyCharacterNearByChest(Vector2 position, float distanceMax)
    {
        CharacterContainer mine = CharacterContainer.Mine;
        if (mine == null)
            return false;

        Vector3 p = mine.transform.position;
        float dx = p.x - position.x;
        float dy = p.y - position.y;
        return dx * dx + dy * dy <= distanceMax * distanceMax;
    }

    /// <summary>Same check for a world position; its z is ignored.</summary>
    public static bool IsMyCharacterNearByChest(Vector3 position, float distanceMax)
    {
        return IsMyCharacterNearByChest(new Vector2(position.x, position.y), distanceMax);
    }
}

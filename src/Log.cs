/*
 * The game's tagged log. Each line goes to Debug.Log with its EnumLogLevel as a tag, e.g.
 * "[DATA_SENT] SENT: 12|||CTSSendClientInfo|||{...}". Socket frames can carry whole catalogues, so
 * the two data levels are cut after MaxDataLineLength characters.
 */
using UnityEngine;

public static class Log
{
    /// <summary>Longest DATA_SENT / DATA_RECEIVED line printed in full.</summary>
    private const int MaxDataLineLength = 2000;

    public static void show(string message, EnumLogLevel level)
    {
        string text = message ?? "";
        bool isData = level == EnumLogLevel.DATA_SENT || level == EnumLogLevel.DATA_RECEIVED;
        if (isData && text.Length > MaxDataLineLength)
            text = text.Substring(0, MaxDataLineLength) + "... (" + (text.Length - MaxDataLineLength) + " more chars)";

        Debug.Log("[" + level + "] " + text);
    }
}

/*
 * Records gameplay analytics events: a name plus key/value pairs (names and keys in
 * AnalyticsEvents). There is no analytics service here, so the events go to a small stand-in sink
 * that prints each one through Debug.Log as "[Analytics] event key=value ...".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class GameAnalytics
{
    /// <summary>PlayerPrefs value marking a once key as already recorded.</summary>
    private const int OnceDone = 1;

    /// <summary>Once keys recorded in this session, in case PlayerPrefs is unavailable.</summary>
    private static readonly HashSet<string> _onceThisSession = new HashSet<string>(StringComparer.Ordinal);
    private static readonly object _lock = new object();

    /// <summary>
    /// Records <paramref name="ev"/> with alternating keys and values ("map", "Map_0_0", "level", 3).
    /// A key left without a value gets an empty one. Empty event names are ignored.
    /// </summary>
    public static void Record(string ev, params object[] kv)
    {
        if (string.IsNullOrEmpty(ev))
            return;

        var pairs = new List<KeyValuePair<string, string>>();
        if (kv != null)
        {
            for (int i = 0; i < kv.Length; i += 2)
            {
                string key = FormatValue(kv[i]);
                string value = i + 1 < kv.Length ? FormatValue(kv[i + 1]) : "";
                pairs.Add(new KeyValuePair<string, string>(key, value));
            }
        }

        Sink.Send(ev, pairs);
    }

    /// <summary>
    /// Records <paramref name="ev"/> only the first time <paramref name="onceKey"/> is seen on this
    /// device (for example "ga_once_first_purchase"); the key is kept in PlayerPrefs.
    /// </summary>
    public static void RecordOnce(string onceKey, string ev, params object[] kv)
    {
        if (string.IsNullOrEmpty(onceKey))
        {
            Record(ev, kv);
            return;
        }

        lock (_lock)
        {
            if (_onceThisSession.Contains(onceKey))
                return;
            _onceThisSession.Add(onceKey);
        }

        try
        {
            if (PlayerPrefs.GetInt(onceKey, 0) == OnceDone)
                return;
            PlayerPrefs.SetInt(onceKey, OnceDone);
            PlayerPrefs.Save();
        }
        catch (Exception e)
        {
            // Without PlayerPrefs the session set above still keeps it to once per run.
            Debug.LogWarning("GameAnalytics: could not persist once key " + onceKey + ": " + e.Message);
        }

        Record(ev, kv);
    }

    /// <summary>Invariant text of a value: numbers with '.', booleans as true/false, null as "".</summary>
    private static string FormatValue(object value)
    {
        if (value == null)
            return "";
        if (value is bool b)
            return b ? "true" : "false";
        if (value is IFormattable f)
            return f.ToString(null, CultureInfo.InvariantCulture);
        return value.ToString() ?? "";
    }

    /// <summary>
    /// Stand-in for the analytics service: prints every event it receives. Values holding spaces
    /// are quoted so each pair stays readable on one line.
    /// </summary>
    private static class Sink
    {
        internal static void Send(string ev, List<KeyValuePair<string, string>> pairs)
        {
            var line = new StringBuilder("[Analytics] ").Append(ev);
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                string value = pair.Value.IndexOf(' ') >= 0 ? "\"" + pair.Value + "\"" : pair.Value;
                line.Append(' ').Append(pair.Key).Append('=').Append(value);
            }
            Debug.Log(line.ToString());
        }
    }
}

/*
 * Session-level analytics on top of GameAnalytics: app start, login success (with how the player
 * logged in), map entries and missing maps, plus the first-time milestones of AnalyticsEvents.
 * Events go to GameAnalytics' stand-in sink; nothing leaves the machine.
 */
using UnityEngine;

public static class AnalyticsTracker
{
    private static bool _started;

    /// <summary>
    /// How the login in flight was started (AnalyticsEvents.Method: "manual_jwt", "auto_jwt").
    /// Set just before the login packet is sent and reported, then cleared, by NotifyLoginSuccess.
    /// </summary>
    public static string PendingLoginMethod { get; set; }

    /// <summary>
    /// Starts the session's analytics once the interface exists (Engine's boot). Only the first
    /// call records app_start and analytics_ready; later calls do nothing.
    /// </summary>
    public static void StartAnalyticsWhenReady()
    {
        if (_started)
            return;
        _started = true;

        Debug.Log("[Analytics] stand-in sink: events are printed here, not sent to an analytics service");
        GameAnalytics.Record(AnalyticsEvents.AppStart,
            AnalyticsEvents.P.Platform, Application.platform.ToString(),
            AnalyticsEvents.P.Version, CommonSettings.VERSION.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture),
            AnalyticsEvents.P.Language, Application.systemLanguage.ToString());
        GameAnalytics.Record(AnalyticsEvents.AnalyticsReady);
    }

    /// <summary>
    /// Records a login answered by the server. <paramref name="method"/> null means the pending
    /// method, or "guest" for a guest session. A first non-guest login also records first_login.
    /// </summary>
    public static void NotifyLoginSuccess(string method, bool isGuest, bool isNewPlayer)
    {
        string used = method ?? PendingLoginMethod ?? (isGuest ? AnalyticsEvents.Method.Guest : "");
        PendingLoginMethod = null;

        GameAnalytics.Record(AnalyticsEvents.LoginSuccess,
            AnalyticsEvents.P.Method, used,
            AnalyticsEvents.P.Guest, isGuest,
            AnalyticsEvents.P.NewPlayer, isNewPlayer);

        if (!isGuest)
            GameAnalytics.RecordOnce(AnalyticsEvents.Milestone.FirstLogin, AnalyticsEvents.FirstLogin,
                AnalyticsEvents.P.Method, used);
    }

    /// <summary>Records entering a map; the very first map on this device also records first_map_enter.</summary>
    public static void NotifyMapEnter(string mapKey)
    {
        GameAnalytics.Record(AnalyticsEvents.MapEnter, AnalyticsEvents.P.Map, mapKey);
        GameAnalytics.RecordOnce(AnalyticsEvents.Milestone.FirstMap, AnalyticsEvents.FirstMapEnter,
            AnalyticsEvents.P.Map, mapKey);
    }

    /// <summary>Records a map the client could not load.</summary>
    public static void NotifyMapMissing(string mapKey)
    {
        GameAnalytics.Record(AnalyticsEvents.MapMissing, AnalyticsEvents.P.Map, mapKey);
    }
}

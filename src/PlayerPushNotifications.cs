/*
 * Routes game events (plant confirmed, fertilized or harvested, lock confirmed, plot cleared,
 * login, settings changes) to push-notification hooks, each guarded by IsRuntimeEnabled. Because
 * that property returns false, each hook exits on its first check. Past the gate, the token method
 * loads settings, checks the account and may send a token registration to the server. Two helpers
 * write and read UTC timestamps as round-trip strings, and small serializable classes hold pending
 * plant and lock entries.
 */
using System;
using System.Globalization;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public static class PlayerPushNotifications
{
    // ---------------- Storage keys ----------------

    private const string PrefPendingPlants = "dranono.push.pending_plants";
    private const string PrefPendingLocks = "dranono.push.pending_locks";
    private const string PrefPermissionAsked = "dranono.push.permission_asked";

    // ---------------- Notification IDs ----------------

    private const int NotifIdPlantBatch = 71001;
    private const int NotifIdLockBatch = 71002;
    private const int NotifIdEventWednesday = 71003;
    private const int NotifIdEventWeekend = 71004;

    // ---------------- Timing constants ----------------

    private const int EventReminderHourFr = 18;
    private const int EventReminderMinuteFr = 55;

    private const int LockWarnLeadSeconds = 20 * 60;       // 20 min avant expire (si lock >= 2h)
    private const int MinLockDurationForWarnSeconds = 7200; // 2h

    private const float BatchRipeGraceSeconds = 90f;

    private static bool _channelsReady;
    private static bool _permissionRequestedThisSession;

    // ---------------- Hub ----------------

    public static bool IsRuntimeEnabled
    {
        // Returns a fixed false, so every method below that tests it returns before doing anything
        // else.
        get
        {
            return false;
        }
    }

    public static void OnSettingsChanged()
    {
        if (!IsRuntimeEnabled)
            return;
        GameSettings.EnsureLoaded();

        TryRegisterOrClearFcmToken();
    }

    public static void OnLoggedIn()
    {
        if (!IsRuntimeEnabled)
            return;
        TryRegisterOrClearFcmToken();
    }

    public static void SetupAtBoot()
    {
        if (!IsRuntimeEnabled)
            return;
    }

    public static void OnLocalPlantConfirmed(string idsid, DateTime ripeAtUtc)
    {
        if (!IsRuntimeEnabled) return;
    }

    public static void OnLocalPlantFertilized(string idsid, DateTime ripeAtUtc)
    {
        // Fertilizing reuses the confirmation path, passing along the new ripe time.
        OnLocalPlantConfirmed(idsid, ripeAtUtc);
    }

    public static void OnLocalPlantHarvested(string idsid)
    {
        if (!IsRuntimeEnabled) return;
    }

    public static void OnLocalLockConfirmed(string idsid, int padlockSpriteId, DateTime lockedAtUtc)
    {
        if (!IsRuntimeEnabled) return;
    }

    public static void OnPlotCleared(string idsid)
    {
        if (!IsRuntimeEnabled) return;
    }

    public static void ResyncFromWorldPlants()
    {
        if (!IsRuntimeEnabled) return;
    }

    public static void TryRegisterOrClearFcmToken()
    {
        if (!IsRuntimeEnabled)
            return;

        // Loaded here so that PushMarketplaceEnabled, PushReminders and QuietHours read below
        // reflect saved settings.
        GameSettings.EnsureLoaded();

        Account acc = Engine.GetAccount();
        // Registration needs a named, non-guest account and a live Engine.Main to send through; if
        // any of these is missing, the call ends without sending.
        if (acc == null || string.IsNullOrEmpty(acc.playername)) return;
        if (acc.hasRole(EnumUserRole.GUEST)) return;
        if (Engine.Main == null) return;

        if (!GameSettings.PushMarketplaceEnabled)
        {
            // Only when marketplace pushes are off is a message sent, carrying an empty token with
            // the reminder mode, quiet mode and local UTC offset in whole minutes, so UTC+2 gives
            // 120 and UTC-5 gives -300; when they are on, nothing is sent here.
            Engine.Main.SendClass(new CTSAccount_RegisterPushToken
            {
                token = "",
                platform = "android",
                remindersMode = (int)GameSettings.PushReminders,
                quietMode = (int)GameSettings.QuietHours,
                utcOffsetMinutes = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes,
            });
        }
    }

    // ---------------- Permission (one-shot on value moment) ----------------

    private static void RequestPermissionAfterValueMoment()
    {
    }

    // ---------------- Helpers ----------------

    private static string FormatUtc(DateTime utc)
    {
        // Converting first means the "o" round-trip output is always UTC-kind and ends with a Z
        // designator.
        return utc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
    }

    private static bool TryParseUtc(string s, out DateTime utc)
    {
        utc = default;
        // Null or empty input returns false, leaving utc at default.
        if (string.IsNullOrEmpty(s)) return false;
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime dt))
        {
            // A string without zone information is taken as already being UTC rather than shifted
            // by the local offset; strings that carry an offset or Z are converted to UTC.
            utc = dt.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(dt, DateTimeKind.Utc)
                : dt.ToUniversalTime();
            return true;
        }
        return false;
    }

    // ---------------- Persistence payloads ----------------

    [Serializable]
    private class PendingPlant
    {
        public string idsid;
        public string ripeUtc;
    }

    [Serializable]
    private class PendingLock
    {
        public string idsid;
        public string warnUtc;
        public string expiresUtc;
    }

    [Serializable]
    private class PendingPlantList
    {
        /// <summary>
        /// Starts as an empty array, so a new list with no entries serializes as an empty array
        /// rather than null.
        /// </summary>
        public PendingPlant[] items = Array.Empty<PendingPlant>();
    }

    [Serializable]
    private class PendingLockList
    {
        public PendingLock[] items = Array.Empty<PendingLock>();
    }
}

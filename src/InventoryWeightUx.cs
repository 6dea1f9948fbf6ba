using UnityEngine;

/// <summary>Player-facing hints when carry weight reaches the maximum and reduces move speed.</summary>
public static class InventoryWeightUx
{
    private const float ThrottleSeconds = 40f;

    public static int GetCapacityBonus()
    {
        // With no progression manager the bonus is 0, so only level sets the max weight.
        if (PlayerProgressionManager.Instance == null)
            return 0;
        return PlayerProgressionManager.Instance.GetInventoryCapacityBonus();
    }

    public static bool IsOverweight(Account account = null)
    {
        account = account ?? Engine.GetAccount();
        if (account == null) return false;
        return CommonSettings.IsInventoryAtOrOverMaxWeight(
            account.ItemsInventory, account.Level, GetCapacityBonus());
    }

    /// <summary>Always warn when connecting an overloaded character.</summary>
    public static void RemindOnLogin()
    {
        RemindIfOverweight(true);
    }

    /// <summary>After an inventory gain - warn when weight first hits cap or when still overloaded.</summary>
    public static void RemindAfterInventoryGain(bool wasOverweightBefore)
    {
        // Nothing is said if the gain leaves weight under the cap.
        if (!IsOverweight(null)) return;
        // Forced only on the gain that first crosses the cap; while already overloaded the 40 s
        // throttle applies.
        RemindIfOverweight(!wasOverweightBefore);
    }

    /// <summary>
    /// Starts at -999 so the first unforced reminder is never throttled.
    /// </summary>
    private static float _lastReminderUnscaled = -999f;

    /// <summary>Single player message; throttled so looting many items does not spam chat.</summary>
    public static void RemindIfOverweight(bool force = false)
    {
        if (!IsOverweight(null)) return;
        // Forced calls skip the throttle but still restart the 40 s window below.
        if (!force && Time.unscaledTime - _lastReminderUnscaled < ThrottleSeconds) return;
        _lastReminderUnscaled = Time.unscaledTime;

        // Account is non-null here because IsOverweight returned true for the same lookup.
        Account account = Engine.GetAccount();
        int total = CommonSettings.GetInventoryTotalWeight(account.ItemsInventory);
        int max = CommonSettings.GetMaxWeight(account.Level, GetCapacityBonus());
        CanvasInterface.Instance?.AddCanalMessage(
            "Inventory full (" + total + "/" + max + ") - move speed halved. Sell, craft, or drop items.",
            EnumCanalMessageType.ERROR);
    }
}

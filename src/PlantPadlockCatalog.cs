/*
 * Maps padlock items to protection durations and answers time questions about an applied lock.
 * `GetProtectionDurationSeconds` is the single source of durations. `IsPadlock`,
 * `GetProtectionExpiresAt`, `IsProtectionActive`, `GetRemainingProtectionSeconds` and the label
 * formatter all derive from it, so any sprite it does not list (duration 0) is treated as no
 * protection throughout.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Client mirror of server plant padlock protection durations and item selection.
/// </summary>
public static class PlantPadlockCatalog
{
    public const int WOODEN_PROTECTION_SECONDS = 300;
    public const int IRON_PROTECTION_SECONDS = 1200;
    public const int GOLD_PROTECTION_SECONDS = 7200;
    public const int DIAMOND_PROTECTION_SECONDS = 28800;
    public const int ETERNAL_PROTECTION_SECONDS = 172800;

    /// <summary>Best-protection first (Eternal down to Wooden).</summary>
    public static readonly int[] PadlockSpriteIdsBestFirst = new[]
    {
        (int)EnumRessourcesSpriteId.ETERNAL_PADLOCK,
        (int)EnumRessourcesSpriteId.DIAMOND_PADLOCK,
        (int)EnumRessourcesSpriteId.GOLD_PADLOCK,
        (int)EnumRessourcesSpriteId.IRON_PADLOCK,
        (int)EnumRessourcesSpriteId.WOODEN_PADLOCK,
    };

    public static int GetProtectionDurationSeconds(int padlockSpriteId)
    {
        switch (padlockSpriteId)
        {
            case (int)EnumRessourcesSpriteId.WOODEN_PADLOCK: return WOODEN_PROTECTION_SECONDS;
            case (int)EnumRessourcesSpriteId.IRON_PADLOCK: return IRON_PROTECTION_SECONDS;
            case (int)EnumRessourcesSpriteId.GOLD_PADLOCK: return GOLD_PROTECTION_SECONDS;
            case (int)EnumRessourcesSpriteId.DIAMOND_PADLOCK: return DIAMOND_PROTECTION_SECONDS;
            case (int)EnumRessourcesSpriteId.ETERNAL_PADLOCK: return ETERNAL_PROTECTION_SECONDS;
            default: return 0;
        }
    }

    public static bool IsPadlock(int spriteId)
    {
        return GetProtectionDurationSeconds(spriteId) > 0;
    }

    public static DateTime GetProtectionExpiresAt(DateTime lockedAtUtc, int padlockSpriteId)
    {
        int seconds = GetProtectionDurationSeconds(padlockSpriteId);
        // A non-padlock expires the moment it is locked.
        if (seconds <= 0)
            return lockedAtUtc;
        return lockedAtUtc.AddSeconds(seconds);
    }

    public static bool IsProtectionActive(int padlockSpriteId, DateTime? lockedAtUtc, DateTime nowUtc)
    {
        if (!IsPadlock(padlockSpriteId) || !lockedAtUtc.HasValue)
            return false;

        // Strict `<`: at the exact expiry instant protection is already over.
        return nowUtc < GetProtectionExpiresAt(lockedAtUtc.Value, padlockSpriteId);
    }

    /// <summary>Wall-clock seconds until protection ends, or 0 when inactive.</summary>
    public static int GetRemainingProtectionSeconds(int padlockSpriteId, DateTime? lockedAtUtc, DateTime nowUtc)
    {
        if (!IsPadlock(padlockSpriteId) || !lockedAtUtc.HasValue)
            return 0;

        double rem = (GetProtectionExpiresAt(lockedAtUtc.Value, padlockSpriteId) - nowUtc).TotalSeconds;
        if (rem <= 0)
            return 0;

        // Rounded up, so 0.2 s left shows as 1.
        return (int)Math.Ceiling(rem);
    }

    /// <summary>Short label for shop rows / tooltips, e.g. 5m protect, 8h protect.</summary>
    public static string FormatProtectionDurationLabel(int padlockSpriteId)
    {
        int seconds = GetProtectionDurationSeconds(padlockSpriteId);
        if (seconds <= 0)
            return "";

        // Wooden (300 s) gives "5m protect", iron (1200 s) gives "20m protect", gold (7200 s)
        // gives "2h protect" and diamond (28800 s) gives "8h protect".
        if (seconds < 60)
            return seconds + "s protect";
        if (seconds < 3600)
            return (seconds / 60) + "m protect";
        if (seconds % 3600 == 0)
            return (seconds / 3600) + "h protect";
        if (seconds < 86400)
            return (seconds / 3600) + "h protect";

        // Eternal (172800 s) gives "2d protect". Whole days only, so any remainder is dropped.
        int days = seconds / 86400;
        return days + "d protect";
    }

    /// <summary>Best padlock item this character owns, or -1 when none.</summary>
    public static int GetBestOwnedPadlockSpriteId(IList<GdbCharacterInventoryItem> inventory)
    {
        if (inventory == null)
            return -1;

        // Tier order comes first, so the strongest owned lock wins. Null entries and stacks with
        // quantity 0 or less are skipped.
        for (int t = 0; t < PadlockSpriteIdsBestFirst.Length; t++)
        {
            int want = PadlockSpriteIdsBestFirst[t];
            for (int i = 0; i < inventory.Count; i++)
            {
                var inv = inventory[i];
                if (inv == null)
                    continue;
                if (inv.sprite_id != want || inv.quantity <= 0)
                    continue;
                return want;
            }
        }

        return -1;
    }
}

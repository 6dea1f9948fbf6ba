/*
 * Computes plant growth timing under fertilizer and picks a fertilizer from an inventory.
 * `GetGrowthSpeedMultiplier` maps a sprite to its speed, and 0 means the sprite is not a
 * fertilizer. `GetEffectiveElapsedSeconds` turns wall time into "virtual" growth seconds.
 * `GetGrowthProgress01`, `GetRemainingWallSeconds` and `IsRipe` all build on that value, so they
 * agree with one another.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Client mirror of server fertilizer growth speeds + growth-slot inventory handling.
/// </summary>
public static class PlantFertilizerCatalog
{
    /// <summary>
    /// The order matters: `GetBestOwnedFertilizerSpriteId` returns the first entry found in the
    /// inventory, so strongest comes first.
    /// </summary>
    public static readonly int[] FertilizerSpriteIdsBestFirst = new[]
    {
        (int)EnumRessourcesSpriteId.DIVINE_FERTILIZER,
        (int)EnumRessourcesSpriteId.MAGIC_FERTILIZER,
        (int)EnumRessourcesSpriteId.TRIPLE_FERTILIZER,
        (int)EnumRessourcesSpriteId.DOUBLE_FERTILIZER,
        (int)EnumRessourcesSpriteId.SIMPLE_FERTILIZER,
    };

    /// <summary>Growth speed multiplier for a fertilizer, or 0 when the sprite is not a fertilizer.</summary>
    public static float GetGrowthSpeedMultiplier(int fertilizerSpriteId)
    {
        switch (fertilizerSpriteId)
        {
            case (int)EnumRessourcesSpriteId.SIMPLE_FERTILIZER: return 2f;
            case (int)EnumRessourcesSpriteId.DOUBLE_FERTILIZER: return 3.5f;
            case (int)EnumRessourcesSpriteId.TRIPLE_FERTILIZER: return 6f;
            case (int)EnumRessourcesSpriteId.MAGIC_FERTILIZER: return 15f;
            case (int)EnumRessourcesSpriteId.DIVINE_FERTILIZER: return 80f;
            default: return 0f;
        }
    }

    public static bool IsFertilizer(int spriteId)
    {
        // Any positive multiplier, from 2 upward, marks a fertilizer.
        return GetGrowthSpeedMultiplier(spriteId) > 0f;
    }

    /// <summary>
    /// Virtual seconds elapsed for progress/ready display.
    /// Time before fertilizing runs at 1×; time after uses the latest fertilizer.
    /// </summary>
    public static double GetEffectiveElapsedSeconds(
        DateTime plantedAtUtc, DateTime nowUtc,
        int fertilizerSpriteId,
        DateTime? fertilizedAtUtc)
    {
        // A plant time in the future counts as zero elapsed.
        double rawWall = (nowUtc - plantedAtUtc).TotalSeconds;
        if (rawWall < 0)
            rawWall = 0;

        float speed = GetGrowthSpeedMultiplier(fertilizerSpriteId);
        // A non-fertilizer (speed 0) or a missing fertilize time means plain wall time.
        if (speed < 1.01f || !fertilizedAtUtc.HasValue)
            return rawWall;

        DateTime fert = fertilizedAtUtc.Value;
        // The fertilize time is clamped into [planted, now] so neither segment goes negative.
        if (fert < plantedAtUtc)
            fert = plantedAtUtc;
        if (fert > nowUtc)
            fert = nowUtc;

        double wallBefore = (fert - plantedAtUtc).TotalSeconds;
        if (wallBefore < 0)
            wallBefore = 0;

        double wallAfter = (nowUtc - fert).TotalSeconds;
        if (wallAfter < 0)
            wallAfter = 0;

        // For example, planted at 0 s, simple fertilizer (2×) applied at 60 s, now 100 s: 60 + 40
        // × 2 = 140 virtual seconds.
        return wallBefore + (wallAfter * speed);
    }

    public static float GetGrowthProgress01(
        DateTime plantedAtUtc, DateTime nowUtc,
        int growthSeconds, int fertilizerSpriteId, DateTime? fertilizedAtUtc)
    {
        // Keeps the divisor positive and limits the result to the range 0..1.
        if (growthSeconds < 1)
            growthSeconds = 1;

        double effective = GetEffectiveElapsedSeconds(
            plantedAtUtc, nowUtc, fertilizerSpriteId, fertilizedAtUtc);
        if (effective >= growthSeconds)
            return 1f;

        return (float)(effective / growthSeconds);
    }

    /// <summary>Wall-clock seconds until maturity (ceiling), for countdown text.</summary>
    public static int GetRemainingWallSeconds(
        DateTime plantedAtUtc, DateTime nowUtc,
        int growthSeconds, int fertilizerSpriteId, DateTime? fertilizedAtUtc)
    {
        if (growthSeconds < 1)
            growthSeconds = 1;

        double effective = GetEffectiveElapsedSeconds(
            plantedAtUtc, nowUtc, fertilizerSpriteId, fertilizedAtUtc);
        // Continuing the example with 300 s growth: 300 - 140 = 160 virtual seconds remain.
        double virtualRemain = growthSeconds - effective;
        if (virtualRemain <= 0)
            return 0;

        float speed = GetGrowthSpeedMultiplier(fertilizerSpriteId);
        if (speed < 1.01f || !fertilizedAtUtc.HasValue)
            speed = 1f;

        // Future time runs at the current speed, so 160 / 2 = 80 wall seconds. The result is
        // rounded up so the countdown never reaches 0 early.
        return Math.Max(0, (int)Math.Ceiling(virtualRemain / speed));
    }

    /// <summary>
    /// Ready check with tiny slack so clients never predict ripe before the server
    /// (floating point / wall vs fertilize rounding).
    /// </summary>
    public static bool IsRipe(
        DateTime plantedAtUtc, DateTime nowUtc,
        int growthSeconds,
        int fertilizerSpriteId, DateTime? fertilizedAtUtc,
        double slackSeconds = 0.5)
    {
        if (growthSeconds < 1)
            growthSeconds = 1;

        double effective = GetEffectiveElapsedSeconds(
            plantedAtUtc, nowUtc, fertilizerSpriteId, fertilizedAtUtc);
        // Ripe once the effective time is within `slackSeconds` of the growth time. With 300 s
        // growth, 299.6 effective seconds already counts as ripe.
        return effective + slackSeconds >= growthSeconds;
    }

    /// <summary>Best fertilizer owned by the character, or -1 when none.</summary>
    public static int GetBestOwnedFertilizerSpriteId(IList<GdbCharacterInventoryItem> inventory)
    {
        if (inventory == null) return -1;

        // Looping over tiers on the outside means the best tier wins regardless of inventory
        // order. Null entries and empty stacks are ignored.
        for (int t = 0; t < FertilizerSpriteIdsBestFirst.Length; t++)
        {
            int want = FertilizerSpriteIdsBestFirst[t];
            for (int i = 0; i < inventory.Count; i++)
            {
                var inv = inventory[i];
                if (inv == null || inv.sprite_id != want) continue;
                if (inv.quantity <= 0) continue;
                return want;
            }
        }

        return -1;
    }

    /// <summary>Compact multiplier label for the planting HUD, e.g. ×15.</summary>
    public static string FormatMultiplierLabel(float multiplier)
    {
        // Values of 10 and above show as whole numbers, for example "×15" and "×80".
        if (multiplier >= 10f)
            return "×" + ((int)Math.Round(multiplier)).ToString();
        // Near-integers such as 2.0 show as "×2". Others, such as 3.5, use one optional decimal,
        // formatted in the current culture.
        if (Math.Abs(multiplier - Math.Round(multiplier)) < 0.05f)
            return "×" + ((int)Math.Round(multiplier)).ToString();
        return "×" + multiplier.ToString("0.#");
    }
}

/*
 * Picks an eye style and hue for wild pets by race, from weighted tables built from
 * WildPetSettings.BuildEyes when the class is first used. Hues are kept in the range 0 to 1. Each
 * entry clamps its style and weight to at least 0 and wraps its hue when it is built. The pick
 * uses the same running-sum walk as the color catalog, but it never returns null.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Style d'yeux sauvages par race.
/// </summary>
public static class WildPetEyeCatalog
{
    private static readonly Dictionary<EnumPetRace, List<EyeEntry>> _byRace =
        WildPetSettings.BuildEyes();

    public class EyeEntry
    {
        public int StyleId;
        public float Hue;
        public int Weight;

        public EyeEntry(int styleId, float hue, int weight)
        {
            StyleId = Math.Max(0, styleId);
            Hue = WrapHue01(hue);
            Weight = Math.Max(0, weight);
        }
    }

    /// <summary>Teinte 0..1 (wrap des valeurs hors plage).</summary>
    public static float WrapHue01(float hue)
    {
        // NaN and infinities become 0. Otherwise the remainder keeps its sign, so -0.25 stays
        // -0.25 and is shifted to 0.75. Likewise 1.25 gives 0.25, and exactly 1 gives 0.
        if (float.IsNaN(hue) || float.IsInfinity(hue))
        {
            return 0f;
        }

        hue %= 1f;
        if (hue < 0f)
        {
            hue += 1f;
        }

        return hue;
    }

    /// <summary>Lit une valeur stockée (0..1 ou 0..360) et renvoie 0..1.</summary>
    public static float NormalizeStoredHue(float stored)
    {
        // Values above 1.001 are read as degrees, so 270 becomes 0.75. Anything up to 1.001 is
        // taken as a fraction, so 1.0005 wraps to about 0.0005.
        if (stored > 1.001f)
        {
            return WrapHue01(stored / 360f);
        }

        return WrapHue01(stored);
    }

    public static EyeEntry PickRandomEntry(EnumPetRace race, Func<int, int, int> randomRange = null)
    {
        if (!_byRace.TryGetValue(race, out List<EyeEntry> entries) || entries == null || entries.Count == 0)
        {
            // An unknown race or an empty table yields a new default entry instead of null.
            return new EyeEntry(0, 0.56f, 1);
        }

        int totalWeight = 0;
        for (int i = 0; i < entries.Count; i++)
        {
            totalWeight += entries[i].Weight;
        }

        // A zero total returns the first entry. Otherwise the code rolls in [0, total) and walks
        // the running sums of the weights.
        if (totalWeight <= 0)
        {
            return entries[0];
        }

        Func<int, int, int> roll = randomRange ?? ((min, max) => new Random().Next(min, max));
        int pick = roll(0, totalWeight);
        int cumulative = 0;
        for (int i = 0; i < entries.Count; i++)
        {
            cumulative += entries[i].Weight;
            if (pick < cumulative)
            {
                return entries[i];
            }
        }

        return entries[entries.Count - 1];
    }

    public static EyeEntry PickRandomEntry(string raceName, Func<int, int, int> randomRange = null)
    {
        if (Enum.TryParse(raceName, true, out EnumPetRace race))
        {
            return PickRandomEntry(race, randomRange);
        }

        // A race name that does not parse gets the same default entry.
        return new EyeEntry(0, 0.56f, 1);
    }
}

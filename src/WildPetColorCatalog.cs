/*
 * Holds, per pet race, weighted color palettes built from WildPetSettings.BuildColors when the
 * class is first used, and picks or finds them. Each ColorEntry pairs a palette string with a
 * weight of at least 0 and with extra rewards that come on top of the race loot. Callers draw a
 * palette by weighted roll, optionally with their own random function. They can also find an entry
 * from a race name and a palette string. The string overloads parse the race name ignoring case
 * and fall back to the enum overloads.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Données éditables dans <see cref="WildPetSettings"/>.
/// </summary>
public static class WildPetColorCatalog
{
    /// <summary>
    /// Every method reads these lists. GetColors returns the lists themselves, not copies.
    /// </summary>
    private static readonly Dictionary<EnumPetRace, List<ColorEntry>> _byRace =
        WildPetSettings.BuildColors();

    public class ColorEntry
    {
        public string Colors;
        public int Weight;

        /// <summary>
        /// Loot spécial pour cette palette, ajouté en plus du loot de race (doublon toléré).
        /// </summary>
        public RewardSetting[] AdditionalRewards;

        public ColorEntry(string colors, int weight, params RewardSetting[] additionalRewards)
        {
            // A null palette becomes empty text. FindByColors rejects empty input, so it never
            // matches such an entry.
            Colors = colors ?? "";
            // Negative weights clamp to 0. Such an entry can still be found by palette, but it is
            // never drawn while another entry has weight.
            Weight = Math.Max(0, weight);
            // Null rewards are dropped. With none given, the field is an empty array rather than
            // null.
            if (additionalRewards == null || additionalRewards.Length == 0)
            {
                AdditionalRewards = Array.Empty<RewardSetting>();
                return;
            }

            List<RewardSetting> list = new List<RewardSetting>(additionalRewards.Length);
            for (int i = 0; i < additionalRewards.Length; i++)
            {
                if (additionalRewards[i] != null)
                {
                    list.Add(additionalRewards[i]);
                }
            }

            AdditionalRewards = list.ToArray();
        }

        /// <summary>Ajoute des rewards spéciaux sur une entrée déjà déclarée.</summary>
        public ColorEntry WithRewards(params RewardSetting[] rewards)
        {
            if (rewards == null || rewards.Length == 0)
            {
                return this;
            }

            // Builds a new array on each call, with the new rewards after the existing ones, and
            // keeps duplicates. It returns this, so it can be chained after the constructor.
            List<RewardSetting> list = new List<RewardSetting>(AdditionalRewards ?? Array.Empty<RewardSetting>());
            for (int i = 0; i < rewards.Length; i++)
            {
                if (rewards[i] != null)
                {
                    list.Add(rewards[i]);
                }
            }

            AdditionalRewards = list.ToArray();
            return this;
        }
    }

    public static IReadOnlyList<ColorEntry> GetColors(EnumPetRace race)
    {
        // An unknown race gives an empty list instead of null.
        if (!_byRace.TryGetValue(race, out List<ColorEntry> entries))
        {
            return Array.Empty<ColorEntry>();
        }

        return entries;
    }

    public static ColorEntry FindByColors(string raceName, string colors)
    {
        // The race name is parsed ignoring case. A name that is not an EnumPetRace member returns
        // null.
        if (string.IsNullOrEmpty(colors) || !Enum.TryParse(raceName, true, out EnumPetRace race))
        {
            return null;
        }

        if (!_byRace.TryGetValue(race, out List<ColorEntry> entries))
        {
            return null;
        }

        for (int i = 0; i < entries.Count; i++)
        {
            // The first entry whose palette matches, ignoring case, wins.
            if (string.Equals(entries[i].Colors, colors, StringComparison.OrdinalIgnoreCase))
            {
                return entries[i];
            }
        }

        return null;
    }

    public static ColorEntry PickRandomEntry(EnumPetRace race, Func<int, int, int> randomRange = null)
    {
        if (!_byRace.TryGetValue(race, out List<ColorEntry> entries) || entries == null || entries.Count == 0)
        {
            return null;
        }

        // The weights are summed, then a roll in [0, total) is walked through the running sums.
        // Ratonon has weights 50, 30, 15 and 5, so the total is 100. A roll of 85 passes 50 and 80
        // and stops at 95, which is the third entry.
        int totalWeight = 0;
        for (int i = 0; i < entries.Count; i++)
        {
            totalWeight += entries[i].Weight;
        }

        // When all weights are zero, the first entry is returned without rolling.
        if (totalWeight <= 0)
        {
            return entries[0];
        }

        // The roll must give a value from min inclusive to max exclusive, as Random.Next does. A
        // roll of 0 when the first weight is zero moves on to the next entry.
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

        // This line is reached only when the roll returns the total or more.
        return entries[entries.Count - 1];
    }

    public static ColorEntry PickRandomEntry(string raceName, Func<int, int, int> randomRange = null)
    {
        if (Enum.TryParse(raceName, true, out EnumPetRace race))
        {
            return PickRandomEntry(race, randomRange);
        }

        return null;
    }

    public static string PickRandom(EnumPetRace race, Func<int, int, int> randomRange = null)
    {
        ColorEntry entry = PickRandomEntry(race, randomRange);
        // When no entry is found, the result is empty text rather than null.
        return entry != null ? entry.Colors : "";
    }

    public static string PickRandom(string raceName, Func<int, int, int> randomRange = null)
    {
        ColorEntry entry = PickRandomEntry(raceName, randomRange);
        return entry != null ? entry.Colors : "";
    }
}

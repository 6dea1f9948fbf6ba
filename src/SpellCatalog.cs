/*
 * Builds one case-insensitive table of spell definitions when the class is first used, then
 * answers every query from that shared table. All and GetUnlocked return the combat spells,
 * AllUtilities returns the three utility entries, and Get, IsUtility and IsUnlocked look up single
 * ids. DefaultActionBar lays out a fresh 20-slot, two-row bar that places Magic Ball and the
 * utilities at fixed positions. The DTO types describe bar slots by spell id, so these id
 * constants are the keys that tie a slot to its definition.
 */
using System;
using System.Collections.Generic;

/// <summary>Static spell definitions. IDs match server action_bar slots.</summary>
public static class SpellCatalog
{
    /// <summary>
    /// These ids are the dictionary keys; because lookups ignore case, "Magic_Ball" finds the same
    /// entry as "magic_ball".
    /// </summary>
    public const string IdMagicBall = "magic_ball";
    public const string IdProtection = "protection";
    public const string IdFreeze = "freeze";
    public const string IdHealHuman = "heal_human";
    public const string IdHealPets = "heal_pets";
    public const string IdDash = "dash";
    public const string IdMark = "mark";
    public const string IdPetFury = "pet_fury";
    public const string IdEnergySurge = "energy_surge";
    public const string IdSelectNext = "next_target";
    public const string IdSit = "sit";
    public const string IdSleep = "sleep";
    /// <summary>Two-row spell bar: up to 10 columns × 2 rows = 20 slots.</summary>
    public const int ActionBarSlots = 20;

    /// <summary>
    /// 10 columns × 2 rows gives the 20 slots; DefaultActionBar uses ActionBarCols as the index of
    /// the first slot in the second row.
    /// </summary>
    public const int ActionBarCols = 10;
    public const int ActionBarRows = 2;

    public enum SpellTargetMode
    {
        /// <summary>
        /// None is the enum's zero value, so a SpellDef that never sets targetMode gets None.
        /// </summary>
        None,
        /// <summary>Uses current target if valid; otherwise cursor/Space aim.</summary>
        OptionalWild,
        RequiredWild,
        Self,
        TeamPets
    }

    [Serializable]
    public class SpellDef
    {
        public string id;
        public string displayName;
        public string description;
        /// <summary>Minimum player level required.</summary>
        public int unlockLevel;
        /// <summary>0 = no energy bar usage (cooldown-gated).</summary>
        public float energyCost;
        public float cooldownSeconds;
        public SpellTargetMode targetMode;
        public float effectDurationSeconds;
        /// <summary>HP % restored, damage % bonus, etc. (0–100).</summary>
        public float effectPower;
        /// <summary>Client-only utility slot, not listed by All().</summary>
        public bool isUtility;
        /// <summary>
        /// Defaults to -1 when left unset; every definition built below sets its own index.
        /// </summary>
        public int iconIndex = -1;
    }

    /// <summary>
    /// Filled once by the static initializer. Get hands out the stored instances themselves, so
    /// changing a field on a returned SpellDef changes it for every later caller.
    /// </summary>
    private static readonly Dictionary<string, SpellDef> _byId = Build();

    private static Dictionary<string, SpellDef> Build()
    {
        // Ordinal ignore-case comparison makes every lookup through Get insensitive to letter
        // case.
        var d = new Dictionary<string, SpellDef>(StringComparer.OrdinalIgnoreCase);

        // Assigning through the indexer means a repeated id replaces the earlier definition
        // instead of throwing.
        void Add(SpellDef s) => d[s.id] = s;

        Add(new SpellDef
        {
            id = IdMagicBall,
            displayName = "Magic Ball",
            description = "Throw your punchy ball. Aims at current target, else cursor/Space aim.",
            unlockLevel = 1,
            energyCost = CommonSettings.AMOUNT_ENERGY_THROW_BALL,
            cooldownSeconds = 0.2f,
            targetMode = SpellTargetMode.OptionalWild,
            iconIndex = 0
        });

        Add(new SpellDef
        {
            id = IdProtection,
            displayName = "Protection",
            description = "Shield yourself for 1s — incoming hits are blocked.",
            unlockLevel = 2,
            energyCost = 18f,
            cooldownSeconds = 12f,
            targetMode = SpellTargetMode.Self,
            effectDurationSeconds = 1f,
            iconIndex = 1
        });

        Add(new SpellDef
        {
            id = IdFreeze,
            displayName = "Freeze",
            description = "Lock the targeted wild for 1s — it cannot attack.",
            unlockLevel = 3,
            energyCost = 22f,
            cooldownSeconds = 14f,
            targetMode = SpellTargetMode.RequiredWild,
            effectDurationSeconds = 1f,
            iconIndex = 2
        });

        Add(new SpellDef
        {
            id = IdHealHuman,
            displayName = "Heal",
            description = "Restore 25% of your max HP.",
            unlockLevel = 2,
            energyCost = 20f,
            cooldownSeconds = 16f,
            targetMode = SpellTargetMode.Self,
            effectPower = 25f,
            iconIndex = 3
        });

        Add(new SpellDef
        {
            id = IdHealPets,
            displayName = "Heal Pets",
            description = "Restore 20% HP to each pet in your active team.",
            unlockLevel = 3,
            energyCost = 24f,
            cooldownSeconds = 18f,
            targetMode = SpellTargetMode.TeamPets,
            effectPower = 20f,
            iconIndex = 4
        });

        Add(new SpellDef
        {
            id = IdDash,
            displayName = "Dash",
            description = "+60% move speed for 2s. Escape or close the gap.",
            unlockLevel = 4,
            energyCost = 12f,
            cooldownSeconds = 10f,
            targetMode = SpellTargetMode.Self,
            effectDurationSeconds = 2f,
            effectPower = 60f,
            iconIndex = 5
        });

        Add(new SpellDef
        {
            id = IdMark,
            displayName = "Mark",
            description = "Mark a wild for 5s — your balls deal +30% damage to it.",
            unlockLevel = 4,
            energyCost = 15f,
            cooldownSeconds = 12f,
            targetMode = SpellTargetMode.RequiredWild,
            effectDurationSeconds = 5f,
            effectPower = 30f,
            iconIndex = 6
        });

        Add(new SpellDef
        {
            id = IdPetFury,
            displayName = "Pet Fury",
            description = "Team pets deal +40% damage for 4s.",
            unlockLevel = 5,
            energyCost = 28f,
            cooldownSeconds = 22f,
            targetMode = SpellTargetMode.TeamPets,
            effectDurationSeconds = 4f,
            effectPower = 40f,
            iconIndex = 7
        });

        // Energy Surge costs no energy, so only its 30s cooldown limits it; effectPower 35 is the
        // amount of energy restored.
        Add(new SpellDef
        {
            id = IdEnergySurge,
            displayName = "Energy Surge",
            description = "Instantly restore 35 energy.",
            unlockLevel = 3,
            energyCost = 0f,
            cooldownSeconds = 30f,
            targetMode = SpellTargetMode.Self,
            effectPower = 35f,
            iconIndex = 8
        });

        // isUtility keeps this entry out of All() and GetUnlocked, and AllUtilities returns it
        // instead.
        Add(new SpellDef
        {
            id = IdSelectNext,
            displayName = "Next Target",
            description = "Lock the next wild pet (nearest, then cycle). Same as Tab on PC — tap from the bar on mobile.",
            unlockLevel = 1,
            energyCost = 0f,
            cooldownSeconds = 0f,
            targetMode = SpellTargetMode.None,
            isUtility = true,
            iconIndex = 16
        });
        Add(new SpellDef
        {
            id = IdSit,
            displayName = "Sit",
            description = "Sit down to regenerate HP faster. Same as /sit.",
            unlockLevel = 1,
            energyCost = 0f,
            cooldownSeconds = 0f,
            targetMode = SpellTargetMode.Self,
            isUtility = true,
            iconIndex = 12
        });
        Add(new SpellDef
        {
            id = IdSleep,
            displayName = "Sleep",
            description = "Lie down and rest. Same as /zzz.",
            unlockLevel = 1,
            energyCost = 0f,
            cooldownSeconds = 0f,
            targetMode = SpellTargetMode.Self,
            isUtility = true,
            iconIndex = 18
        });

        return d;
    }

    /// <summary>
    /// Yields in dictionary enumeration order, which carries no level ordering; GetUnlocked sorts
    /// its own result for that reason.
    /// </summary>
    public static IEnumerable<SpellDef> All()
    {
        foreach (SpellDef s in _byId.Values)
        {
            if (s == null)
                continue;
            if (s.isUtility)
                continue;
            yield return s;
        }
    }

    /// <summary>
    /// Looks each utility up by id so the order stays fixed at Next Target, Sit, Sleep, whatever
    /// the dictionary order is; a missing id is skipped.
    /// </summary>
    public static IEnumerable<SpellDef> AllUtilities()
    {
        if (_byId.TryGetValue(IdSelectNext, out SpellDef nx))
            yield return nx;
        if (_byId.TryGetValue(IdSit, out SpellDef si))
            yield return si;
        if (_byId.TryGetValue(IdSleep, out SpellDef sl))
            yield return sl;
    }

    public static SpellDef Get(string id)
    {
        // Returning early keeps a null id away from TryGetValue, which throws on a null key.
        if (string.IsNullOrEmpty(id))
            return null;
        return _byId.TryGetValue(id, out SpellDef s) ? s : null;
    }

    public static bool IsUtility(string spellId)
    {
        SpellDef d = Get(spellId);
        // Unknown or empty ids count as non-utility.
        return d != null && d.isUtility;
    }

    /// <summary>Sit and Sleep do not fire repeatedly while held.</summary>
    public static bool AllowsHoldRepeat(string spellId)
    {
        // A missing id falls through to the default of allowing repeat.
        if (string.IsNullOrEmpty(spellId))
            return true;
        // Compares ignoring case so the result matches the case-insensitive lookup in Get.
        if (string.Equals(spellId, IdSit, StringComparison.OrdinalIgnoreCase))
            return false;
        if (string.Equals(spellId, IdSleep, StringComparison.OrdinalIgnoreCase))
            return false;
        return true;
    }

    public static bool IsUnlocked(string spellId, int playerLevel)
    {
        SpellDef d = Get(spellId);
        // Unknown ids are never unlocked. Freeze has unlockLevel 3, so level 2 gives false and
        // level 3 gives true.
        return d != null && playerLevel >= d.unlockLevel;
    }

    public static List<SpellDef> GetUnlocked(int playerLevel)
    {
        List<SpellDef> list = new List<SpellDef>();
        // Draws from All(), so utilities are never included even though they unlock at level 1.
        foreach (SpellDef d in All())
        {
            if (playerLevel >= d.unlockLevel)
                list.Add(d);
        }

        // At level 3 this yields Magic Ball (1), Protection and Heal (2), then Freeze, Heal Pets
        // and Energy Surge (3). List.Sort is not stable, so spells that share a level can come out
        // in either order.
        list.Sort((a, b) => a.unlockLevel.CompareTo(b.unlockLevel));
        return list;
    }

    public enum SpellSlotKind
    {
        Spell = 0,
        InventoryItem = 1
    }

    [Serializable]
    public class ActionBarSlotDto
    {
        public int slotIndex;
        /// <summary>
        /// Holds a SpellSlotKind value cast to int; DefaultActionBar only writes Spell (0).
        /// </summary>
        public int kind;
        public string spellId;
        public string itemType;
        public int itemSpriteId;
    }

    /// <summary>
    /// Returns a new array on each call, so callers can edit it without touching any shared layout.
    /// Every slot starts as a Spell slot with its index set.
    /// </summary>
    public static ActionBarSlotDto[] DefaultActionBar()
    {
        var d = new ActionBarSlotDto[ActionBarSlots];
        for (int i = 0; i < ActionBarSlots; i++)
        {
            d[i] = new ActionBarSlotDto
            {
                slotIndex = i,
                kind = (int)SpellSlotKind.Spell,
                spellId = null,
            };

            string spell = null;
            // Slot 0 gets Magic Ball and slot 10 (the first slot of row two) gets Next Target,
            // followed by Sit at 11 and Sleep at 12. The other 16 slots keep a null spellId.
            if (i == 0)
                spell = IdMagicBall;
            else if (i == ActionBarCols)
                spell = IdSelectNext;
            else if (i == 11)
                spell = IdSit;
            else if (i == 12)
                spell = IdSleep;
            d[i].spellId = spell;
        }

        return d;
    }
}

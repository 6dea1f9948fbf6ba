/*
 * Shared game rules: the level curve, pet life, player HP, room tile names, plant growth time and
 * the magic ball hit rolls. Every method depends only on its arguments and the shared catalogues
 * (CommonSettings, SkillCatalog, MapPlantingCatalog, CombatFavor), so the client's prediction and
 * the server's authoritative value come out the same.
 */
using System;
using System.Globalization;

public static class GameFormula
{
    // ---------------- Levels ----------------

    /// <summary>
    /// Top of the level curve. SkillCatalog describes skill points up to level 50 (1→0 … 50→98),
    /// and ProfessionCatalog stops its own curve at the same level.
    /// </summary>
    public const int MaxLevel = 50;

    /// <summary>
    /// Step of the triangular XP curve: level L starts at XpCurveStep·n·(n+1)/2 XP with n = L − 1,
    /// so level 2 starts at 100, level 3 at 300, level 4 at 600 and level 5 at 1000.
    /// </summary>
    public const int XpCurveStep = 100;

    /// <summary>
    /// Cumulative XP at which <paramref name="level"/> starts (the PreviousLevelXP of that level).
    /// Levels of 1 or below start at 0; levels above MaxLevel are read as MaxLevel.
    /// </summary>
    public static int GetXPForLevel(int level)
    {
        if (level <= 1)
            return 0;
        if (level > MaxLevel)
            level = MaxLevel;
        int n = level - 1;
        return XpCurveStep * n * (n + 1) / 2;
    }

    /// <summary>
    /// Cumulative XP at which the level after <paramref name="level"/> starts (the NextLevelXP of
    /// that level). At MaxLevel there is no next level, so the current floor is returned and the
    /// range to the next level is empty.
    /// </summary>
    public static int GetXPForNextLevel(int level)
    {
        if (level < 1)
            level = 1;
        return GetXPForLevel(Math.Min(level + 1, MaxLevel));
    }

    /// <summary>
    /// Level reached with <paramref name="xp"/>: the highest level whose floor is at or below it.
    /// 99 XP is level 1, 100 XP is level 2; negative XP counts as 0.
    /// </summary>
    public static int GetLevelFromXP(int xp)
    {
        if (xp < 0)
            xp = 0;
        int level = 1;
        for (int lv = 2; lv <= MaxLevel; lv++)
        {
            if (xp < GetXPForLevel(lv))
                break;
            level = lv;
        }
        return level;
    }

    // ---------------- Pets ----------------

    /// <summary>Max HP of a level 1 pet.</summary>
    public const int PetBaseLife = 40;

    /// <summary>Max HP a pet gains with each level after the first.</summary>
    public const int PetLifePerLevel = 12;

    /// <summary>
    /// Max HP of a pet with <paramref name="xp"/>: 40 at level 1, 88 at level 5, 628 at level 50.
    /// </summary>
    public static int GetPetLifeFromXP(int xp)
    {
        return PetBaseLife + PetLifePerLevel * (GetLevelFromXP(xp) - 1);
    }

    // ---------------- Player HP ----------------

    /// <summary>
    /// Max HP of a player: CommonSettings.MAX_PLAYER_HP raised by the summed "max_hp" bonus percent
    /// (skills plus cloth affixes), rounded to whole HP and never below 1. A bonus of 15 gives 115.
    /// </summary>
    public static float GetPlayerMaxHP(float bonusPercent)
    {
        double max = CommonSettings.MAX_PLAYER_HP * SkillCatalog.MultFromPercentBonus(bonusPercent);
        return (float)Math.Max(1.0, Math.Round(max, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// HP after adding <paramref name="delta"/> (negative for damage), floored at 0. The upper bound
    /// is left to the caller, which clamps with ClampPlayerHP against the current max HP.
    /// </summary>
    public static float ApplyPlayerHPDelta(float hp, float delta)
    {
        float next = hp + delta;
        return next < 0f ? 0f : next;
    }

    /// <summary>HP after adding <paramref name="delta"/>, kept within 0..maxHp.</summary>
    public static float ApplyPlayerHPDelta(float hp, float delta, float maxHp)
    {
        return ClampPlayerHP(hp + delta, maxHp);
    }

    /// <summary>Keeps <paramref name="hp"/> within 0..maxHp; a negative max counts as 0.</summary>
    public static float ClampPlayerHP(float hp, float maxHp)
    {
        if (maxHp < 0f)
            maxHp = 0f;
        if (hp < 0f)
            return 0f;
        if (hp > maxHp)
            return maxHp;
        return hp;
    }

    // ---------------- Rooms ----------------

    /// <summary>World name of the tile rooms ("Map_x_y").</summary>
    public const string RoomTileWorldName = "Map";

    /// <summary>
    /// Reads the tile of a room named exactly "Map_x_y" ("Map_-3_12" gives -3, 12). Any other name,
    /// an interior or null included, returns false with the tile at 0, 0; RoomNameInfoData is the
    /// more lenient reader callers fall back to.
    /// </summary>
    public static bool TryParseRoomTile(string roomName, out int tileX, out int tileY)
    {
        tileX = 0;
        tileY = 0;
        if (string.IsNullOrEmpty(roomName))
            return false;

        string[] parts = roomName.Split('_');
        if (parts.Length != 3 || !string.Equals(parts[0], RoomTileWorldName, StringComparison.Ordinal))
            return false;

        if (!int.TryParse(parts[1], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int x)
            || !int.TryParse(parts[2], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int y))
            return false;

        tileX = x;
        tileY = y;
        return true;
    }

    // ---------------- Plants ----------------

    /// <summary>
    /// Grow time of a seed with no item setting, the same fallback CommonPlantsSeedsSettings uses.
    /// </summary>
    public const int DefaultPlantGrowthSeconds = 60;

    /// <summary>
    /// Seconds a seed takes to grow on tile (tileX, tileY): the item's TotalTimeToGrowInSeconds
    /// times MapPlantingCatalog's growth multiplier for that tile (0.75 for a preferred seed), then
    /// divided by the growth speed bonus (25 percent grows 1.25 times as fast). Rounded, at least 1.
    /// Example: a 90 s tomato preferred on the tile takes 68 s.
    /// </summary>
    public static int GetPlantGrowthSeconds(EnumRessourcesSpriteId seed, int tileX, int tileY, float growthSpeedBonusPercent)
    {
        InventoryItemSetting setting = CommonSettings.GetInventoryItemBySpriteId("resource", (int)seed);
        int baseSeconds = setting != null && setting.TotalTimeToGrowInSeconds.HasValue
            ? setting.TotalTimeToGrowInSeconds.Value
            : DefaultPlantGrowthSeconds;

        double seconds = baseSeconds * (double)MapPlantingCatalog.GetGrowthMultiplier(tileX, tileY, seed);
        float speed = SkillCatalog.MultFromPercentBonus(growthSpeedBonusPercent);
        // A bonus of −100 percent or lower would stop growth altogether; it is ignored instead.
        if (speed > 0.01f)
            seconds /= speed;

        return Math.Max(1, (int)Math.Round(seconds, MidpointRounding.AwayFromZero));
    }

    // ---------------- Magic ball hits ----------------

    /// <summary>Damage of a level 1 player's ball against a wild of the same level.</summary>
    public const float PlayerBallBaseDamage = 10f;
    /// <summary>Extra player ball damage per attacker level after the first.</summary>
    public const float PlayerBallDamagePerLevel = 2f;
    /// <summary>Damage of a level 1 pet's ball against a target of the same level.</summary>
    public const float PetBallBaseDamage = 5f;
    /// <summary>Extra pet ball damage per attacker level after the first.</summary>
    public const float PetBallDamagePerLevel = 1.5f;

    /// <summary>Damage change per level of difference between attacker and defender (±6%).</summary>
    public const float LevelGapDamagePerLevel = 0.06f;
    /// <summary>Level differences count up to this many levels either way (so 0.7 to 1.3).</summary>
    public const int LevelGapCap = 5;
    /// <summary>Each hit varies within ±15% of its damage.</summary>
    public const float DamageSpread = 0.15f;

    /// <summary>Crit chance in percent before CombatFavor's shift; a quarter of crits are big crits.</summary>
    public const int BaseCritChancePercent = 8;
    public const float CritDamageMult = 1.5f;
    public const float BigCritDamageMult = 2f;

    /// <summary>
    /// Popup scale by crit tier for a finishing or drama hit: about 1.2 times the tier defaults of
    /// UICanvasHPDamage (1.45, 2.1, 2.85).
    /// </summary>
    private static readonly float[] SpecialHitPopupScale = { 1.75f, 2.5f, 3.4f };

    private const int PetBallSalt = 0x7E7BA11;
    private const int PlayerBallSalt = 0x91A7E2;

    /// <summary>
    /// Rolls a pet's magic ball hitting a player or another pet. <paramref name="seed"/> is the
    /// combat seed of the wild involved; together with its db id, the defender's current HP and the
    /// player's name it makes the roll, so the same hit gives the same result on every machine.
    /// </summary>
    public static MagicBallHitResult RollPetMagicBallHit(int attackerLevel, int defenderLevel, int petDbId, int seed,
        int defenderHp, string playername, CombatFavor.Context favor)
    {
        return RollMagicBallHit(PetBallBaseDamage, PetBallDamagePerLevel, PetBallSalt,
            attackerLevel, defenderLevel, petDbId, seed, defenderHp, playername, favor);
    }

    /// <summary>
    /// Rolls a player's magic ball hitting a wild pet (db id <paramref name="petDbId"/>, combat seed
    /// <paramref name="seed"/>, current HP <paramref name="defenderHp"/>).
    /// </summary>
    public static MagicBallHitResult RollPlayerMagicBallHit(int attackerLevel, int defenderLevel, int petDbId, int seed,
        int defenderHp, string playername, CombatFavor.Context favor)
    {
        return RollMagicBallHit(PlayerBallBaseDamage, PlayerBallDamagePerLevel, PlayerBallSalt,
            attackerLevel, defenderLevel, petDbId, seed, defenderHp, playername, favor);
    }

    /// <summary>
    /// Damage = (base + perLevel·(attacker − 1)) × level gap × spread × crit × CombatFavor's
    /// multiplier, rounded, at least 1. The crit chance is BaseCritChancePercent plus CombatFavor's
    /// shift; CombatFavor may also force at least a crit and consume the drama token.
    /// </summary>
    private static MagicBallHitResult RollMagicBallHit(float baseDamage, float damagePerLevel, int salt,
        int attackerLevel, int defenderLevel, int dbId, int seed, int defenderHp, string playername,
        CombatFavor.Context favor)
    {
        int atk = Math.Max(1, attackerLevel);
        int def = Math.Max(1, defenderLevel);

        int h = Mix(salt);
        h = Mix(h ^ seed);
        h = Mix(h ^ dbId);
        h = Mix(h ^ defenderHp);
        h = Mix(h ^ (atk << 16) ^ def);
        h = Mix(h ^ StableHash(playername));

        CombatFavor.Bias bias = CombatFavor.Compute(favor, h);

        int gap = Math.Max(-LevelGapCap, Math.Min(LevelGapCap, atk - def));
        double damage = (baseDamage + damagePerLevel * (atk - 1)) * (1.0 + LevelGapDamagePerLevel * gap);

        // Spread roll 0..1000 maps linearly onto 0.85..1.15.
        int spreadRoll = RollRange(Mix(h ^ 0x5EED), 1001);
        damage *= 1.0 - DamageSpread + 2.0 * DamageSpread * spreadRoll / 1000.0;

        // With the base 8%: rolls 0–1 are big crits, 2–7 crits.
        int critChance = Math.Max(0, Math.Min(100, BaseCritChancePercent + bias.CritChanceShift));
        int critRoll = RollRange(Mix(h ^ 0xC417), 100);
        int critTier = 0;
        if (critRoll < critChance)
            critTier = critRoll < critChance / 4 ? 2 : 1;
        if (bias.ForceMinCritTier1 && critTier < 1)
            critTier = 1;

        if (critTier == 2)
            damage *= BigCritDamageMult;
        else if (critTier == 1)
            damage *= CritDamageMult;
        damage *= bias.DamageMult;

        int finalDamage = Math.Max(1, (int)Math.Round(damage, MidpointRounding.AwayFromZero));
        bool finishing = defenderHp > 0 && finalDamage >= defenderHp;

        return new MagicBallHitResult
        {
            Damage = finalDamage,
            CritTier = critTier,
            PopupScale = finishing || bias.ConsumeDrama ? SpecialHitPopupScale[critTier] : 0f,
            ConsumedDrama = bias.ConsumeDrama,
        };
    }

    /// <summary>32-bit avalanche (MurmurHash3's finalizer): every input bit moves every output bit.</summary>
    private static int Mix(int value)
    {
        unchecked
        {
            uint h = (uint)value;
            h ^= h >> 16;
            h *= 0x85EBCA6B;
            h ^= h >> 13;
            h *= 0xC2B2AE35;
            h ^= h >> 16;
            return (int)h;
        }
    }

    private static int RollRange(int hash, int maxExclusive)
    {
        return (int)((uint)hash % (uint)maxExclusive);
    }

    /// <summary>
    /// FNV-1a over the characters. string.GetHashCode changes from one process to the next, so it
    /// cannot make a roll that client and server share.
    /// </summary>
    private static int StableHash(string s)
    {
        if (string.IsNullOrEmpty(s))
            return 0;
        unchecked
        {
            uint h = 2166136261;
            foreach (char c in s)
            {
                h ^= c;
                h *= 16777619;
            }
            return (int)h;
        }
    }
}

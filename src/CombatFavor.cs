/*
 * Keeps a heat value from 0 to 100 that rises with kills, falls on a player death or pet faint,
 * and drifts back to 50 while idle. ComputeMercyScore reads heat together with the fight's state.
 * Compute maps that score to a damage multiplier and a crit shift, plus an occasional drama boost
 * gated by a hash of the caller's seed.
 */
using System;

public static class CombatFavor
{
    public const int HeatMin = 0;
    public const int HeatMax = 100;
    public const int HeatDefault = 50;

    public static int ClampHeat(int heat)
    {
        if (heat < HeatMin) return HeatMin;
        if (heat > HeatMax) return HeatMax;
        return heat;
    }

    // Positive = player side gets a small mercy push.
    public static float ComputeMercyScore(Context ctx)
    {
        // Heat 20 gives 0.6 before adjustments; heat 100 gives −1.0, which is later clamped to
        // −0.5. Example: heat 20 plus player HP at 0.3 adds up to 0.95, clamped to 0.85.
        float score = (HeatDefault - ctx.Heat) / 50f;

        if (ctx.PlayerSideHpRatio < 0.35f)
            score += 0.35f;
        else if (ctx.PlayerSideHpRatio < 0.50f)
            score += 0.15f;

        if (ctx.PlayerSideIsAttacking && ctx.WildHpRatio < 0.25f)
            score += 0.25f;
        else if (ctx.PlayerSideIsAttacking && ctx.WildHpRatio < 0.40f)
            score += 0.10f;

        // A much stronger wild scales the whole score toward zero, a negative score included.
        if (ctx.WildMinusPlayerLevel >= 5)
            score *= 0.35f;
        else if (ctx.WildMinusPlayerLevel >= 3)
            score *= 0.70f;

        if (score > 0.85f) score = 0.85f;
        if (score < -0.50f) score = -0.50f;
        return score;
    }

    public struct Context
    {
        public int Heat;
        public bool DramaAvailable;
        public float PlayerSideHpRatio;
        public float WildHpRatio;
        // wild.LV - player.LV; negative = player higher level
        public int WildMinusPlayerLevel;
        public bool PlayerSideIsAttacking;

        /// <summary>
        /// These values give a mercy score of zero, so Compute returns a multiplier of 1 and no
        /// crit shift.
        /// </summary>
        public static Context Neutral()
        {
            return new Context
            {
                Heat = HeatDefault,
                DramaAvailable = false,
                PlayerSideHpRatio = 1f,
                WildHpRatio = 1f,
                WildMinusPlayerLevel = 0,
                PlayerSideIsAttacking = true,
            };
        }
    }

    public struct Bias
    {
        public float DamageMult;
        public int CritChanceShift;
        public bool ForceMinCritTier1;
        public bool ConsumeDrama;
    }

    public static Bias Compute(Context ctx, int dramaGateSeed)
    {
        float mercy = ComputeMercyScore(ctx);
        var bias = new Bias
        {
            DamageMult = 1f,
            CritChanceShift = 0,
            ForceMinCritTier1 = false,
            ConsumeDrama = false,
        };

        // At mercy 0.85, attacking gives a multiplier of 1.153 and a crit shift of 7; at −0.5 it
        // gives 0.91 and −4. Math.Round rounds halves to even, so 2.5 becomes 2.
        if (ctx.PlayerSideIsAttacking)
        {
            bias.DamageMult = 1f + mercy * 0.18f;
            bias.CritChanceShift = (int)Math.Round(mercy * 8f);
        }
        else
        {
            bias.DamageMult = 1f - mercy * 0.22f;
            if (bias.DamageMult < 0.75f) bias.DamageMult = 0.75f;
            if (bias.DamageMult > 1.18f) bias.DamageMult = 1.18f;
            bias.CritChanceShift = (int)Math.Round(-mercy * 6f);
        }

        if (ctx.DramaAvailable && ctx.PlayerSideIsAttacking && mercy > 0.35f)
        {
            bool lowHp = ctx.PlayerSideHpRatio < 0.45f || ctx.WildHpRatio < 0.35f;
            if (lowHp)
            {
                // The roll falls in 0..99. The gate is 40 plus a truncated mercy share, for
                // example 61 at mercy 0.85, so higher mercy widens the chance of the boost.
                int roll = HashToRange(dramaGateSeed ^ 0x0D8A7A11, HeatMax);
                int gate = 40 + (int)(mercy * 25f);
                if (roll < gate)
                {
                    bias.ForceMinCritTier1 = true;
                    bias.ConsumeDrama = true;
                    bias.DamageMult *= 1.12f;
                }
            }
        }

        return bias;
    }

    /// <summary>
    /// delta is player level minus wild level. Heat gains 8 at 5 or more, 5 at 2 to 4, 3 within ±1,
    /// 1 at −2 to −4, and nothing at −5 or lower. Example: heat 98 after a kill 6 levels below the
    /// player clamps to 100.
    /// </summary>
    public static int HeatAfterKill(int heat, int playerLevel, int wildLevel)
    {
        int delta = playerLevel - wildLevel;
        int add;
        if (delta >= 5) add = 8;
        else if (delta >= 2) add = 5;
        else if (delta <= -5) add = 0;
        else if (delta <= -2) add = 1;
        else add = 3;
        return ClampHeat(heat + add);
    }

    public static int HeatAfterPlayerDeath(int heat) { return ClampHeat(heat - 18); }
    public static int HeatAfterPetFaint(int heat) { return ClampHeat(heat - 8); }

    public static int HeatAfterIdleDecay(int heat)
    {
        if (heat > HeatDefault) return ClampHeat(heat - 1);
        if (heat < HeatDefault) return ClampHeat(heat + 1);
        return heat;
    }

    /// <summary>
    /// Three shift-and-XOR steps mix the seed, then the result is reduced modulo maxExclusive. The
    /// right shift goes through uint so it is logical and does not copy the sign bit.
    /// </summary>
    private static int HashToRange(int seed, int maxExclusive)
    {
        if (maxExclusive <= 0) return 0;
        unchecked
        {
            int h = seed;
            h ^= h << 13;
            h ^= (int)((uint)h >> 17);
            h ^= h << 5;
            uint u = (uint)h;
            return (int)(u % (uint)maxExclusive);
        }
    }
}

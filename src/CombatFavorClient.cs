/*
 * Keeps a per-session heat value and a set of wild ids whose drama token has been used, and packs
 * both into a CombatFavor.Context with HP ratios and the level gap for each outgoing or incoming
 * hit. Heat only changes through the kill, player-death and pet-faint hooks and through idle
 * decay. Every heat read or change first runs DecayIfNeeded, which applies one decay step per
 * whole real-time minute since the last step.
 */
using UnityEngine;

/// <summary>Session heat store based on player/pet level diff.</summary>
public static class CombatFavorClient
{
    /// <summary>
    /// Starts at CombatFavor.HeatDefault, and ResetSession puts it back there.
    /// </summary>
    static int s_heat = CombatFavor.HeatDefault;
    /// <summary>Drama rubs: wild db ids whose drama token is already consumed.</summary>
    static readonly System.Collections.Generic.HashSet<int> s_dramaConsumed
        = new System.Collections.Generic.HashSet<int>();

    /// <summary>
    /// A value of 0 or less means no decay clock yet, and the next DecayIfNeeded only records the
    /// time.
    /// </summary>
    static float s_lastDecayRealtime;

    /// <summary>
    /// Also restarts the decay clock, so idle time before the reset never decays the new session's
    /// heat.
    /// </summary>
    public static void ResetSession()
    {
        s_heat = CombatFavor.HeatDefault;
        s_dramaConsumed.Clear();
        s_lastDecayRealtime = Time.realtimeSinceStartup;
    }

    public static int GetHeat()
    {
        DecayIfNeeded();
        return s_heat;
    }

    public static CombatFavor.Context BuildOutgoing(
        int playerOrPetLevel, int wildLevel, int wildDbId,
        float playerSideHp, float playerSideMaxHp,
        float wildHp, float wildMaxHp)
    {
        return Build(playerOrPetLevel, wildLevel, wildDbId,
            playerSideHp, playerSideMaxHp, wildHp, wildMaxHp, attacking: true);
    }

    public static CombatFavor.Context BuildIncoming(
        int playerOrPetLevel, int wildLevel, int wildDbId,
        float playerSideHp, float playerSideMaxHp,
        float wildHp, float wildMaxHp)
    {
        return Build(playerOrPetLevel, wildLevel, wildDbId,
            playerSideHp, playerSideMaxHp, wildHp, wildMaxHp, attacking: false);
    }

    static CombatFavor.Context Build(
        int playerOrPetLevel, int wildLevel, int wildDbId,
        float playerSideHp, float playerSideMaxHp,
        float wildHp, float wildMaxHp, bool attacking)
    {
        // Guards against a zero or missing max HP: a max of 0 becomes 1, so an HP of 5 gives 5 /
        // 1, which Clamp01 cuts to 1.
        float pMax = playerSideMaxHp > 0.01f ? playerSideMaxHp : 1f;
        float wMax = wildMaxHp > 0.01f ? wildMaxHp : 1f;
        // Heat comes through GetHeat, so pending idle decay is applied first; DramaAvailable is
        // never true for ids of 0 or less.
        return new CombatFavor.Context
        {
            Heat = GetHeat(),
            DramaAvailable = wildDbId > 0 && !s_dramaConsumed.Contains(wildDbId),
            PlayerSideHpRatio = Mathf.Clamp01(playerSideHp / pMax),
            WildHpRatio = Mathf.Clamp01(wildHp / wMax),
            WildMinusPlayerLevel = wildLevel - playerOrPetLevel,
            PlayerSideIsAttacking = attacking
        };
    }

    /// <summary>Call when you apply DRAMA_RUBS to wild (after consuming a token).</summary>
    public static void NoteDramaConsumed(int wildDbId)
    {
        // Ids of 0 or less are ignored, which matches Build never offering drama for them; adding
        // an id twice does nothing.
        if (wildDbId > 0) s_dramaConsumed.Add(wildDbId);
    }

    public static void OnKill(int playerLevel, int wildLevel, int wildDbId)
    {
        DecayIfNeeded();
        s_heat = CombatFavor.HeatAfterKill(s_heat, playerLevel, wildLevel);
        // Removing the id makes drama available again if the same id is seen later.
        if (wildDbId > 0) s_dramaConsumed.Remove(wildDbId);
    }

    public static void OnPlayerDeath()
    {
        DecayIfNeeded();
        s_heat = CombatFavor.HeatAfterPlayerDeath(s_heat);
    }

    public static void OnPetFaint()
    {
        DecayIfNeeded();
        s_heat = CombatFavor.HeatAfterPetFaint(s_heat);
    }

    public static void ClearWild(int wildDbId)
    {
        if (wildDbId > 0) s_dramaConsumed.Remove(wildDbId);
    }

    static void DecayIfNeeded()
    {
        float t = Time.realtimeSinceStartup;
        // The first call after static start-up only stamps the time and applies no decay.
        if (s_lastDecayRealtime <= 0f)
        {
            s_lastDecayRealtime = t;
            return;
        }

        // Counts whole minutes only, so 150 s gives 2 decay steps.
        int minutes = (int)((t - s_lastDecayRealtime) / 60f);
        if (minutes < 1) return;

        // Cap catch-up at 30 minutes worth in one go.
        for (int i = 0; i < minutes && i < 30; i++)
            s_heat = CombatFavor.HeatAfterIdleDecay(s_heat);

        // The clock jumps to now, so leftover seconds are dropped: 150 s decays 2 steps and the
        // extra 30 s is lost, and 45 minutes decays 30 steps and drops the other 15.
        s_lastDecayRealtime = t;
    }
}

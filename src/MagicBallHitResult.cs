/*
 * Outcome of one magic ball hit as rolled by GameFormula: the damage to show and subtract, how
 * strong the crit was, how large the popup should be, and whether the roll spent the wild's drama
 * token (the caller then tells CombatFavorClient).
 */

public class MagicBallHitResult
{
    /// <summary>Whole HP removed by the hit, at least 1.</summary>
    public int Damage;

    /// <summary>0 = normal hit, 1 = crit, 2 = big crit (UICanvasHPDamage styles each tier).</summary>
    public int CritTier;

    /// <summary>
    /// Popup scale for the damage number. 0 or less means "use the crit tier's default", which also
    /// lets the reduced-juice setting shrink it; a positive value is only given to finishing and
    /// drama hits.
    /// </summary>
    public float PopupScale;

    /// <summary>True when CombatFavor forced this hit and the wild's drama token is used up.</summary>
    public bool ConsumedDrama;
}

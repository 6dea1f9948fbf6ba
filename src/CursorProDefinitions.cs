/*
 * Defines tooltip placements and hover cursor kinds. Both enums give each member an explicit
 * value, so reordering the lines never changes a stored number.
 */
using UnityEngine;

/// <summary>Semantic hover pattern for <see cref="MagicCursorTooltipUi"/> (extensible).</summary>
public enum TooltipPlacement
{
    /// <summary>Panel center at cursor + offset from <see cref="MagicCursorTooltipSettings"/>.</summary>
    AboveCursor   = 0,
    BesideCursor = 1,
}

/// <summary>
/// Picks which cursor art applies on hover; Hand, at 0, is the default for an unset field.
/// </summary>
public enum CursorHoverKind
{
    /// <summary>Hover feedback + interaction cursor (&quot;Hand&quot; slot, pointer art).</summary>
    Hand = 0,
    /// <summary>Text hover cursor (editable field, IME bar); not used for NPC / world-item interact.</summary>
    Text = 1,
}

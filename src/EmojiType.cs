/*
 * Emoji kinds numbered by declaration order, from LOVE at 0 to SHY at 4.
 */
using UnityEngine;

public enum EmojiType
{
    LOVE,
    SLEEP,
    LAUGH,
    SAD,
    SHY
}

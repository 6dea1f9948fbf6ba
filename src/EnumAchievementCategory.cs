/*
 * Achievement categories numbered by declaration order, from GENERAL at 0 to OTHER, the last, at
 * 9.
 */
using System;

/// <summary>
/// Catégories d'achievements
/// </summary>
[System.Serializable]
public enum EnumAchievementCategory
{
    GENERAL,
    COMMERCE,
    CRAFT,
    HARVEST,
    PETS,
    QUESTS,
    COMBAT,
    EXPLORATION,
    SOCIAL,
    OTHER
}

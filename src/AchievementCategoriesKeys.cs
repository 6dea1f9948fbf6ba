/*
 * Holds the achievement category keys as static string fields. They are read at runtime rather
 * than baked in as compile-time constants, so callers see whatever value a field holds when they
 * read it.
 */
using UnityEngine;

public static class AchievementCategoriesKeys
{
    public static string ACHIEVEMENT_CATEGORY_HARVEST = "harvest";
    public static string ACHIEVEMENT_CATEGORY_CRAFT = "craft";
    public static string ACHIEVEMENT_CATEGORY_COMBAT = "combat";
    public static string ACHIEVEMENT_CATEGORY_EXPLORATION = "exploration";
    public static string ACHIEVEMENT_CATEGORY_QUESTS = "quests";
    public static string ACHIEVEMENT_CATEGORY_COMMERCE = "commerce";
    public static string ACHIEVEMENT_CATEGORY_PETS = "pets";
    public static string ACHIEVEMENT_CATEGORY_SOCIAL = "social";
    public static string ACHIEVEMENT_CATEGORY_GENERAL = "general";
    public static string ACHIEVEMENT_CATEGORY_OTHER = "other";
}

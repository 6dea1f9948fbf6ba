/*
 * Names of catalogue entries (items, spells, skills, pet skills, professions) in a given language.
 * The catalogues only carry English names, so a translated name comes from that language's shipped
 * localization file (the same flat key → text files LocalizationManager reads), keyed by the English
 * name like every other UI text. A name the file lacks stays English. The language is passed in, so
 * it does not have to be the UI's current one; each file is read once and kept.
 */
using System;
using System.Collections.Generic;

public static class CatalogLoc
{
    /// <summary>Tables by file name; a language without a file keeps an empty table.</summary>
    static readonly Dictionary<string, Dictionary<string, string>> tablesByFileName =
        new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
    static readonly object tablesLock = new object();

    /// <summary>Item name by sprite id; fallbackEn is the catalogue's English name.</summary>
    public static string Item(string lang, int spriteId, string fallbackEn)
    {
        if (fallbackEn == null)
        {
            InventoryItemSetting setting = CommonSettings.GetServerInventoryItemSettings().Find(s => s.SpriteId == spriteId);
            fallbackEn = setting != null ? setting.Name : null;
        }
        return Localize(lang, fallbackEn);
    }

    public static string Spell(string lang, string id, string fallbackEn)
    {
        if (fallbackEn == null)
        {
            SpellCatalog.SpellDef def = SpellCatalog.Get(id);
            fallbackEn = def != null ? def.displayName : id;
        }
        return Localize(lang, fallbackEn);
    }

    public static string Skill(string lang, string id, string fallbackEn)
    {
        if (fallbackEn == null)
        {
            SkillCatalog.SkillDef def = SkillCatalog.Get(id);
            fallbackEn = def != null ? def.displayName : id;
        }
        return Localize(lang, fallbackEn);
    }

    public static string PetSkill(string lang, string id, string fallbackEn)
    {
        if (fallbackEn == null)
        {
            PetSkillCatalog.SkillDef def = PetSkillCatalog.Get(id);
            fallbackEn = def != null ? def.displayName : id;
        }
        return Localize(lang, fallbackEn);
    }

    public static string Profession(string lang, string id, string fallbackEn)
    {
        if (fallbackEn == null)
        {
            ProfessionCatalog.ProfessionDef def = ProfessionCatalog.Get(id);
            fallbackEn = def != null ? def.displayName : id;
        }
        return Localize(lang, fallbackEn);
    }

    /// <summary>
    /// The text the language's file gives for the English name, or the English name itself.
    /// </summary>
    static string Localize(string lang, string englishName)
    {
        if (string.IsNullOrEmpty(englishName))
            return englishName;

        Dictionary<string, string> table = GetTable(LocaleCatalog.GetLocFileName(lang));
        return table.TryGetValue(englishName, out string localized) && !string.IsNullOrEmpty(localized)
            ? localized
            : englishName;
    }

    static Dictionary<string, string> GetTable(string fileName)
    {
        lock (tablesLock)
        {
            if (!tablesByFileName.TryGetValue(fileName, out Dictionary<string, string> table))
            {
                table = LocalizationManager.ReadTable(fileName) ?? new Dictionary<string, string>();
                tablesByFileName[fileName] = table;
            }
            return table;
        }
    }
}

/// <summary>Résolution UI item / sort / compétence avec langue courante (aligné web CatalogLoc).</summary>
public static class UiCatalogLoc
{
    /// <summary>
    /// Reads the language from Engine.Main on every call, so a language change applies to the next
    /// lookup. A missing engine or an empty language string gives "en".
    /// </summary>
    public static string Lang()
    {
        if (Engine.Main != null)
        {
            var lang = Engine.Main.GetLanguageString();
            if (!string.IsNullOrEmpty(lang)) return lang;
        }
        return "en";
    }

    /// <summary>Nom local d'un item (Grimoire, inventaire).</summary>
    public static string Item(int spriteId, string fallbackEn = null)
    {
        // Every lookup in this class passes the current language first, then the id and the
        // caller's English fallback unchanged.
        return CatalogLoc.Item(Lang(), spriteId, fallbackEn);
    }

    /// <summary>Nom local aligné web : spriteId puis Name EN du Inspector.</summary>
    public static string Item(InventoryItemSetting setting)
    {
        // A null setting gives the translated "Unknown Item" label without any catalog lookup.
        if (setting == null) return Translate.Get("Unknown Item");
        // The Inspector name becomes the English fallback; a null name passes null through.
        var en = setting.Name != null ? setting.Name.ToString() : null;
        return CatalogLoc.Item(Lang(), setting.SpriteId, en);
    }

    /// <summary>Nom local d'un sort du catalogue serveur.</summary>
    public static string Spell(string spellId, string fallbackEn = null)
    {
        return CatalogLoc.Spell(Lang(), spellId, fallbackEn);
    }

    /// <summary>Nom local d'une compétence joueur.</summary>
    public static string Skill(string skillId, string fallbackEn = null)
    {
        return CatalogLoc.Skill(Lang(), skillId, fallbackEn);
    }

    /// <summary>Nom local d'une compétence compagnon (fallbackEn = nom .meta inline).</summary>
    public static string PetSkill(string skillId, string fallbackEn = null)
    {
        return CatalogLoc.PetSkill(Lang(), skillId, fallbackEn);
    }

    /// <summary>Nom local d'un métier.</summary>
    public static string Profession(string professionId, string fallbackEn = null)
    {
        return CatalogLoc.Profession(Lang(), professionId, fallbackEn);
    }
}

/*
 * An English text with an optional French version.
 */
using System;

[Serializable]
public class QuestLocalizedText
{
    public string en;
    public string fr;

    /// <summary>Used by JSON deserialization.</summary>
    public QuestLocalizedText()
    {
    }

    public QuestLocalizedText(string en, string fr = null)
    {
        this.en = en;
        this.fr = fr;
    }

    /// <summary>
    /// French when lang is "fr" and a French text exists; otherwise English (or the French text
    /// when there is no English one). Never null.
    /// </summary>
    public string Get(string lang)
    {
        if (string.Equals(lang, "fr", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(fr))
            return fr;
        if (!string.IsNullOrEmpty(en))
            return en;
        return fr ?? "";
    }
}

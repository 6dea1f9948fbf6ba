/*
 * These tests check server message lookup by language with English fallback and placeholders,
 * locale-code normalization to file names, and the client's text loading. They call the non-public
 * Translate.Get through reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using Xunit;

/// <summary>Text lookups the boot (A1), server messages (A3, A9) and every panel label rest on.</summary>
public class LocalizationRulesTests
{
    [Fact]
    public void ServerMessagesResolveByLanguageWithEnglishFallback()
    {
        // The language code is trimmed and matched without case, null or unsupported codes give
        // English, and an unknown key comes back as itself.
        Assert.Equal("Erreur: identifiants incorrects! Reessaie!", ServerLoc.T("fr", "login.wrong"));
        Assert.Equal("Erreur: identifiants incorrects! Reessaie!", ServerLoc.T(" FR ", "login.wrong"));
        Assert.Equal("Error wrong login information! Try again!", ServerLoc.T(null, "login.wrong"));
        Assert.Equal("Error wrong login information! Try again!", ServerLoc.T("sv", "login.wrong"));
        Assert.Equal("no.such.key", ServerLoc.T("de", "no.such.key"));
        // Keys are case-sensitive: "Login.Wrong" is not found and is returned unchanged.
        Assert.Equal("Login.Wrong", ServerLoc.T("en", "Login.Wrong"));
        Assert.Equal("玩家X不在线", ServerLoc.T("zh_CN", "chat.not_online", "X"));
        // With no argument, the {0} placeholder stays in the text.
        Assert.Equal("Player {0} is not online", ServerLoc.T("en", "chat.not_online"));
        Assert.Equal("Requires Farmer 3 (you: 2)", ServerLoc.T("en", "craft.requires", "Farmer", 3, 2));
    }

    [Fact]
    public void LocaleCodesNormalizeToSupportedFiles()
    {
        // Region variants drop to their base language, Chinese script and region codes map to
        // zh-hk, zh-cn or zh-tw, IN maps to id, and unsupported or empty codes give en.
        var cases = new Dictionary<string, string>
        {
            { "pt-BR", "pt" }, { "fr-CA", "fr" }, { "zh-Hant-HK", "zh-hk" }, { "zh_Hans_SG", "zh-cn" }, { "zh-Hant", "zh-tw" },
            { "IN", "id" }, { "sv-SE", "en" }, { "", "en" }, { "de", "de" },
        };
        foreach (var c in cases)
            Assert.Equal(c.Value, LocaleCatalog.Normalize(c.Key));
        // File names use an underscore and lower case, and unknown codes fall back to the English
        // file.
        Assert.Equal("localizedText_zh_tw.json", LocaleCatalog.GetLocFileName("zh-TW"));
        Assert.Equal("localizedText_en.json", LocaleCatalog.GetLocFileName("xx"));
        Assert.Equal(LocalizationManager.FALLBACK_FILE_NAME, LocaleCatalog.GetLocFileName(null));
    }

    [Fact]
    public void MissingLanguageFileFallsBackToEnglishAndMissingKeysAreRecorded()
    {
        // The test expects the French file to be missing, so English values such as "Accept" are
        // loaded.
        LocalizationManager.instance.LoadLocalizedText(LocaleCatalog.GetLocFileName("fr"));
        Assert.True(LocalizationManager.instance.GetIsReady());
        Assert.Equal("Accept", LocalizationManager.instance.GetLocalizedValue("Accept"));
        // The manager throws for a missing key, while Translate below returns the text and records
        // it.
        Assert.Throws<KeyNotFoundException>(() => LocalizationManager.instance.GetLocalizedValue("zz missing key"));

        // Get takes the text and four optional parameters; Tr fills only the first and passes null
        // for the rest.
        MethodInfo get = typeof(Translate).GetMethod("Get", BindingFlags.Static | BindingFlags.NonPublic);
        string Tr(string text, string p1 = null) => (string)get.Invoke(null, new object[] { text, p1, null, null, null });
        Assert.Equal("Level 5", Tr("Level {0}", "5"));
        // Without a parameter, {0} stays; an empty text returns empty.
        Assert.Equal("Hello {0}", Tr("Hello {0}"));
        Assert.Equal("zz missing key", Tr("zz missing key"));
        Assert.Equal("", Tr(""));
        Assert.Contains("zz missing key", Translate.GetMissingTranslations());
    }
}

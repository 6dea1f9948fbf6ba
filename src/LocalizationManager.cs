/*
 * Holds the UI texts of the current language. Each language ships as one file in StreamingAssets,
 * named by LocaleCatalog.GetLocFileName (localizedText_en.json, localizedText_fr.json, ...), and
 * holding a flat JSON object of key → text, e.g. { "Login": "Connexion" }. Keys are mostly the
 * English texts themselves. A language whose file is missing gets the English file instead.
 * GetLocalizedValue throws for an unknown key, which is how Translate learns of a miss.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class LocalizationManager
{
    /// <summary>File read when the requested language has none.</summary>
    public const string FALLBACK_FILE_NAME = "localizedText_en.json";

    /// <summary>
    /// Created with the class, so it exists before Engine.IStart asks it to load a language.
    /// </summary>
    public static readonly LocalizationManager instance = new LocalizationManager();

    Dictionary<string, string> localizedText = new Dictionary<string, string>();
    bool isReady;
    string loadedFileName;

    /// <summary>
    /// Reads the language file, or the English one when it is missing or unreadable. The manager is
    /// ready afterwards even when no file could be read; every lookup then misses and callers keep
    /// their own text.
    /// </summary>
    public void LoadLocalizedText(string fileName)
    {
        Dictionary<string, string> table = ReadTable(fileName);
        string usedFileName = fileName;

        if (table == null && fileName != FALLBACK_FILE_NAME)
        {
            Debug.LogWarning("Localization file " + fileName + " not found, using " + FALLBACK_FILE_NAME);
            table = ReadTable(FALLBACK_FILE_NAME);
            usedFileName = FALLBACK_FILE_NAME;
        }

        if (table == null)
        {
            Debug.LogError("No localization file could be read from " + Application.streamingAssetsPath);
            table = new Dictionary<string, string>();
            usedFileName = null;
        }

        localizedText = table;
        loadedFileName = usedFileName;
        isReady = true;
        Debug.Log("Localization loaded: " + localizedText.Count + " entries from " + (loadedFileName ?? "nothing"));
    }

    public bool GetIsReady()
    {
        return isReady;
    }

    /// <summary>
    /// The text for key in the loaded language. Throws KeyNotFoundException when the loaded file
    /// has no such key.
    /// </summary>
    public string GetLocalizedValue(string key)
    {
        if (!localizedText.TryGetValue(key, out string value))
        {
            throw new KeyNotFoundException("No localized text for \"" + key + "\" in " + (loadedFileName ?? "no file"));
        }
        return value;
    }

    /// <summary>
    /// The key → text table of one shipped language file, or null when the file is missing or is
    /// not a flat JSON object of strings.
    /// </summary>
    internal static Dictionary<string, string> ReadTable(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            return null;

        string path = Path.Combine(Application.streamingAssetsPath, fileName);
        if (!File.Exists(path))
            return null;

        try
        {
            Dictionary<string, string> table = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
            return table != null ? new Dictionary<string, string>(table, StringComparer.Ordinal) : null;
        }
        catch (Exception ex)
        {
            Debug.LogError("Localization file " + path + " could not be read: " + ex.Message);
            return null;
        }
    }
}

/*
 * Holds a character's equipped cosmetic ids, optional per-instance uuids and a hex skin colour,
 * and converts them to and from JSON with Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;

[System.Serializable]
public class SkSkinConfig
{
    public int hatId;
    public int haircupId;
    public int glassesId;
    public int capeId;
    public int tshirtId;
    public int leftGloveId;
    public int rightGloveId;
    public int pantId;
    public int leftShoeId;
    public int rightShoeId;
    public int tattooId;

    // Optional per-instance references.
    public string hatUuid;
    public string haircupUuid;
    public string glassesUuid;
    public string capeUuid;
    public string tshirtUuid;
    public string leftGloveUuid;
    public string rightGloveUuid;
    public string pantUuid;
    public string leftShoeUuid;
    public string rightShoeUuid;

    public string skinColor = "#F3C2A9";

    /// <summary>
    /// Starts from a default with every id at -1 and the base skin tone, then replaces it with the
    /// deserialized object. A JSON null result keeps the default, and any exception is swallowed so
    /// the default comes back. Ids missing from otherwise valid JSON come out as 0, not -1, because
    /// the parser builds a fresh instance.
    /// </summary>
    internal static SkSkinConfig Parse(string skin_config)
    {
        var skSkinConfig = new SkSkinConfig
        {
            hatId = -1,
            haircupId = -1,
            glassesId = -1,
            capeId = -1,
            tshirtId = -1,
            leftGloveId = -1,
            rightGloveId = -1,
            pantId = -1,
            leftShoeId = -1,
            rightShoeId = -1,
            tattooId = -1,

            skinColor = "#F3C2A9",
        };
        try
        {
            skSkinConfig = JsonConvert.DeserializeObject<SkSkinConfig>(skin_config) ?? skSkinConfig;
        }
        catch
        {
        }
        
        return skSkinConfig;
    }
    /// <summary>
    /// Writes every public field, so the output can be read back by Parse.
    /// </summary>
    public string Serialize()
    {
        return JsonConvert.SerializeObject(this);
    }
}

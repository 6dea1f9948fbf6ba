/// <summary>Stable numeric ids for Addressables / grid / drop tables (extend as you add loose items).</summary>
public enum EnumItemId
{
    /// <summary>
    /// NONE is 0, so an id field that was never set reads as no item.
    /// </summary>
    NONE = 0,
    POKEBALL = 1,
    SEED_ECALUPTOS = 2,
}

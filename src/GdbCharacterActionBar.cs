//gdbsave

[System.Serializable]
public class GdbCharacterActionBar
{
    public string playername;
    // JSON array, e.g. ["actionReplace","actionReplace","",null,null,null,null,null,null,null,null]
    // Each element is an EnumActionBar value as string (possibly "actionUnderBar" with "::N" suffix) or null for empty slot
    public string slots_json;
}

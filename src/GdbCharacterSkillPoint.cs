//gdbsave

[System.Serializable]
public class GdbCharacterSkillPoint
{
    public string uuid;
    public string playername;
    public string skill_id;
    public int points;

    /// <summary>
    /// The empty public constructor lets serializers create an instance before setting its fields.
    /// </summary>
    public GdbCharacterSkillPoint()
    {
    }
}

/// <summary>
/// Profession sync messages: an empty request, a player's professionIds and xp arrays, and
/// per-profession xp and level changes.
/// </summary>
[System.Serializable]
public class CTSSyncProfessions
{
}

[System.Serializable]
public class STCSyncProfessions
{
    public string playername;
    public string[] professionIds;
    public int[] xp;
}

[System.Serializable]
public class STCProfessionXp
{
    public string playername;
    public string professionId;
    public int xp;
    public int xpDelta;
    public int level;
    public int previousLevel;
}

/// <summary>
/// This is the equivalent to TEAMS that exists in WarCraft, LoL and others games.
/// sincerly... I don't know why unity don't implement this shit himself? Can be useful for PvP.
/// https://docs.unity3d.com/2017.4/Documentation/Manual/LayerBasedCollision.html
/// </summary>
public enum EnumUnityTeams
{
    /// <summary>
    /// NONE is 0, the default for a field that was never assigned a team.
    /// </summary>
    NONE = 0,
    DEATHMATCH = 1,
    TEAM_RED = 2,
    TEAM_BLUE = 3,
    TEAM_CYAN = 4,
    TEAM_CYAN_2 = 5,
    TEAM_SPECTATORS = 6,
    /// <summary>
    /// The protector teams take 7 to 11, after TEAM_SPECTATORS at 6; all values are explicit and
    /// run without gaps from 0.
    /// </summary>
    TEAM_PROTECTOR_GOLD = 7,
    TEAM_PROTECTOR_SILVER = 8,
    TEAM_PROTECTOR_RED = 9,
    TEAM_PROTECTOR_GREEN = 10,
    TEAM_PROTECTOR_BLUE = 11
}

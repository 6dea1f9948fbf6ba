/*
 * Serializable, field-only message shapes for a team-color event: starting and ending it by name,
 * adding points to a team color, putting a player in a color team, and scoring. Three of the four
 * STC classes add a From name, and STCAddPointsEvent also carries TotalPoints.
 */
using System;

[Serializable]
public class CTSAddPointsEvent
{
    public string ToTeamColor;
    public int AddedPoints;
}

[Serializable]
public class CTSEndEvent
{
    public string Name;
}

[Serializable]
public class CTSSetPlayerTeam
{
    public string To;
    public string ColorTeam;
}

[Serializable]
public class CTSStartEvent
{
    public string Name;
    public int DurationMinutes;
}

[Serializable]
public class STCAddPointsEvent
{
    public string From;
    public string TeamColor;
    public int AddedPoints;
    public int TotalPoints;
}

[Serializable]
public class STCEndEvent
{
    public string Name;
    public string From;
}

[Serializable]
public class STCScoreEvent
{
    public string Name;
    public string DataScore;
}

[Serializable]
public class STCSetPlayerTeam
{
    public string From;
    public string To;
    public string ColorTeam;
}

/// <summary>
/// Has no fields, so its type alone is the message.
/// </summary>
[Serializable]
public class CTSScoreEvent
{
}

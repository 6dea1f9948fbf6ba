using System;

/// <summary>The next special game event, shown as a countdown in the HUD.</summary>
[Serializable]
public class RaNextGameEventSettings
{
    public string startDateTimeStringISO8601;
    public string title_fr;
    public string title_en;
    public int durationSeconds;
}

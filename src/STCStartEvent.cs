/*
 * Serializable event start packet: sender, event name, map name and duration in minutes.
 */
using System;

[Serializable]
public class STCStartEvent
{
    public string From;
    public string Name;
    public string MapName;
    public int DurationMinutes;
}

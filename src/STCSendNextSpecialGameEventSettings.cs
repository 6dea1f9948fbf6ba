/*
 * Serializable packet that wraps the settings of the next special game event.
 */
using System;

[Serializable]
public class STCSendNextSpecialGameEventSettings
{
    public RaNextGameEventSettings NextGameEventSettings;
}

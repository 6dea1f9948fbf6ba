/*
 * Serializable, field-only message shapes for staff commands: kick, mute, staff messages, a
 * special command given as a SkSpecialCommand value, and teleports either to a map position or to
 * another player. Each CTS class names its target and arguments. The STC classes carry a From
 * name, or a target Map with an X/Y position.
 */
using System;

[Serializable]
public class CTSKickCommand
{
    public string To;
    public string Message;
}
[Serializable]
public class CTSMuteCommand
{
    public string Username;
    public float TimeSeconds;
}
[Serializable]
public class CTSSendStaffMessage
{
    public string Message;
}
[Serializable]
public class CTSSpecialCommand
{
    public SkSpecialCommand SpecialCommandEnum;
}
[Serializable]
public class CTSTeleportMapCommand
{
    public string Username;
    public string Map;
    public float X;
    public float Y;
}
[Serializable]
public class CTSTeleportP2PCommand
{
    public string UsernameFrom;
    public string UsernameTo;
}
[Serializable]
public class STCKickCommand
{
    public string From;
    public string Message;
}
[Serializable]
public class STCMuteCommand
{
    public string From;
    public string To;
    public float TimeSeconds;
}
[Serializable]
public class STCSendStaffMessage
{
    public string From;
    public string Message;
}

[Serializable]
public class STCTeleportMapCommand
{
    public string Map;
    public float X;
    public float Y;
}

[Serializable]
public class STCTeleportP2PCommand
{
    /// <summary>
    /// The CTS form holds only the two usernames, while this one also carries a Map and an X/Y
    /// position.
    /// </summary>
    public string Map;
    public float X;
    public float Y;
    public string UsernameTo;
    public string UsernameStaff;
}

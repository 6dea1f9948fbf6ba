/*
 * Registers a push token with platform, reminder and quiet modes, and UTC offset; the reply
 * returns success or error.
 */
using System;

[Serializable]
public class CTSAccount_RegisterPushToken
{
    public string token;
    public string platform;
    public int remindersMode;
    public int quietMode;
    public int utcOffsetMinutes;
}

[Serializable]
public class STCAccount_RegisterPushToken
{
    public bool success;
    public string error;
}

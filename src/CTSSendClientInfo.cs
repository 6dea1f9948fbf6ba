/*
 * Serializable data class with client version, MAC list, languages and operating system.
 */
using System;

[Serializable]
public class CTSSendClientInfo
{
    public float ClientVersion;
    public string MacAddressList;
    public string ClientLanguage;
    public string SpokenLanguage;
    public string OperatingSystem; // Windows 10
}

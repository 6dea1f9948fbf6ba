using System;

/// <summary>
/// Client-to-server payload reporting that a pet identified by DbID was hit.
/// </summary>
[Serializable]
public class CTSSendPetGotHit
{
    public string From;
    public int DbID; // ID of the pet
    public string FromOwnedPetUuid;
}

using System;
using System.Collections.Generic;

/// <summary>
/// Account snapshot sent after CTSSendClientInfo (guest) and after a successful login.
/// </summary>
[Serializable]
public class STCSendLoginInfo
{
    public SkUser User;
    /// <summary>Empty for guests; a non-empty token arms the automatic login.</summary>
    public string Jwt;
    public SkInventoryStack[] Inventory;
    public List<GdbCharacterInventoryItem> ItemsInventory;
    /// <summary>Null keeps the pets the client already has.</summary>
    public List<GdbCharacterPet> OwnedPets;
    public List<GdbCharacterQuest> QuestsProgress;
    public RaNextGameEventSettings NextGameEventSettings;
}

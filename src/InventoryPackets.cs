/*
 * Serializable inventory messages: three empty admin requests whose type alone is the content, a
 * full inventory sync, and a reset result carrying inventory, quest progress, and XP, money, HP,
 * energy and level figures together.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CTSAdminClearInv
{
}

[Serializable]
public class CTSAdminFillInv
{
}

[Serializable]
public class CTSAdminResetAll
{
}

[Serializable]
public class STCSyncInventory
{
    public List<GdbCharacterInventoryItem> ItemsInventory;
}

[Serializable]
public class STCAdminResetAllApplied
{
    public List<GdbCharacterInventoryItem> ItemsInventory;
    public List<GdbCharacterQuest> QuestsProgress;
    public int XP;
    public int Money;
    public float HP;
    public float Energy;
    public int Level;
    public int NextLevelXP;
    public int PreviousLevelXP;
}

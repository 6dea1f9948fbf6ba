using System;
using System.Collections.Generic;

/// <summary>
/// First packet of a connection: message counter seed, session id, server clock and the shared
/// catalogues (quests, NPCs, recipes, item and achievement settings).
/// </summary>
[Serializable]
public class STCSendSecurityKey
{
    /// <summary>Clients with a lower CommonSettings.VERSION are sent to #OldVersion.</summary>
    public float MinimumRequiredClientVersion;
    public int InitialKey;
    public int SID;
    /// <summary>Server clock as unix seconds.</summary>
    public double TimestampServer;
    public EnumAtmosphereMode Atmosphere;
    public RaQuests[] Quests;
    public RaNPCS[] Npcs;
    public List<CraftingRecipe> Recipes;
    public List<InventoryItemSetting> InventoryItemSettings;
    public List<GdbAchievement> AchievementsSettings;
}

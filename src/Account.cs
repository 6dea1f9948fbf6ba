/*
 * Holds the local player's account state on the client and keeps the display in step with it.
 * Static helpers hold PlayerPrefs key names and store the last login. Instance fields mirror the
 * character's position, currencies, XP, stats, inventory, wardrobe, skin, quests and guild. Cloth
 * changes send the whole SkinConfig to the server with CTSSendSkinConfigUpdate and also update the
 * local character. The "FrontendOnly" methods change only in-memory values and then refresh the
 * inventory, action bar and quest panels. Max HP combines the progression skill bonus with the
 * bonus from worn cloth affixes, and AddHP clamps against it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Account
{
    public static string PLAYERPREFS_TOKEN_KEY = "token";
    public static string PLAYERPREFS_WAS_LOGGED_IN_WITH_JWT_KEY = "wasLoggedInWithJWT";
    /// <summary>Dernier login ou pseudo connu.</summary>
    public static string PLAYERPREFS_LAST_LOGIN_KEY = "lastLogin";

    /// <summary>
    /// Null or whitespace-only input is ignored, so a blank value never overwrites a remembered
    /// login. The value is stored trimmed and written to disk at once by PlayerPrefs.Save instead
    /// of waiting for application quit.
    /// </summary>
    public static void RememberLastLogin(string loginOrPlayername)
    {
        if (string.IsNullOrWhiteSpace(loginOrPlayername))
        {
            return;
        }

        PlayerPrefs.SetString(PLAYERPREFS_LAST_LOGIN_KEY, loginOrPlayername.Trim());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns null rather than an empty string when nothing usable is stored, so callers can
    /// simply test for null.
    /// </summary>
    public static string GetRememberedLastLogin()
    {
        string stored = PlayerPrefs.GetString(PLAYERPREFS_LAST_LOGIN_KEY, "");
        if (!string.IsNullOrWhiteSpace(stored))
        {
            return stored.Trim();
        }
        return null;
    }

    public float customSpeed = -1;
    public String playername;
    public int roomX;	// coordonnées de la vue, correspond à la grille (world limits)
    public int roomY;	// coordonnées de la vue, correspond à la grille (world limits)
    public string roomName;
    public int gender;
    public int money;	//money
    public int techtron;
    public EnumUserRole role;

    public string ColorEventTeam = null;

    // --------------- XP ----------------
    public int XP = 0;
    public int Level = 0;
    public int NextLevelXP = 10000;
    public int PreviousLevelXP = 0;
    // --------------- END - XP ----------------
    public float Energy;
    public float HP;

    public bool IsPVPMode = false;
    public EnumPremiumType PremiumType = EnumPremiumType.NONE;
    public string CountryCode;

    public List<STCApplyEffect> Effects = new List<STCApplyEffect>();
    public List<GdbCharacterInventoryItem> ItemsInventory = new List<GdbCharacterInventoryItem>();
    public SkInventoryStack[] StacksInventory;

    /// <summary>XP par profession, clé insensible à la casse.</summary>
    public Dictionary<string, int> ProfessionXp = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    public List<GdbCharacterPet> OwnedPets = new List<GdbCharacterPet>();
    public SkWardrobe Wardrobe = null;

    public SkSkinConfig SkinConfig = new SkSkinConfig();
    /// <summary>
    /// Set only through SetQuestsProgress, so it stays null until the first sync.
    /// </summary>
    private List<GdbCharacterQuest> QuestsProgress;
    public GdbGuild Guild;

    public int GuildRole;
    /// <summary>
    /// Accepts negative deltas and clamps the result to the range 0 to DEFAULT_MAX_ENERGY. For
    /// example, Energy 5 with v = -8 gives -3, which is clamped to 0.
    /// </summary>
    internal float AddEnergy(float v)
    {
        Energy += v;
        if (Energy < 0)
            Energy = 0;

        if (Energy > CommonSettings.DEFAULT_MAX_ENERGY)
            Energy = CommonSettings.DEFAULT_MAX_ENERGY;
        return Energy;
    }

    /// <summary>
    /// Overload with no wardrobe item, so no instance Uuid is recorded for the equipped cloth.
    /// </summary>
    internal void SetNewClothe(EnumClothType enumClothType, int clothId)
    {
        SetNewClothe(enumClothType, clothId, null);
    }

    internal void SetNewClothe(EnumClothType enumClothType, int clothId, SkWardrobeItem item)
    {
        // A negative clothId means unequip, so the Uuid is cleared even when an item is passed.
        string equipUuid = item != null ? item.Uuid : null;
        if (clothId < 0)
            equipUuid = null;

        ClothAffixRuntime.SetEquippedUuid(SkinConfig, enumClothType, equipUuid, clothId);

        if (enumClothType == EnumClothType.TATTOO_FACE)
        {
            SkinConfig.tattooId = clothId;
        }

        Engine.Main.SendClass(new CTSSendSkinConfigUpdate()
        {
            Playername = playername,
            SkinConfig = SkinConfig,
        });
        CharacterContainer.Mine.UpdateSkinConfig(SkinConfig);
        // Cloth affixes feed bonuses such as max HP, so progression is notified. The
        // null-conditional lets this run before the manager exists.
        PlayerProgressionManager.Instance?.NotifyClothBonusesChanged();
    }

    /// <summary>
    /// Somme des pourcents des affixes runtime pour le skinconfig local.
    /// </summary>
    public float GetClothAffixBonusPercent(string affixId)
    {
        return ClothAffixRuntime.GetBonusPercent(SkinConfig, Wardrobe, affixId);
    }

    /// <summary>
    /// HP max : bonus de compétence + bonus des affixes des vêtements portés.
    /// </summary>
    public float GetPlayerMaxHP()
    {
        // pp stays 0 when there is no PlayerProgressionManager, and the two percents are summed
        // before the formula. For example, a skill bonus of 10 and a cloth bonus of 5 pass 15.
        float pp = 0f;
        if (PlayerProgressionManager.Instance != null)
            pp = PlayerProgressionManager.Instance.GetSkillBonusPercent("max_hp");
        float cloth = GetClothAffixBonusPercent("max_hp");
        return GameFormula.GetPlayerMaxHP(pp + cloth);
    }

    /// <summary>
    /// Only SKIN_COLOR changes the config; any other type still resends the unchanged SkinConfig.
    /// Unlike the id overload, this does not notify progression.
    /// </summary>
    internal void SetNewClothe(EnumClothType enumClothType, string htmlCode)
    {
        if (enumClothType == EnumClothType.SKIN_COLOR)
        {
            SkinConfig.skinColor = htmlCode;
        }

        Engine.Main.SendClass(new CTSSendSkinConfigUpdate()
        {
            Playername = playername,
            SkinConfig = SkinConfig,
        });
        CharacterContainer.Mine.UpdateSkinConfig(SkinConfig);
    }

    internal float RemoveEnergy(float e)
    {
        return AddEnergy(-e);
    }
    internal float AddHP(float v)
    {
        // Clamping is left to GameFormula. Max HP is recomputed on every call, so cloth changes
        // move the cap at once.
        HP = GameFormula.ApplyPlayerHPDelta(HP, v, GetPlayerMaxHP());
        return HP;
    }
    internal float RemoveHP(float e)
    {
        return AddHP(-e);
    }

    /// <summary>
    /// Exact match only; one role does not imply another.
    /// </summary>
    public bool hasRole(EnumUserRole enumUserRole)
    {
        if (role == enumUserRole) return true;

        return false;
    }
    /// <summary>
    /// Steps through the wardrobe list for the given type, wrapping at both ends. Only TSHIRT,
    /// PANTS and HAIRCUP read a current id; every other type keeps -999, so stepping starts from
    /// index -1.
    /// </summary>
    public void SetNextOrPreviousCloth(EnumClothType clothType, int oneOrMinusOne)
    {
        // A missing wardrobe is treated as an empty list.
        List<SkWardrobeItem> clothesInWardrobe = Wardrobe?.GetList(clothType) ?? new List<SkWardrobeItem>();
        int currentClothId = -999;
        switch (clothType)
        {
            case EnumClothType.TSHIRT:
                currentClothId = SkinConfig.tshirtId;
                break;
            case EnumClothType.PANTS:
                currentClothId = SkinConfig.pantId;
                break;
            case EnumClothType.HAIRCUP:
                currentClothId = SkinConfig.haircupId;
                break;
            default:
                break;
        }

        // Stays -1 when nothing is worn or the worn id is not in the list, so +1 picks the first
        // item and -1 gives -2, which wraps to the last. With 3 items and the worn one at index 2,
        // +1 gives 3, which wraps to 0.
        int indexInCloth = -1;
        if(currentClothId >= 1)
        {
            //Find wearing cloth
            indexInCloth = clothesInWardrobe.FindIndex(t => t != null && t.ClothId == currentClothId);
        }

        if (clothesInWardrobe.Count <= 0)
        {
            Engine.GetAccount().SetNewClothe(clothType, -1); // Removes clothes
            return; // there is no other cloth we display default cloth
        }

        indexInCloth += oneOrMinusOne; 

        if (indexInCloth < 0)
            indexInCloth = clothesInWardrobe.Count - 1;

        if (indexInCloth >= clothesInWardrobe.Count)
            indexInCloth = 0;

        // A null entry yields -1, which unequips.
        int resultClothId = clothesInWardrobe[indexInCloth] != null ? clothesInWardrobe[indexInCloth].ClothId : -1;

        Debug.Log("clothId: " + resultClothId);
        Debug.Log("clothesInWardrobe: " + clothesInWardrobe.Count);

        Engine.GetAccount().SetNewClothe(clothType, resultClothId);
    }

    internal void AddTechtron(int qty)
    {
    }
    public bool RemoveTechtron(int qty)
    {
        return false;
    }
    /// <summary>
    /// Caps money at 9999 in memory only. For example, 9990 + 20 = 10010 becomes 9999.
    /// </summary>
    public void AddMoneyFrontendOnly(int moneyToAddPositive)
    {
        money += moneyToAddPositive;

        if (money > 9999)
            money = Math.Min(money, 9999);

        PanelInventory.Instance?.Refresh();
    }

    /// <summary>
    /// If the result would go negative, the subtraction is undone before NoMoneyException is
    /// thrown, so money is unchanged on failure and the panel is not refreshed.
    /// </summary>
    public void RemoveMoneyFrontendOnly(int moneyToRemovePositive)
    {
        money -= moneyToRemovePositive;
        if (money<0)
        {
            money += moneyToRemovePositive;
            throw new NoMoneyException();
        }

        PanelInventory.Instance?.Refresh();
    }

    /// <summary>
    /// Keeps the caller's list reference, notifies QuestsManager, refreshes the quest info on every
    /// NPC, then refreshes the quest UI.
    /// </summary>
    internal void SetQuestsProgress(List<GdbCharacterQuest> questsProgress)
    {
        QuestsProgress = questsProgress;
        QuestsManager.NotifyProgressSynced(questsProgress);
        //Update HUD
        foreach (CharacterContainer npc in CharacterContainer.FindAllNPCS())
        {
            npc.RefreshQuestInfoIfNPC();
        }

        QuestsManager.RefreshQuestUi();
        
    }

    internal List<GdbCharacterQuest> GetQuestsProgress()
    {
        return QuestsProgress;
    }

    internal void AddInventoryResourceItemFrontendOnly(SkChestGain[] gains)
    {
        // The overweight state is captured before adding so that RemindAfterInventoryGain can
        // compare it with the state after the gain.
        bool before = InventoryWeightUx.IsOverweight(this);
        CommonUtilityInventory.AddInventoryResourceItemMemoryOnly(ItemsInventory, playername, gains);
        PanelInventory.Instance?.Refresh();
        PanelActionBar.Instance?.RefreshVisuals();
        QuestsManager.RefreshQuestUi();
        InventoryWeightUx.RemindAfterInventoryGain(before);
    }

    internal void RemoveInventoryItemFrontendOnly(EnumRessourcesSpriteId ressourceSpriteId,int quantityToRemove)
    {
        // Items are matched by the "resource" type and the sprite id cast to int.
        CommonUtilityInventory.RemoveInventoryItemMemoryOnly(ItemsInventory, "resource", (int)ressourceSpriteId, quantityToRemove);
        PanelInventory.Instance?.Refresh();
        PanelActionBar.Instance?.RefreshVisuals();
        QuestsManager.RefreshQuestUi();
    }
}

public class NoMoneyException : Exception
{
    public NoMoneyException()
    {
    }
}
public class NoItemInventoryException : Exception
{
    public NoItemInventoryException()
    {
    }
}

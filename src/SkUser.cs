/*
 * Serializable snapshot of one character: identity, last room and position, currencies, role,
 * vitals, PvP flag, appearance, wardrobe and level progress. It has no behaviour of its own.
 */
using System;

[System.Serializable]
public class SkUser
{
    /// <summary>Character/user id.</summary>
    public int DbId;
    public string Username;
    public string LastRoom;
    public float LastX;
    public float LastY;
    public int Money;
    public int Techtron;
    public EnumUserRole Role;
    public int Gender;
    public string TeamColor;
    public int XP;
    public float HP;
    public float Energy;
    public bool IsPVPMode;
    public SkSkinConfig SkinConfig;
    public SkWardrobe Wardrobe;
    public EnumPremiumType PremiumType;
    public string CountryCode;
    // Account level state
    public int Level;
    public int NextLevelXP;
    public int PreviousLevelXP;
}

/*
 * Keeps three server-supplied settings lists in static fields shared by the whole process. Each
 * setter stores the caller's list reference as it is, and each getter returns a new empty list
 * while its field is still null. Recipes are copied before they are returned and can be filtered
 * by crafting table type. The inventory item and achievement getters return the stored list
 * itself, so any change a caller makes to it is seen by every later caller. Two serializable
 * classes describe which wild pets can spawn.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ServerGameSettingsManager
{
    private static List<CraftingRecipe> _ServerRecipes = null;
    private static List<InventoryItemSetting> _ServerInventoryItemSettings = null;
    private static List<GdbAchievement> _ServerAchievementsSettings = null;

    public static void SetServerRecipes(List<CraftingRecipe> recipes)
    {
        _ServerRecipes = recipes;
    }

    public static List<CraftingRecipe> GetServerRecipes(CraftingTableType? craftingTableType = null)
    {
        if (_ServerRecipes == null)
            return new List<CraftingRecipe>();
        // Copying first means the unfiltered result is never the shared static list.
        List<CraftingRecipe> retRecipes = new List<CraftingRecipe>(_ServerRecipes);
        if (craftingTableType != null)
        {
            // A recipe is kept when its craftingTableTypes array contains the requested type, so a
            // recipe listing [A, B] survives a filter for B.
            retRecipes = retRecipes.FindAll(r => Array.Exists(r.craftingTableTypes, t => t == craftingTableType));
        }
        return retRecipes;
    }

    public static void SetServerInventoryItemSettings(List<InventoryItemSetting> inventoryItemSettings)
    {
        _ServerInventoryItemSettings = inventoryItemSettings;
    }

    public static List<InventoryItemSetting> GetServerInventoryItems()
    {
        if (_ServerInventoryItemSettings == null)
            return new List<InventoryItemSetting>();

        return _ServerInventoryItemSettings;
    }

    public static void SetServerAchievementsSettings(List<GdbAchievement> achievementsSettings)
    {
        _ServerAchievementsSettings = achievementsSettings;
    }

    public static List<GdbAchievement> GetServerAchievementsSettings()
    {
        if (_ServerAchievementsSettings == null)
            return new List<GdbAchievement>();

        return _ServerAchievementsSettings;
    }
}[Serializable]
public class SettingsWildPets
{
    public List<SettingPet> PetsSpawnable;
}

[Serializable]
public class SettingPet
{
    public EnumPetRace Race;
    public string Appareance;
    public float RatePercentage;
}

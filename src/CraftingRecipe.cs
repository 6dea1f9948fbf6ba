/*
 * Serializable recipe data: ingredients, the result item, allowed table types and the profession
 * requirement with its XP. It also holds an instant-craft price that defaults to 1.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CraftingRecipe
{
    public string recipeId;
    public string recipeName;
    public RecipeRarity rarity;
    public List<GdbCharacterInventoryItem> ingredients;
    public GdbCharacterInventoryItem resultItem;
    public CraftingTableType[] craftingTableTypes;
    public string requiredProfessionId;
    public int requiredProfessionLevel;
    public int professionXp;

    public CraftingRecipe SetPriceForCraft(int priceForInstantCraft)
    {
        // Returns the same instance, so the call can be chained onto construction.
        this.priceForInstantCraft = priceForInstantCraft;
        return this;
    }

    public int priceForInstantCraft = 1;
}

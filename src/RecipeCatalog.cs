/*
 * The crafting recipe table, built from the recipe strings of the item catalogue
 * (CommonSettings.GetServerInventoryItemSettings): one recipe per craftable item, at the table its
 * setting names. The server sends this same list in STCSendSecurityKey.Recipes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public static class RecipeCatalog
{
    private const string RESOURCE_TYPE = "resource";

    /// <summary>
    /// A new list on each call, in catalogue order. Each recipe makes one result item from
    /// "resource" ingredients; profession fields come from the item setting, the instant-craft
    /// price is the result's MoneyValue (at least 1) and the rarity follows the result's level band.
    /// </summary>
    public static List<CraftingRecipe> BuildAll()
    {
        List<CraftingRecipe> recipes = new List<CraftingRecipe>();
        List<InventoryItemSetting> items = CommonSettings.GetServerInventoryItemSettings();
        if (items == null)
            return recipes;

        foreach (InventoryItemSetting item in items)
        {
            if (item == null || string.IsNullOrEmpty(item.recipeString) || !item.craftingTableType.HasValue)
                continue;

            List<GdbCharacterInventoryItem> ingredients = ParseRecipeString(item.recipeString);
            if (ingredients.Count == 0)
                continue;

            CraftingRecipe recipe = new CraftingRecipe
            {
                recipeId = "recipe_" + item.SpriteId.ToString(CultureInfo.InvariantCulture),
                recipeName = item.Name,
                rarity = (RecipeRarity)Math.Max(0, Math.Min((int)RecipeRarity.Legendary, item.Rarity - 1)),
                ingredients = ingredients,
                resultItem = new GdbCharacterInventoryItem
                {
                    type = string.IsNullOrEmpty(item.InventoryItemType) ? RESOURCE_TYPE : item.InventoryItemType,
                    sprite_id = item.SpriteId,
                    quantity = 1
                },
                craftingTableTypes = new[] { item.craftingTableType.Value },
                requiredProfessionId = item.professionId,
                requiredProfessionLevel = item.professionRequiredLevel,
                professionXp = item.professionXp
            };
            recipes.Add(recipe.SetPriceForCraft(Math.Max(1, item.MoneyValue)));
        }

        return recipes;
    }

    /// <summary>
    /// "2x@24+2x@33" → two of sprite 24 and two of sprite 33. A part without "Nx" counts one; parts
    /// that do not parse or have no positive quantity are skipped, and repeated sprites are summed.
    /// </summary>
    private static List<GdbCharacterInventoryItem> ParseRecipeString(string recipeString)
    {
        List<GdbCharacterInventoryItem> ingredients = new List<GdbCharacterInventoryItem>();
        foreach (string rawPart in recipeString.Split('+'))
        {
            string part = rawPart.Trim();
            int at = part.IndexOf('@');
            if (at < 0)
                continue;

            int quantity = 1;
            string quantityText = part.Substring(0, at).Trim();
            if (quantityText.EndsWith("x", StringComparison.OrdinalIgnoreCase))
                quantityText = quantityText.Substring(0, quantityText.Length - 1).Trim();
            if (quantityText.Length > 0
                && !int.TryParse(quantityText, NumberStyles.Integer, CultureInfo.InvariantCulture, out quantity))
                continue;
            if (quantity <= 0
                || !int.TryParse(part.Substring(at + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int spriteId))
                continue;

            GdbCharacterInventoryItem existing = ingredients.Find(i => i.sprite_id == spriteId);
            if (existing != null)
                existing.quantity += quantity;
            else
                ingredients.Add(new GdbCharacterInventoryItem { type = RESOURCE_TYPE, sprite_id = spriteId, quantity = quantity });
        }
        return ingredients;
    }
}

/*
 * Ingredient look-ups on the recipe table (RecipeCatalog), by result sprite id. QuestBuilder uses
 * them to size craft objectives and the materials granted on accept.
 */
using System;
using System.Collections.Generic;

public static class RecipeIngredientUtil
{
    /// <summary>Result sprite → (ingredient sprite, quantity per craft); built once from RecipeCatalog.</summary>
    private static readonly Lazy<Dictionary<int, List<KeyValuePair<int, int>>>> _ingredientsByResult =
        new Lazy<Dictionary<int, List<KeyValuePair<int, int>>>>(BuildTable);

    /// <summary>
    /// How many of ingredientSprite craftCount crafts of resultSprite consume; 0 when there is no
    /// such recipe, the ingredient is not in it or craftCount is not positive.
    /// </summary>
    public static int GetIngredientQtyNeeded(int resultSprite, int craftCount, int ingredientSprite)
    {
        if (craftCount <= 0 || !TryGetRecipeIngredients(resultSprite, out IList<KeyValuePair<int, int>> ingredients))
            return 0;

        long total = 0;
        for (int i = 0; i < ingredients.Count; i++)
        {
            if (ingredients[i].Key == ingredientSprite)
                total += (long)ingredients[i].Value * craftCount;
        }
        return total > int.MaxValue ? int.MaxValue : (int)total;
    }

    /// <summary>
    /// The ingredients of the recipe that makes resultSprite, as (ingredient sprite, quantity per
    /// craft). False, with an empty list, when no recipe makes it.
    /// </summary>
    public static bool TryGetRecipeIngredients(int resultSprite, out IList<KeyValuePair<int, int>> ingredients)
    {
        if (_ingredientsByResult.Value.TryGetValue(resultSprite, out List<KeyValuePair<int, int>> found))
        {
            ingredients = found.AsReadOnly();
            return true;
        }
        ingredients = Array.Empty<KeyValuePair<int, int>>();
        return false;
    }

    /// <summary>The first recipe for a result wins; recipes without ingredients are left out.</summary>
    private static Dictionary<int, List<KeyValuePair<int, int>>> BuildTable()
    {
        Dictionary<int, List<KeyValuePair<int, int>>> table = new Dictionary<int, List<KeyValuePair<int, int>>>();
        foreach (CraftingRecipe recipe in RecipeCatalog.BuildAll())
        {
            if (recipe?.resultItem == null || recipe.ingredients == null || table.ContainsKey(recipe.resultItem.sprite_id))
                continue;

            List<KeyValuePair<int, int>> ingredients = new List<KeyValuePair<int, int>>();
            foreach (GdbCharacterInventoryItem ingredient in recipe.ingredients)
            {
                if (ingredient != null && ingredient.quantity > 0)
                    ingredients.Add(new KeyValuePair<int, int>(ingredient.sprite_id, ingredient.quantity));
            }
            if (ingredients.Count > 0)
                table[recipe.resultItem.sprite_id] = ingredients;
        }
        return table;
    }
}

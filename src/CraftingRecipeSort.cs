/*
 * Orders crafting recipes for display with chained comparisons, where each key only decides when
 * all earlier keys tie. The full sort groups recipes by their first listed table type and then
 * applies that table's rules. The per-table sort applies one table's rules to every recipe. Anvil
 * recipes are ordered by a material tier read from the result's display name, then by that name.
 * Other tables use result item type, required level, item level and ingredient count and total.
 * Every chain ends on the result sprite id. Null recipes go last.
 */
using System.Collections.Generic;

/// <summary>
/// Recipe list/grid order: <see cref="CraftingTableType"/> first, then result item type, required profession level,
/// result item level, ingredient complexity, and result sprite id for stability. Anvil recipes sort by material tier and name.
/// </summary>
public static class CraftingRecipeSort
{
    public static void SortInPlace(List<CraftingRecipe> recipes)
    {
        // Null or one-element lists are left untouched, since there is nothing to order.
        if (recipes == null || recipes.Count < 2)
            return;
        // List.Sort is not stable, so recipes that tie on every key, including sprite id, may come
        // out in any relative order.
        recipes.Sort(CompareAll);
    }

    /// <summary>When opening one station, sort by that station's rules only (does not use other stations' primary type).</summary>
    public static void SortInPlace(List<CraftingRecipe> recipes, CraftingTableType tableType)
    {
        if (recipes == null || recipes.Count < 2)
            return;
        // The given table type replaces each recipe's own primary table. With AnvilTable, every
        // recipe uses the material-tier rules even if it lists other tables first.
        recipes.Sort((a, b) => CompareForTable(a, b, tableType));
    }

    static int CompareAll(CraftingRecipe a, CraftingRecipe b)
    {
        if (ReferenceEquals(a, b))
            return 0;
        if (a == null)
            return 1;
        if (b == null)
            return -1;

        CraftingTableType ta = GetPrimaryTable(a);
        CraftingTableType tb = GetPrimaryTable(b);
        // Enum values are compared as integers, so recipes are grouped in the declaration order of
        // CraftingTableType.
        int cmp = ((int)ta).CompareTo((int)tb);
        if (cmp != 0)
            return cmp;

        // Both recipes share this primary table here, so passing ta applies that table's rules to
        // both.
        return CompareForTable(a, b, ta);
    }

    static CraftingTableType GetPrimaryTable(CraftingRecipe recipe)
    {
        // Only the first listed table counts. A recipe with no tables is grouped as CraftingTable.
        if (recipe?.craftingTableTypes != null && recipe.craftingTableTypes.Length > 0)
            return recipe.craftingTableTypes[0];
        return CraftingTableType.CraftingTable;
    }

    public static int CompareForTable(CraftingRecipe a, CraftingRecipe b, CraftingTableType tableType)
    {
        if (ReferenceEquals(a, b))
            return 0;
        if (a == null)
            return 1;
        if (b == null)
            return -1;

        int cmp;
        // The anvil branch returns on its own and skips the type, level and ingredient keys used
        // below.
        if (tableType == CraftingTableType.AnvilTable)
        {
            int tierCmp = GetAnvilMaterialTierSortKey(a).CompareTo(GetAnvilMaterialTierSortKey(b));
            if (tierCmp != 0)
                return tierCmp;

            int nameCmpAnvil = string.Compare(
                GetRecipeResultDisplayName(a),
                GetRecipeResultDisplayName(b),
                System.StringComparison.OrdinalIgnoreCase);
            if (nameCmpAnvil != 0)
                return nameCmpAnvil;

            return GetRecipeResultSpriteId(a).CompareTo(GetRecipeResultSpriteId(b));
        }

        // A result item missing from the settings gets int.MaxValue and therefore sorts after
        // every known item type.
        cmp = GetRecipeResultItemTypeSortKey(a).CompareTo(GetRecipeResultItemTypeSortKey(b));
        if (cmp != 0)
            return cmp;

        cmp = a.requiredProfessionLevel.CompareTo(b.requiredProfessionLevel);
        if (cmp != 0)
            return cmp;

        // Results without settings get level 0, so they sort before leveled items that tie on the
        // earlier keys.
        cmp = GetRecipeResultItemLevel(a).CompareTo(GetRecipeResultItemLevel(b));
        if (cmp != 0)
            return cmp;
        cmp = CountRecipeIngredients(a).CompareTo(CountRecipeIngredients(b));
        if (cmp != 0)
            return cmp;
        cmp = SumRecipeIngredientQuantity(a).CompareTo(SumRecipeIngredientQuantity(b));
        if (cmp != 0)
            return cmp;
        
        return GetRecipeResultSpriteId(a).CompareTo(GetRecipeResultSpriteId(b));
    }

    /// <summary>Anvil: wooden → iron → gold → emerald → diamond → eternal; unknown material last.</summary>
    static int GetAnvilMaterialTierSortKey(CraftingRecipe recipe)
    {
        string name = GetRecipeResultDisplayName(recipe);
        if (string.IsNullOrEmpty(name))
            return 90;

        // Words are checked from highest tier down, and a substring match is enough. "Ironwood
        // Club" therefore gets 1, not 0, and "Golden Axe" matches "gold" and gets 2. A name with
        // none of the words, like "Stone Pick", gets 90.
        if (ContainsMaterialWord(name, "eternal"))
            return 5;
        if (ContainsMaterialWord(name, "diamond"))
            return 4;
        if (ContainsMaterialWord(name, "emerald"))
            return 3;
        if (ContainsMaterialWord(name, "gold"))
            return 2;
        if (ContainsMaterialWord(name, "iron"))
            return 1;
        if (ContainsMaterialWord(name, "wooden") || ContainsMaterialWord(name, "wood"))
            return 0;
        return 90;
    }

    static bool ContainsMaterialWord(string name, string word)
    {
        // The case-insensitive substring search means "IRON" and "iron" both match.
        return name.IndexOf(word, System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    static string GetRecipeResultDisplayName(CraftingRecipe recipe)
    {
        if (recipe?.resultItem == null)
            return "";
        // The name comes from the item settings looked up by type and sprite id. The raw type
        // string is the fallback, and the empty string is used when both are missing.
        var setting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(recipe.resultItem.type, recipe.resultItem.sprite_id);
        if (setting != null && !string.IsNullOrEmpty(setting.Name))
            return setting.Name;
        return recipe.resultItem.type ?? "";
    }

    /// <summary>Lower value = earlier in sort; unknown items last.</summary>
    static int GetRecipeResultItemTypeSortKey(CraftingRecipe recipe)
    {
        if (recipe?.resultItem == null)
            return int.MaxValue;
        var setting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(
            recipe.resultItem.type,
            recipe.resultItem.sprite_id);
        if (setting == null)
            return int.MaxValue;
        return (int)setting.itemType;
    }

    static int GetRecipeResultItemLevel(CraftingRecipe recipe)
    {
        if (recipe?.resultItem == null)
            return 0;
        var setting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(
            recipe.resultItem.type,
            recipe.resultItem.sprite_id);
        return setting != null ? setting.level : 0;
    }

    static int GetRecipeResultSpriteId(CraftingRecipe recipe)
    {
        if (recipe?.resultItem == null)
            return 0;
        return recipe.resultItem.sprite_id;
    }

    /// <summary>Number of ingredient rows with positive quantity, used as a tie-breaker after level.</summary>
    static int CountRecipeIngredients(CraftingRecipe recipe)
    {
        if (recipe?.ingredients == null)
            return 0;

        int n = 0;
        for (int i = 0; i < recipe.ingredients.Count; i++)
        {
            // Example: quantities {2, 0, 3} plus a null row count as 2. The same rows sum to 5 in
            // SumRecipeIngredientQuantity, because zero, negative and null rows are skipped in
            // both.
            if (recipe.ingredients[i] != null && recipe.ingredients[i].quantity > 0)
                n++;
        }

        return n;
    }

    /// <summary>Sum of ingredient quantities; tie-breaker after ingredient count.</summary>
    static int SumRecipeIngredientQuantity(CraftingRecipe recipe)
    {
        if (recipe?.ingredients == null)
            return 0;

        int sum = 0;
        for (int i = 0; i < recipe.ingredients.Count; i++)
        {
            if (recipe.ingredients[i] != null && recipe.ingredients[i].quantity > 0)
                sum += recipe.ingredients[i].quantity;
        }

        return sum;
    }
}

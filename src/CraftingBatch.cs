/*
 * Static helpers that turn a requested crafting quantity into batch values. Every entry point
 * first clamps the quantity to 1..MaxQuantity. From that it works out minigame steps,
 * instant-craft gold, scaled ingredient rows or the total result count. Products are computed in
 * long and saturate at int.MaxValue, and negative per-unit amounts count as zero.
 */
using System.Collections.Generic;

/// <summary>
/// Single-vs-batch crafting rules: quantity clamp, minigame step count, instant gold scaling, ingredient scaling
/// and result quantity (each scaled amount saturates at int.MaxValue).
/// </summary>
public static class CraftingBatch
{
    /// <summary>
    /// Upper bound used by ClampQuantity, so every other method here works with at most 1000
    /// crafts.
    /// </summary>
    public const int MaxQuantity = 1000;

    /// <summary>
    /// Minigame steps for a crafting batch.
    /// Quantity ×1 → <see cref="MiniGameStepsAtOne"/>; above that grows with 2·log₂(quantity), capped at MiniGameStepsCap.
    /// </summary>
    public static int GetMiniGameSteps(int qty)
    {
        qty = ClampQuantity(qty);
        if (qty <= 1)
            return MiniGameStepsAtOne;
        // Example: qty 10 gives 2·log₂10 ≈ 6.64, which rounds to 7, for 10 steps. The maximum qty
        // of 1000 gives about 19.93, which rounds to 20, for 23 steps.
        double extra = 2.0 * System.Math.Log(qty, 2.0);
        int steps = MiniGameStepsAtOne + (int)System.Math.Round(extra);
        if (steps < MiniGameStepsAtOne)
            steps = MiniGameStepsAtOne;
        if (steps > MiniGameStepsCap)
            steps = MiniGameStepsCap;
        return steps;
    }
    private const int MiniGameStepsCap = 24;
    public const int MiniGameStepsAtOne = 3;

    public static int ClampQuantity(int qty)
    {
        // Zero, negative and oversized requests are pulled into range rather than rejected, so
        // callers can pass raw input.
        if (qty < 1)
            return 1;
        if (qty > MaxQuantity)
            return MaxQuantity;
        return qty;
    }

    public static int GetInstantCraftPrice(CraftingRecipe recipe, int qty)
    {
        if (recipe == null)
            return 0;
        qty = ClampQuantity(qty);
        // Example: price 5 at qty 4 costs 20. A price of 3,000,000 at qty 1000 gives 3e9, which
        // exceeds int.MaxValue, so int.MaxValue is returned.
        long price = (long)System.Math.Max(0, recipe.priceForInstantCraft) * qty;
        if (price > int.MaxValue)
            return int.MaxValue;
        return (int)price;
    }

    public static List<GdbCharacterInventoryItem> ScaleIngredients(List<GdbCharacterInventoryItem> ingredients, int qty)
    {
        qty = ClampQuantity(qty);
        List<GdbCharacterInventoryItem> result = new List<GdbCharacterInventoryItem>();
        if (ingredients == null)
            return result;
        for (int i = 0; i < ingredients.Count; i++)
        {
            GdbCharacterInventoryItem src = ingredients[i];
            // Null rows are dropped, so the result can be shorter than the input. The source items
            // are copied field by field into new objects and never modified.
            if (src == null)
                continue;
            long total = (long)System.Math.Max(0, src.quantity) * qty;
            int scaled = total > int.MaxValue ? int.MaxValue : (int)total;
            result.Add(new GdbCharacterInventoryItem
            {
                type = src.type,
                sprite_id = src.sprite_id,
                quantity = scaled,
                metadata = src.metadata,
                uuid = src.uuid,
                playername = src.playername,
                order_index = src.order_index
            });
        }

        return result;
    }

    /// <summary>Total result items for <paramref name="qty"/> crafts.</summary>
    public static int GetResultQuantity(CraftingRecipe recipe, int qty)
    {
        if (recipe?.resultItem == null)
            return 0;
        qty = ClampQuantity(qty);
        long total = (long)System.Math.Max(0, recipe.resultItem.quantity) * qty;
        if (total > int.MaxValue)
            return int.MaxValue;
        return (int)total;
    }
}

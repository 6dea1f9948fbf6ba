using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class CommonUtilityInventory
{
    /// <summary>
    /// Changes the list in place only. Gains of any other type are skipped. Value must parse as an
    /// int, or int.Parse throws.
    /// </summary>
    public static void AddInventoryResourceItemMemoryOnly(List<GdbCharacterInventoryItem> ItemsInventory, string playername, SkChestGain[] gains)
    {
        foreach (var gain in gains) // Loop through each gain in the array
        {
            if (gain.Type != "resource" && gain.Type != "techtron" && gain.Type != "money") continue;

            int spriteIdInt = int.Parse(gain.Value); // Convert the string value to int
            string itemType = gain.Type;
            int quantity = gain.Quantity;
            string sendingMetadata = gain.Metadata ?? "";
            if (itemType == "techtron" || itemType == "money")
            {
                // Money and techtron are kept in one stack capped at 999. Anything above the cap
                // is dropped without notice.
                int maxStack = 999;
                var currentMoneyStack = ItemsInventory.FirstOrDefault(item => item.type == itemType && item.sprite_id == spriteIdInt);

                if (currentMoneyStack != null)
                {
                    int availableSpace = maxStack - currentMoneyStack.quantity;
                    if (availableSpace > 0)
                    {
                        int toAdd = Mathf.Min(quantity, availableSpace);
                        currentMoneyStack.quantity += toAdd;
                    }
                }
                else
                {
                    int toAdd = Mathf.Min(quantity, maxStack);
                    var newMoneyItem = new GdbCharacterInventoryItem()
                    {
                        uuid = SvAccount.GenerateUuid(),
                        playername = playername,
                        type = itemType,
                        metadata = sendingMetadata,
                        quantity = toAdd,
                        sprite_id = spriteIdInt
                    };
                    ItemsInventory.Add(newMoneyItem);
                }
                continue;
            }

            InventoryItemSetting item = CommonSettings.GetInventoryItemBySpriteId(itemType, spriteIdInt);

            // Sprites with no setting stack to 1, so each unit makes a new item.
            int maxStackable = item != null ? item.MaxStackableItems : 1;

            // Step 1: Try filling existing stacks with capacity
            var stacks = ItemsInventory
                .Where(item => item.type == itemType && item.sprite_id == spriteIdInt)
                .ToList();

            int remaining = quantity;

            foreach (var stack in stacks)
            {
                if (remaining <= 0) break;

                int currentQty = stack.quantity;
                int capacity = maxStackable - currentQty;

                if (capacity > 0)
                {
                    int toAdd = Mathf.Min(remaining, capacity);
                    stack.quantity += toAdd;
                    remaining -= toAdd;
                }
            }

            // Step 2: Create new stacks with the remainder
            while (remaining > 0)
            {
                int toAdd = Mathf.Min(remaining, maxStackable);

                // New stacks take durability metadata from the setting. Gain metadata replaces it
                // only when it is non-empty.
                GdbCharacterInventoryItem newItem = InventoryItemSetting.CreateGdbCharacterInventoryItem(spriteIdInt, toAdd);
                newItem.uuid = SvAccount.GenerateUuid();
                newItem.playername = playername;
                if (!string.IsNullOrEmpty(sendingMetadata))
                {
                    newItem.metadata = sendingMetadata;
                }
                ItemsInventory.Add(newItem);

                remaining -= toAdd;
            }
        }
    }

    public static void RemoveInventoryItemMemoryOnly(List<GdbCharacterInventoryItem> ItemsInventory, string itemType, int spriteIdInt, int quantityToRemove)
    {

        // Check total available quantity in the inventory (sum of quantities of items matching the type and sprite_id)
        int totalAvailableQuantity = ItemsInventory
            .Where(item => item.type == itemType && item.sprite_id == spriteIdInt)
            .Sum(item => item.quantity);  // Summing up quantities of all items with the same type and sprite_id

        // When the request is at least the total held, every matching stack is removed, without an
        // error for a shortfall. Check HasRequiredIngredients first when that matters.
        if (totalAvailableQuantity - quantityToRemove <= 0)
        {
            ItemsInventory.RemoveAll(item => item.type == itemType && item.sprite_id == spriteIdInt);  // Remove all items matching type and sprite_id
            return;
        }

        // Sort inventory items with the same sprite_id and type in ascending order of quantity
        var similarItems = ItemsInventory
            .Where(item => item.type == itemType && item.sprite_id == spriteIdInt)
            .OrderBy(item => item.quantity)  // Start with smallest stacks
            .ToList();

        int remainingToRemove = quantityToRemove;  // Track remaining quantity to remove

        // Iterate over sorted items, removing the required quantity
        foreach (var item in similarItems)
        {
            if (remainingToRemove <= 0) break;  // Stop if we've removed the required amount

            int toRemove = Mathf.Min(remainingToRemove, item.quantity);  // Remove the minimum of what we need to remove or what's in the stack
            item.quantity -= toRemove;  // Update item quantity
            remainingToRemove -= toRemove;  // Reduce the amount remaining to remove

            // If item's quantity reaches zero, remove it from the inventory
            if (item.quantity <= 0)
            {
                // Safe while iterating, because the loop walks the separate similarItems copy.
                ItemsInventory.Remove(item);  // Remove from the inventory
            }
        }
    }
    
    public static int GetTotalItemQuantity(List<GdbCharacterInventoryItem> ItemsInventory, string itemType, int spriteId)
    {
        if (ItemsInventory == null) return 0;
        return ItemsInventory
            .Where(item => item.type == itemType && item.sprite_id == spriteId)
            .Sum(item => item.quantity);
    }

    public static bool HasRequiredIngredients(List<GdbCharacterInventoryItem> ItemsInventory, List<GdbCharacterInventoryItem> requiredIngredients)
    {
        if (requiredIngredients == null || ItemsInventory == null) return false;
        foreach (var ingredient in requiredIngredients)
        {
            // Totals are summed across all stacks. Duplicate ingredient entries are each checked
            // against the same total, not against their combined need.
            var total = GetTotalItemQuantity(ItemsInventory, ingredient.type, ingredient.sprite_id);
            if (total < ingredient.quantity)
                return false;
        }
        return true;
    }
    public static void RemoveIngredientsFromInventory(List<GdbCharacterInventoryItem> ItemsInventory, List<GdbCharacterInventoryItem> requiredIngredients)
    {
        if (requiredIngredients == null || ItemsInventory == null) return;
        foreach (var ingredient in requiredIngredients)
        {
            // Does no availability check of its own, so call HasRequiredIngredients first.
            RemoveInventoryItemMemoryOnly(ItemsInventory, ingredient.type, ingredient.sprite_id, ingredient.quantity);
        }
    }
}

/*
 * Builds the multi-line rich-text hover text for an inventory item. It starts from the item's
 * catalog setting and adds optional caller context: merchant status, feed effect, per-use cost,
 * craftable count, profession requirement and durability from metadata. Lines go into a list in a
 * fixed order and are joined by TooltipStyle at the end. EstimateMaxCrafts computes the value
 * callers can pass as maxCraftsFromRecipe.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>Inventory item hover copy.</summary>
public static class InventoryItemTooltip {
    public static string Build(
        string itemType,
        int spriteId,
        int quantity = 1,
        int quantityNeeded = 0,
        string metadata = null,
        int maxCraftsFromRecipe = -1,
        CraftingRecipe recipe = null,
        string feedEffectLine = null,
        string merchantStatusLine = null) {
        // A null or empty type is treated as "resource", which also makes the item eligible for
        // the seed growth line.
        if (string.IsNullOrEmpty(itemType)) {
            itemType = "resource";
        }

        InventoryItemSetting setting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(itemType, spriteId);
        // With no setting, the title becomes the translated "Unknown Item" and every setting-based
        // line below is skipped.
        string itemName = setting != null ? UiCatalogLoc.Item(setting) : Translate.Get("Unknown Item");

        List<string> lines = new List<string>(8);
        lines.Add(TooltipStyle.TitleLine(itemName));

        if (!string.IsNullOrEmpty(merchantStatusLine)) {
            lines.Add(TooltipStyle.Colored(merchantStatusLine, "#FF7A7A"));
        }

        AppendSeedGrowthLine(lines, itemType, spriteId, setting);

        bool hasFeedEffect = !string.IsNullOrEmpty(feedEffectLine);
        if (hasFeedEffect) {
            lines.Add(TooltipStyle.RowRawValue("Effect", TooltipStyle.BoldColored(feedEffectLine, "#7DDB8A")));
        }

        // The plain quantity row is suppressed when a feed effect is shown.
        if (quantity > 1 && !hasFeedEffect) {
            lines.Add(TooltipStyle.Row("Quantity", TooltipStyle.FormatInt(quantity), "#F2F4F8"));
        }

        if (quantityNeeded > 0) {
            string perCostValue = TooltipStyle.FormatInt(quantityNeeded);
            // Float division, then floor. For example, 7 owned with 3 needed gives 2.33, which
            // floors to 2 and shows "(×2 crafts)". 2 owned gives 0, so an orange cost row is shown
            // instead.
            int yourAffordable = Mathf.FloorToInt((float)quantity / (float)quantityNeeded);
            string repeatLabel = Translate.Get(hasFeedEffect ? "feeds" : "crafts");
            string perCostLabel = hasFeedEffect ? Translate.Get("Per feed") : "Cost";
            if (yourAffordable > 0) {
                lines.Add(TooltipStyle.RowRawValue(
                    perCostLabel,
                    TooltipStyle.BoldColored(perCostValue, "#F2F4F8") + "  " +
                    TooltipStyle.Colored(string.Format("(×{0} {1})", yourAffordable, repeatLabel), "#7EC8FF")));
            } else {
                lines.Add(TooltipStyle.Row(perCostLabel, perCostValue, "#FFB454"));
            }
        }

        // The default of -1 leaves out the craft row entirely. 0 shows a red "missing ingredients"
        // row.
        if (maxCraftsFromRecipe >= 0) {
            if (maxCraftsFromRecipe > 0) {
                lines.Add(TooltipStyle.Row("Can craft", "×" + TooltipStyle.FormatInt(maxCraftsFromRecipe), "#7DDB8A"));
            } else {
                lines.Add(TooltipStyle.Row("Can craft", "×0 (missing ingredients)", "#FF7A7A"));
            }
        }

        AppendProfessionRequirement(lines, recipe);

        if (setting != null
            && setting.usableFor == EnumInventoryItemUsableFor.HealLife
            && !string.IsNullOrEmpty(setting.usableParam)) {
            float restoreAmount;
            // usableParam is parsed with the invariant culture. A non-numeric value or a value of
            // zero or less adds no row.
            if (float.TryParse(setting.usableParam, NumberStyles.Float, CultureInfo.InvariantCulture, out restoreAmount)
                && restoreAmount > 0) {
                lines.Add(TooltipStyle.Row("Heals", "+" + TooltipStyle.FormatNumber(restoreAmount) + " HP", "#7DDB8A"));
            }
        } else if (setting != null
            && setting.usableFor == EnumInventoryItemUsableFor.RegenEnergy
            && !string.IsNullOrEmpty(setting.usableParam)) {
            float regenAmount;
            if (float.TryParse(setting.usableParam, NumberStyles.Float, CultureInfo.InvariantCulture, out regenAmount)
                && regenAmount > 0) {
                lines.Add(TooltipStyle.Row("Energy", "+" + TooltipStyle.FormatNumber(regenAmount), "#7EC8FF"));
            }
        }

        AppendItemBonuses(lines, spriteId, setting);

        if (!string.IsNullOrEmpty(metadata)) {
            // The durability row appears only when the value read is 0 or more. Color steps: 20 is
            // red (at or below 25), 40 is orange (at or below 50), and 80 uses the default color.
            float durability = (float)GdbCharacterInventoryItem.ReadMetadataIfExists(metadata, "durability", MetadataValueType.Float);
            if (durability >= 0f) {
                string durabilityColor = durability <= 25f ? "#FF7A7A" : durability <= 50f ? "#FFB454" : "#F2F4F8";
                lines.Add(TooltipStyle.Row("Durability", string.Format("{0:F0}%", durability), durabilityColor));
            }
        }

        // HealLife and RegenEnergy are excluded because they have their own rows above. Every
        // other usable kind gets the generic hint.
        if (setting != null
            && setting.usableFor != EnumInventoryItemUsableFor.None
            && setting.usableFor != EnumInventoryItemUsableFor.HealLife
            && setting.usableFor != EnumInventoryItemUsableFor.RegenEnergy) {
            lines.Add(TooltipStyle.Hint("Usable item"));
        }

        return TooltipStyle.JoinLines(lines.ToArray());
    }

    private static void AppendItemBonuses(List<string> lines, int spriteId, InventoryItemSetting itemSetting) {
        // The "is float" pattern matches only when the nullable field has a value, so a missing
        // multiplier adds no row.
        if (itemSetting != null && itemSetting.speedHarvestingMultiplier0To100Percentage is float harvestBonus && harvestBonus > 0f) {
            lines.Add(TooltipStyle.Row("Harvest", "+" + TooltipStyle.FormatNumber(harvestBonus) + "% speed", "#7DDB8A"));
        }

        // A growth row is added only for a positive multiplier, and a protect row only for a
        // non-empty label.
        float growthMultiplier = PlantFertilizerCatalog.GetGrowthSpeedMultiplier(spriteId);
        if (growthMultiplier > 0f) {
            lines.Add(TooltipStyle.Row("Growth", PlantFertilizerCatalog.FormatMultiplierLabel(growthMultiplier) + " (one use)", "#7DDB8A"));
        }

        string protectionLabel = PlantPadlockCatalog.FormatProtectionDurationLabel(spriteId);
        if (!string.IsNullOrEmpty(protectionLabel)) {
            lines.Add(TooltipStyle.Row("Protect", protectionLabel, "#7EC8FF"));
        }
    }

    private static void AppendProfessionRequirement(List<string> lines, CraftingRecipe recipe) {
        // A row is added only when the recipe names a profession and a level above zero.
        if (recipe == null || string.IsNullOrEmpty(recipe.requiredProfessionId) || recipe.requiredProfessionLevel <= 0) {
            return;
        }

        ProfessionCatalog.ProfessionDef def = ProfessionCatalog.Get(recipe.requiredProfessionId);
        string professionLabel = def != null ? def.displayName : recipe.requiredProfessionId;
        // Takes the level from the live PlayerProgressionManager when one exists. Otherwise it
        // derives the level from the current account's ProfessionXp, passing null through when
        // there is no account.
        int playerLevel = PlayerProgressionManager.Instance != null
            ? PlayerProgressionManager.Instance.GetProfessionLevel(recipe.requiredProfessionId)
            : ProfessionCatalog.GetLevel(Engine.GetAccount()?.ProfessionXp, recipe.requiredProfessionId);
        bool metRequirement = playerLevel >= recipe.requiredProfessionLevel;
        string requirementColor = metRequirement ? "#7DDB8A" : "#FF7A7A";
        lines.Add(TooltipStyle.Row("Requires", professionLabel + " " + recipe.requiredProfessionLevel, requirementColor));
        // The player's own level is listed only when it falls short, so they can see the gap.
        if (!metRequirement) {
            lines.Add(TooltipStyle.Hint("You: " + professionLabel + " " + playerLevel));
        }
    }

    private static void AppendSeedGrowthLine(List<string> lines, string itemType, int spriteId, InventoryItemSetting itemSetting) {
        // Applies only to resource items that have a grow time and that the seed catalog marks as
        // plantable.
        if (itemType != "resource" || itemSetting == null
            || !itemSetting.TotalTimeToGrowInSeconds.HasValue) {
            return;
        }

        if (!CommonPlantsSeedsSettings.IsPlantableSeed(spriteId)) {
            return;
        }

        int plantPositionX = 0;
        int plantPositionY = 0;
        // The tile coordinates for the map-specific timing come from parsing the current account's
        // room name.
        GameFormula.TryParseRoomTile(Engine.GetAccount()?.roomName, out plantPositionX, out plantPositionY);

        EnumRessourcesSpriteId seedSprite = (EnumRessourcesSpriteId)spriteId;
        int baseSeconds = itemSetting.TotalTimeToGrowInSeconds.Value;
        int mapSeconds = GameFormula.GetPlantGrowthSeconds(seedSprite, plantPositionX, plantPositionY, 0f);
        bool preferredOnMap = MapPlantingCatalog.IsPreferredSeed(plantPositionX, plantPositionY, seedSprite);
        // The bonus form is shown only when the seed is preferred on this map and the map time is
        // actually shorter than the base time.
        bool hasMapBonus = preferredOnMap && mapSeconds < baseSeconds;

        if (hasMapBonus) {
            float multiplier = MapPlantingCatalog.GetGrowthMultiplier(plantPositionX, plantPositionY, seedSprite);
            // For example, a multiplier of 0.8 gives (1 − 0.8) × 100 = 20% faster. Rounding is
            // clamped to at least 1, so a tiny gain still shows 1%. With a 600 s base and a 480 s
            // map time, the row reads "480s (-20% / -120s)".
            int percentFaster = Mathf.Max(1, Mathf.RoundToInt((1f - multiplier) * 100f));
            int secondsSaved = baseSeconds - mapSeconds;
            lines.Add(TooltipStyle.RowRawValue(
                "Grow",
                TooltipStyle.BoldColored(TooltipStyle.FormatInt(mapSeconds) + "s", "#7DDB8A") + "  " +
                TooltipStyle.Colored("(-" + TooltipStyle.FormatInt(percentFaster) + "% / -" + TooltipStyle.FormatInt(secondsSaved) + "s)", "#7DDB8A")));
            lines.Add(TooltipStyle.Hint("Preferred crop on this map"));
        } else {
            lines.Add(TooltipStyle.Row("Grow", TooltipStyle.FormatInt(mapSeconds) + "s", "#F2F4F8"));
        }
    }

    public static int EstimateMaxCrafts(IList<GdbCharacterInventoryItem> ingredients, List<GdbCharacterInventoryItem> inventory) {
        if (ingredients == null || ingredients.Count == 0) {
            return 0;
        }

        // int.MaxValue marks the case where no ingredient counted. Ingredients that are null or
        // need zero or less are skipped, and if all of them are skipped the result is 0.
        int maxCrafts = int.MaxValue;
        for (int index = 0; index < ingredients.Count; index++) {
            GdbCharacterInventoryItem ingredient = ingredients[index];
            if (ingredient == null || ingredient.quantity <= 0) {
                continue;
            }

            int owned = CommonUtilityInventory.GetTotalItemQuantity(inventory, ingredient.type, ingredient.sprite_id);
            // Integer division floors the result, and the smallest ingredient ratio wins. Needing
            // 3 wood with 10 owned gives 3, needing 2 stone with 3 owned gives 1, so the estimate
            // is 1 craft.
            int possible = owned / ingredient.quantity;
            if (possible < maxCrafts) {
                maxCrafts = possible;
            }
        }

        return maxCrafts == int.MaxValue ? 0 : maxCrafts;
    }
}

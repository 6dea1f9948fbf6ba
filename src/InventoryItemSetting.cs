/*
 * Describes one kind of inventory item and derives its economics from level and item type.
 * Settings are built with Create and then configured through chained setters that return the same
 * instance. SetProfession reads recipeString, so SetRecipeString must come first for professionXp
 * to be computed. Weight, stack size and base price come from InventoryItemTypeTables, and
 * CreateGdbCharacterInventoryItem turns a sprite id into a concrete inventory row.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class InventoryItemSetting
{
    public string InventoryItemType;
    public string Name;
    public int SpriteId = 0;
    public int level = 1;
    public int Tier
    {
        get
        {
            // Bands of 20 levels map to tiers 1-5: level 45 gives ceil(2.25) = 3, level 0 is
            // raised to 1, and level 120 (6) is capped at 5.
            var preTier = Math.Ceiling((double)level / 20);
            return (int)Math.Max(1, Math.Min(5, preTier));
        }
    }
    public InventoryItemTypeEnum itemType;

    public EnumInventoryItemUsableFor usableFor = EnumInventoryItemUsableFor.None;
    public string usableParam = "";

    public int Weight => InventoryItemTypeTables.BaseWeightByType.ContainsKey(itemType) ? InventoryItemTypeTables.BaseWeightByType[itemType] : 1;
    public int MaxStackableItems => InventoryItemTypeTables.BaseMaxStackByType.ContainsKey(itemType) ? InventoryItemTypeTables.BaseMaxStackByType[itemType] : 1;

    public int MoneyValue
    {
        get
        {
            // Seeds: sell back to NPC uses the same value as buying
            if (itemType == InventoryItemTypeEnum.Seed && TotalTimeToGrowInSeconds != null && TotalTimeToGrowInSeconds.Value > 0)
                return MapPlantingCatalog.GetSeedNpcBuyPrice(TotalTimeToGrowInSeconds.Value);

            // Example: level 30 gives 2.5, so a Potion (base 10) is worth 25.
            var valueMultiplier = 1 + (double)level / 20; // +0.5 for each 10 levels

            int itemTypeBaseValue = 1; // Default base value
            if (InventoryItemTypeTables.BasePriceByType.ContainsKey(itemType))
            {
                itemTypeBaseValue = InventoryItemTypeTables.BasePriceByType[itemType];
            }

            // Calculate the moneyValue based on the BasePriceByType and adjust it based on the level
            double baseMoneyValue;  
            if (itemType == InventoryItemTypeEnum.Equipment)
            {
                // Equipment is halved: at level 20 it gives 10 * 2 * 0.5 = 10.
                baseMoneyValue = itemTypeBaseValue * valueMultiplier * 0.5;
            } 
            else if (itemType == InventoryItemTypeEnum.QuestItem)
            {
                // Quest items ignore level and keep their flat base price.
                baseMoneyValue = itemTypeBaseValue;
            } 
            else
            {
                baseMoneyValue = itemTypeBaseValue * valueMultiplier;
            }

            // Clamp the value between 1 and 1000
            baseMoneyValue = Math.Max(1, Math.Min(1000, baseMoneyValue));

            // Rounding happens after the clamp, so Wood at level 1 gives 2 * 1.05 = 2.1, returned
            // as 2, and results stay within 1..1000.
            return (int)Math.Round(baseMoneyValue);
        }
    }

    public string recipeString;
    public CraftingTableType? craftingTableType;
    public string professionId;
    public int professionRequiredLevel;
    /// <summary>XP gained crafting this recipe (see <see cref="ProfessionCatalog.CraftXpFromItemLevel"/>).</summary>
    public int professionXp;

    public int? initialDurability;
    public float? percentageDurabilityForEachUse;

    public float? speedHarvestingMultiplier0To100Percentage;
    public int? gatheringDurationInSeconds;
    public RewardSetting naturalResourceRewardSetting;
    /// <summary>
    /// -1 marks a setting that is not a natural resource until SetIsNaturalResource stores a
    /// respawn time.
    /// </summary>
    public int naturalResourceRespawnSeconds = -1;
    public int? expiryDurationInSeconds;
    /// <summary>
    /// Uses the same 20-level bands as Tier, so the two agree for every level.
    /// </summary>
    public int Rarity
    {
        get
        {
            if (level <= 20) return 1;
            if (level <= 40) return 2;
            if (level <= 60) return 3;
            if (level <= 80) return 4;
            return 5;
        }
    }

    public double DropRatio
    {
        get
        {
            // Rarity is always 1-5, so the default branch is not reached; rarer items drop less
            // often, from 15% down to 1%.
            switch (Rarity)
            {
                case 1: return 0.15;
                case 2: return 0.10;
                case 3: return 0.05;
                case 4: return 0.03;
                case 5: return 0.01;
                default: return 0.10;
            }
        }
    }

    /// <summary>
    /// MoneyValue switches to seed pricing only when this is set and positive on a Seed.
    /// </summary>
    public int? TotalTimeToGrowInSeconds = null;

    // ✅ Static factory method
    public static InventoryItemSetting Create(string name, int spriteId, InventoryItemTypeEnum itemType, int level = 1)
    {
        // Every setting made here gets the "resource" type string, the same key that
        // CreateGdbCharacterInventoryItem and GetHumanReadableCharacteristicsInfo look up by.
        string type = "resource";
        return new InventoryItemSetting
        {
            Name = name,
            InventoryItemType = type,
            SpriteId = spriteId,
            itemType = itemType,
            level = level,
        };
    }

    public InventoryItemSetting SetIsUsableFor(EnumInventoryItemUsableFor usableFor = EnumInventoryItemUsableFor.None, string value = "")
    {
        this.usableFor = usableFor;
        this.usableParam = value;
        return this;
    }

    public InventoryItemSetting SetGrowthTotalSeconds(int totalTimeToGrowInSeconds)
    {
        this.TotalTimeToGrowInSeconds = totalTimeToGrowInSeconds;
        return this;
    }

    /// <summary>Set recipe string and crafting table type (profession can be set later via SetProfession).</summary>
    public InventoryItemSetting SetRecipeString(string recipeString, CraftingTableType craftingTableType)
    {
        this.recipeString = recipeString;
        this.craftingTableType = craftingTableType;
        return this;
    }

    /// <summary>Set profession and required level for this recipe.</summary>
    public InventoryItemSetting SetProfession(string professionId, int requiredLevel)
    {
        this.professionId = professionId;
        // Required levels below 1 are stored as 1.
        professionRequiredLevel = requiredLevel < 1 ? 1 : requiredLevel;
        if (!string.IsNullOrEmpty(recipeString))
        {
            // Ingredient slots are the '+' separators plus one, so "a+b+c" gives 3. With no recipe
            // set, professionXp keeps its previous value.
            int ingredientSlots = 1;
            for (int i = 0; i < recipeString.Length; i++)
                if (recipeString[i] == '+') ingredientSlots++;
            professionXp = ProfessionCatalog.CraftXpFromItemLevel(level, ingredientSlots);
        }
        return this;
    }

    public InventoryItemSetting SetIsNaturalResource(int respawnSeconds, int gatheringDurationInSeconds, int spriteId = -1)
    {
        this.naturalResourceRespawnSeconds = respawnSeconds;
        this.gatheringDurationInSeconds = gatheringDurationInSeconds;
        // -1 means the gathered reward is this item itself.
        if (spriteId == -1) spriteId = SpriteId;
        // Each gather yields at most one unit of the sprite, with the rarity ratio overridden to
        // 1.
        this.naturalResourceRewardSetting = new RewardSetting()
        {
            SpriteId = spriteId,
            MaxQuantity = 1,
            OptionalOverrideRatioRarity = 1,
            InventoryItemType = "resource"
        };
        return this;
    }
    public InventoryItemSetting SetDurabilityUsage(float percentageForEachUse)
    {
        // Durability starts full at 100 percent, and the per-use percentage is stored beside it.
        this.initialDurability = 100;
        this.percentageDurabilityForEachUse = percentageForEachUse;
        return this;
    }
    public InventoryItemSetting SetSpeedHarvestMultiplier(float percentageFaster0To100)
    {
        this.speedHarvestingMultiplier0To100Percentage = percentageFaster0To100;
        return this;
    }

    public InventoryItemSetting SetExpiry(int expiryDurationInSeconds)
    {
        this.expiryDurationInSeconds = expiryDurationInSeconds;
        return this;
    }
    /// <summary>
    /// Create a <see cref="GdbCharacterInventoryItem"/> from its sprite id; use for loot drops.
    /// </summary>
    public static GdbCharacterInventoryItem CreateGdbCharacterInventoryItem(int spriteId, int quantity = 1)
    {
        var invSetting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", spriteId);

        string metadata = null;
        // A null initialDurability compares false, so items without durability keep null metadata;
        // otherwise metadata becomes JSON such as {"durability":100}.
        if (invSetting.initialDurability > 0)
        {
            metadata = JsonConvert.SerializeObject(new { durability = invSetting.initialDurability });
        }

        var item = new GdbCharacterInventoryItem()
        {
            type = invSetting.InventoryItemType,
            sprite_id = invSetting.SpriteId,
            quantity = quantity,
            metadata = metadata
        };
        return item;
    }

    public static string GetHumanReadableCharacteristicsInfo(GdbCharacterInventoryItem inventoryItem)
    {
        if (inventoryItem == null) return "";
        var invSetting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", inventoryItem.sprite_id);
        if (invSetting == null) return "";
        var s = "";
        // A null nullable field compares false here, so absent bonuses add no line.
        if (invSetting.speedHarvestingMultiplier0To100Percentage > 0) s += "+" + invSetting.speedHarvestingMultiplier0To100Percentage + "% harvesting speed" + "\n";
        var growthMult = PlantFertilizerCatalog.GetGrowthSpeedMultiplier(inventoryItem.sprite_id);
        if (growthMult > 0f)
            s += $"Plant growth {PlantFertilizerCatalog.FormatMultiplierLabel(growthMult)} (one use)" + "\n";
        var padlockLabel = PlantPadlockCatalog.FormatProtectionDurationLabel(inventoryItem.sprite_id);
        if (!string.IsNullOrEmpty(padlockLabel))
            s += padlockLabel + "\n";
        // Each listed bonus ends with a newline; without metadata the durability line is skipped.
        if (string.IsNullOrEmpty(inventoryItem.metadata)) return s;
        var durability = inventoryItem.ReadMetadataIfExists("durability", MetadataValueType.Float);
        // Durability is read from the item's own metadata, not from the setting's
        // initialDurability.
        if (durability != null) s += "Durability: " + (float)durability + "%" + "\n";
        return s;
    }
}

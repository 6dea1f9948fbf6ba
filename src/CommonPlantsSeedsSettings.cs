/*
 * Describes what each plantable seed yields and how long it takes to grow. GetPlantExtraSetting
 * first checks that the requested seed's resource setting in CommonSettings has a grow time. It
 * then builds one PlantExtraSetting per seed and returns the one keyed by that seed. Ecalyptus is
 * built by hand and the rest through MakeSeedPlant, and both paths share AppendSoilAndLeafExtras.
 * IsPlantableSeed checks only membership in SeedsList, without the grow-time check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CommonPlantsSeedsSettings
{
  /// <summary>
  /// The fifteen seeds that IsPlantableSeed accepts. GetPlantExtraSetting builds an entry for each
  /// of them, so a seed added here without a matching entry there makes that lookup return null.
  /// </summary>
  public static List<EnumRessourcesSpriteId> SeedsList = new List<EnumRessourcesSpriteId>
    {
      EnumRessourcesSpriteId.SEED_ECALYPTUS,
      EnumRessourcesSpriteId.SEED_TOMATO,
      EnumRessourcesSpriteId.SEED_TREE_WOOD,
      EnumRessourcesSpriteId.SEED_TREE_WHEAT,
      EnumRessourcesSpriteId.SEED_TREE_CAROTTE,
      EnumRessourcesSpriteId.SEED_TREE_LETTUCE,
      EnumRessourcesSpriteId.SEED_TREE_ONION,
      EnumRessourcesSpriteId.SEED_TREE_CORN,
      EnumRessourcesSpriteId.SEED_TREE_GARLIC,
      EnumRessourcesSpriteId.SEED_TREE_CUCUMBER,
      EnumRessourcesSpriteId.SEED_TREE_RYE,
      EnumRessourcesSpriteId.SEED_TREE_SUGAR_CANE,
      EnumRessourcesSpriteId.SEED_TREE_OLIVE,
      EnumRessourcesSpriteId.SEED_TREE_VANILLA,
      EnumRessourcesSpriteId.SEED_TREE_SUNFLOWER,
    };

  /// <summary>
  /// Calls the seed lookup, reads the SeedsList count and calls the merchant lookup, discarding
  /// every result.
  /// </summary>
  private static void README()
  {
    CommonPlantsSeedsSettings.GetPlantExtraSetting(EnumRessourcesSpriteId.SEED_ECALYPTUS);
    CommonPlantsSeedsSettings.SeedsList.Count.ToString();
    CommonSettings.GetNPCMerchantItemsForSale("Lumin");
  }

  /// <summary>
  /// Builds a seed's setting with a fixed reward order: the seed at ratio 1.0 (max 1), the seed
  /// again at 0.52 (max 2), the crop at 0.8 (max 2), the stem entry if present, then the two
  /// extras. A negative stemSpriteId drops the stem entry, so wood gets five rewards where the
  /// other seeds get six.
  /// </summary>
  private static PlantExtraSetting MakeSeedPlant(
    EnumRessourcesSpriteId seed,
    EnumRessourcesSpriteId harvestCrop,
    int stemSpriteId = 12)
  {
    // Grow time comes from the seed's resource setting; a missing setting and a null time both
    // fall back to 60 seconds.
    int num = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", (int) seed)?.TotalTimeToGrowInSeconds ?? 60;
    List<RewardSetting> gains = new List<RewardSetting>
    {
      new RewardSetting()
      {
        SpriteId = (int) seed,
        MaxQuantity = 1,
        OptionalOverrideRatioRarity = 1.0,
        InventoryItemType = "resource"
      },
      new RewardSetting()
      {
        SpriteId = (int) seed,
        MaxQuantity = 2,
        OptionalOverrideRatioRarity = 0.52,
        InventoryItemType = "resource"
      },
      new RewardSetting()
      {
        SpriteId = (int) harvestCrop,
        MaxQuantity = 2,
        OptionalOverrideRatioRarity = 0.8,
        InventoryItemType = "resource"
      }
    };
    if (stemSpriteId >= 0)
      gains.Add(new RewardSetting()
      {
        SpriteId = stemSpriteId,
        MaxQuantity = 1,
        OptionalOverrideRatioRarity = 0.8,
        InventoryItemType = "resource"
      });
    CommonPlantsSeedsSettings.AppendSoilAndLeafExtras(gains);
    return new PlantExtraSetting()
    {
      KeySeedPlant = seed,
      TotalTimeToGrowInSeconds = num,
      GainsSettings = gains.ToArray()
    };
  }

  /// <summary>
  /// Appends sprites 10 and 11, each with max 2, at ratios 0.42 and 0.38; a null list is left
  /// untouched. Both builders call this last, so these are always the final two rewards.
  /// </summary>
  private static void AppendSoilAndLeafExtras(List<RewardSetting> gains)
  {
    if (gains == null)
      return;
    gains.Add(new RewardSetting()
    {
      SpriteId = 10,
      MaxQuantity = 2,
      OptionalOverrideRatioRarity = 0.42,
      InventoryItemType = "resource"
    });
    gains.Add(new RewardSetting()
    {
      SpriteId = 11,
      MaxQuantity = 2,
      OptionalOverrideRatioRarity = 0.38,
      InventoryItemType = "resource"
    });
  }

  /// <summary>
  /// Ecalyptus rewards written out by hand: the same shape as MakeSeedPlant but with literal sprite
  /// ids 0 and 1, plus a sprite 9 entry before the stem, giving seven rewards in all.
  /// </summary>
  private static RewardSetting[] BuildEcalyptusGains()
  {
    List<RewardSetting> gains = new List<RewardSetting>
    {
      new RewardSetting()
      {
        SpriteId = 0,
        MaxQuantity = 1,
        OptionalOverrideRatioRarity = 1.0,
        InventoryItemType = "resource"
      },
      new RewardSetting()
      {
        SpriteId = 0,
        MaxQuantity = 2,
        OptionalOverrideRatioRarity = 0.52,
        InventoryItemType = "resource"
      },
      new RewardSetting()
      {
        SpriteId = 1,
        MaxQuantity = 2,
        OptionalOverrideRatioRarity = 0.8,
        InventoryItemType = "resource"
      },
      new RewardSetting()
      {
        SpriteId = 9,
        MaxQuantity = 2,
        OptionalOverrideRatioRarity = 0.8,
        InventoryItemType = "resource"
      },
      new RewardSetting()
      {
        SpriteId = 12,
        MaxQuantity = 1,
        OptionalOverrideRatioRarity = 0.8,
        InventoryItemType = "resource"
      }
    };
    CommonPlantsSeedsSettings.AppendSoilAndLeafExtras(gains);
    return gains.ToArray();
  }

  public static CommonPlantsSeedsSettings.PlantExtraSetting GetPlantExtraSetting(EnumRessourcesSpriteId enumRessourcesSpriteId)
  {
    // Returns null unless the resource setting for this sprite id exists and carries a grow time.
    // Ids that pass this check but are not among the fifteen built entries still get null from the
    // final Find.
    if (CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", (int) enumRessourcesSpriteId)?.TotalTimeToGrowInSeconds.HasValue != true)
      return null;
    List<CommonPlantsSeedsSettings.PlantExtraSetting> plantSettings = new List<CommonPlantsSeedsSettings.PlantExtraSetting>();
    CommonPlantsSeedsSettings.PlantExtraSetting ecalyptusSetting = new CommonPlantsSeedsSettings.PlantExtraSetting();
    ecalyptusSetting.KeySeedPlant = EnumRessourcesSpriteId.SEED_ECALYPTUS;
    // Unlike MakeSeedPlant, ecalyptus reads its grow time from resource sprite 0 and falls back to
    // 30 seconds rather than 60.
    int? ecalyptusGrowSeconds = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", 0)?.TotalTimeToGrowInSeconds;
    ecalyptusSetting.TotalTimeToGrowInSeconds = ecalyptusGrowSeconds.GetValueOrDefault(30);
    ecalyptusSetting.GainsSettings = BuildEcalyptusGains();
    plantSettings.Add(ecalyptusSetting);
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TOMATO, EnumRessourcesSpriteId.TOMATO));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_WOOD, EnumRessourcesSpriteId.WOOD, -1));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_OLIVE, EnumRessourcesSpriteId.OLIVE));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_GARLIC, EnumRessourcesSpriteId.GARLIC));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_CAROTTE, EnumRessourcesSpriteId.CARROT));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_SUGAR_CANE, EnumRessourcesSpriteId.SUGAR_CANE));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_CORN, EnumRessourcesSpriteId.CORN));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_RYE, EnumRessourcesSpriteId.RYE));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_WHEAT, EnumRessourcesSpriteId.WHEAT));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_VANILLA, EnumRessourcesSpriteId.VANILLA));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_LETTUCE, EnumRessourcesSpriteId.LETTUCE));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_CUCUMBER, EnumRessourcesSpriteId.CUCUMBER));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_ONION, EnumRessourcesSpriteId.ONION));
    plantSettings.Add(MakeSeedPlant(EnumRessourcesSpriteId.SEED_TREE_SUNFLOWER, EnumRessourcesSpriteId.SUNFLOWER));
    // Every call rebuilds all fifteen settings, one CommonSettings lookup each, before taking the
    // first entry whose KeySeedPlant matches. List.Find returns null when none does.
    return plantSettings.Find(item => item.KeySeedPlant == enumRessourcesSpriteId);
  }

  public static bool IsPlantableSeed(EnumRessourcesSpriteId spriteId)
  {
    return CommonPlantsSeedsSettings.SeedsList.Contains(spriteId);
  }

  public static bool IsPlantableSeed(int spriteId)
  {
    // Any int casts to the enum without a range check; values not in SeedsList simply return
    // false.
    return CommonPlantsSeedsSettings.IsPlantableSeed((EnumRessourcesSpriteId) spriteId);
  }

  /// <summary>
  /// One seed's grow time and harvest rewards, as returned by GetPlantExtraSetting.
  /// </summary>
  public class PlantExtraSetting
  {
    /// <summary>
    /// The key GetPlantExtraSetting matches the requested seed against.
    /// </summary>
    public EnumRessourcesSpriteId KeySeedPlant;
    /// <summary>
    /// Already resolved by the builders to 60, or 30 for ecalyptus, when the item setting has no
    /// time.
    /// </summary>
    public int TotalTimeToGrowInSeconds;
    public RewardSetting[] GainsSettings;
  }
}

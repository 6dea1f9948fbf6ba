using UnityEngine;

/// <summary>
/// World compass arrow rules for GPS quests.
/// </summary>
public static class QuestGpsArrowRules
{
    /// <summary>Soft hint for a bush forage target only when a bush is on the current map.</summary>
    public static bool ShouldShowBushForageSoftHint(int spriteId, bool hasBushOnCurrentMap, bool isOnStarterForageMap)
    {
        // isOnStarterForageMap has no effect on the result here.
        if (!QuestGpsTargetResolver.IsBushForageSprite(spriteId)) return false;
        return hasBushOnCurrentMap;
    }

    /// <summary>True when no bush is on the current map and the player is not on the starter forage map.</summary>
    public static bool ShouldGuideTowardStarterForBushForage(int spriteId, bool hasBushOnCurrentMap, bool isOnStarterForageMap)
    {
        if (!QuestGpsTargetResolver.IsBushForageSprite(spriteId)) return false;
        // With a bush on this map, the soft hint is used instead of guiding to the starter map.
        if (hasBushOnCurrentMap) return false;
        return !isOnStarterForageMap;
    }

    public static bool ShouldHideWorldArrowWhenArrived(bool arrived) => arrived;

    /// <summary>True when this bush sprite is collected only via forage, not as ore.</summary>
    public static bool IsBushForageOnlyCollectSource(int spriteId)
    {
        if (!QuestGpsTargetResolver.IsBushForageSprite(spriteId)) return false;
        // Sprite 3 is always forage-only, before any item lookup.
        if (spriteId == 3) return true;
        var def = CommonSettings.GetInventoryItemBySpriteId("resource", spriteId);
        // A bush sprite that also names an Ore resource counts as ore-collectable; a missing
        // definition counts as forage-only.
        if (def != null && def.itemType == InventoryItemTypeEnum.Ore && spriteId != 3) return false;
        return true;
    }
}

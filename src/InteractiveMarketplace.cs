/*
 * Marketplace stand in the world. When the player is within reach its action button opens the
 * global marketplace panel, and the opening is reported to quests as the "Marketplace" map object
 * (discover_marketplace), the way crafting tables report theirs.
 */
using UnityEngine;

public class InteractiveMarketplace : MonoBehaviour
{
    /// <summary>
    /// Reach, in world units, within which the action button shows; the same as crafting tables.
    /// </summary>
    private const float DistanceMax = 0.5f;

    private bool TryOpenMarketplace()
    {
        PanelMarketplace.EnsureExists();
        if (PanelMarketplace.Instance == null)
            return false;

        PanelMarketplace.Instance.Show();
        Engine.Main?.SendClass(new CTSModuleQuests_MapObjectInteracted() { objectKey = MapSpecialObjectCatalog.KeyMarketplace });
        return true;
    }

    private void Update()
    {
        Engine.DisplayActionButtonIfNearby(gameObject, transform, DistanceMax, true, TryOpenMarketplace);
    }
}

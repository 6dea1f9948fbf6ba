/*
 * Pet storage box in the world. When the player is within reach its action button opens the pet
 * storage panel, and the opening is reported to quests as the "PetStorage" map object.
 */
using UnityEngine;

public class InteractivePetStorage : MonoBehaviour
{
    /// <summary>
    /// Reach, in world units, within which the action button shows; the same as crafting tables.
    /// </summary>
    private const float DistanceMax = 0.5f;

    private bool TryOpenPetStorage()
    {
        PanelPetStorage.EnsureExists();
        if (PanelPetStorage.Instance == null)
            return false;

        PanelPetStorage.Instance.Show();
        Engine.Main?.SendClass(new CTSModuleQuests_MapObjectInteracted() { objectKey = MapSpecialObjectCatalog.KeyPetStorage });
        return true;
    }

    private void Update()
    {
        Engine.DisplayActionButtonIfNearby(gameObject, transform, DistanceMax, true, TryOpenPetStorage);
    }
}

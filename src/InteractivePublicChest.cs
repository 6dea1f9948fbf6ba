/*
 * The room's public chest. The server says whether it can be opened (STCSendInfoRoom on joining,
 * STCSendChestAvailable when it refills, STCOpenChest when someone empties it), and Engine passes
 * that on through SetAvailability. While it is available and the player is within reach, its
 * action button asks the server to open it (CTSOpenChest); the STCOpenChest answer credits the
 * opener and flies the gains from this object.
 */
using UnityEngine;

public class InteractivePublicChest : MonoBehaviour
{
    /// <summary>
    /// Id of the public chest, the same one Engine passes to its availability updates.
    /// </summary>
    private const string PublicChestId = "public";

    /// <summary>
    /// Reach, in world units, within which the action button shows; the same as crafting tables.
    /// </summary>
    private const float DistanceMax = 0.5f;

    [Header("Optional visuals")]
    [Tooltip("Shown while the chest can be opened (closed, full chest).")]
    public GameObject goAvailable;
    [Tooltip("Shown while the chest is empty and waits for its refill.")]
    public GameObject goUnavailable;

    private bool isAvailable;
    /// <summary>
    /// Set once an open request is sent, so a second press does not send another before the server
    /// answers. Any availability update clears it.
    /// </summary>
    private bool isOpenRequested;

    private void Awake()
    {
        // Empty until the server says otherwise; Engine looks the chest up after it wakes.
        SetAvailability(false);
    }

    public void SetAvailability(bool available)
    {
        isAvailable = available;
        isOpenRequested = false;
        if (goAvailable != null)
            goAvailable.SetActive(available);
        if (goUnavailable != null)
            goUnavailable.SetActive(!available);
    }

    private bool TryOpenChest()
    {
        if (!isAvailable || isOpenRequested || Engine.Main == null)
            return false;

        Account account = Engine.GetAccount();
        isOpenRequested = true;
        Engine.Main.SendClass(new CTSOpenChest()
        {
            To = PublicChestId,
            Data = account != null ? account.roomName : ""
        });
        Engine.Main.SendClass(new CTSModuleQuests_MapObjectInteracted() { objectKey = MapSpecialObjectCatalog.KeyPublicChest });
        return true;
    }

    private void Update()
    {
        Engine.DisplayActionButtonIfNearby(gameObject, transform, DistanceMax, isAvailable && !isOpenRequested, TryOpenChest);
    }
}

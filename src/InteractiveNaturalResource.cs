/*
 * Drives one gatherable world node on the client. When the local player is within reach it shows
 * an action button; pressing it starts a timed harvest and sends the server a start message, then
 * a pick-up or cancel message. Harvests by any player, as reported by the server, are mirrored
 * through the shared harvest fields, which Update uses to draw progress and to cancel a local
 * harvest when the player walks off. Clients match nodes by a string built from the node's rounded
 * world position. A depleted node hides its visuals until server time reaches the respawn time the
 * server sent.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class InteractiveNaturalResource : MonoBehaviour
{
    /// <summary>
    /// Reach in world units, used both to show the action button and to cancel a local harvest once
    /// the player is farther away than this.
    /// </summary>
    private const float DISTANCE_MAX = 0.5f;

    public GameObject particles;
    public GameObject goResourceSprite;
    public EnumRessourcesSpriteId resourceGainSpriteId;
    /// <summary>
    /// True while the node can be gathered; it is written only through SetAvailability, so the
    /// particles and sprite stay in step with it.
    /// </summary>
    bool isAvailable;
    
    DateTime? gatherStartTime;
    DateTime? gatherEndTime;
    /// <summary>
    /// Server time at which a depleted node returns; Update polls it and clears it once it is
    /// reached.
    /// </summary>
    DateTime? nextServerRespawnTime;
    
    /// <summary>
    /// Harvest state for whichever player is harvesting this node; SetHarvestingFromServer sets it
    /// and ResetHarvestingState clears it as one group.
    /// </summary>
    bool isHarvesting;
    string harvestingByUsername;
    float harvestingDuration;
    DateTime? harvestingStartTime;

    /// <summary>Client response to SC_JUICE_MINING — highlight this tree before pick-up.</summary>
    public static InteractiveNaturalResource FindByPredictablePrefabId(string predictablePrefabId)
    {
        // Scans every node in the scene and compares the position-derived ids; returns null when
        // none matches.
        foreach (InteractiveNaturalResource node in FindObjectsByType<InteractiveNaturalResource>())
        {
            if (node.GetPredictableMultiplayerUniqueId() == predictablePrefabId)
                return node;
        }
        return null;
    }

    void Awake()
    {
        RefreshResourceSprite();
        // Every node starts gatherable; SetServerNextRespawnTime hides it later if the server
        // reports a respawn still to come.
        SetAvailability(true);
    }

    /// <summary>Mirrors resourceGainSpriteId (hdinventory index) onto the visual SpriteRenderer.</summary>
    private void RefreshResourceSprite()
    {
        if (goResourceSprite == null)
            return;
        SpriteRenderer spriteRenderer = goResourceSprite.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
            return;
        // The enum value is used directly as an index into all sprites loaded from the hdinventory
        // sheet; an out-of-range index leaves the renderer's current sprite unchanged.
        int index = (int)resourceGainSpriteId;
        Sprite[] sprites = Resources.LoadAll<Sprite>("Sprites/hdinventory");
        if (sprites == null || index < 0 || index >= sprites.Length)
            return;
        if (sprites[index] != null)
            spriteRenderer.sprite = sprites[index];
    }

    /// <summary>
    /// Action for both the button and the progress UI. When the node is available it starts a local
    /// harvest and returns false; otherwise it does nothing and returns true.
    /// </summary>
    bool TryPickUpResource()
    {
        if (isAvailable)
        {
            InventoryWeightUx.RemindIfOverweight(false);

            // Best pickaxe held, or -1 for an empty hand; this one id drives the duration,
            // durability, the start message and the icon.
            int toolSpriteId = getSpriteIdUsedTool();
            float gatheringDuration = GetGatheringDuration(toolSpriteId);
            // A negative duration means the resource has no item setting, so nothing is sent and
            // no harvest starts.
            if (gatheringDuration < 0f)
            {
                return false;
            }

            // An empty-handed harvest still goes ahead, only 2.5 times slower, so this is just a
            // hint.
            if (toolSpriteId < 0)
            {
                CanvasInterface.Instance?.AddCanalMessage(
                    "Craft or buy a pickaxe to mine faster.",
                    EnumCanalMessageType.ERROR);
            }

            Sprite interactionSprite = GetToolSprite(toolSpriteId);
            // Durability is charged when the harvest starts, so a cancelled harvest has still worn
            // the tool.
            if (toolSpriteId >= 0 && Engine.GetAccount() != null)
            {
                GdbCharacterInventoryItemLocalManager.UpdateToolDurabilityOnHarvestStart(
                    Engine.GetAccount().ItemsInventory, toolSpriteId);
                PanelInventory.Instance?.Refresh();
            }

            // The server gets the same position id that other clients use to find this node, plus
            // the tool in use.
            Engine.Main.SendClass(new CTSCharacterStartHarvestingResource
            {
                username = Engine.GetAccount().playername,
                predictablePrefabId = GetPredictableMultiplayerUniqueId(),
                resourceSpriteId = (int)resourceGainSpriteId,
                toolSpriteId = toolSpriteId
            });

            // With a pickaxe the progress shows the tool's icon; with an empty hand it shows no
            // sprite.
            Sprite progressSprite = toolSpriteId >= 0 ? interactionSprite : null;
            UIMapElementActionProgress progressUI = UIMapElementActionProgress.FindOrCreate(gameObject, true);
            // Registers this method as the progress UI's action and then starts its timer; when
            // the timer ends, OnGatheringComplete sends the pick-up.
            progressUI.SetActionAndShow(
                TryPickUpResource,
                transform,
                progressSprite
            );
            progressUI.StartGathering(gatheringDuration, OnGatheringComplete, progressSprite);

            // Only empty-handed harvests start the making-action animation here, on the character
            // object if there is one and otherwise by player name.
            if (toolSpriteId < 0)
            {
                if (CharacterContainer.Mine != null)
                    CharacterContainer.Mine.SetIsMakingAction(true);
                else if (Engine.GetAccount() != null)
                    CharacterContainer.SetMakingActionFor(Engine.GetAccount().playername, true);
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs when the local timer finishes: it sends the pick-up and removes the progress UI. It
    /// changes neither harvest state nor availability; those change only through ClearHarvesting,
    /// SetHarvestingFromServer and the respawn methods.
    /// </summary>
    private void OnGatheringComplete()
    {
        Engine.Main.SendClass(new CTSCharacterPickUpResource
        {
            username = Engine.GetAccount().playername,
            predictablePrefabId = GetPredictableMultiplayerUniqueId(),
            resourceSpriteId = (int)resourceGainSpriteId
        });

        CleanupProgressUI();
    }

    /// <summary>
    /// Local abort. StopMakingActionAnim must run before ResetHarvestingState, because it reads
    /// harvestingByUsername, which the reset clears.
    /// </summary>
    private void CancelLocalHarvesting()
    {
        Engine.Main.SendClass(new CTSCharacterCancelHarvestingResource()
        {
            username = Engine.GetAccount().playername,
            predictablePrefabId = GetPredictableMultiplayerUniqueId()
        });

        CleanupProgressUI();
        StopMakingActionAnim();
        ResetHarvestingState();
    }

    void Update()
    {
        // Restores the node on the first frame at which server time reaches the respawn time the
        // server sent.
        if (!isAvailable && nextServerRespawnTime.HasValue)
        {
            if (TimeServer.GetTimeServerNow() >= nextServerRespawnTime.Value)
            {
                SetAvailability(true);
                nextServerRespawnTime = null;
            }
        }

        // Cancels only a harvest by the local player, and only once their character is more than
        // DISTANCE_MAX from the node; harvests by other players are never cancelled here.
        if (Engine.GetAccount() != null && isHarvesting && harvestingByUsername == Engine.GetAccount().playername &&
            CharacterContainer.Mine != null && Vector2.Distance(
                CharacterContainer.Mine.transform.position, transform.position) > DISTANCE_MAX)
        {
            CancelLocalHarvesting();
        }

        // Progress is recomputed from server time every frame, so 1.5 s into a 3 s harvest shows
        // 0.5 and "50%". Once elapsed reaches the duration, the bar keeps its last value.
        if (isHarvesting && harvestingStartTime.HasValue)
        {
            TimeSpan elapsedTime = TimeServer.GetTimeServerNow() - harvestingStartTime.Value;
            float elapsed = (float)elapsedTime.TotalSeconds;
            if (elapsed < harvestingDuration)
            {
                float progress = Mathf.Clamp01(elapsed / harvestingDuration);
                UpdateHarvestingProgressUI(progress);
            }
        }

        // The button shows only while the node is available and nobody is harvesting it; Engine
        // decides whether the player is near enough.
        bool displayButton = isAvailable && !isHarvesting;
        Sprite buttonSprite = GetToolSprite(getSpriteIdUsedTool());
        // True when a pickaxe is held and false for an empty hand.
        bool useEmptyHandCircledButton = getSpriteIdUsedTool() >= 0;
        Engine.DisplayActionButtonIfNearby(gameObject, transform, DISTANCE_MAX, displayButton, TryPickUpResource, buttonSprite,
            useEmptyHandCircledButton);
    }
    
    
    public bool IsAvailableForGather()
    {
        // Same condition that gates the action button in Update.
        return isAvailable && !isHarvesting;    
    }

    public string GetPredictableMultiplayerUniqueId()
    {
        // Each coordinate is multiplied by 10000 and rounded, so (1.23456, -2.5, 0) gives
        // "12346_-25000_0". Moving the node changes its id.
        int x = UnityEngine.Mathf.RoundToInt(transform.position.x * 10000f);
        int y = UnityEngine.Mathf.RoundToInt(transform.position.y * 10000f);
        int z = UnityEngine.Mathf.RoundToInt(transform.position.z * 10000f);
        return $"{x}_{y}_{z}";
    }

    internal void SetAvailability(bool isAvailable)
    {
        // The only place availability changes; the particles and sprite are shown exactly when the
        // flag is true.
        this.isAvailable = isAvailable;
        if (particles != null)
            particles.SetActive(isAvailable);
        if (goResourceSprite != null)
            goResourceSprite.SetActive(isAvailable);
    }

    /// <summary>Prefers Inventory tools by craft tier; -1 = empty hand.</summary>
    public int getSpriteIdUsedTool()
    {
        // Returns the first id in the best-first pickaxe list that any inventory item has, so that
        // list's order decides the tier. With no account or no inventory the result is an empty
        // hand.
        Account account = Engine.GetAccount();
        if (account?.ItemsInventory == null)
            return -1;

        int[] toolOrder = CommonSettings.NATURAL_RESOURCE_PICKAXE_SPRITE_IDS_BEST_FIRST;
        for (int i = 0; i < toolOrder.Length; i++)
        {
            int pickaxe = toolOrder[i];
            if (account.ItemsInventory.Find(item => item != null && item.sprite_id == pickaxe) != null)
                return pickaxe;
        }

        return -1;
    }

    /// <summary>
    /// Applies a harvest the server reports for any player, the local one included. Start time is
    /// this client's current server time, and the duration is computed here from the tool id and
    /// the local player's cloth and skill bonuses.
    /// </summary>
    internal void SetHarvestingFromServer(string username, int toolSpriteId)
    {
        float gatheringDuration = GetGatheringDuration(toolSpriteId);
        if (gatheringDuration < 0f)
        {
            // Falls back to 2 s when the resource has no setting, so the stored duration stays
            // positive.
            gatheringDuration = 2f;
        }

        DateTime currentServerTime = TimeServer.GetTimeServerNow();
        isHarvesting = true;
        harvestingByUsername = username;
        harvestingDuration = gatheringDuration;
        harvestingStartTime = currentServerTime;

        // The animation flag is set only for empty-handed harvests, as in TryPickUpResource.
        CharacterContainer.SetMakingActionFor(username, toolSpriteId < 0);

        // For another player, or when there is no account, a progress UI with no action is created
        // and its bar container hidden, so UpdateHarvestingProgressUI leaves that bar untouched.
        if (Engine.GetAccount() == null || username != Engine.GetAccount().playername)
        {
            Sprite progressBg = toolSpriteId >= 0 ? GetToolSprite(toolSpriteId) : null;
            UIMapElementActionProgress progressUI = UIMapElementActionProgress.FindOrCreate(gameObject, true);
            progressUI.SetActionAndShow(null, transform, progressBg);
            if (progressUI.gameObjectContainerProgressBar != null)
            {
                progressUI.gameObjectContainerProgressBar.SetActive(false);
            }
            UpdateHarvestingProgressUI(0f);
        }
    }

    /// <summary>
    /// Server-driven end of a harvest. The order matters because StopMakingActionAnim reads the
    /// username that ResetHarvestingState clears.
    /// </summary>
    internal void ClearHarvesting()
    {
        StopMakingActionAnim();
        ResetHarvestingState();
        CleanupProgressUI();
    }

    private void StopMakingActionAnim()
    {
        string actor = harvestingByUsername;
        // Falls back to the local player's name when no harvester was recorded, as with a local
        // harvest that SetHarvestingFromServer never stored.
        if (string.IsNullOrEmpty(actor) && Engine.GetAccount() != null)
            actor = Engine.GetAccount().playername;
        CharacterContainer.SetMakingActionFor(actor, false);
    }

    private void UpdateHarvestingProgressUI(float progress)
    {
        // Looks the UI up without creating it, and writes only while the bar container is active,
        // so hidden or removed bars are skipped.
        UIMapElementActionProgress progressUI = UIMapElementActionProgress.FindOrCreate(gameObject, IsAutoCreateIfNotFoundEnabled: false);
        if (progressUI != null && progressUI.gameObjectContainerProgressBar != null && 
            progressUI.gameObjectContainerProgressBar.activeSelf)
        {
            if (progressUI.gameObjectProgressBar != null)
            {
                Image progressBarImage = progressUI.gameObjectProgressBar.GetComponent<Image>();
                if (progressBarImage != null)
                {
                    progressBarImage.fillAmount = progress;
                }
            }

            if (progressUI.gameObjectProgressText != null)
            {
                TMPro.TextMeshProUGUI textMesh = progressUI.gameObjectProgressText.GetComponent<TMPro.TextMeshProUGUI>();
                if (textMesh != null)
                {
                    // Shows the rounded percent, so 0.456 becomes "46%"; a TextMeshPro component
                    // is used first and a legacy Text only if there is none.
                    textMesh.text = Mathf.RoundToInt(progress * 100f) + "%";
                }
                else
                {
                    Text textComponent = progressUI.gameObjectProgressText.GetComponent<Text>();
                    if (textComponent != null)
                    {
                        textComponent.text = Mathf.RoundToInt(progress * 100f) + "%";
                    }
                }
            }
        }
    }

    /// <summary>
    /// A time already reached makes the node available at once; a future time hides it and leaves
    /// Update to restore it. Any exception is logged and rethrown.
    /// </summary>
    internal void SetServerNextRespawnTime(DateTime nextRespawnTimestamp)
    {
        try
        {
            Debug.Log($"[SetServerNextRespawnTime] ENTRY - Parameter received");
            Debug.Log($"[SetServerNextRespawnTime] nextRespawnTimestamp: {nextRespawnTimestamp}");
            
            nextServerRespawnTime = nextRespawnTimestamp;
            Debug.Log($"[SetServerNextRespawnTime] nextServerRespawnTime assigned");

            Debug.Log($"[SetServerNextRespawnTime] About to call TimeServer.GetTimeServerNow()");
            DateTime currentServerTime = TimeServer.GetTimeServerNow();
            Debug.Log($"[SetServerNextRespawnTime] currentServerTime: {currentServerTime}");

            bool timeHasPassed = currentServerTime >= nextRespawnTimestamp;
            Debug.Log($"[SetServerNextRespawnTime] currentServerTime >= nextRespawnTimestamp: {timeHasPassed}");

            if (timeHasPassed)
            {
                Debug.Log($"[SetServerNextRespawnTime] Time has passed, setting availability to true");
                SetAvailability(true);
                nextServerRespawnTime = null;
                Debug.Log($"[SetServerNextRespawnTime] Availability set and nextServerRespawnTime cleared");
            }
            else
            {
                Debug.Log($"[SetServerNextRespawnTime] Time has not passed, setting availability to false");
                SetAvailability(false);
                Debug.Log($"[SetServerNextRespawnTime] Availability set to false");
            }
            
            Debug.Log($"[SetServerNextRespawnTime] EXIT - Function completed successfully");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[SetServerNextRespawnTime] EXCEPTION: {e.Message}");
            Debug.LogError($"[SetServerNextRespawnTime] StackTrace: {e.StackTrace}");
            throw;
        }
    }

    /// <summary>
    /// Starts from the configured time, or 2 s if it is missing or not positive, and multiplies by
    /// 2.5 for an empty hand. Divides by 1 + tool percent/100, then by the multiplier for the
    /// mining_speed cloth plus harvest_speed skill bonus, with a floor of 0.35 s. Example: 4 s with
    /// a 50 % pickaxe and no bonus gives about 2.67 s; the same 4 s empty-handed gives 10 s.
    /// </summary>
    private float GetGatheringDuration(int toolSpriteId = -1)
    {
        InventoryItemSetting resourceItemSetting = CommonSettings.GetInventoryItemBySpriteId("resource", (int)resourceGainSpriteId);
        if (resourceItemSetting == null)
        {
            Debug.LogError("InventoryItemSetting not found for resource sprite id: " + ((int)resourceGainSpriteId));
            return -1f;
        }

        // Tools are looked up under the same "resource" type as the resource itself; an unknown
        // tool gives no speed bonus.
        InventoryItemSetting toolItemSetting = toolSpriteId >= 0
            ? CommonSettings.GetInventoryItemBySpriteId("resource", toolSpriteId)
            : null;
        float speedMultiplier = toolItemSetting?.speedHarvestingMultiplier0To100Percentage ?? 0f;

        float duration = resourceItemSetting.gatheringDurationInSeconds.HasValue && resourceItemSetting.gatheringDurationInSeconds.Value > 0
            ? resourceItemSetting.gatheringDurationInSeconds.Value : 2f;
        if (toolSpriteId < 0)
            duration *= 2.5f;

        duration = duration / (1f + speedMultiplier / 100f);

        float clothingMiningBonus = 0f;
        if (PlayerProgressionManager.Instance != null)
        {
            clothingMiningBonus = PlayerProgressionManager.Instance.GetClothAffixBonusPercent("mining_speed")
                                  + PlayerProgressionManager.Instance.GetSkillBonusPercent("harvest_speed");
        }
        if (clothingMiningBonus > 0f)
            duration /= SkillCatalog.MultFromPercentBonus(clothingMiningBonus);

        return Math.Max(0.35f, duration);
    }

    /// <returns>Ground tool sprite when <paramref name="toolSpriteId"/> &gt;= 0; empty-hand circled hand when &lt; 0.</returns>
    private Sprite GetToolSprite(int toolSpriteId)
    {
        // Any id of -1 or below means an empty hand.
        if (toolSpriteId <= -1)
        {
            RessourcesManager rm = RessourcesManager.Main;
            return rm != null ? rm.SPRITE_MAKE_ACTION_HAND_CIRCLED : null;
        }

        return InventoryItemsManager.GetSpriteByTypeAndItemId("resource", toolSpriteId);
    }

    private void CleanupProgressUI()
    {
        // Stops the timer and destroys the progress UI; does nothing when there is none.
        UIMapElementActionProgress progressUI = UIMapElementActionProgress.FindOrCreate(gameObject, IsAutoCreateIfNotFoundEnabled: false);
        if (progressUI != null)
        {
            progressUI.StopGathering();
            Destroy(progressUI.gameObject);
        }
    }

    private void ResetHarvestingState()
    {
        // Clears all four harvest fields together. The button and IsAvailableForGather return only
        // if isAvailable is still true.
        isHarvesting = false;
        harvestingByUsername = null;
        harvestingDuration = 0f;
        harvestingStartTime = null;
    }
}

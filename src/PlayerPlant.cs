/*
 * Runs one farm plot on the client. It holds the plot's seed, owner, planting time, fertilizer and
 * padlock state, which Setup and the Apply…FromServer methods fill in and
 * HarvestOrResetFrontendOnly clears. Every frame, Update redraws the growth sprite, tracks any
 * running harvest channel and rebuilds a single proximity action button. That button's callback
 * depends on whether the plot is empty, ripe or growing. Player actions send messages to the
 * server: fertilizing and locking also change local state right away, while chopping or harvesting
 * runs a timed channel that sends the harvest request when its progress completes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// GetIDSID reads the plot identifier from this required component, and that identifier goes into
/// every message the plot sends to the server.
/// </summary>
[RequireComponent(typeof(InteractiveDecorSID))]
public class PlayerPlant : MonoBehaviour
{
    /// <summary>
    /// NONE means no seed. Quest gates compare this value as an int against the seed id they
    /// require.
    /// </summary>
    EnumRessourcesSpriteId seedRessourceId = EnumRessourcesSpriteId.NONE;
    
    public GameObject goMenuBar;
    public GameObject goOnOver;
    public GameObject goSelected;

    public GameObject goSpritePlant;
    public GameObject goSpriteDirt;
    
    // ---- Frontend state only ----
    private string ownerName;
    /// <summary>
    /// Setup sets this to the owner when a valid padlock with a lock time is loaded, and
    /// ApplyPadlockFromServer sets it to the locker. While protection is active, GetOwnerName
    /// returns this name instead of ownerName.
    /// </summary>
    private string padlockLockerName;
    /// <summary>
    /// Only Setup sets this to true. While it is false, progress and remaining time read 0,
    /// IsGrowing reads false and RefreshSprite does nothing.
    /// </summary>
    private bool isSlotTaken;
    private DateTime plantedAtDateTimeUTC;

    /// <summary>
    /// Zero after a reset. HasBeenFertilized asks the catalog, so any id the catalog does not
    /// recognise counts as no fertilizer.
    /// </summary>
    private int fertilizerAppliedSpriteId;
    /// <summary>
    /// If this is null, GetActiveGrowthSpeedMultiplier returns 1 even when a fertilizer id is set.
    /// </summary>
    private DateTime? fertilizedAtDateTimeUTC;
    private int padlockAppliedSpriteId;
    /// <summary>
    /// The catalog weighs this lock time and the padlock id against the current UTC time to decide
    /// whether protection is still running.
    /// </summary>
    private DateTime? padlockLockedAtUtc;

    // Chopping state (frontend only)
    private bool isChopping;
    /// <summary>
    /// Set either by the local BeginHarvestChannel or by SetChoppingFromServer for any player.
    /// Update compares it with the local player name to decide who may cancel on leaving range.
    /// </summary>
    private string choppingByUsername;
    private float choppingDuration;
    /// <summary>
    /// Taken from TimeServer rather than DateTime.UtcNow, so Update must subtract the server-clock
    /// time as well.
    /// </summary>
    private DateTime? choppingStartTime;

    /// <summary>
    /// The same radius limits the action button and cancels a local chop when the character walks
    /// out of range.
    /// </summary>
    private const float DISTANCE_MAX = 0.50f;

    private void Start()
    {
        // The plant sprite stays hidden until RefreshSprite runs on a taken slot.
        goMenuBar.SetActive(false);
        goSpritePlant.SetActive(false);
    }

    // ==================== PUBLIC API ====================

    public bool IsEmptyPlot()
    {
        return !isSlotTaken;
    }

    public bool IsRipeForHarvest()
    {
        if (!isSlotTaken) return false;
        // A plant is ripe when growth progress reaches 1, so the fertilizer speed-up also moves
        // the moment of ripeness.
        return GetGrowthProgress() >= 1f;
    }

    public EnumRessourcesSpriteId GetSeedId() => seedRessourceId;

    public bool HasBeenFertilized()
    {
        return PlantFertilizerCatalog.IsFertilizer(fertilizerAppliedSpriteId);
    }

    public bool CanShowFertilizeButton()
    {
        // Applies the same tests as the growing branch of RebuildProximityActionButton, so callers
        // can predict whether the fertilize button will appear.
        if (!IsGrowing() || HasBeenFertilized())
        {
            return false;
        }
        int bestFertilizerSpriteId = GetBestOwnedFertilizerSpriteId();
        return bestFertilizerSpriteId >= 0 && IsFertilizerAllowedOnThisPlant(bestFertilizerSpriteId);
    }

    public bool CanShowLockButton()
    {
        // These are the same conditions the growing branch uses to make locking the main action.
        return IsGrowing()
            && !HasActivePadlockProtection()
            && CanLocalPlayerLockPlant()
            && GetBestOwnedPadlockSpriteId() >= 0
            && IsPadlockAllowedOnThisPlant(GetBestOwnedPadlockSpriteId());
    }

    public Sprite GetBestOwnedPadlockSprite()
    {
        int padlockSpriteId = GetBestOwnedPadlockSpriteId();
        if (padlockSpriteId < 0)
        {
            return null;
        }
        return InventoryItemsManager.GetSpriteByTypeAndItemId("resource", padlockSpriteId);
    }

    public Sprite GetBestOwnedFertilizerSprite()
    {
        int fertilizerSpriteId = GetBestOwnedFertilizerSpriteId();
        if (fertilizerSpriteId < 0)
        {
            return null;
        }
        return InventoryItemsManager.GetSpriteByTypeAndItemId("resource", fertilizerSpriteId);
    }

    private bool IsPadlockAllowedOnThisPlant(int padlockSpriteId)
    {
        // A quest that asks to keep the padlock blocks it outright. A seed gate allows only the
        // matching seed, and with no gate any plant is allowed.
        if (QuestsManager.TryShouldConservePadlock(padlockSpriteId, out _)) return false;

        if (!QuestsManager.TryGetActiveLockPlantSeedGate(padlockSpriteId, out int requiredSeedId))
        {
            return true;
        }
        return (int)seedRessourceId == requiredSeedId;
    }

    private bool IsFertilizerAllowedOnThisPlant(int fertilizerSpriteId)
    {
        if (!QuestsManager.TryGetActiveFertilizeSeedGate(fertilizerSpriteId, out int requiredSeedId))
        {
            return true;
        }
        return (int)seedRessourceId == requiredSeedId;
    }

    public bool HasPadlock()
    {
        return HasActivePadlockProtection();
    }

    public bool HasActivePadlockProtection()
    {
        return PlantPadlockCatalog.IsProtectionActive(padlockAppliedSpriteId, padlockLockedAtUtc, DateTime.UtcNow);
    }

    public int GetPadlockRemainingSeconds()
    {
        return PlantPadlockCatalog.GetRemainingProtectionSeconds(padlockAppliedSpriteId, padlockLockedAtUtc, DateTime.UtcNow);
    }

    public int GetPadlockSpriteId()
    {
        return padlockAppliedSpriteId;
    }

    public string GetOwnerName()
    {
        // While a padlock protects the plot, the locker is shown as its owner.
        if (HasActivePadlockProtection() && !string.IsNullOrEmpty(padlockLockerName))
        {
            return padlockLockerName;
        }
        return ownerName;
    }

    /// <summary>
    /// Both names are compared without regard to case. The locker name counts even when the
    /// padlock's protection has run out.
    /// </summary>
    public bool IsOwnedOrLockedByLocalPlayer()
    {
        Account account = Engine.GetAccount();
        if (account == null || string.IsNullOrEmpty(account.playername))
        {
            return false;
        }
        if (!isSlotTaken)
        {
            return false;
        }
        if (string.Equals(ownerName, account.playername, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        if (!string.IsNullOrEmpty(padlockLockerName)
            && string.Equals(padlockLockerName, account.playername, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        return false;
    }

    public string GetPlotIdsid()
    {
        return GetIDSID();
    }

    private static bool IsNatureOrEmptyOwner(string name)
    {
        // A plot owned by "Nature" or by nobody can be locked by any player, and locking it moves
        // ownership to the locker.
        return string.IsNullOrEmpty(name)
            || string.Equals(name, "Nature", StringComparison.OrdinalIgnoreCase);
    }

    public float GetPadlockProgress01()
    {
        // This is remaining time divided by total duration, so it falls from 1 to 0. For example,
        // 75 s left of 300 s gives 0.25. A non-positive duration returns 0 and avoids dividing by
        // zero.
        int durationSeconds = PlantPadlockCatalog.GetProtectionDurationSeconds(padlockAppliedSpriteId);
        if (durationSeconds <= 0)
        {
            return 0f;
        }
        return Mathf.Clamp01(GetPadlockRemainingSeconds() / (float)durationSeconds);
    }

    private int GetBestOwnedPadlockSpriteId()
    {
        // With no account, a null inventory is passed to the catalog.
        System.Collections.Generic.List<GdbCharacterInventoryItem> inv = Engine.GetAccount()?.ItemsInventory;
        return PlantPadlockCatalog.GetBestOwnedPadlockSpriteId(inv);
    }

    private bool CanLocalPlayerLockPlant()
    {
        Account account = Engine.GetAccount();
        if (account == null || string.IsNullOrEmpty(account.playername))
        {
            return false;
        }
        // The owner may lock their own plot, and anyone may lock an unowned or Nature plot.
        if (IsNatureOrEmptyOwner(ownerName))
        {
            return true;
        }
        return string.Equals(ownerName, account.playername, StringComparison.OrdinalIgnoreCase);
    }

    private int GetBestOwnedFertilizerSpriteId()
    {
        System.Collections.Generic.List<GdbCharacterInventoryItem> inv = Engine.GetAccount()?.ItemsInventory;
        return PlantFertilizerCatalog.GetBestOwnedFertilizerSpriteId(inv);
    }

    private int GetEffectiveGrowthSeconds()
    {
        int roomX = 0;
        int roomY = 0;
        // The return value of the parse is not checked. Growth time depends on both the seed and
        // the room tile of the account.
        GameFormula.TryParseRoomTile(Engine.GetAccount()?.roomName, out roomX, out roomY);
        return GameFormula.GetPlantGrowthSeconds(seedRessourceId, roomX, roomY, 0f);
    }

    private DateTime GetNowUtc()
    {
        return DateTime.UtcNow;
    }

    private float GetActiveGrowthSpeedMultiplier()
    {
        // The speed-up applies only when both a recognised fertilizer and its time are recorded.
        if (!HasBeenFertilized() || !fertilizedAtDateTimeUTC.HasValue)
        {
            return 1f;
        }
        return PlantFertilizerCatalog.GetGrowthSpeedMultiplier(fertilizerAppliedSpriteId);
    }

    /// <summary>Multiplicateur de croissance actif (1 = pas d'engrais).</summary>
    public float GetFertilizerSpeedMultiplier()
    {
        return GetActiveGrowthSpeedMultiplier();
    }

    private bool IsWoodChopPlant()
    {
        return CommonSettings.IsPlantWoodChopSeed(seedRessourceId);
    }

    public bool IsWoodHarvest()
    {
        return IsWoodChopPlant();
    }

    private string GetIDSID()
    {
        InteractiveDecorSID itemWithSID = GetComponent<InteractiveDecorSID>();
        return itemWithSID?.IDSID;
    }

    private void Update()
    {
        // The steps run in this order: the sprite is redrawn, a local chop is cancelled if out of
        // range, the progress bar is filled, and the button is rebuilt every frame.
        RefreshSprite();

        // Déverrou local si le personnage sort de la zone pendant une coupe
        if (Engine.GetAccount() != null
            && isChopping
            && choppingByUsername == Engine.GetAccount().playername
            && CharacterContainer.Mine != null
            && Vector2.Distance(CharacterContainer.Mine.transform.position, transform.position) > DISTANCE_MAX)
        {
            // Only the client of the player doing the chop cancels it. Spectators keep their copy
            // of the state until the server clears it.
            CancelLocalChop();
        }

        // Update chopping progress UI
        if (isChopping && choppingStartTime.HasValue)
        {
            // Elapsed time is in seconds on the server clock. For example, 1 s into a 4 s channel
            // fills 0.25. Once it reaches the duration, this loop stops updating, and completion
            // comes from the callback given to StartGathering.
            TimeSpan elapsed = TimeServer.GetTimeServerNow() - choppingStartTime.Value;
            float progress = (float)elapsed.TotalSeconds;
            if (progress < choppingDuration)
            {
                UpdateChoppingProgressUI(Mathf.Clamp01(progress / choppingDuration));
            }
        }

        RebuildProximityActionButton();
    }

    /// <summary>
    /// Recrée l’unique bouton d’action selon l’état (plante vide, mûre, en croissance).
    /// </summary>
    public void RebuildProximityActionButton()
    {
        CommonPlantsSeedsSettings.PlantExtraSetting plantSetting =
            CommonPlantsSeedsSettings.GetPlantExtraSetting(seedRessourceId);

        bool isEmptyState = !isSlotTaken;
        // Ready also requires a plant setting. A taken plot with an unknown seed therefore falls
        // into the growing state.
        bool isReadyState = isSlotTaken && plantSetting != null && IsRipeForHarvest();
        bool isGrowingState = isSlotTaken && !isReadyState;

        Func<bool> actionCallback = null;
        Sprite buttonSprite = null;
        bool hasDefaultButton = false;
        bool hasTopButton = false;
        Func<bool> topActionCallback = null;
        Sprite topButtonSprite = null;
        // hasTopButtonFlag goes with the main button and is set when that button shows an
        // inventory item sprite (axe, padlock or fertilizer). hasTopButton marks the separate
        // secondary fertilize button.
        bool hasTopButtonFlag = false;

        if (isEmptyState)
        {
            actionCallback = TryPlant;
            buttonSprite = RessourcesManager.Main.SPRITE_SEED;
            hasDefaultButton = true;
        }
        else if (isReadyState && !isChopping)
        {
            // An active quest block replaces harvesting with a button that only posts the quest
            // tip and returns false. While a chop is running, no branch here matches and no
            // default button is requested.
            if (QuestsManager.TryGetActiveHarvestBlockForSeed((int)seedRessourceId, out string s))
            {
                string tip = s;
                actionCallback = () =>
                {
                    CanvasInterface.Instance?.AddCanalMessage(tip, EnumCanalMessageType.ERROR);
                    return false;
                };
                buttonSprite = RessourcesManager.Main.SPRITE_MAKE_ACTION_HAND_CIRCLED;
                hasDefaultButton = true;
            }
            else if (IsWoodChopPlant())
            {
                actionCallback = TryChopWood;
                // With no axe, the hand sprite is shown and TryChopWood still runs, using the
                // longer hand duration.
                int axeSpriteId = GetBestAxeSpriteId();
                if (axeSpriteId >= 0)
                {
                    buttonSprite = InventoryItemsManager.GetSpriteByTypeAndItemId("resource", axeSpriteId);
                    hasTopButtonFlag = true;
                }
                else
                {
                    buttonSprite = RessourcesManager.Main.SPRITE_MAKE_ACTION_HAND_CIRCLED;
                }
                hasDefaultButton = true;
            }
            else
            {
                actionCallback = TryHarvestCrop;
                buttonSprite = RessourcesManager.Main.SPRITE_MAKE_ACTION_HAND_CIRCLED;
                hasDefaultButton = true;
            }
        }
        else if (isGrowingState)
        {
            // Locking takes priority as the main action. Fertilizing becomes the main action only
            // when locking is not offered, and otherwise it becomes the secondary top button.
            if (!HasActivePadlockProtection() && CanLocalPlayerLockPlant())
            {
                int padlockSpriteId = GetBestOwnedPadlockSpriteId();
                if (padlockSpriteId >= 0 && IsPadlockAllowedOnThisPlant(padlockSpriteId))
                {
                    actionCallback = TryLockPadlock;
                    buttonSprite = InventoryItemsManager.GetSpriteByTypeAndItemId("resource", padlockSpriteId);
                    hasTopButtonFlag = true;
                }
            }
            if (!HasBeenFertilized())
            {
                int fertilizerSpriteId = GetBestOwnedFertilizerSpriteId();
                if (fertilizerSpriteId >= 0 && IsFertilizerAllowedOnThisPlant(fertilizerSpriteId))
                {
                    Sprite fertilizerSprite = InventoryItemsManager.GetSpriteByTypeAndItemId(
                        "resource", fertilizerSpriteId);
                    if (actionCallback == null)
                    {
                        actionCallback = TryFertilize;
                        buttonSprite = fertilizerSprite;
                        hasTopButtonFlag = true;
                    }
                    else
                    {
                        topActionCallback = TryFertilize;
                        topButtonSprite = fertilizerSprite;
                        hasTopButton = true;
                    }
                }
            }
            // Set even when no callback was chosen, so a growing plot still requests its default
            // button.
            hasDefaultButton = true;
        }

        bool onPlotThisFrame = UtilsUnity.IsMyCharacterNearByChest(transform.position, DISTANCE_MAX);
        bool forceAlwaysShowCoopBars = ShouldAlwaysShowProgressBarsForLocalPlayer() && isSlotTaken;

        // When the owner or locker is away from the plot, every action is removed but the default
        // button stays on. Together with the 9999 distance below, this keeps the progress bars
        // visible from anywhere on the map.
        if (forceAlwaysShowCoopBars && !onPlotThisFrame)
        {
            actionCallback = null;
            buttonSprite = null;
            hasDefaultButton = true;
            hasTopButton = false;
            topActionCallback = null;
            topButtonSprite = null;
            hasTopButtonFlag = false;
        }

        float activationDistance = forceAlwaysShowCoopBars ? 9999f : DISTANCE_MAX;

        Engine.DisplayActionButtonIfNearby(
            gameObject,
            transform,
            activationDistance,
            hasDefaultButton,
            actionCallback,
            buttonSprite,
            hasTopButtonFlag,
            topActionCallback,
            topButtonSprite,
            hasTopButton
        );
    }

    public bool ShouldAlwaysShowProgressBarsForLocalPlayer()
    {
        Account account = Engine.GetAccount();
        if (account == null || string.IsNullOrEmpty(account.playername) || !isSlotTaken)
        {
            return false;
        }

        if (HasActivePadlockProtection())
        {
            // Under an active padlock, the locker decides, falling back to the owner when no
            // locker is recorded. Without a padlock, only a real owner (not Nature) sees the bars
            // everywhere.
            string lockerOrOwner = !string.IsNullOrEmpty(padlockLockerName) ? padlockLockerName : ownerName;
            return !string.IsNullOrEmpty(lockerOrOwner) && string.Equals(lockerOrOwner, account.playername, StringComparison.OrdinalIgnoreCase);
        }

        if (IsNatureOrEmptyOwner(ownerName))
        {
            return false;
        }

        return string.Equals(ownerName, account.playername, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True quand la plante pousse encore.
    /// </summary>
    public bool IsGrowing()
    {
        if (!isSlotTaken) return false;

        // An unknown seed never counts as growing, so the fertilize and lock checks refuse it.
        if (CommonPlantsSeedsSettings.GetPlantExtraSetting(seedRessourceId) == null)
        {
            return false;
        }

        return !IsRipeForHarvest();
    }

    /// <summary>
    /// Returns 0.0 (just planted) to 1.0 (fully grown).
    /// </summary>
    public float GetGrowthProgress()
    {
        if (!isSlotTaken) return 0f;

        if (CommonPlantsSeedsSettings.GetPlantExtraSetting(seedRessourceId) == null)
        {
            return 0f;
        }

        // The catalog combines planting time, current time, growth duration and the fertilizer
        // window into a 0 to 1 value.
        return PlantFertilizerCatalog.GetGrowthProgress01(
            plantedAtDateTimeUTC,
            GetNowUtc(),
            GetEffectiveGrowthSeconds(),
            fertilizerAppliedSpriteId,
            fertilizedAtDateTimeUTC);
    }

    /// <summary>
    /// Remaining seconds of wall-clock growth until ripe (fertilizer speeds up estimate).
    /// </summary>
    public int GetRemainingSeconds()
    {
        if (!isSlotTaken) return 0;

        if (CommonPlantsSeedsSettings.GetPlantExtraSetting(seedRessourceId) == null)
        {
            return 0;
        }

        return PlantFertilizerCatalog.GetRemainingWallSeconds(
            plantedAtDateTimeUTC,
            GetNowUtc(),
            GetEffectiveGrowthSeconds(),
            fertilizerAppliedSpriteId,
            fertilizedAtDateTimeUTC);
    }

    /// <summary>
    /// Called after server confirms a harvest (item was added to inventory).
    /// Resets the slot frontend-only.
    /// </summary>
    public void HarvestOrResetFrontendOnly()
    {
        // ClearChopping runs before the fields below are wiped, so the chopper's animation is
        // stopped while the chopper's name is still known.
        ClearChopping();
        isSlotTaken = false;
        ownerName = null;
        padlockLockerName = null;
        plantedAtDateTimeUTC = DateTime.UtcNow;

        this.seedRessourceId = EnumRessourcesSpriteId.NONE;
        fertilizerAppliedSpriteId = 0;
        fertilizedAtDateTimeUTC = null;
        padlockAppliedSpriteId = 0;
        padlockLockedAtUtc = null;
        goSpritePlant.SetActive(false);
    }

    /// <summary>
    /// Meilleure hache possédée dans l'inventaire du joueur.
    /// </summary>
    private int GetBestAxeSpriteId()
    {
        var account = Engine.GetAccount();
        if (account?.ItemsInventory == null)
        {
            return -1;
        }

        // Ids are ordered best first, so the first one found in the inventory wins. The method
        // returns -1 when there is no inventory or no axe.
        int[] axeIds = CommonSettings.PLANT_WOOD_AXE_SPRITE_IDS_BEST_FIRST;
        for (int i = 0; i < axeIds.Length; i++)
        {
            int axeSpriteId = axeIds[i];
            GdbCharacterInventoryItem foundAxe = account.ItemsInventory.Find(item => item != null && item.sprite_id == axeSpriteId);
            if (foundAxe != null)
            {
                return axeSpriteId;
            }
        }
        return -1;
    }

    /// <summary>
    /// Durée de coupe frontend (jamais en dessous de 0.35s).
    /// </summary>
    private float GetChopDuration(int toolSpriteId)
    {
        // A tool bonus divides the base time. For example, a 3 s base with a 50% bonus gives 3 /
        // 1.5 = 2 s. Progression bonuses divide it again, and the result never drops below 0.35 s.
        // Bare hands (id below 0) use the hand base time with no tool bonus.
        float baseDuration = toolSpriteId >= 0
            ? CommonSettings.PLANT_WOOD_CHOP_DURATION_SECONDS
            : CommonSettings.PLANT_WOOD_HAND_CHOP_DURATION_SECONDS;
        InventoryItemSetting toolSetting = toolSpriteId >= 0
            ? CommonSettings.GetInventoryItemBySpriteId("resource", toolSpriteId)
            : null;
        float gatheringBonusPercent = toolSetting?.speedHarvestingMultiplier0To100Percentage ?? 0f;
        float duration = baseDuration / (1f + gatheringBonusPercent / 100f);
        float progressionHarvestBonusPercent = 0f;
        if (PlayerProgressionManager.Instance != null)
        {
            progressionHarvestBonusPercent = PlayerProgressionManager.Instance.GetClothAffixBonusPercent("mining_speed")
                + PlayerProgressionManager.Instance.GetSkillBonusPercent("harvest_speed");
        }
        if (progressionHarvestBonusPercent > 0f)
        {
            duration /= SkillCatalog.MultFromPercentBonus(progressionHarvestBonusPercent);
        }
        return Math.Max(0.35f, duration);
    }

    /// <summary>
    /// Temps de l'animation de récolte : durée de coupe pour les arbres, 2s pour les cultures.
    /// </summary>
    private float GetHarvestChannelDuration(int toolSpriteId)
    {
        // Crops always take 2 s, whatever tool id is given.
        if (IsWoodChopPlant())
        {
            return GetChopDuration(toolSpriteId);
        }
        // Culture : 2s.
        return 2f;
    }

    private bool TryChopWood()
    {
        int axeSpriteId = GetBestAxeSpriteId();
        // The method passes itself as the retry action, so the progress element can start the chop
        // again.
        return BeginHarvestChannel(axeSpriteId, TryChopWood, showAxeTipIfHand: true);
    }

    /// <summary>
    /// Culture : animation + trame 2s avant d'extraire la récompense (hand circled).
    /// </summary>
    private bool TryHarvestCrop()
    {
        return BeginHarvestChannel(-1, TryHarvestCrop, showAxeTipIfHand: false);
    }

    /// <summary>
    /// Every path returns false. Guests and second presses are refused. Tool durability is charged
    /// locally when the channel starts, the start message is sent, and a progress element is
    /// created that calls OnChopComplete when its timer ends.
    /// </summary>
    private bool BeginHarvestChannel(int toolSpriteId, Func<bool> retryAction, bool showAxeTipIfHand)
    {
        if (Engine.Main.IsMyPlayerGuestAndTriggerRestrictedFlowIfTrue())
        {
            return false;
        }

        if (isChopping)
        {
            return false;
        }

        InventoryWeightUx.RemindIfOverweight(false);

        float chopDuration = GetHarvestChannelDuration(toolSpriteId);
        Sprite toolSprite = toolSpriteId >= 0
            ? InventoryItemsManager.GetSpriteByTypeAndItemId("resource", toolSpriteId)
            : null;

        if (showAxeTipIfHand && toolSpriteId < 0)
        {
            CanvasInterface.Instance?.AddCanalMessage(
                "Craft or buy an axe to chop faster.",
                EnumCanalMessageType.ERROR);
        }

        // L'outil perd de la durabilité dès le début de la récolte.
        if (toolSpriteId >= 0 && Engine.GetAccount() != null)
        {
            GdbCharacterInventoryItemLocalManager.UpdateToolDurabilityOnHarvestStart(
                Engine.GetAccount().ItemsInventory, toolSpriteId);
            PanelInventory.Instance?.Refresh();
        }

        Engine.Main.SendClass(new CTSDecors_StartChopPlant()
        {
            IDSID = GetIDSID(),
            toolSpriteId = toolSpriteId
        });

        UIMapElementActionProgress progress = UIMapElementActionProgress.FindOrCreate(gameObject, true);
        progress.SetActionAndShow(retryAction, transform, toolSprite);
        progress.StartGathering(chopDuration, OnChopComplete, toolSprite);
        // The state is recorded after the UI starts so that Update can follow progress and cancel
        // the chop when out of range.
        isChopping = true;
        choppingByUsername = Engine.GetAccount()?.playername;
        choppingDuration = chopDuration;
        choppingStartTime = TimeServer.GetTimeServerNow();

        // The hand action animation plays only for bare-hand harvesting.
        if (toolSpriteId < 0)
        {
            CharacterContainer.Mine?.SetIsMakingAction(true);
        }
        return false;
    }

    private void OnChopComplete()
    {
        // Sends the harvest request and removes the progress element. isChopping stays true until
        // ClearChopping runs, and HarvestOrResetFrontendOnly calls ClearChopping.
        Engine.Main.SendClass(new CTSDecors_TryHarvestInteractiveDecor()
        {
            IDSID = GetIDSID()
        });
        CleanupProgressUI();
    }

    private void CancelLocalChop()
    {
        // Tells the server the chop stopped before clearing the local UI, the animation and the
        // state.
        Engine.Main.SendClass(new CTSDecors_CancelChopPlant()
        {
            IDSID = GetIDSID()
        });
        CleanupProgressUI();
        StopMakingActionAnim();
        ResetChoppingState();
    }

    internal void SetChoppingFromServer(string username, int toolSpriteId)
    {
        // The duration is worked out locally from the tool id and the local player's bonuses, and
        // timing starts when the event arrives.
        float duration = GetHarvestChannelDuration(toolSpriteId);

        // Le startTime est pris au moment où on applique l'event serveur.
        DateTime startTime = TimeServer.GetTimeServerNow();

        isChopping = true;
        choppingByUsername = username;
        choppingDuration = duration;
        choppingStartTime = startTime;

        // The action animation is turned on only for bare-hand harvests.
        CharacterContainer.SetMakingActionFor(username, toolSpriteId < 0);

        // For spectators: show the tool, hide the progress bar
        if (!(Engine.GetAccount() != null && username == Engine.GetAccount().playername))
        {
            Sprite spectatorAxeSprite = toolSpriteId >= 0
                ? InventoryItemsManager.GetSpriteByTypeAndItemId("resource", toolSpriteId)
                : null;
            UIMapElementActionProgress progress = UIMapElementActionProgress.FindOrCreate(gameObject, true);
            progress.SetActionAndShow(null, transform, spectatorAxeSprite);
            if (progress.gameObjectContainerProgressBar != null)
            {
                progress.gameObjectContainerProgressBar.SetActive(false);
            }
            UpdateChoppingProgressUI(0f);
        }
    }

    internal void ClearChopping()
    {
        StopMakingActionAnim();
        ResetChoppingState();
        CleanupProgressUI();
    }

    private void StopMakingActionAnim()
    {
        // When no chopper is recorded, the local player's animation is stopped instead.
        string cUsername = choppingByUsername;
        if (string.IsNullOrEmpty(cUsername) && Engine.GetAccount() != null)
            cUsername = Engine.GetAccount().playername;
        CharacterContainer.SetMakingActionFor(cUsername, false);
    }

    private void UpdateChoppingProgressUI(float progress)
    {
        UIMapElementActionProgress progressUi = UIMapElementActionProgress.FindOrCreate(gameObject, false);
        if (progressUi == null)
        {
            return;
        }

        // The bar is written only while its container is visible. The text tries TextMeshPro first
        // and then legacy Text. For example, 0.256 shows as "26%".
        if (progressUi.gameObjectContainerProgressBar != null && progressUi.gameObjectContainerProgressBar.activeSelf)
        {
            if (progressUi.gameObjectProgressBar != null)
            {
                var image = progressUi.gameObjectProgressBar.GetComponent<UnityEngine.UI.Image>();
                if (image != null)
                    image.fillAmount = progress;
            }
            if (progressUi.gameObjectProgressText != null)
            {
                var tmpText = progressUi.gameObjectProgressText.GetComponent<TMPro.TextMeshProUGUI>();
                if (tmpText != null)
                    tmpText.text = Mathf.RoundToInt(progress * 100f) + "%";
                else
                {
                    var text = progressUi.gameObjectProgressText.GetComponent<UnityEngine.UI.Text>();
                    if (text != null)
                        text.text = Mathf.RoundToInt(progress * 100f) + "%";
                }
            }
        }
    }

    private void CleanupProgressUI()
    {
        UIMapElementActionProgress progressUi = UIMapElementActionProgress.FindOrCreate(gameObject, false);
        if (progressUi != null)
        {
            progressUi.StopGathering();
            // Destroying the element means the next FindOrCreate with true builds a fresh one.
            Destroy(progressUi.gameObject);
        }
    }

    private void ResetChoppingState()
    {
        isChopping = false;
        choppingByUsername = null;
        choppingDuration = 0f;
        choppingStartTime = null;
    }

    private bool TryHarvest()
    {
        return TryHarvestCrop();
    }

    private bool TryPlant()
    {
        // This only opens the seed panel for this plot. The actual planting message is sent by
        // PlantSeed.
        if (!Engine.Main.IsMyPlayerGuestAndTriggerRestrictedFlowIfTrue())
        {
            // 🌱 Open the seed selection panel for this plot
            PanelSeedSelection.Instance.OpenForSelection(this.gameObject);
            return true;
        }

        return false;
    }

    /// <summary>Tap from auto-play — same as the lock action button.</summary>
    public bool TryTouchLockPadlock()
    {
        return TryLockPadlock();
    }

    /// <summary>Tap from auto-play — same as the fertilize action button.</summary>
    public bool TryTouchFertilize()
    {
        return TryFertilize();
    }

    private bool TryFertilize()
    {
        if (Engine.Main.IsMyPlayerGuestAndTriggerRestrictedFlowIfTrue())
        {
            return false;
        }

        if (!IsGrowing() || HasBeenFertilized())
        {
            return false;
        }

        int fertilizerSpriteId = GetBestOwnedFertilizerSpriteId();
        if (fertilizerSpriteId < 0)
        {
            return false;
        }

        if (!IsFertilizerAllowedOnThisPlant(fertilizerSpriteId))
        {
            // A tip is shown only when a seed gate explains the refusal. Otherwise the refusal is
            // silent.
            if (QuestsManager.TryGetActiveFertilizeSeedGate(fertilizerSpriteId, out int requiredSeedId))
            {
                string cropName = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", requiredSeedId)?.Name;
                if (string.IsNullOrEmpty(cropName))
                {
                    cropName = "quest crop";
                }
                CanvasInterface.Instance?.AddCanalMessage(
                    "Quest: fertilize your " + cropName + " - don't waste fertilizer on another plant.",
                    EnumCanalMessageType.ERROR);
            }
            return false;
        }

        Engine.Main.SendClass(new CTSDecors_FertilizePlant()
        {
            IDSID = GetIDSID(),
            fertilizerSpriteId = fertilizerSpriteId
        });

        // Local state is updated right away after sending, and ApplyFertilizerFromServer later
        // overwrites the time with the server's value.
        fertilizerAppliedSpriteId = fertilizerSpriteId;
        fertilizedAtDateTimeUTC = DateTime.UtcNow;
        RefreshSprite();
        RebuildProximityActionButton();
        return true;
    }

    public void ApplyFertilizerFromServer(string fertilizedAt, int fertilizerSpriteId)
    {
        fertilizerAppliedSpriteId = fertilizerSpriteId;
        if (!string.IsNullOrEmpty(fertilizedAt))
        {
            fertilizedAtDateTimeUTC = CommonUtility.ConvertStringDateTimeDBToDateTime(fertilizedAt);
        }
        else
        {
            // With no server timestamp, the local UTC time is used as the fertilizing moment.
            fertilizedAtDateTimeUTC = DateTime.UtcNow;
        }
        RefreshSprite();
        RebuildProximityActionButton();
    }

    private bool TryLockPadlock()
    {
        if (Engine.Main.IsMyPlayerGuestAndTriggerRestrictedFlowIfTrue())
        {
            return false;
        }

        if (!IsGrowing() || HasActivePadlockProtection())
        {
            return false;
        }

        if (!CanLocalPlayerLockPlant())
        {
            return false;
        }

        int padlockSpriteId = GetBestOwnedPadlockSpriteId();
        if (padlockSpriteId < 0)
        {
            return false;
        }

        if (!IsPadlockAllowedOnThisPlant(padlockSpriteId))
        {
            // The tips are checked in the same order as IsPadlockAllowedOnThisPlant: the conserve
            // tip first, then the seed gate.
            if (QuestsManager.TryShouldConservePadlock(padlockSpriteId, out string conserveTip))
            {
                CanvasInterface.Instance?.AddCanalMessage(conserveTip, EnumCanalMessageType.ERROR);
            }
            else if (QuestsManager.TryGetActiveLockPlantSeedGate(padlockSpriteId, out int requiredSeedId))
            {
                string cropName = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId("resource", requiredSeedId)?.Name;
                if (string.IsNullOrEmpty(cropName))
                {
                    cropName = "quest crop";
                }
                CanvasInterface.Instance?.AddCanalMessage(
                    "Quest: lock your " + cropName + " - don't waste the padlock on another plant.",
                    EnumCanalMessageType.ERROR);
            }
            return false;
        }

        Engine.Main.SendClass(new CTSDecors_LockPlant()
        {
            IDSID = GetIDSID(),
            padlockSpriteId = padlockSpriteId
        });

        string localPlayerName = Engine.GetAccount()?.playername;
        // This applies the lock locally at once. A null lock time makes ApplyPadlockFromServer use
        // the current UTC time.
        ApplyPadlockFromServer(localPlayerName, padlockSpriteId, null);
        return true;
    }

    public void ApplyPadlockFromServer(string lockerUsername, int padlockSpriteId, string lockedAt)
    {
        // An empty locker name leaves both names unchanged but still records the padlock id and
        // its time.
        padlockAppliedSpriteId = padlockSpriteId;
        if (!string.IsNullOrEmpty(lockerUsername))
        {
            padlockLockerName = lockerUsername;
            if (IsNatureOrEmptyOwner(ownerName))
            {
                ownerName = lockerUsername;
            }
        }
        if (!string.IsNullOrEmpty(lockedAt))
        {
            padlockLockedAtUtc = CommonUtility.ConvertStringDateTimeDBToDateTime(lockedAt);
        }
        else
        {
            padlockLockedAtUtc = DateTime.UtcNow;
        }
        RebuildProximityActionButton();
    }

    // ==================== SPRITE ====================

    public void RefreshSprite()
    {
        EnumRessourcesSpriteId spriteId = seedRessourceId;
        DateTime plantedAtUtc = plantedAtDateTimeUTC;

        // An empty slot leaves the sprite as it is, and HarvestOrResetFrontendOnly hides it.
        if (!isSlotTaken)
            return;

        PlantSpritesSetting plantSpritesSetting = PlantsManager.Main.GetPlantSpritesSetting(spriteId);
        if (plantSpritesSetting == null || plantSpritesSetting.Steps == null || plantSpritesSetting.Steps.Count == 0)
        {
            // A seed with no sprite steps borrows the tomato steps, or else the eucalyptus steps.
            // If both are missing, the method returns below.
            plantSpritesSetting = PlantsManager.Main.GetPlantSpritesSetting(EnumRessourcesSpriteId.SEED_TOMATO)
                ?? PlantsManager.Main.GetPlantSpritesSetting(EnumRessourcesSpriteId.SEED_ECALYPTUS);
        }

        double growthElapsedSeconds = PlantFertilizerCatalog.GetEffectiveElapsedSeconds(
            plantedAtUtc,
            GetNowUtc(),
            fertilizerAppliedSpriteId,
            fertilizedAtDateTimeUTC);

        CommonPlantsSeedsSettings.PlantExtraSetting plantSetting =
            CommonPlantsSeedsSettings.GetPlantExtraSetting(spriteId);
        if (plantSetting == null || plantSpritesSetting == null)
            return;

        int growTimeInSeconds = GetEffectiveGrowthSeconds();
        int stepsCount = plantSpritesSetting.Steps.Count;
        // Each step covers an equal share of the growth time. For example, 600 s over 4 steps
        // gives 150 s per step. Step n is reached at n × 150 s, and step 1 is the fallback, so 320
        // s of effective growth shows step 2.
        double frameTime = (double)growTimeInSeconds / stepsCount;

        Sprite currentSprite = null;
        int currentStepNumber = stepsCount;
        for (int stepNumber = stepsCount; stepNumber >= 1; stepNumber--)
        {
            double thresholdSeconds = frameTime * stepNumber;
            if (growthElapsedSeconds >= thresholdSeconds || stepNumber == 1)
            {
                currentSprite = plantSpritesSetting.Steps[stepNumber - 1].Sprite;
                currentStepNumber = stepNumber;
                break;
            }
        }

        double endOfStepSeconds = frameTime * (currentStepNumber + 1);
        if (currentStepNumber == 1)
        {
            double direction = growthElapsedSeconds / endOfStepSeconds;
            goSpritePlant.transform.localScale = new Vector2((float)direction, (float)direction);
        }
        else
        {
            goSpritePlant.transform.localScale = Vector3.one;
        }
        
        // Scale grows with effective progress, capped at 1, from 0.5 to 1 and is then halved,
        // giving 0.25 to 0.5. For example, 300 s of 600 s gives 0.75 × 0.5 = 0.375.
        double directionAnimation = (Math.Min(growthElapsedSeconds / growTimeInSeconds, 1)) * 0.5 + 0.5;

        goSpritePlant.transform.localScale = new Vector2(
            (float)directionAnimation * 0.5f,
            (float)directionAnimation * 0.5f
       );
        
        goSpritePlant.SetActive(true);
        goSpritePlant.GetComponent<SpriteRenderer>().sprite = currentSprite;
    }

    public void PlantSeed(GdbCharacterInventoryItem gdbCharacterInventoryItem)
    {
        // An item that is not a plantable seed sends nothing.
        if (CommonPlantsSeedsSettings.IsPlantableSeed(gdbCharacterInventoryItem.sprite_id))
        {
            Engine.Main.SendClass(new CTSDecors_PlantSeedItemOnInteractiveDecor()
            {
                gdbCharacterInventoryItem = gdbCharacterInventoryItem,
                IDSID = this.GetIDSID()
            });
        }
    }

    void OnMouseEnterChild()
    {
        // The hover highlight appears only when the seeds feature is on and no blocking UI is
        // under the pointer.
        if (CanvasInterface.IsPointerOverBlockingUI()) return;
        if (FeaturesManager.Instance.SeedsEnabled)
        {
            goOnOver.SetActive(true);
        }
    }

    void OnMouseOverChild()
    {
        // The highlight is hidden while the pointer sits over blocking UI, and shown again without
        // repeated SetActive calls.
        if (CanvasInterface.IsPointerOverBlockingUI())
        {
            goOnOver.SetActive(false);
            return;
        }
        if (FeaturesManager.Instance.SeedsEnabled)
        {
            if (!goOnOver.activeSelf)
            {
                goOnOver.SetActive(true);
            }
        }
    }

    void OnMouseExitChild()
    {
        goOnOver.SetActive(false);
    }

    void OnMouseDown()
    {
        if (CanvasInterface.IsPointerOverBlockingUI()) return;
        if (FeaturesManager.Instance.SeedsEnabled)
        {
            // The seed panel toggles, and it is refreshed only when this click made it visible.
            CanvasInterface.Instance.panelSelectSeeds.Toggle();

            if (!CanvasInterface.Instance.panelSelectSeeds.IsHidden())
            {
                CanvasInterface.Instance.panelSelectSeeds.Refresh();
            }
        }
    }

    void OnMouseUp()
    {
    }

    /// <summary>
    /// Marks the slot taken from server data. A fertilizer time is kept only for a recognised
    /// fertilizer that has a timestamp. An unrecognised padlock id becomes 0, and a padlock with a
    /// lock time is credited to the owner. Chopping state is not touched, and the sprite updates on
    /// the next Update.
    /// </summary>
    public void Setup(
        EnumRessourcesSpriteId plantFrameId,
        string plantedAt,
        string ownedBy,
        int fertilizerApplied = 0,
        string fertilizedAt = null,
        int padlockApplied = 0,
        string padlockLockedAt = null)
    {
        this.ownerName = ownedBy;
        this.isSlotTaken = true;
        this.seedRessourceId = plantFrameId;
        this.plantedAtDateTimeUTC = CommonUtility.ConvertStringDateTimeDBToDateTime(plantedAt);
        fertilizerAppliedSpriteId = fertilizerApplied;
        if (PlantFertilizerCatalog.IsFertilizer(fertilizerApplied) && !string.IsNullOrEmpty(fertilizedAt))
        {
            fertilizedAtDateTimeUTC = CommonUtility.ConvertStringDateTimeDBToDateTime(fertilizedAt);
        }
        else
        {
            fertilizedAtDateTimeUTC = null;
        }
        padlockAppliedSpriteId = PlantPadlockCatalog.IsPadlock(padlockApplied) ? padlockApplied : 0;
        if (padlockAppliedSpriteId > 0 && !string.IsNullOrEmpty(padlockLockedAt))
        {
            padlockLockedAtUtc = CommonUtility.ConvertStringDateTimeDBToDateTime(padlockLockedAt);
            padlockLockerName = ownedBy;
        }
        else
        {
            padlockLockedAtUtc = null;
            padlockLockerName = null;
        }
    }
}

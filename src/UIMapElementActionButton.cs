/*
 * Places a world-anchored action widget over a scene object. The widget follows the object's
 * screen position and shows a primary (E) button, an optional secondary (F or gamepad button 2)
 * button, a plant growth bar, a padlock bar and a timed channel bar. Instances live in a static
 * registry keyed by their source object. Callers get one through FindOrCreate, then call
 * SetActionsAndShow, which sets the target, parents the widget under the game panel, wires clicks
 * and icons, and raises WorldActionChromeChanged. Each frame, Update runs in this order: channel
 * tick, bar refresh, repositioning, then key polling. Static helpers scan the registry to pick a
 * single sticky focus by priority score and to describe it for touch controls.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// World-anchored action button (F / E and optional wired backup icon).
/// Gamepad X and touch top-right are driven from focused button references — no mirrored UI stacks.
/// </summary>
public class UIMapElementActionButton : MonoBehaviour
{
    /// <summary>
    /// Holds every instance made by FindOrCreate, matched by gameObjectSource. HideDelete and
    /// OnDestroy remove entries. Loops still test item == null because Unity reports destroyed
    /// components as null.
    /// </summary>
    private static List<UIMapElementActionButton> All = new List<UIMapElementActionButton>();

    /// <summary>
    /// The scene object this widget belongs to and the registry key. Plant and resource checks run
    /// component lookups on it.
    /// </summary>
    internal GameObject gameObjectSource = null;
    public GameObject gameObjectIndicatorBottom = null;
    public GameObject gameObjectSpriteAction = null;
    public GameObject gameObjectShortcutInfo = null;
    public GameObject gameObjectButtonAction = null;

    [Tooltip("Second action (eat, fertilize, etc.). Press F. Left/X on gamepad. Visible when assigned.")]
    public GameObject gameObjectButtonActionSecondary = null;
    [Tooltip("Wired Image on secondary root; falls back to first UI Image in children.")]
    public GameObject gameObjectSpriteActionSecondary = null;
    public GameObject gameObjectShortcutInfoSecondary = null;

    public GameObject goProgressBarContainer = null;
    public GameObject goProgressBar = null;
    public GameObject goProgressBarText = null;
    public GameObject goLockProgressBarContainer = null;
    public GameObject goLockProgressBar = null;
    public GameObject goLockProgressBarText = null;
    public GameObject goTextUsername = null;
    public GameObject goLockProgressBarIcon = null;

    /// <summary>
    /// Set by SetActionsAndShow and projected to screen every frame in RefreshPosition. While it is
    /// null, the widget is never moved.
    /// </summary>
    private UnityEngine.Transform target = null;

    /// <summary>
    /// These are the keys polled in Update. The secondary action also accepts gamepad button 2, but
    /// the on-screen secondary label is always written as the literal "F".
    /// </summary>
    public const KeyCode PrimaryShortcutKey = KeyCode.E;
    public const KeyCode SecondaryShortcutKey = KeyCode.F;
    public const KeyCode SecondaryGamepadKey = KeyCode.JoystickButton2;

    /// <summary>
    /// Local Y values for the primary button in its normal and lifted slots.
    /// CacheSecondaryLayoutIfNeeded measures the secondary button relative to
    /// PrimaryButtonYDefault, so changing the default also moves where the secondary lands.
    /// </summary>
    private const float PrimaryButtonYDefault = 10.9f;
    private const float PrimaryButtonYAbove = 250f;
    /// <summary>
    /// Local Y of the growth bar container when lifted. When the padlock bar is shown it is placed
    /// at this value plus its authored offset from the growth bar.
    /// </summary>
    private const float ProgressBarYLifted = 26f;
    /// <summary>
    /// Secondary button offset read once from the prefab's authored local position, so the
    /// secondary keeps the same spacing from the primary in both the normal and lifted slots.
    /// </summary>
    private float secondaryOffsetX;
    private float secondaryOffsetYFromPrimary;
    private bool secondaryLayoutCached;
    private bool secondaryShortcutEnabled = true;
    /// <summary>
    /// Bottom indicator alpha: half when the plant is shown to the local player from afar, full
    /// otherwise.
    /// </summary>
    private const float RemoteOwnerIndicatorBottomAlpha = 0.5f;
    private const float NearbyIndicatorBottomAlpha = 1f;

    /// <summary>
    /// The bar containers' authored Y values, captured the first time a layout method runs.
    /// ApplyLiftedProgressBarPositions caches before it moves anything, so the stored value is
    /// always the pre-lift one. The Set flags prevent re-capture.
    /// </summary>
    private float initialProgressBarY;
    private bool initialProgressBarYSet = false;
    private float initialLockProgressBarY;
    private bool initialLockProgressBarYSet = false;

    /// <summary>
    /// Click callbacks for the two buttons. Their bool results are ignored by the trigger methods.
    /// </summary>
    private Func<bool> funcAction = null;
    private Func<bool> funcActionSecondary = null;

    /// <summary>
    /// Timed-action state. TickChannel adds scaled frame time to channelElapsed and fires
    /// onChannelComplete once, when progress reaches 1. While channeling, the secondary is hidden,
    /// and the primary is hidden too unless keepActionButtonDuringChannel is set.
    /// </summary>
    private bool isChanneling = false;
    private float channelDuration = 0f;
    private float channelElapsed = 0f;
    private Action onChannelComplete = null;
    private bool keepActionButtonDuringChannel = false;

    public bool IsChanneling => isChanneling;

    /// <summary>
    /// SetActionsAndShow resets this to false every time, so SetAllowGuestAction must be called
    /// after it.
    /// </summary>
    private bool allowGuestAction = false;
    private GameObject gameObjectButtonActionDuplicate = null;
    private bool fullColorIcon = false;
    private bool fullColorIconSecondary = false;
    /// <summary>
    /// The sprites most recently handed to the buttons. They serve as fallbacks in
    /// GetVisible*Sprite and as inputs to the touch HUD signature.
    /// </summary>
    private Sprite lastPrimarySprite = null;
    private Sprite lastSecondarySprite = null;

    /// <summary>
    /// Does a linear search of the registry and returns the first entry for the target, so
    /// duplicate entries would shadow each other. Without auto-create, unknown targets return null.
    /// With it, the prefab is cloned, the component is taken from anywhere under the clone,
    /// registered, given hover cursors, and its secondary is hidden until SetButtonSecondary
    /// supplies an action.
    /// </summary>
    public static UIMapElementActionButton FindOrCreate(GameObject gameObjectTarget, Boolean IsAutoCreateIfNotFoundEnabled = false)
    {
        UIMapElementActionButton element = All.Find(item => item.gameObjectSource == gameObjectTarget);

        if (!element && IsAutoCreateIfNotFoundEnabled)
        {
            // The clone is not parented here. SetActionsAndShow moves it under the game panel.
            GameObject actionButton = Instantiate(RessourcesManager.Main.UIMapElementActionButton);
            element = actionButton.GetComponentInChildren<UIMapElementActionButton>();
            element.gameObjectSource = gameObjectTarget;
            All.Add(element);
            CursorHover.WireInteractiveUnder(actionButton);
            if (element.gameObjectButtonActionSecondary != null)
                element.gameObjectButtonActionSecondary.SetActive(false);
        }

        return element;
    }

    /// <summary>
    /// Local player stands on PlayerPlant with growth / remote progress chrome (bottom box may be UI-hidden).
    /// </summary>
    public static bool HasNearbyPlantOrOreChromeForLocalPlayer()
    {
        // Returns false when there is no local character. Otherwise it scans active instances
        // whose source has a plant or a natural resource, and returns true for the first one
        // within 0.5 world units of the local character.
        var mine = CharacterContainer.Mine;
        if (mine == null)
            return false;
        var pMine = mine.transform.position;
        for (int i = 0; i < All.Count; i++)
        {
            var item = All[i];
            if (item == null || item.gameObjectSource == null || !item.isActiveAndEnabled)
                continue;
            if (!item.IsUsableWorldChrome())
                continue;
            var plant = item.gameObjectSource.GetComponentInChildren<PlayerPlant>();
            // The resource is looked up only when there is no plant, so an object carrying both is
            // treated as a plant.
            var ore = plant == null
                ? item.gameObjectSource.GetComponent<InteractiveNaturalResource>()
                : null;
            if (plant == null && ore == null)
                continue;
            // An entry qualifies if it has a clickable E or F action, or, for plants, if the plant
            // is growing or padlocked, even when its buttons are hidden.
            if (!item.IsPrimaryEEligible() && !item.IsSecondaryFEligible() &&
                (plant == null || !(plant.IsGrowing() || plant.HasActivePadlockProtection())))
                continue;
            // The comparison uses squared distance: 0.25 is 0.5 squared. For example, a source 0.4
            // units away gives 0.16 and returns true, while one 0.6 units away gives 0.36 and is
            // skipped.
            if ((item.gameObjectSource.transform.position - pMine).sqrMagnitude <= 0.25f)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Never creates an instance. It returns the primary button's RectTransform only when both the
    /// widget and its primary button are active in the hierarchy.
    /// </summary>
    public static bool TryGetVisibleClickableRect(GameObject gameObjectSource, out RectTransform rect)
    {
        rect = null;
        if (gameObjectSource == null)
            return false;

        var actionButton = FindOrCreate(gameObjectSource, false);
        if (actionButton == null || !actionButton.gameObject.activeInHierarchy)
            return false;

        if (actionButton.gameObjectButtonAction != null && actionButton.gameObjectButtonAction.activeInHierarchy)
        {
            rect = actionButton.gameObjectButtonAction.GetComponent<RectTransform>();
            return rect != null;
        }

        return false;
    }

    /// <summary>
    /// Prefers the secondary button's rect, but falls back to the primary's. A true result
    /// therefore does not guarantee the rect is the secondary one.
    /// </summary>
    public static bool TryGetVisibleSecondaryClickableRect(GameObject gameObjectSource, out RectTransform rect)
    {
        rect = null;
        if (gameObjectSource == null)
            return false;

        var actionButton = FindOrCreate(gameObjectSource, false);
        if (actionButton == null || !actionButton.gameObject.activeInHierarchy)
            return false;

        if (actionButton.gameObjectButtonActionSecondary != null
            && actionButton.gameObjectButtonActionSecondary.activeInHierarchy)
        {
            rect = actionButton.gameObjectButtonActionSecondary.GetComponent<RectTransform>();
            return rect != null;
        }

        return TryGetVisibleClickableRect(gameObjectSource, out rect);
    }

    void Start()
    {
    }

    /// <summary>
    /// The frame order matters. TickChannel runs first, so a channel finishing this frame is
    /// stopped before RefreshProgressBar reads isChanneling. RefreshPosition comes after the bars
    /// so its lift test sees this frame's bar visibility. Polling comes last so eligibility
    /// reflects the final button states.
    /// </summary>
    void Update()
    {
        TickChannel();
        RefreshProgressBar();
        RefreshPosition();
        PollPrimaryShortcut();
        PollSecondaryShortcut();
    }

    /// <summary>
    /// The E key fires only when a primary callback exists and the primary button is visible. It is
    /// also ignored while a writable text field is selected or the crafting mini-game owns input.
    /// </summary>
    private void PollPrimaryShortcut()
    {
        if (!IsPrimaryEEligible())
            return;

        if (CanvasInterface.IsSelectedInWritableArea())
            return;

        if (PanelCraftingTable.IsCraftMiniGameConsumingInput())
            return;

        if (Input.GetKeyDown(PrimaryShortcutKey))
            TriggerAction();
    }

    private void PollSecondaryShortcut()
    {
        // A secondary registered with usesShortcut false is click-only: no key fires it.
        // Channeling also blocks the keys.
        if (!secondaryShortcutEnabled || funcActionSecondary == null || isChanneling)
            return;
        if (gameObjectButtonActionSecondary == null || !gameObjectButtonActionSecondary.activeInHierarchy)
            return;

        if (CanvasInterface.IsSelectedInWritableArea())
            return;

        if (PanelCraftingTable.IsCraftMiniGameConsumingInput())
            return;

        // Keyboard F or gamepad button 2 both call the same trigger.
        if (Input.GetKeyDown(SecondaryShortcutKey) || Input.GetKeyDown(SecondaryGamepadKey))
            TriggerSecondaryAction();
    }

    /// <summary>
    /// Uses scaled Time.deltaTime, so a channel stalls while timeScale is 0. For example, with a
    /// 2-second duration, 0.5 seconds elapsed gives progress 0.25.
    /// </summary>
    private void TickChannel()
    {
        if (!isChanneling)
            return;

        channelElapsed += Time.deltaTime;
        // StartChannel clamps the duration to at least 0.01. The zero branch only covers a
        // duration that was never set.
        float prog = channelDuration > 0f
            ? Mathf.Clamp01(channelElapsed / channelDuration)
            : 1f;
        ApplyChannelProgressVisual(prog);

        if (prog >= 1f)
        {
            // The callback is copied before StopChannel clears it, and invoked afterwards. This
            // lets the callback start a new channel without that channel being wiped.
            var cb = onChannelComplete;
            StopChannel();
            cb?.Invoke();
        }
    }

    private void RefreshProgressBar()
    {
        // While channeling, the growth bar shows channel progress, so only the padlock bar and
        // indicator opacity are refreshed here.
        if (isChanneling)
        {
            var channelPlant = gameObjectSource != null ? gameObjectSource.GetComponentInChildren<PlayerPlant>() : null;
            RefreshLockProgressBar(channelPlant);
            ApplyRemoteIndicatorBottomOpacity(channelPlant);
            return;
        }
        // A missing source hides the growth and padlock bars and restores full opacity.
        if (gameObjectSource == null)
        {
            if (goProgressBarContainer != null)
                goProgressBarContainer.SetActive(false);
            RefreshLockProgressBar(null);
            ApplyRemoteIndicatorBottomOpacity(null);
            return;
        }
        
        var plant = gameObjectSource.GetComponentInChildren<PlayerPlant>();
        if (plant == null)
        {
            // Sources without a plant always show the primary button, even with no callback. In
            // that case a click falls through to the Button's own listeners in TriggerAction.
            if (goProgressBarContainer != null)
                goProgressBarContainer.SetActive(false);
            if (gameObjectButtonAction != null)
                gameObjectButtonAction.SetActive(true);
            if (goProgressBarText != null)
                goProgressBarText.SetActive(false);
            if (goProgressBarContainer != null && initialProgressBarYSet)
            {
                RectTransform progressBarContainerRect = goProgressBarContainer.GetComponent<RectTransform>();
                if (progressBarContainerRect != null)
                {
                    Vector3 pos = progressBarContainerRect.localPosition;
                    progressBarContainerRect.localPosition = new Vector3(pos.x, initialProgressBarY, pos.z);
                }
            }
            RefreshLockProgressBar(null);
            ApplyRemoteIndicatorBottomOpacity(null);
            return;
        }
        
        CacheProgressBarLayoutIfNeeded();

        // Plants always shown to the local player: hide the growth bar while away from the chest,
        // unless a padlock is active.
        bool nearChest = UtilsUnity.IsMyCharacterNearByChest((Vector2)plant.transform.position, 0.5f);
        // Example: an always-shown plant with the local character more than 0.5 units from it and
        // no padlock suppresses the growth bar, even while it grows. Standing near it, or
        // padlocking it, shows the bar again.
        bool suppressWorldBottomChrome =
            plant.ShouldAlwaysShowProgressBarsForLocalPlayer() &&
            !nearChest &&
            !plant.HasActivePadlockProtection();

        if (plant.IsGrowing() && !suppressWorldBottomChrome)
        {
            if (goProgressBarContainer != null)
                goProgressBarContainer.SetActive(true);
            ApplyLiftedProgressBarPositions();

            // In both plant branches the primary button is visible only when a callback is set.
            if (gameObjectButtonAction != null)
                gameObjectButtonAction.SetActive(funcAction != null);
            RefreshSecondaryButtonVisibility();
            
            // Progress is treated as 0 to 1. It goes into Image.fillAmount when there is an Image,
            // otherwise into the bar's X scale.
            float progress = plant.GetGrowthProgress();
            
            if (goProgressBar != null)
            {
                var progressBarImage = goProgressBar.GetComponent<UnityEngine.UI.Image>();
                if (progressBarImage != null)
                {
                    progressBarImage.fillAmount = progress;
                }
                else
                {
                    RectTransform progressBarRect = goProgressBar.GetComponent<RectTransform>();
                    if (progressBarRect != null)
                    {
                        progressBarRect.localScale = new Vector3(progress, 1f, 1f);
                    }
                }
            }
            
            if (goProgressBarText != null)
            {
                goProgressBarText.SetActive(true);
                // Example: progress 0.456 rounds to 46, giving "46% • " followed by the formatted
                // remaining time.
                int percentage = Mathf.RoundToInt(progress * 100f);
                string timeRemaining = CommonSettings.FormatTimeRemaining(plant.GetRemainingSeconds());
                string growLabel = string.Format("{0}% • {1}", percentage, timeRemaining);
                float fertMul = plant.GetFertilizerSpeedMultiplier();
                // The multiplier label is appended only above 1.01, so a multiplier of 1 or just
                // above it adds nothing.
                if (fertMul > 1.01f)
                    growLabel += " " + PlantFertilizerCatalog.FormatMultiplierLabel(fertMul);
                var textComponent = goProgressBarText.GetComponent<TextMeshProUGUI>();
                if (textComponent != null)
                {
                    textComponent.text = growLabel;
                }
                else
                {
                    var legacyText = goProgressBarText.GetComponent<Text>();
                    if (legacyText != null)
                        legacyText.text = growLabel;
                }
            }
            RefreshLockProgressBar(plant);
            ApplyRemoteIndicatorBottomOpacity(plant);
        }
        else
        {
            if (goProgressBarContainer != null)
                goProgressBarContainer.SetActive(false);
            if (gameObjectButtonAction != null)
                gameObjectButtonAction.SetActive(funcAction != null);
            RefreshSecondaryButtonVisibility();
            if (goProgressBarText != null)
                goProgressBarText.SetActive(false);
            RefreshLockProgressBar(plant);
            ApplyRemoteIndicatorBottomOpacity(plant);
            // A padlocked plant that is not growing keeps the lifted layout, so the padlock bar
            // stays in its slot. Otherwise both bars return to their authored Y.
            if (plant == null || !plant.HasActivePadlockProtection())
                ResetProgressBarPositions();
            else
                ApplyLiftedProgressBarPositions();
        }
    }

    /// <summary>
    /// Captures each container's authored Y at most once per instance, and only if the container
    /// has a RectTransform.
    /// </summary>
    private void CacheProgressBarLayoutIfNeeded()
    {
        if (!initialProgressBarYSet && goProgressBarContainer != null)
        {
            var rect = goProgressBarContainer.GetComponent<RectTransform>();
            if (rect != null)
            {
                initialProgressBarY = rect.localPosition.y;
                initialProgressBarYSet = true;
            }
        }
        if (!initialLockProgressBarYSet && goLockProgressBarContainer != null)
        {
            var rect = goLockProgressBarContainer.GetComponent<RectTransform>();
            if (rect != null)
            {
                initialLockProgressBarY = rect.localPosition.y;
                initialLockProgressBarYSet = true;
            }
        }
    }

    /// <summary>Growth + padlock bars share one vertical slot (padlock offset stays above growth when both show).</summary>
    private void ApplyLiftedProgressBarPositions()
    {
        // Caching comes first so the authored Y values are read before this method moves the
        // containers.
        CacheProgressBarLayoutIfNeeded();

        if (goProgressBarContainer != null)
        {
            var rect = goProgressBarContainer.GetComponent<RectTransform>();
            if (rect != null)
            {
                Vector3 p = rect.localPosition;
                rect.localPosition = new Vector3(p.x, ProgressBarYLifted, p.z);
            }
        }

        if (goLockProgressBarContainer != null && initialLockProgressBarYSet)
        {
            var rect = goLockProgressBarContainer.GetComponent<RectTransform>();
            if (rect != null)
            {
                // The padlock bar keeps its authored distance from the growth bar. For example,
                // authored growth Y 10 and padlock Y 30 give an offset of 20, so the padlock lands
                // at 26 + 20 = 46. If the growth Y was never captured, the offset is 0.
                float lockOffset = initialLockProgressBarY
                                 - (initialProgressBarYSet ? initialProgressBarY : initialLockProgressBarY);
                Vector3 p = rect.localPosition;
                rect.localPosition = new Vector3(p.x, ProgressBarYLifted + lockOffset, p.z);
            }
        }
    }

    private void ResetProgressBarPositions()
    {
        // Only restores values that were captured. Before the first capture, nothing moves.
        if (goProgressBarContainer != null && initialProgressBarYSet)
        {
            var progressBarContainerRect = goProgressBarContainer.GetComponent<RectTransform>();
            if (progressBarContainerRect != null)
            {
                Vector3 pos = progressBarContainerRect.localPosition;
                progressBarContainerRect.localPosition = new Vector3(pos.x, initialProgressBarY, pos.z);
            }
        }

        if (goLockProgressBarContainer != null && initialLockProgressBarYSet)
        {
            var lockBarContainerRect = goLockProgressBarContainer.GetComponent<RectTransform>();
            if (lockBarContainerRect != null)
            {
                Vector3 pos = lockBarContainerRect.localPosition;
                lockBarContainerRect.localPosition = new Vector3(pos.x, initialLockProgressBarY, pos.z);
            }
        }
    }

    private void RefreshLockProgressBar(PlayerPlant playerPlant)
    {
        // A padlock bar appears only for a plant with active padlock protection. A null plant
        // hides it.
        bool hasLock = playerPlant != null && playerPlant.HasActivePadlockProtection();
        if (goLockProgressBarContainer != null)
            goLockProgressBarContainer.SetActive(hasLock);

        if (!hasLock)
        {
            if (goLockProgressBarText != null)
                goLockProgressBarText.SetActive(false);
            if (goTextUsername != null)
                goTextUsername.SetActive(false);
            if (goLockProgressBarIcon != null)
                goLockProgressBarIcon.SetActive(false);
            // With a container, hiding the container is enough. Without one, the bar is hidden
            // directly.
            if (goLockProgressBarContainer == null && goLockProgressBar != null)
                goLockProgressBar.SetActive(false);
            return;
        }

        // An active padlock always lifts both bars, even when the growth bar itself is hidden.
        ApplyLiftedProgressBarPositions();

        if (goLockProgressBar != null)
        {
            goLockProgressBar.SetActive(true);
            // The padlock bar uses the same fill rule as the growth bar: fillAmount on an Image,
            // otherwise X scale.
            float lockProgress = playerPlant.GetPadlockProgress01();
            var lockBarImage = goLockProgressBar.GetComponent<UnityEngine.UI.Image>();
            if (lockBarImage != null)
            {
                lockBarImage.fillAmount = lockProgress;
            }
            else
            {
                RectTransform lr = goLockProgressBar.GetComponent<RectTransform>();
                if (lr != null)
                    lr.localScale = new Vector3(lockProgress, 1f, 1f);
            }
        }
        if (goLockProgressBarText != null)
        {
            goLockProgressBarText.SetActive(true);
            string lockTime = CommonSettings.FormatTimeRemaining(playerPlant.GetPadlockRemainingSeconds());
            var lockTextComponent = goLockProgressBarText.GetComponent<TextMeshProUGUI>();
            if (lockTextComponent != null)
            {
                lockTextComponent.text = lockTime;
            }
            else
            {
                var legacyLockText = goLockProgressBarText.GetComponent<Text>();
                if (legacyLockText != null)
                    legacyLockText.text = lockTime;
            }
        }
        if (goTextUsername != null)
        {
            string ownerName = playerPlant.GetOwnerName();
            // The owner label is hidden when the name is null or empty. Otherwise the text goes to
            // a TextMeshProUGUI on the label or, failing that, the first one in its children.
            bool hasOwner = !string.IsNullOrEmpty(ownerName);
            goTextUsername.SetActive(hasOwner);
            if (hasOwner)
            {
                TextMeshProUGUI ownerTmp = goTextUsername.GetComponent<TextMeshProUGUI>();
                if (ownerTmp == null)
                    ownerTmp = goTextUsername.GetComponentInChildren<TextMeshProUGUI>(true);
                if (ownerTmp != null)
                    ownerTmp.text = ownerName;
            }
        }
        if (goLockProgressBarIcon != null)
        {
            goLockProgressBarIcon.SetActive(true);
            var lockIcon = goLockProgressBarIcon.GetComponent<UnityEngine.UI.Image>();
            if (lockIcon != null)
            {
                int lockSpriteId = playerPlant.GetPadlockSpriteId();
                // Only positive ids are resolved, against the "resource" item sprites. Otherwise,
                // or when nothing resolves, the existing icon sprite stays. The tint is reset to
                // white either way.
                if (lockSpriteId > 0)
                {
                    Sprite resolved = InventoryItemsManager.GetSpriteByTypeAndItemId("resource", lockSpriteId);
                    if (resolved != null)
                        lockIcon.sprite = resolved;
                }
                lockIcon.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Called from both RefreshProgressBar and RefreshPosition, so the later call in a frame
    /// decides. Alpha drops to 0.5 only for an always-shown plant whose position is more than 0.5
    /// units from the local character. A CanvasGroup is added on first use and made non-blocking so
    /// the indicator never takes clicks.
    /// </summary>
    private void ApplyRemoteIndicatorBottomOpacity(PlayerPlant plant)
    {
        if (gameObjectIndicatorBottom == null)
            return;

        float targetAlpha = NearbyIndicatorBottomAlpha;
        if (plant != null
            && plant.ShouldAlwaysShowProgressBarsForLocalPlayer()
            && !UtilsUnity.IsMyCharacterNearByChest((Vector2)plant.transform.position, 0.5f))
            targetAlpha = RemoteOwnerIndicatorBottomAlpha;

        var group = gameObjectIndicatorBottom.GetComponent<CanvasGroup>();
        if (group == null)
            group = gameObjectIndicatorBottom.AddComponent<CanvasGroup>();
        group.alpha = targetAlpha;
        group.blocksRaycasts = false;
        group.interactable = false;
    }

    private bool ShouldLiftActionButtons(float screenY)
    {
        // Near the bottom of the screen, always lift so buttons never clip off the
        // visible HUD area. Otherwise lift when the local player is below the target
        // or when a progress bar occupies the default slot.
        if (screenY < 300f)
            return true;
        // screenY is in pixels. For example, a target projected at y 200 lifts the buttons no
        // matter what the other tests say.
        if (IsLocalPlayerBelowTarget())
            return true;
        if (isChanneling)
            return true;
        // Uses activeSelf, which reflects the bar state RefreshProgressBar just set, regardless of
        // the parents' activity.
        if (goProgressBarContainer != null && goProgressBarContainer.activeSelf)
            return true;
        if (goLockProgressBarContainer != null && goLockProgressBarContainer.activeSelf)
            return true;
        if (goLockProgressBarContainer == null
            && goLockProgressBar != null
            && goLockProgressBar.activeSelf)
            return true;
        return false;
    }

    private bool IsLocalPlayerBelowTarget()
    {
        // Without a target or a local character, this test never asks for a lift.
        if (target == null || CharacterContainer.Mine == null)
            return false;
        // Small epsilon so floating-point noise around the target y does not
        // flip the button between lifted and default mid-frame.
        return CharacterContainer.Mine.transform.position.y < target.position.y - 0.05f;
    }

    private void RefreshPosition()
    {
        // Skips silently until a target is set and a main camera exists.
        if (target == null || Camera.main == null)
            return;

        Vector3 screen = Camera.main.WorldToScreenPoint(target.position);

        Vector3 worldOut = new Vector3(screen.x, screen.y);

        // The bottom indicator is re-enabled every frame the widget is positioned.
        if (gameObjectIndicatorBottom != null)
            gameObjectIndicatorBottom.SetActive(true);

        // Always anchored to the object's live screen position.
        worldOut.y = screen.y - 115.0f;

        PlayerPlant bottomOpacityPlant =
            gameObjectSource != null ? gameObjectSource.GetComponentInChildren<PlayerPlant>() : null;
        ApplyRemoteIndicatorBottomOpacity(bottomOpacityPlant);

        // The primary sits at local Y 10.9 normally and 250 when lifted.
        float primaryButtonY = ShouldLiftActionButtons(screen.y)
            ? PrimaryButtonYAbove
            : PrimaryButtonYDefault;

        if (gameObjectButtonAction != null)
        {
            gameObjectButtonAction.transform.localPosition = new Vector3(0f, primaryButtonY, 0f);
        }

        // Caching happens before the secondary is moved, so the first read is the authored
        // position. Example: authored (-80, 10.9) gives offsets (-80, 0), so the lifted secondary
        // sits at (-80, 250).
        CacheSecondaryLayoutIfNeeded();
        if (gameObjectButtonActionSecondary != null)
        {
            gameObjectButtonActionSecondary.transform.localPosition = new Vector3(
                secondaryOffsetX,
                primaryButtonY + secondaryOffsetYFromPrimary,
                0f);
        }

        // The root is placed 115 pixels below the target's projected point. Its world position is
        // set to raw screen coordinates, which lines up only on a canvas where world units equal
        // pixels, such as a Screen Space – Overlay canvas.
        transform.position = new Vector3(worldOut.x, worldOut.y, 0f);
    }

    /// <summary>
    /// A primary-only wrapper. It passes a null secondary, which hides the secondary button and
    /// disables its shortcut.
    /// </summary>
    public void SetActionAndShow(Func<bool> onClickFunction, UnityEngine.Transform transformTarget, Sprite RessourcesManager_SPRITE_ = null, bool fullColorInventoryIcon = false)
    {
        SetActionsAndShow(onClickFunction, transformTarget, RessourcesManager_SPRITE_, fullColorInventoryIcon, null, null, false, true);
    }

    public void SetActionsAndShow(
        Func<bool> onClickPrimary,
        UnityEngine.Transform transformTarget,
        Sprite primarySprite = null,
        bool primaryFullColor = false,
        Func<bool> onClickSecondary = null,
        Sprite secondarySprite = null,
        bool secondaryFullColor = false,
        bool secondaryUsesShortcut = true)
    {
        // Sequence: set the target, reparent and reset the scale (reparenting can change the
        // scale), position once, wire both buttons, refresh the bars unless a channel owns them,
        // then notify listeners.
        target = transformTarget;
        if (PanelUIGame.Instance != null)
            transform.SetParent(PanelUIGame.Instance.transform);
        transform.localScale = new Vector3(1f, 1f, 1f);

        if (gameObjectSource != null)
        {
            // Plant and resource widgets move to the last sibling, so they draw above the other
            // children of the panel.
            if (gameObjectSource.GetComponentInChildren<PlayerPlant>() != null
                || gameObjectSource.GetComponent<InteractiveNaturalResource>() != null)
                transform.SetAsLastSibling();
        }

        RefreshPosition();
        // Guest permission does not carry over between calls. Re-enable it with
        // SetAllowGuestAction afterwards.
        allowGuestAction = false;
        SetButtonPrimary(onClickPrimary, primarySprite, primaryFullColor);
        SetButtonSecondary(onClickSecondary, secondarySprite, secondaryFullColor, secondaryUsesShortcut);
        // Skipped during a channel so the channel's bar and button states are not overwritten.
        if (!isChanneling)
            RefreshProgressBar();
        NotifyWorldActionChromeChanged();
    }

    public void SetButtonPrimary(Func<bool> onClick, Sprite sprite = null, bool fullColorInventoryIcon = false)
    {
        // A null sprite falls back to the default hand icon, if the resources manager exists.
        // Clicks always route through TriggerAction, which reads funcAction at click time.
        funcAction = onClick;
        fullColorIcon = fullColorInventoryIcon;
        Sprite resolvedSprite = sprite;
        if (resolvedSprite == null && RessourcesManager.Main != null)
            resolvedSprite = RessourcesManager.Main.SPRITE_MAKE_ACTION_HAND_CIRCLED;
        lastPrimarySprite = resolvedSprite;
        WireButtonClick(gameObjectButtonAction, TriggerAction);
        StampWiredActionSprite(gameObjectSpriteAction, resolvedSprite, fullColorInventoryIcon, gameObjectButtonAction);
    }

    public void SetButtonSecondary(Func<bool> onClick, Sprite sprite = null, bool fullColorInventoryIcon = false, bool usesShortcut = true)
    {
        funcActionSecondary = onClick;
        fullColorIconSecondary = fullColorInventoryIcon;
        // The secondary shortcut is enabled only when there is an action and the caller wants it.
        secondaryShortcutEnabled = usesShortcut && onClick != null;
        bool hasAction = onClick != null;
        bool show = hasAction && gameObjectButtonActionSecondary != null;
        if (gameObjectButtonActionSecondary != null)
            gameObjectButtonActionSecondary.SetActive(show);

        // Clearing the action also forgets its sprite, but listeners are still notified so touch
        // controls drop it.
        if (!hasAction)
        {
            lastSecondarySprite = null;
            NotifyWorldActionChromeChanged();
            return;
        }

        lastSecondarySprite = sprite;
        // Click wiring, icon and label are applied only when the prefab has a secondary button.
        if (show)
        {
            WireButtonClick(gameObjectButtonActionSecondary, TriggerSecondaryAction);
            StampWiredActionSprite(gameObjectSpriteActionSecondary, sprite, fullColorInventoryIcon, gameObjectButtonActionSecondary);
            RefreshSecondaryShortcutLabel();
        }
        NotifyWorldActionChromeChanged();
    }

    /// <summary>
    /// Targets the Button on the object, else the first one under it including inactive children.
    /// RemoveAllListeners clears earlier runtime listeners so repeated wiring leaves exactly one
    /// handler. Persistent Inspector listeners are not affected.
    /// </summary>
    private void WireButtonClick(GameObject buttonGo, Action onClick)
    {
        if (buttonGo == null || onClick == null)
            return;
        var button = buttonGo.GetComponent<Button>();
        if (button == null)
            button = buttonGo.GetComponentInChildren<Button>(true);
        if (button == null)
            return;
        CursorHover.Ensure(button.gameObject, CursorHoverKind.Hand);
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => onClick());
    }

    private void StampWiredActionSprite(GameObject wiredSpriteGo, Sprite sprite, bool fullColor, GameObject buttonRoot = null)
    {
        // A null sprite leaves every image untouched.
        if (sprite == null)
            return;

        // Full-colour icons draw white. Others use the shared grey silhouette tint.
        Color iconColor = fullColor ? Color.white : SilhouetteIconColor;
        Image wiredImage = null;
        if (wiredSpriteGo != null)
        {
            wiredImage = wiredSpriteGo.GetComponent<Image>();
            if (wiredImage == null)
                wiredImage = wiredSpriteGo.GetComponentInChildren<Image>(true);
            if (wiredImage != null)
            {
                wiredImage.enabled = true;
                wiredImage.sprite = sprite;
                // Both sprite and overrideSprite are set because an Image draws overrideSprite
                // whenever it is non-null.
                wiredImage.overrideSprite = sprite;
                wiredImage.color = iconColor;
            }
        }

        if (buttonRoot != null)
        {
            Image rootIcon = TouchActionIconUtil.FindIconImage(buttonRoot.transform);
            // The helper-found icon under the button is stamped too, unless it is the image
            // already stamped above.
            if (rootIcon != null && rootIcon != wiredImage)
            {
                rootIcon.enabled = true;
                rootIcon.sprite = sprite;
                rootIcon.overrideSprite = sprite;
                rootIcon.color = iconColor;
            }
        }
    }

    /// <summary>
    /// Hidden when the shortcut is disabled. Legacy Text is checked before TextMeshProUGUI.
    /// </summary>
    private void RefreshSecondaryShortcutLabel()
    {
        if (gameObjectShortcutInfoSecondary == null)
            return;
        if (!secondaryShortcutEnabled)
        {
            gameObjectShortcutInfoSecondary.SetActive(false);
            return;
        }
        gameObjectShortcutInfoSecondary.SetActive(true);
        var legacy = gameObjectShortcutInfoSecondary.GetComponentInChildren<Text>(true);
        if (legacy != null)
        {
            legacy.text = "F";
            return;
        }
        var tmp = gameObjectShortcutInfoSecondary.GetComponentInChildren<TextMeshProUGUI>(true);
        if (tmp != null)
            tmp.text = "F";
    }

    /// <summary>
    /// Static, so it fires for changes on any instance.
    /// </summary>
    public static event Action WorldActionChromeChanged;

    /// <summary>
    /// Marks the touch HUD state for recomputation. A handler exception is logged rather than
    /// thrown to the caller, but handlers after it in the invocation list do not run.
    /// </summary>
    public static void NotifyWorldActionChromeChanged()
    {
        s_touchHudDirty = true;
        s_lastTouchHudSignature = long.MinValue;
        try
        {
            WorldActionChromeChanged?.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static void RefreshMobileTouchHud()
    {
        NotifyWorldActionChromeChanged();
    }

    public void ResyncMobileTouchShortcuts()
    {
        NotifyWorldActionChromeChanged();
    }

    public static void TickMobileTouchHud()
    {
    }

    /// <summary>
    /// Builds a rolling hash with multiplier 31 over the focus identity, both eligibilities, both
    /// sprites, the colour flags and channel state. For a growing plant it also includes lock and
    /// fertilize eligibility and the best owned sprites, then the wild target. Long overflow wraps
    /// without error. Different states can still hash equal.
    /// </summary>
    private static long ComputeTouchHudSignature(UIMapElementActionButton focus, PetContainer wild)
    {
        long h = 17L;
        h = h * 31L + (focus != null ? focus.GetEntityId().GetHashCode() : 0);
        if (focus != null)
        {
            h = h * 31L + (focus.IsPrimaryEEligible() ? 1 : 0);
            h = h * 31L + (focus.IsSecondaryFEligible() ? 1 : 0);
            h = h * 31L + SpriteSig(focus.lastPrimarySprite);
            h = h * 31L + SpriteSig(focus.lastSecondarySprite);
            h = h * 31L + (focus.fullColorIcon ? 1 : 0);
            h = h * 31L + (focus.fullColorIconSecondary ? 1 : 0);
            h = h * 31L + (focus.isChanneling ? 1 : 0);
            if (focus.gameObjectSource != null)
            {
                var plant = focus.gameObjectSource.GetComponentInChildren<PlayerPlant>();
                if (plant != null && plant.IsGrowing())
                {
                    h = h * 31L + (plant.CanShowLockButton() ? 1 : 0);
                    h = h * 31L + (plant.CanShowFertilizeButton() ? 1 : 0);
                    h = h * 31L + SpriteSig(plant.GetBestOwnedPadlockSprite());
                    h = h * 31L + SpriteSig(plant.GetBestOwnedFertilizerSprite());
                }
            }
        }
        h = h * 31L + (wild != null ? wild.GetEntityId().GetHashCode() : 0);
        return h;
    }

    /// <summary>
    /// A null sprite contributes 0.
    /// </summary>
    private static int SpriteSig(Sprite spr)
    {
        return spr != null ? spr.GetEntityId().GetHashCode() : 0;
    }

    private static void ApplyTouchHudBindings(UIMapElementActionButton focus, PetContainer selectedWild)
    {
    }

    private static bool TryBindPlantTouchHud(UIMapElementActionButton focus, PetContainer selectedWild)
    {
        // Returns false when there is no canvas interface, no focus source, or no growing plant.
        // True means the plant case took over the touch buttons.
        var ci = CanvasInterface.Instance;
        if (ci == null || focus == null || focus.gameObjectSource == null)
            return false;

        var plant = focus.gameObjectSource.GetComponentInChildren<PlayerPlant>();
        if (plant == null || !plant.IsGrowing())
            return false;

        bool lockEligible = plant.CanShowLockButton();
        bool fertEligible = plant.CanShowFertilizeButton();
        // With neither plant action available, the main touch button hides, and the secondary goes
        // to the selected wild target or hides.
        if (!lockEligible && !fertEligible)
        {
            ci.HideTouchMain();
            if (selectedWild != null)
                AssignTouchSecondaryAttack(selectedWild);
            else
                ci.HideTouchSecondary();
            return true;
        }

        var lockSpr = lockEligible ? plant.GetBestOwnedPadlockSprite() : null;
        var fertSpr = fertEligible ? plant.GetBestOwnedFertilizerSprite() : null;

        // If no owned sprite is found, the widget's last stamped sprite is used, then the visible
        // one.
        if (lockSpr == null && lockEligible)
            lockSpr = focus.lastPrimarySprite ?? focus.GetVisiblePrimarySprite();
        if (fertSpr == null && fertEligible)
            fertSpr = focus.lastSecondarySprite ?? focus.GetVisibleSecondarySprite();

        // Reference equality: both actions resolving to the very same sprite put only the padlock
        // on the main touch button.
        bool sameOwned = lockSpr != null && fertSpr != null && lockSpr == fertSpr;

        if (lockEligible && fertEligible && sameOwned)
        {
            ci.ShowTouchMain(plant.TryTouchLockPadlock, lockSpr, true);
            if (selectedWild != null)
                AssignTouchSecondaryAttack(selectedWild);
            else
                ci.HideTouchSecondary();
            return true;
        }

        // Both actions with different sprites: padlock on main, fertilize on secondary.
        if (lockEligible && fertEligible)
        {
            ci.ShowTouchMain(plant.TryTouchLockPadlock, lockSpr, true);
            ci.ShowTouchSecondary(plant.TryTouchFertilize, fertSpr, true);
            return true;
        }

        if (lockEligible)
        {
            ci.ShowTouchMain(plant.TryTouchLockPadlock, lockSpr, true);
            if (selectedWild != null)
                AssignTouchSecondaryAttack(selectedWild);
            else
                ci.HideTouchSecondary();
            return true;
        }

        // Only fertilize remains here, so it takes the main touch button.
        ci.ShowTouchMain(plant.TryTouchFertilize, fertSpr, true);
        if (selectedWild != null)
            AssignTouchSecondaryAttack(selectedWild);
        else
            ci.HideTouchSecondary();
        return true;
    }

    /// <summary>
    /// Returns what the Image actually draws, with overrideSprite first. With no Image wired, it
    /// falls back to the last stamped sprite.
    /// </summary>
    public Sprite GetVisiblePrimarySprite()
    {
        var img = GetWorldPrimaryIconImage();
        if (img == null)
            return lastPrimarySprite;
        return img.overrideSprite != null ? img.overrideSprite : img.sprite;
    }

    public Sprite GetVisibleSecondarySprite()
    {
        var img = GetWorldSecondaryIconImage();
        if (img == null)
            return lastSecondarySprite;
        return img.overrideSprite != null ? img.overrideSprite : img.sprite;
    }

    /// <summary>
    /// Returns the current combat target only when it is wild, alive and active in the hierarchy.
    /// </summary>
    private static PetContainer ResolveSelectedWild()
    {
        CombatTargetManager.EnsureExists();
        var selected = CombatTargetManager.Instance != null ? CombatTargetManager.Instance.CurrentTarget : null;
        if (selected != null && selected.IsWild() && !selected.IsDead() && selected.gameObject.activeInHierarchy)
            return selected;
        return null;
    }

    private static UIMapElementActionButton PickFocusInteractable()
    {
        // Picks the single best focused world-UI button and (sticky-) keeps it selected across
        // frames so the press target doesn't flicker when two eligible candidates alternate at
        // adjacent distance values. Scoring lives in GetFocusPriorityScore + IsQuestUiGpsPointingAtThis:
        //   * tracked-quest GPS marker boost,
        //   * plant chrome scores most (PlayerPlant > InteractiveNaturalResource > generic UI > wild pet),
        //   * nearest distance breaks ties.
        UIMapElementActionButton best = null;
        int bestScore = int.MinValue;
        float bestDist = float.MaxValue;
        // Facing comes from the sign of the local character's X scale: zero or positive counts as
        // +1. With no local character, facingSign stays 0 and no facing bonus applies.
        Vector3 pMine = CharacterContainer.Mine != null
            ? CharacterContainer.Mine.transform.position
            : Vector3.zero;

        float facingSign = 0f;
        if (CharacterContainer.Mine != null)
            facingSign = CharacterContainer.Mine.transform.localScale.x >= 0f ? 1f : -1f;

        // The previous focus survives only while it is still active, has a source and has an
        // eligible action.
        bool stickyAlive = s_stickyFocus != null
                           && s_stickyFocus.IsUsableWorldChrome()
                           && s_stickyFocus.HasValidWorldSource()
                           && (s_stickyFocus.IsPrimaryEEligible() || s_stickyFocus.IsSecondaryFEligible());

        if (!stickyAlive)
            s_stickyFocus = null;

        for (int i = 0; i < All.Count; i++)
        {
            var item = All[i];
            if (item == null)
                continue;
            if (!item.IsUsableWorldChrome() || !item.HasValidWorldSource())
                continue;
            if (!item.IsPrimaryEEligible() && !item.IsSecondaryFEligible())
                continue;

            int score = item.GetFocusPriorityScore(facingSign);

            float d = (item.gameObjectSource.transform.position - pMine).sqrMagnitude;
            // The && binds tighter than ||, so a higher score always wins and an equal score goes
            // to the nearer one. Example: two 300-point plants at squared distances 4 and 1 pick
            // the second.
            if (score > bestScore || score == bestScore && d < bestDist)
            {
                bestScore = score;
                bestDist = d;
                best = item;
            }
        }

        if (best == null)
        {
            s_stickyFocus = null;
            return null;
        }

        // Example: the sticky focus scores 240 and the best scores 260 within 0.45 s of the last
        // switch. Since 260 ≤ 270 the sticky focus is kept, whereas 280 would take over. The timer
        // restarts only when focus actually changes.
        if (stickyAlive && s_stickyFocus != best &&
            Time.unscaledTime < s_stickyFocusUntil)
        {
            int stickyScore = s_stickyFocus.GetFocusPriorityScore(facingSign);

            if (bestScore <= stickyScore + FocusStickyScoreSlack)
                best = s_stickyFocus;
        }

        if (best != s_stickyFocus)
        {
            s_stickyFocus = best;
            s_stickyFocusUntil = Time.unscaledTime + FocusStickySeconds;
        }

        return best;
    }

    /// <summary>
    /// Iterates backwards so RemoveAt does not skip the element after each removed one.
    /// </summary>
    private static void PruneDestroyedFromAll()
    {
        for (int i = All.Count - 1; i >= 0; i--)
        {
            if (All[i] == null)
                All.RemoveAt(i);
        }
    }

    private bool IsUsableWorldChrome()
    {
        // Uses Unity's null check, so a destroyed object counts as unusable.
        return gameObject != null && gameObject.activeInHierarchy;
    }

    private bool HasValidWorldSource()
    {
        return gameObjectSource != null;
    }

    private bool IsWildPetPrimary()
    {
        if (gameObjectSource == null)
            return false;
        var pet = gameObjectSource.GetComponent<PetContainer>();
        return pet != null && pet.IsWild();
    }

    private bool IsPrimaryEEligible()
    {
        // While channeling, the primary stays eligible only if the channel was started with
        // keepActionButtonVisible.
        if (funcAction == null)
            return false;
        if (isChanneling && !keepActionButtonDuringChannel)
            return false;
        return gameObjectButtonAction != null && gameObjectButtonAction.activeInHierarchy;
    }

    private bool IsSecondaryFEligible()
    {
        // The secondary is never eligible during a channel.
        return funcActionSecondary != null
            && !isChanneling
            && gameObjectButtonActionSecondary != null
            && gameObjectButtonActionSecondary.activeInHierarchy;
    }

    private bool HasVisiblePrimaryAction()
    {
        return IsPrimaryEEligible();
    }

    private bool HasVisibleSecondaryAction()
    {
        return IsSecondaryFEligible();
    }

    private static void AssignTouchMainAttack(PetContainer wild)
    {
    }

    private static void AssignTouchSecondaryAttack(PetContainer wild)
    {
    }

    private static bool SafeTriggerPrimary(UIMapElementActionButton self)
    {
        // Returns true once the trigger runs, even if the guest gate or a missing callback stops
        // the action inside it.
        if (self == null || self.gameObject == null || !self.HasValidWorldSource())
            return false;
        self.TriggerAction();
        return true;
    }

    private static bool SafeTriggerSecondary(UIMapElementActionButton self)
    {
        if (self == null || self.gameObject == null || !self.HasValidWorldSource())
            return false;
        self.TriggerSecondaryAction();
        return true;
    }

    /// <summary>Mobile / gamepad UI reads the same art the world button wires (prefab Image or SetButton… sprites).</summary>
    public Image GetWorldPrimaryIconImage()
    {
        // Looks for an Image on the wired sprite object, then under it including inactive
        // children. It ignores icons found by TouchActionIconUtil and returns null when nothing is
        // wired.
        if (gameObjectSpriteAction != null)
        {
            var img = gameObjectSpriteAction.GetComponent<Image>();
            if (img == null)
                img = gameObjectSpriteAction.GetComponentInChildren<Image>(true);
            if (img != null)
                return img;
        }

        return null;
    }

    public Image GetWorldSecondaryIconImage()
    {
        return ResolveSecondaryIconImage();
    }

    private Image ResolveSecondaryIconImage()
    {
        if (gameObjectSpriteActionSecondary != null)
        {
            var img = gameObjectSpriteActionSecondary.GetComponent<Image>();
            if (img == null)
                img = gameObjectSpriteActionSecondary.GetComponentInChildren<Image>(true);
            if (img != null)
                return img;
        }
        return null;
    }

    private void RefreshSecondaryButtonVisibility()
    {
        // Shown whenever there is a secondary callback and no channel. It does not recheck the
        // shortcut setting.
        bool show = funcActionSecondary != null && !isChanneling;
        if (gameObjectButtonActionSecondary != null)
            gameObjectButtonActionSecondary.SetActive(show);
    }

    private void CacheSecondaryLayoutIfNeeded()
    {
        // Runs once, on the first RefreshPosition, before any lift has moved the secondary. The
        // stored Y is relative to PrimaryButtonYDefault.
        if (secondaryLayoutCached || gameObjectButtonActionSecondary == null)
            return;
        Vector3 lp = gameObjectButtonActionSecondary.transform.localPosition;
        secondaryOffsetX = lp.x;
        secondaryOffsetYFromPrimary = lp.y - PrimaryButtonYDefault;
        secondaryLayoutCached = true;
    }

    public void ClearSecondaryAction()
    {
        // Hides the secondary button, drops its sprite and callback, and turns off its shortcut.
        SetButtonSecondary(null, null, false, true);
    }

    internal void TriggerSecondaryAction()
    {
        // Ignored while channeling. Otherwise the guest gate applies unless guest actions are
        // allowed.
        if (isChanneling || funcActionSecondary == null)
            return;
        if (!allowGuestAction && GuestGate.Block("world_action"))
            return;
        funcActionSecondary.Invoke();
    }

    public void SetShortcutKey(string keyLabel)
    {
        // Sets the primary key label and makes it visible. Legacy Text takes precedence over
        // TextMeshProUGUI.
        if (gameObjectShortcutInfo == null)
            return;
        gameObjectShortcutInfo.SetActive(true);
        var legacy = gameObjectShortcutInfo.GetComponentInChildren<Text>(true);
        if (legacy != null)
        {
            legacy.text = keyLabel;
            return;
        }
        var tmp = gameObjectShortcutInfo.GetComponentInChildren<TextMeshProUGUI>(true);
        if (tmp != null)
        {
            tmp.text = keyLabel;
        }
    }

    public void StartChannel(float duration, Action onComplete, bool keepActionButtonVisible = false)
    {
        // StopChannel first drops any running channel's callback without invoking it. A duration
        // of 0 or less becomes 0.01, so at about 60 fps the first tick clamps progress to 1 and
        // completes. The bar shows 0% immediately.
        StopChannel();
        isChanneling = true;
        keepActionButtonDuringChannel = keepActionButtonVisible;
        channelDuration = Mathf.Max(0.01f, duration);
        channelElapsed = 0f;
        onChannelComplete = onComplete;
        EnsureInitialProgressBarY();
        ApplyChannelProgressVisual(0f);
        NotifyWorldActionChromeChanged();
    }

    public void StopChannel()
    {
        // The primary button is re-shown even without a callback. For plant sources, the next
        // RefreshProgressBar hides it again if there is none. Listeners are notified only if a
        // channel was actually running.
        bool wasChanneling = isChanneling;
        isChanneling = false;
        channelElapsed = 0f;
        onChannelComplete = null;
        keepActionButtonDuringChannel = false;
        if (goProgressBarContainer != null)
            goProgressBarContainer.SetActive(false);
        ResetProgressBarPositions();
        if (gameObjectButtonAction != null)
            gameObjectButtonAction.SetActive(true);
        RefreshSecondaryButtonVisibility();
        if (goProgressBarText != null)
            goProgressBarText.SetActive(false);
        if (wasChanneling)
            NotifyWorldActionChromeChanged();
    }

    private void EnsureInitialProgressBarY()
    {
        CacheProgressBarLayoutIfNeeded();
    }

    private void ApplyChannelProgressVisual(float progress)
    {
        // With the button kept visible, the bars stay in their authored slot. Otherwise they are
        // lifted. The secondary is hidden every tick.
        EnsureInitialProgressBarY();
        if (goProgressBarContainer != null)
            goProgressBarContainer.SetActive(true);
        if (keepActionButtonDuringChannel)
            ResetProgressBarPositions();
        else
            ApplyLiftedProgressBarPositions();
        if (gameObjectButtonAction != null)
            gameObjectButtonAction.SetActive(keepActionButtonDuringChannel);
        if (gameObjectButtonActionSecondary != null)
            gameObjectButtonActionSecondary.SetActive(false);
        if (goProgressBar != null)
        {
            var progressBarImage = goProgressBar.GetComponent<UnityEngine.UI.Image>();
            if (progressBarImage != null)
            {
                progressBarImage.fillAmount = progress;
            }
            else
            {
                RectTransform progressBarRect = goProgressBar.GetComponent<RectTransform>();
                if (progressBarRect != null)
                    progressBarRect.localScale = new Vector3(progress, 1f, 1f);
            }
        }
        if (goProgressBarText != null)
        {
            goProgressBarText.SetActive(true);
            // Channel text shows only the rounded percentage. For example, 0.333 shows "33%".
            int percentage = Mathf.RoundToInt(progress * 100f);
            string text = percentage + "%";
            var textComponent = goProgressBarText.GetComponent<TextMeshProUGUI>();
            if (textComponent != null)
            {
                textComponent.text = text;
            }
            else
            {
                var legacyText = goProgressBarText.GetComponent<Text>();
                if (legacyText != null)
                    legacyText.text = text;
            }
        }
    }

    /// <summary>
    /// Lets this button's actions run for guest players.
    /// </summary>
    public void SetAllowGuestAction(bool allow)
    {
        allowGuestAction = allow;
    }

    internal void TriggerAction()
    {
        // During a channel, only the primary callback can run, still behind the guest gate, and
        // there is no Button fallback.
        if (isChanneling)
        {
            if (funcAction != null)
            {
                if (!allowGuestAction && GuestGate.Block("world_action"))
                    return;
                funcAction();
            }
            return;
        }
        // Outside a channel the guest gate is checked first. Then the callback runs, or, if there
        // is none, the primary Button's onClick listeners are invoked.
        if (!allowGuestAction && GuestGate.Block("world_action"))
            return;
        if (funcAction != null)
        {
            funcAction();
            return;
        }
        if (gameObjectButtonAction != null)
        {
            var btn = gameObjectButtonAction.GetComponent<Button>()
                      ?? gameObjectButtonAction.GetComponentInChildren<Button>(true);
            if (btn != null)
                btn.onClick.Invoke();
        }
    }

    internal void HideDelete()
    {
        // The pending channel callback is discarded, and the widget leaves the registry and the
        // sticky focus before it is destroyed. OnDestroy repeats the removal, and List.Remove
        // simply returns false the second time.
        StopChannel();
        DestroyLegacyPrimaryDuplicate();
        All.Remove(this);
        if (s_stickyFocus == this)
            s_stickyFocus = null;
        NotifyWorldActionChromeChanged();
        Destroy(gameObject);
    }
    
    void OnDestroy()
    {
        // Covers destruction that does not go through HideDelete, such as a scene unload, keeping
        // the registry and sticky focus free of this instance.
        isChanneling = false;
        onChannelComplete = null;
        DestroyLegacyPrimaryDuplicate();
        All.Remove(this);
        if (s_stickyFocus == this)
            s_stickyFocus = null;
        NotifyWorldActionChromeChanged();
    }

    private void DestroyLegacyPrimaryDuplicate()
    {
        if (gameObjectButtonActionDuplicate == null)
            return;
        Destroy(gameObjectButtonActionDuplicate);
        gameObjectButtonActionDuplicate = null;
    }

    private int GetFocusPriorityScore(float facingSign = 0f)
    {
        // Tiers: plant with padlock available 300, fertilize 280, other plant 260, resource 240,
        // chest, craft table, market or pet storage 220, character 210, wild pet 150, else 100.
        // Bonuses: GPS +90, facing +8, both actions +5. Example: a wild pet under the GPS marker
        // scores 240 and ties a resource, so distance decides.
        if (gameObjectSource == null)
            return 0;
        int score;
        var plant = gameObjectSource.GetComponentInChildren<PlayerPlant>();
        if (plant != null)
        {
            if (plant.CanShowLockButton())
                score = 300;
            else if (plant.CanShowFertilizeButton())
                score = 280;
            else
                score = 260;
        }
        else if (gameObjectSource.GetComponent<InteractiveNaturalResource>() != null)
        {
            score = 240;
        }
        else if (gameObjectSource.GetComponent<InteractivePublicChest>() != null
                 || gameObjectSource.GetComponent<InteractiveCraftTable>() != null
                 || gameObjectSource.GetComponent<InteractiveMarketplace>() != null
                 || gameObjectSource.GetComponent<InteractivePetStorage>() != null)
        {
            score = 220;
        }
        else if (gameObjectSource.GetComponent<CharacterContainer>() != null)
        {
            score = 210;
        }
        else if (IsWildPetPrimary())
        {
            score = 150;
        }
        else
        {
            score = 100;
        }

        if (IsQuestUiGpsPointingAtThis())
            score += FocusGpsBoost;

        // Facing-aware tiebreak: when its X relative to the player is in the facing direction,
        // bump a few points so deliberately facing a candidate wins a close contest. The
        // bias is small (FocusFacingBoost=8) — only enough to break close ties.
        if (facingSign != 0f && CharacterContainer.Mine != null)
        {
            float dx = gameObjectSource.transform.position.x - CharacterContainer.Mine.transform.position.x;
            // Candidates within 0.15 units horizontally of the player get no facing bonus, so
            // objects almost straight above or below are not biased by turning.
            if (Mathf.Abs(dx) > 0.15f && Mathf.Sign(dx) == facingSign)
                score += FocusFacingBoost;
        }

        // Primary+secondary in one canvas stack: small bump.
        if (IsPrimaryEEligible() && IsSecondaryFEligible())
            score += 5;

        return score;
    }

    /// <summary>
    /// True when the active tracked-quest / target UI rect maps to this world label.
    /// Lets the GPS marker win focus priority so the player can confirm what the HUD points at.
    /// </summary>
    private bool IsQuestUiGpsPointingAtThis()
    {
        // True when the resolved GPS rect is the primary button, the secondary button or this
        // widget's root, or lies under one of them.
        if (!QuestUiGpsTargetResolver.TryResolve(out var uiTarget) || uiTarget.rect == null)
            return false;

        var tr = uiTarget.rect;
        if (gameObjectButtonAction != null)
        {
            if (tr == gameObjectButtonAction.transform || tr.IsChildOf(gameObjectButtonAction.transform))
                return true;
        }
        if (gameObjectButtonActionSecondary != null)
        {
            if (tr == gameObjectButtonActionSecondary.transform
                || tr.IsChildOf(gameObjectButtonActionSecondary.transform))
                return true;
        }
        return tr == transform || tr.IsChildOf(transform);
    }

    // Focus picking – tuning knobs:
    //   * Sticky focus holds against marginally-better candidates (so the gamepad X-button target
    //     doesn't jump between two near-equal candidates every frame).
    //   * Facing bonus lets the player flip focus by turning, small enough that priority rules win.
    private const float FocusStickySeconds = 0.45f;
    /// <summary>
    /// The slack of 30 exceeds the facing and both-action bonuses combined (8 + 5 = 13), so those
    /// alone never break stickiness. It also covers the 20-point gaps between plant tiers, while
    /// the GPS boost of 90 overrides it.
    /// </summary>
    private const int FocusStickyScoreSlack = 30;
    private const int FocusGpsBoost = 90;
    private const int FocusFacingBoost = 8;

    /// <summary>
    /// Shared by all instances. The focus is cleared when its widget is removed, and its hold
    /// expires at the unscaled time stored in s_stickyFocusUntil.
    /// </summary>
    private static UIMapElementActionButton s_stickyFocus = null;
    private static float s_stickyFocusUntil;
    private static bool s_touchHudDirty = true;
    private static long s_lastTouchHudSignature = long.MinValue;

    /// <summary>
    /// Opaque grey tint applied to icons that are not marked full colour.
    /// </summary>
    private static readonly Color SilhouetteIconColor = new Color(
        0.254717f,
        0.254717f,
        0.254717f,
        1f);
}

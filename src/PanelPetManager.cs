/*
 * Shows one selected pet: its level, a grid of foods to feed it, and either a Friendly bar with a
 * capture button (wild pet) or an XP bar with a skill-point list (owned team pet). ShowWithPet
 * stores the pet and calls Refresh, which rebuilds every section from that pet. Server replies for
 * XP gains and skill allocation call Refresh again when they name the pet on screen. Feed, capture
 * and skill clicks only send requests through Engine.Main.SendClass, and local data changes when
 * replies arrive. Hiding clears the current pet, and food tiles are pooled and reused across
 * refreshes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// Panel that shows pet details and feeding interface
/// </summary>
public class PanelPetManager : PanelBase
{
    /// <summary>
    /// Assigned in Awake before base.Awake runs. A second instance would overwrite it.
    /// </summary>
    public static PanelPetManager Instance;

    /// <summary>
    /// May carry either a TextMeshProUGUI or a legacy Text; Refresh tries TMP first.
    /// </summary>
    public GameObject goLevel;
    /// <summary>
    /// Parent of the pooled food tiles. Start deletes whatever children the prefab shipped with, so
    /// the pool list and the container start out empty together.
    /// </summary>
    public GameObject goContainerFoodItems;

    /// <summary>
    /// These four objects are toggled by ownership in Refresh: the Friendly pair shows for wild
    /// pets, the XP pair for owned ones.
    /// </summary>
    public GameObject goContainerFriendlyProgressBar;
    public GameObject goFriendlyProgressBarLabel;
    public GameObject goContainerXpProgressBar;
    public GameObject goXpProgressBarLabel;
    /// <summary>
    /// Shown only for wild pets. It is faded rather than disabled below 100% Friendly, so a click
    /// still reaches OnCaptureClicked, which then reports the feeding hint.
    /// </summary>
    public GameObject goCaptureButton;

    /// <summary>
    /// Alpha used while Friendly is under 100; full alpha is 1.
    /// </summary>
    private const float CaptureButtonLockedAlpha = 0.4f;

    [Header("Owned pet skills (wire in inspector)")]
    public GameObject goContainerSkills;
    /// <summary>
    /// Parent of the skill rows. It is emptied and refilled on every RefreshSkillsPanel.
    /// </summary>
    public Transform skillsContent;
    public UISkillRow skillRowPrefab;
    public TextMeshProUGUI skillsHeaderLabel;

    /// <summary>
    /// Null while the panel is hidden. Refresh and the click and reply handlers check it before
    /// doing anything.
    /// </summary>
    private PetContainer currentPet;
    /// <summary>
    /// Set once a listener has been attached, so the button lookup is not repeated on every
    /// refresh.
    /// </summary>
    private bool _captureButtonWired;
    public PetContainer CurrentPet => currentPet;

    protected override void Awake()
    {
        BootLog.Info("PanelPetManager.Awake begin");
        // Set before base.Awake so the reference exists even if the base setup reaches for it.
        Instance = this;
        base.Awake();
        // Hidden here and again in Start so the panel never shows until ShowWithPet is called.
        Hide();
        BootLog.Info("PanelPetManager.Awake done");
    }

    void Start()
    {
        Hide();

        // Clean up any persistent food item instances from the prefab
        if (goContainerFoodItems != null)
        {
            UtilsUnity.DeleteAllChildren(goContainerFoodItems);
        }
    }

    /// <summary>
    /// Entry point for opening the panel. A null pet is logged and ignored, leaving any previous
    /// pet and visibility unchanged.
    /// </summary>
    public void ShowWithPet(PetContainer pet)
    {
        if (pet == null)
        {
            Debug.LogWarning("PanelPetManager: Cannot show panel with null pet");
            return;
        }

        currentPet = pet;
        // Refresh runs before Show so the panel is already filled with the new pet's data when it
        // becomes visible.
        Refresh();
        Show();
    }

    public void Refresh()
    {
        if (currentPet == null) return;

        bool owned;

        // Update pet level display
        if (goLevel != null)
        {
            string levelText = currentPet.GetLevel().ToString();
            var levelTMP = goLevel.GetComponent<TextMeshProUGUI>();
            if (levelTMP != null)
            {
                levelTMP.text = levelText;
            }
            else
            {
                var levelText_Legacy = goLevel.GetComponent<Text>();
                if (levelText_Legacy != null)
                    levelText_Legacy.text = levelText;
            }
        }

        // Refresh food items
        RefreshFoodItems();

        // Owned team pets: show level XP only (no Friendly / capture).
        owned = currentPet.IsOwnedTeamPet();

        // Each toggle is skipped when its reference is not wired, so a partly configured prefab
        // still works.
        if (goContainerFriendlyProgressBar != null)
            goContainerFriendlyProgressBar.SetActive(!owned);
        if (goFriendlyProgressBarLabel != null)
            goFriendlyProgressBarLabel.SetActive(!owned);
        if (goContainerXpProgressBar != null)
            goContainerXpProgressBar.SetActive(owned);
        if (goXpProgressBarLabel != null)
            goXpProgressBarLabel.SetActive(owned);
        // The button is only hidden here for owned pets. For wild pets RefreshCaptureButton
        // activates it and sets its state.
        if (goCaptureButton != null && owned)
            goCaptureButton.SetActive(false);

        if (!owned)
            RefreshFriendlyProgressBar();
        else
            RefreshXpProgressBar();

        // Called for both kinds of pet so the skills container is also hidden when switching from
        // an owned pet to a wild one.
        RefreshSkillsPanel(owned);
    }

    /// <summary>
    /// Candidates are built in order: usual foods, favorite foods, then (for owned pets) every
    /// owned vegetable or fruit. They are reduced to one entry per sprite_id and sorted by
    /// preference rank, then by owned quantity descending. For example, favorite sprite 7 with 0
    /// owned, usual sprite 3 with 5 owned and other sprite 9 with 12 owned end up ordered 7, 3, 9.
    /// </summary>
    private void RefreshFoodItems()
    {
        if (goContainerFoodItems == null) return;

        bool ownedPet = currentPet != null && currentPet.IsOwnedTeamPet();

        var displayItems = new List<GdbCharacterInventoryItem>();

        // Pet preferred foods (same for wild capture + owned team pets).
        if (currentPet?.petData?.UsualFoodItems != null)
            displayItems.AddRange(currentPet.petData.UsualFoodItems.Where(i => i != null));
        if (currentPet?.petData?.FavFoodItems != null)
            displayItems.AddRange(currentPet.petData.FavFoodItems.Where(i => i != null));

        // Owned pet: any vegetable/fruit the player owns (not limited to pet preferences).
        if (ownedPet)
        {
            var account = Engine.GetAccount();
            if (account?.ItemsInventory != null)
            {
                foreach (var inv in account.ItemsInventory)
                {
                    if (inv == null) continue;
                    var itemSettings = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(inv.type, inv.sprite_id);
                    if (itemSettings == null) continue;
                    if (itemSettings.itemType != InventoryItemTypeEnum.Vegetable && itemSettings.itemType != InventoryItemTypeEnum.Fruit)
                        continue;
                    // Skips any sprite already listed, whatever its quantity, so a preferred food
                    // keeps its petData entry.
                    if (!displayItems.Any(f => f != null && f.sprite_id == inv.sprite_id))
                        displayItems.Add(inv);
                }
            }
        }

        // Fallback: any vegetable/fruit owned, no duplicates per sprite_id.
        if (displayItems.Count == 0)
        {
            // For an owned pet this repeats the filter of the loop above, so it can only add items
            // for a wild pet that has no preferred foods.
            var account = Engine.GetAccount();
            if (account?.ItemsInventory != null)
            {
                foreach (var inv in account.ItemsInventory)
                {
                    if (inv == null) continue;
                    var itemSettings = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(inv.type, inv.sprite_id);
                    if (itemSettings == null) continue;
                    if (itemSettings.itemType == InventoryItemTypeEnum.Vegetable
                        || itemSettings.itemType == InventoryItemTypeEnum.Fruit)
                        displayItems.Add(inv);
                }
            }
        }

        // Read once and used both for the sort key and for the quantities shown on each tile.
        var player = Engine.GetAccount();
        // GroupBy keeps the first entry per sprite_id in list order, so petData entries win over
        // inventory entries for the same sprite.
        displayItems = displayItems
            .Where(i => i != null)
            .GroupBy(i => i.sprite_id)
            .Select(g => g.First())
            .OrderBy(i => GetFeedPreferenceRank(i.sprite_id))
            .ThenByDescending(i =>
            {
                // An empty type is treated as "resource" here, when building tiles, and in
                // GetFavoriteFoodHint, so quantity lookups and settings lookups use the same key.
                string invType = string.IsNullOrEmpty(i.type) ? "resource" : i.type;
                return player == null ? 0 : CommonUtilityInventory.GetTotalItemQuantity(player.ItemsInventory, invType, i.sprite_id);
            })
            .ToList();

        // Hide previously active items
        foreach (var item in pooledFoodItems)
        {
            // Every pooled tile is hidden first. Only the first itemsToShow are reactivated below,
            // so tiles beyond the new count stay hidden.
            if (item != null)
                item.SetActive(false);
        }

        // Show items (limit to 12)
        int itemsToShow = Mathf.Min(12, displayItems.Count);

        // At most 12 tiles are shown. With 15 candidates, the 3 lowest in the sort order are
        // dropped.
        for (int i = 0; i < itemsToShow; i++)
        {
            GameObject foodItem;

            // Reuse from pool or create new one
            if (i < pooledFoodItems.Count)
            {
                // Tile i of the pool is reused for candidate i, so the pool only grows when a list
                // is longer than any earlier one.
                foodItem = pooledFoodItems[i];
                foodItem.SetActive(true);
            }
            else
            {
                foodItem = GameObject.Instantiate(RessourcesManager.Main.UIInventoryItem);
                foodItem.transform.SetParent(goContainerFoodItems.transform);
                // Scale is reset after parenting so the tile is not left with a scale carried over
                // from the canvas transform.
                foodItem.transform.localScale = Vector3.one;
                pooledFoodItems.Add(foodItem);
            }

            var item = displayItems[i];
            if (item == null)
            {
                foodItem.SetActive(false);
                continue;
            }

            string invType = string.IsNullOrEmpty(item.type) ? "resource" : item.type;
            // Count displayed on the tile, summed across all inventory entries for this type and
            // sprite.
            int invQty = player != null ? CommonUtilityInventory.GetTotalItemQuantity(player.ItemsInventory, invType, item.sprite_id) : 0;

            string feedContextLine = GetFeedEffectLine(item.sprite_id, ownedPet);

            string feedButtonLabel = GetFeedButtonLabel(item.sprite_id, ownedPet);
            // The request always offers one unit. Type and metadata are normalised so they are
            // never null or empty.
            var tempItem = new GdbCharacterInventoryItem
            {
                type = invType,
                sprite_id = item.sprite_id,
                quantity = 1,
                metadata = item.metadata ?? ""
            };

            var uiInventoryItemComponent = foodItem.GetComponent<UIInventoryItem>();
            uiInventoryItemComponent.Setup(tempItem.type, invQty, tempItem.sprite_id, tempItem.metadata, hasBackground: true);
            uiInventoryItemComponent.SetupFeedContext(1, feedContextLine);

            // The click handler returns false when nothing was sent and true once a feed request
            // has gone out. It works on currentPet at click time, not the pet the tile was built
            // for.
            uiInventoryItemComponent.SetupButtonAction(RessourcesManager.Main.SPRITE_MAKE_ACTION_HAND_CIRCLED, (gameObject) =>
            {
                if (currentPet == null) return false; // Prevent action if pet is null

                var account = Engine.GetAccount();
                // Quantity is re-read at click time because the count shown on the tile can be
                // stale by then.
                int owned = account != null ? CommonUtilityInventory.GetTotalItemQuantity(account.ItemsInventory, tempItem.type, tempItem.sprite_id) : 0;
                if (owned < 1)
                {
                    CanvasInterface.Instance?.AddCanalMessage("You don't have this food.", EnumCanalMessageType.ERROR);
                    return false;
                }

                // The guest check runs after the inventory check, so a guest without the food sees
                // the missing-food message instead.
                if (GuestGate.Block("pet_feed")) return false;

                // Owned pets are identified by OwnedPetUuid with an empty petId. Wild pets are
                // identified by their DBId as a string.
                if (currentPet.IsOwnedTeamPet())
                {
                    Engine.Main.SendClass(new CTSFeedPet
                    {
                        foodGiven = tempItem,
                        ownedPetUuid = currentPet.OwnedPetUuid,
                        petId = ""
                    });
                }
                else
                {
                    Engine.Main.SendClass(new CTSFeedPet
                    {
                        foodGiven = tempItem,
                        petId = currentPet.DBId.ToString()
                    });
                }
                return true;
            }, feedButtonLabel);

            // Hide coin icon for food items (they're not purchasable items in this context)
            if (uiInventoryItemComponent.goIconCoins != null)
            {
                uiInventoryItemComponent.goIconCoins.SetActive(false);
            }
        }
    }

    /// <summary>Lower = more preferred (fav=0, usual=1, other food=2).</summary>
    private int GetFeedPreferenceRank(int spriteId)
    {
        // Favorite is tested first, so a sprite listed as both favorite and usual ranks 0.
        if (IsFavFood(spriteId)) return 0;
        if (IsUsualFood(spriteId)) return 1;
        return 2;
    }

    private bool IsFavFood(int spriteId)
    {
        var fav = currentPet?.petData?.FavFoodItems;
        return fav != null && fav.Any(i => i != null && i.sprite_id == spriteId);
    }

    private bool IsUsualFood(int spriteId)
    {
        // Makes favorite and usual mutually exclusive, matching GetFeedPreferenceRank.
        if (IsFavFood(spriteId)) return false;
        var usual = currentPet?.petData?.UsualFoodItems;
        return usual != null && usual.Any(i => i != null && i.sprite_id == spriteId);
    }

    /// <summary>
    /// Owned pets gain XP and wild pets gain Friendly. The label text is chosen by the same
    /// favorite, then usual, then other order as the rank.
    /// </summary>
    private string GetFeedButtonLabel(int spriteId, bool ownedPet)
    {
        if (IsFavFood(spriteId))
            return ownedPet ? "2× XP" : "+25%";
        if (IsUsualFood(spriteId))
            return ownedPet ? "XP" : "+5%";
        return ownedPet ? "~XP" : "-";
    }

    /// <summary>
    /// Longer description passed to the tile's feed context line, following the same three cases as
    /// the button label.
    /// </summary>
    private string GetFeedEffectLine(int spriteId, bool ownedPet)
    {
        if (IsFavFood(spriteId))
            return ownedPet ? "Favorite · 2× pet XP" : "Favorite · +25% Friendly";
        if (IsUsualFood(spriteId))
            return ownedPet ? "Usual · 1× pet XP" : "Usual · +5% Friendly";
        return ownedPet ? "Other food · 0.35× pet XP" : "No Friendly gain";
    }

    // --- Owned pet skills (per pet, no respec) ---

    private void RefreshSkillsPanel(bool owned)
    {
        // Toggled before the guard below, so the container is hidden for wild pets even though
        // nothing else runs.
        if (goContainerSkills != null)
            goContainerSkills.SetActive(owned);

        if (!owned || skillsContent == null || skillRowPrefab == null || currentPet == null)
            return;

        // Skill data comes from the owned-pet row, not from the PetContainer. Without a row
        // nothing is rebuilt.
        var row = OwnedPetsManager.Instance?.Find(currentPet.OwnedPetUuid);
        if (row == null)
            return;

        var spent = PetSkillCatalog.ParseSkillsJson(row.skills_json);
        int earned = PetProgressionCatalog.TotalSkillPointsForLevel(row.GetLevel());
        // Available points are the points earned for the row's level minus the points spent,
        // floored at zero. For example, 6 earned and 4 spent leaves 2.
        int sp = System.Math.Max(0, earned - PetSkillCatalog.GetSpent(spent));

        if (skillsHeaderLabel != null)
            skillsHeaderLabel.text = $"{Translate.Get("Pet skills")} · {sp} {Translate.Get("pts left")} ({Translate.Get("no respec")})";

        // Removes rows from the previous refresh before spawning the new ones.
        UiListUtil.Clear(skillsContent, skillRowPrefab);

        string petUuid = row.uuid;
        // Skills are listed by category, then alphabetically by display name.
        foreach (var def in PetSkillCatalog.All()
                     .OrderBy(s => (int)s.category)
                     .ThenBy(s => s.displayName))
        {
            // A skill missing from the spent map leaves pts at 0.
            spent.TryGetValue(def.id, out int pts);
            // Upgrading needs a free point and the skill below its maxPoints. For example, 3/3
            // stays locked even with points left.
            bool canUp = sp > 0 && pts < def.maxPoints;
            var uiRow = UiListUtil.Spawn(skillsContent, skillRowPrefab);
            if (uiRow == null) continue;
            // Copied into locals so each row's click sends the skill id and pet uuid captured at
            // this refresh.
            string sid = def.id;
            uiRow.Bind(
                $"<b>{UiCatalogLoc.PetSkill(def.id, def.displayName)}</b> {pts}/{def.maxPoints}",
                def.description,
                pts,
                canUp,
                () =>
                {
                    // Sends one point. The row does not change until the server reply reaches
                    // OnAllocatePetSkill.
                    Engine.Main?.SendClass(new CTSAllocatePetSkillPoint
                    {
                        OwnedPetUuid = petUuid,
                        SkillId = sid,
                        PointsToAdd = 1
                    });
                });
        }
    }

    public void OnOwnedPetXp(STCOwnedPetXp data)
    {
        if (data == null) return;
        // Only "combat_win" and "combat_loss" get extra wording; any other reason shows the plain
        // gain.
        string xpMsg = data.Reason == "combat_win"
            ? $"Pet XP +{data.XpAdded} (victory!)"
            : data.Reason == "combat_loss"
                ? $"Pet XP +{data.XpAdded} (fought hard)"
                : $"Pet XP +{data.XpAdded}";
        CanvasInterface.Instance?.AddCanalMessage(xpMsg, EnumCanalMessageType.INFO_GAME);

        var row = OwnedPetsManager.Instance?.Find(data.OwnedPetUuid);
        if (row != null)
        {
            // Updates the cached row so RefreshXpProgressBar reads the new total and level.
            row.xp = data.XpTotal;
            row.current_hp = data.CurrentHP;
        }

        // Only refreshes when the reply concerns the pet currently displayed.
        if (currentPet != null && currentPet.OwnedPetUuid == data.OwnedPetUuid)
            Refresh();
    }

    public void OnAllocatePetSkill(STCAllocatePetSkillPoint data)
    {
        if (data == null) return;
        if (!data.Success)
        {
            CanvasInterface.Instance?.AddCanalMessage(data.Error ?? "Skill allocate failed", EnumCanalMessageType.ERROR);
            return;
        }
        // Refresh re-parses row.skills_json; this handler does not change the row itself.
        if (currentPet != null && currentPet.OwnedPetUuid == data.OwnedPetUuid)
            Refresh();
    }

    private void RefreshFriendlyProgressBar()
    {
        // Friendly is on a 0 to 100 scale. For example, 62.4 gives a fill of 0.624 and the label
        // "62%".
        float friendlyPercent = currentPet?.petData?.FriendlyPercentage ?? 0f;

        if (goContainerFriendlyProgressBar != null)
        {
            var fillImage = goContainerFriendlyProgressBar.GetComponent<Image>();
            // Falls back to the first Image found in children when the container has no Image of
            // its own.
            if (fillImage == null)
                fillImage = goContainerFriendlyProgressBar.GetComponentInChildren<Image>();
            if (fillImage != null)
                fillImage.fillAmount = Mathf.Clamp01(friendlyPercent / 100f);
        }

        SetProgressBarLabel(goFriendlyProgressBarLabel, Mathf.RoundToInt(friendlyPercent) + "%");
        // Capture is unlocked at 100 or above.
        RefreshCaptureButton(friendlyPercent >= 100f);
    }

    private void RefreshCaptureButton(bool canCapture)
    {
        if (goCaptureButton == null)
            return;

        // Always activated and left interactable, so a locked button can still explain why it
        // cannot capture.
        goCaptureButton.SetActive(true);
        EnsureCaptureButtonWired();

        var group = goCaptureButton.GetComponent<CanvasGroup>();
        if (group == null)
            group = goCaptureButton.AddComponent<CanvasGroup>();

        group.alpha = canCapture ? 1f : CaptureButtonLockedAlpha;
        group.interactable = true;
        group.blocksRaycasts = true;

        // Passes the builder method instead of fixed text, so the tooltip reflects Friendly at the
        // time the builder runs.
        TooltipSourceHandler.BindDynamic(goCaptureButton, BuildCaptureTooltip, KeyCode.None, TooltipPlacement.AboveCursor);
    }

    private void EnsureCaptureButtonWired()
    {
        if (_captureButtonWired || goCaptureButton == null)
            return;

        // Searches inactive children too. If no Button is found the flag stays false and the
        // lookup is retried on the next refresh.
        var button = goCaptureButton.GetComponent<Button>();
        if (button == null)
            button = goCaptureButton.GetComponentInChildren<Button>(true);
        if (button != null)
        {
            // Removing before adding prevents the handler from being attached twice.
            button.onClick.RemoveListener(OnCaptureClicked);
            button.onClick.AddListener(OnCaptureClicked);
            _captureButtonWired = true;
        }
    }

    private string BuildCaptureTooltip()
    {
        float friendlyPercent = currentPet?.petData?.FriendlyPercentage ?? 0f;
        if (friendlyPercent >= 100f)
        {
            return TooltipStyle.JoinLines(
                TooltipStyle.TitleLine("Capture"),
                TooltipStyle.Hint("Friendly is full - catch this pet!"));
        }

        string favoriteFood = GetFavoriteFoodHint();
        return TooltipStyle.JoinLines(
            TooltipStyle.TitleLine("Capture"),
            TooltipStyle.Hint(favoriteFood));
    }

    /// <summary>
    /// Uses the first favorite food that has item settings, with its name localised through
    /// UiCatalogLoc. If none qualifies, a generic hint is returned.
    /// </summary>
    private string GetFavoriteFoodHint()
    {
        string favoriteFoodName = null;
        var favFoods = currentPet?.petData?.FavFoodItems;
        if (favFoods != null)
        {
            for (int i = 0; i < favFoods.Length; i++)
            {
                var food = favFoods[i];
                if (food == null)
                    continue;

                var setting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(
                    string.IsNullOrEmpty(food.type) ? "resource" : food.type,
                    food.sprite_id);
                if (setting == null)
                    continue;

                favoriteFoodName = UiCatalogLoc.Item(setting);
                break;
            }
        }

        if (!string.IsNullOrEmpty(favoriteFoodName))
            return $"Feed {favoriteFoodName} (favorite) until Friendly reaches 100%";

        return "Feed its favorite food until Friendly reaches 100%";
    }

    private void RefreshXpProgressBar()
    {
        if (goContainerXpProgressBar == null || currentPet == null) return;

        // Falls back to the pet's own level when no owned row exists; XP is then taken as 0.
        var row = OwnedPetsManager.Instance?.Find(currentPet.OwnedPetUuid);
        int xp = row != null ? row.xp : 0;
        int level = row != null ? row.GetLevel() : currentPet.GetLevel();
        int xpStart = GameFormula.GetXPForLevel(level);
        int xpNext = GameFormula.GetXPForNextLevel(level);
        // The range is floored at 1 to avoid dividing by zero. For example, a level starting at
        // 100 XP with the next at 250 and 160 XP held gives a range of 150, a fill of 0.4 and the
        // label "60 / 150 XP".
        int xpRange = System.Math.Max(1, xpNext - xpStart);
        float fill = Mathf.Clamp01((xp - xpStart) * 1f / xpRange);

        var fillImage = FindProgressBarFill(goContainerXpProgressBar);
        if (fillImage != null)
            fillImage.fillAmount = fill;

        int xpInLevel = System.Math.Max(0, xp - xpStart);
        SetProgressBarLabel(goXpProgressBarLabel, xpInLevel + " / " + xpRange + " XP");
    }

    /// <summary>
    /// TMP text is preferred; a legacy Text is used only when no TMP component exists.
    /// </summary>
    private static void SetProgressBarLabel(GameObject goLabel, string text)
    {
        if (goLabel == null)
            return;

        var tmp = goLabel.GetComponent<TextMeshProUGUI>();
        if (tmp != null)
        {
            tmp.text = text;
            return;
        }

        var legacy = goLabel.GetComponent<Text>();
        if (legacy != null)
            legacy.text = text;
    }

    /// <summary>
    /// Tries in order: a direct child named MainProgressBar, the first Filled image including
    /// inactive children, then the last Image found.
    /// </summary>
    private static Image FindProgressBarFill(GameObject container)
    {
        if (container == null)
            return null;

        var main = container.transform.Find("MainProgressBar");
        if (main != null)
        {
            var imgMain = main.GetComponent<Image>();
            if (imgMain != null)
                return imgMain;
        }

        var images = container.GetComponentsInChildren<Image>(true);
        for (int i = 0; i < images.Length; i++)
        {
            if (images[i] != null && images[i].type == Image.Type.Filled)
                return images[i];
        }

        return images != null && images.Length > 0 ? images[images.Length - 1] : null;
    }

    private void OnCaptureClicked()
    {
        // The guest check comes first, then the pet must be alive, wild and present.
        if (GuestGate.Block("pet_capture")) return;
        if (currentPet == null || currentPet.IsDead() || currentPet.IsOwnedTeamPet()) return;
        float friendly = currentPet.petData?.FriendlyPercentage ?? 0f;
        if (friendly < 100f)
        {
            // Below 100% Friendly the click only shows the feeding hint, posted as an error.
            CanvasInterface.Instance?.AddCanalMessage(GetFavoriteFoodHint(), EnumCanalMessageType.ERROR);
            return;
        }

        Engine.Main.SendClass(new CTSCapturePet
        {
            petId = currentPet.DBId.ToString()
        });

        // Hide the panel immediately - result will come from server
        Hide();
    }

    public override void OnHide()
    {
        base.OnHide();
        // Cleared after the base hide so later replies or clicks no longer target this pet.
        currentPet = null;
    }

    // Persistent prefab pool for food item GameObjects
    private List<GameObject> pooledFoodItems = new List<GameObject>();
}

/*
 * Runs the crafting-table panel: it lists the server-provided recipes for the current table type
 * and runs a timing mini-game in which a cursor sweeps back and forth across a bar with randomized
 * green and yellow zones. Clicking a recipe row checks ingredients, then starts the mini-game;
 * each hit in the green zone, or a lucky yellow hit, adds one step, and reaching the required step
 * count completes the craft. Completing a craft removes the scaled ingredients locally and sends a
 * crafted-item message, as does the pay-to-skip button. A miss ends the attempt. Whether the
 * mini-game is running is mirrored to the server as a crafting channel. The recipe list's scroll
 * position and per-recipe quantities are kept across list rebuilds while the panel stays open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelCraftingTable : PanelBase
{
    /// <summary>
    /// Singleton reference set in Awake; the static input query and other panels reach the live
    /// panel through it.
    /// </summary>
    public static PanelCraftingTable Instance;
    public GameObject goRecipesContainer;
    public GameObject goMiniGameContainer;
    public GameObject goMiniGameBar;
    public GameObject goMiniGameCursor;
    public GameObject goMiniGameGreenZone;
    public GameObject goMiniGameYellowZone;
    public GameObject goMiniGameRedZone;
    public GameObject goButtonCraft;
    public GameObject goButtonPayForCraft;
    public GameObject goTextPriceForInstantCraft;
    public GameObject goMiniGameResultText;
    public GameObject goPityCounterText;
    private bool isMiniGameActive = false;
    private bool craftMakingActionActive = false;
    /// <summary>
    /// Normalized cursor position on the bar, 0 at the left edge and 1 at the right; multiplied by
    /// BAR_WIDTH to get the pixel offset.
    /// </summary>
    private float cursorPosition = 0.5f;
    /// <summary>
    /// Speed in bar widths per second, set from the recipe rarity in StartMiniGame.
    /// </summary>
    private float cursorSpeed = 1.0f;
    private bool isMovingRight = true;
    private int currentCraftQuantity = 1;
    /// <summary>
    /// Number of successful steps needed to finish the current craft; 3 is the fallback used on
    /// reset and when the batch helper gives less than 1.
    /// </summary>
    private int craftStepsRequired = 3;
    /// <summary>
    /// Craft quantities chosen per recipe name, so a rebuilt list restores each row's quantity;
    /// cleared in OnHide, so they last only while the panel is open.
    /// </summary>
    private readonly Dictionary<string, int> rememberedCraftQtyByRecipe = new Dictionary<string, int>();
    /// <summary>
    /// Pixel width the cursor and zone positions are computed from; positions use this constant,
    /// not the bar's measured rect, so the bar graphic must match it.
    /// </summary>
    private const float BAR_WIDTH = 200f;
    /// <summary>
    /// Zone bounds in the same 0..1 space as cursorPosition; these defaults hold only until
    /// TeleportCursorAndReorganizeZones randomizes them.
    /// </summary>
    private float greenZoneStart = 0.4f;
    private float greenZoneEnd = 0.6f;
    private float yellowZoneStart = 0.3f;
    private float yellowZoneEnd = 0.7f;
    /// <summary>
    /// Green zone width as a fraction of the bar; yellowZoneExtension is how far the yellow zone
    /// reaches past each side of the green one.
    /// </summary>
    private float greenZoneWidth = 0.2f;
    private float yellowZoneExtension = 0.1f;
    private const float ZONE_MARGIN = 0f;
    private CraftingRecipe currentRecipe = null;
    /// <summary>
    /// Step count and percentage move together: craftProgress is craftStepsCompleted /
    /// craftStepsRequired * 100, or 0 after a failure.
    /// </summary>
    private int craftStepsCompleted = 0;
    private float craftProgress = 0f;
    /// <summary>
    /// Pending delayed reset; a new one always stops the old one first, so at most one reset is
    /// scheduled at a time.
    /// </summary>
    private Coroutine resetCoroutine;
    private List<CraftingRecipe> availableRecipes = new List<CraftingRecipe>();
    private CraftingTableType currentCraftingTableType = CraftingTableType.CraftingTable;
    private GameObject currentGameObjectCraftingTable = null;
    private ScrollRect recipesScrollRect;
    /// <summary>
    /// Saved vertical scroll of the recipe list, where 1 is the top and 0 the bottom, as
    /// ScrollRect's normalized position uses.
    /// </summary>
    private float savedRecipesScrollNormalizedY = 1f;
    private Coroutine applyRecipesScrollCoroutine;
    private static readonly Color PriceAffordableColor = Color.black;
    /// <summary>
    /// Price text colour when the player's money is below the instant-craft price, also used for
    /// the "Not enough money!" result.
    /// </summary>
    private static readonly Color PriceUnaffordableColor = new Color(1f, 0.48f, 0.48f, 1f);

    private enum CraftResult
    {
        Success,
        PartialSuccess,
        Failure
    }

    /// <summary>
    /// Lets other input code know that space, 'e' and joystick taps belong to the mini-game; true
    /// only when the panel is visible and a run is active.
    /// </summary>
    public static bool IsCraftMiniGameConsumingInput()
    {
        return Instance != null && !Instance.IsHidden() && Instance.isMiniGameActive;
    }
    protected override void Awake()
    {
        // Assigned before base.Awake and Hide, so Instance is already set when the base class and
        // the first hide run.
        Instance = this;
        base.Awake();
        Hide();
    }

    /// <summary>
    /// Wires the two buttons, puts the cursor at the bar's centre and builds the initial list;
    /// RemoveAllListeners keeps one handler per button even if Start runs against a reused prefab.
    /// </summary>
    void Start()
    {
        Hide();
        if (goButtonCraft != null)
        {
            Button craftButton = goButtonCraft.GetComponent<Button>();
            if (craftButton != null)
            {
                craftButton.onClick.RemoveAllListeners();
                craftButton.onClick.AddListener(() => OnCraftButtonClicked());
            }
            goButtonCraft.SetActive(false);
        }
        if (goButtonPayForCraft != null)
        {
            Button payForCraftButton = goButtonPayForCraft.GetComponent<Button>();
            if (payForCraftButton != null)
            {
                payForCraftButton.onClick.RemoveAllListeners();
                payForCraftButton.onClick.AddListener(() => OnPayForCraftButtonClicked());
            }
            // The tooltip text is built by a callback when it is shown, so it always reflects the
            // current price and the player's current money.
            TooltipSourceHandler.BindDynamic(goButtonPayForCraft, BuildPayForCraftTooltip, KeyCode.None, TooltipPlacement.AboveCursor);
            goButtonPayForCraft.SetActive(false);
        }
        if (goMiniGameBar != null)
        {
            goMiniGameBar.SetActive(true);
        }
        if (goMiniGameCursor != null)
        {
            goMiniGameCursor.SetActive(true);
            RectTransform cursorRect = goMiniGameCursor.GetComponent<RectTransform>();
            if (cursorRect != null)
            {
                // Left-edge anchors (x = 0 for min and max) make anchoredPosition.x a pixel offset
                // from the bar's left edge; 100 px is the centre for a 200 px bar.
                cursorRect.anchorMin = new Vector2(0f, cursorRect.anchorMin.y);
                cursorRect.anchorMax = new Vector2(0f, cursorRect.anchorMax.y);
                cursorRect.anchoredPosition = new Vector2(BAR_WIDTH / 2f, cursorRect.anchoredPosition.y);
                cursorPosition = 0.5f;
            }
        }
        if (goPityCounterText != null)
        {
            goPityCounterText.SetActive(false);
        }
        RefreshRecipes();
    }

    /// <summary>
    /// Each show rebuilds the list and fully resets the mini-game, so no run survives closing and
    /// reopening; the anvil table uses its own opening sound.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        MoveToScreenCenter();
        RefreshRecipes();
        ResetMiniGame();
        if (currentCraftingTableType == CraftingTableType.AnvilTable)
        {
            AudioManager.Instance.PlaySfx(EnumSfx.OPEN_CRAFTING_TABLE_ANVIL);
        }
        else
        {
            AudioManager.Instance.PlaySfx(EnumSfx.OPEN_CRAFTING_TABLE);
        }
    }

    /// <summary>
    /// The scroll is saved before the hide, so a later ShowWith for the same table can restore it;
    /// StopMiniGame also turns the server crafting channel off.
    /// </summary>
    public override void OnHide()
    {
        SaveRecipesScroll();
        rememberedCraftQtyByRecipe.Clear();
        AudioManager.Instance?.PlaySfx(EnumSfx.CLOSE_PANEL);
        base.OnHide();
        StopMiniGame();
    }

    /// <summary>
    /// A "same session" means the same table object and the same table type; only then is the saved
    /// scroll restored, otherwise the list opens at the top.
    /// </summary>
    public void ShowWith(CraftingTableType craftingTableType, GameObject goTarget)
    {
        bool sameRecipeSession =
            goTarget != null &&
            goTarget == currentGameObjectCraftingTable &&
            craftingTableType == currentCraftingTableType;

        // The scroll is captured only when the panel is already visible for the same table; when
        // hidden, the value saved by OnHide is kept.
        if (sameRecipeSession && !IsHidden())
        {
            SaveRecipesScroll();
        }

        currentCraftingTableType = craftingTableType;
        currentGameObjectCraftingTable = goTarget;
        Show();
        RefreshRecipes();
        // The scroll is applied by a coroutine one frame later, after the rebuilt rows have been
        // laid out.
        ScheduleApplyRecipesScroll(resetToTop: !sameRecipeSession);
    }

    /// <summary>
    /// Finds the ScrollRect above the recipe container lazily and caches it for later calls.
    /// </summary>
    private ScrollRect GetRecipesScrollRect()
    {
        if (recipesScrollRect == null && goRecipesContainer != null)
        {
            recipesScrollRect = goRecipesContainer.GetComponentInParent<ScrollRect>();
        }
        return recipesScrollRect;
    }

    private void SaveRecipesScroll()
    {
        ScrollRect sr = GetRecipesScrollRect();
        if (sr != null)
        {
            savedRecipesScrollNormalizedY = sr.verticalNormalizedPosition;
        }
    }

    private void ScheduleApplyRecipesScroll(bool resetToTop)
    {
        // Stops any earlier pending application, so two quick calls can't have an older one
        // overwrite the newer position.
        if (applyRecipesScrollCoroutine != null)
        {
            StopCoroutine(applyRecipesScrollCoroutine);
        }

        applyRecipesScrollCoroutine = StartCoroutine(IEApplyRecipesScroll(resetToTop));
    }

    private IEnumerator IEApplyRecipesScroll(bool resetToTop)
    {
        // Waits one frame so the rows instantiated by RefreshRecipes exist before layout is
        // forced.
        yield return null;

        ScrollRect sr = GetRecipesScrollRect();
        if (sr != null)
        {
            if (goRecipesContainer != null)
            {
                RectTransform contentRt = goRecipesContainer.GetComponent<RectTransform>();
                if (contentRt != null)
                {
                    // Forcing layout and canvas updates gives the content its final height first;
                    // a normalized position set against a stale height would land on the wrong
                    // row.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(contentRt);
                }
            }

            Canvas.ForceUpdateCanvases();
            sr.verticalNormalizedPosition = resetToTop ? 1f : savedRecipesScrollNormalizedY;
        }

        applyRecipesScrollCoroutine = null;
    }

    /// <summary>
    /// Finds the UI element a guide should point at for a result item: first the mini-game craft
    /// button if a run for that item is active, otherwise the first active recipe row whose result
    /// matches.
    /// </summary>
    public bool TryGetUiGpsTarget(int resultSpriteId, out RectTransform target)
    {
        target = null;
        if (IsHidden() || resultSpriteId < 0)
        {
            return false;
        }

        if (isMiniGameActive && currentRecipe != null &&
            currentRecipe.resultItem != null &&
            currentRecipe.resultItem.sprite_id == resultSpriteId &&
            goButtonCraft != null &&
            goButtonCraft.activeInHierarchy)
        {
            target = goButtonCraft.GetComponent<RectTransform>();
            return target != null;
        }

        if (goRecipesContainer == null)
        {
            return false;
        }

        // The false argument skips inactive rows, so hidden rows are never picked as targets.
        UICraftingRecipeItem[] items = goRecipesContainer.GetComponentsInChildren<UICraftingRecipeItem>(false);
        foreach (UICraftingRecipeItem uiItem in items)
        {
            if (uiItem == null) continue;
            CraftingRecipe recipe = uiItem.GetRecipe();
            if (recipe?.resultItem == null || recipe.resultItem.sprite_id != resultSpriteId) continue;

            // The row's own craft button is preferred when it is visible; if not, the whole row is
            // returned. The loop stops at the first matching row either way.
            if (uiItem.goButtonCraft != null && uiItem.goButtonCraft.activeInHierarchy)
            {
                target = uiItem.goButtonCraft.GetComponent<RectTransform>();
                if (target != null)
                {
                    return true;
                }
            }

            target = uiItem.transform as RectTransform;
            return target != null;
        }

        return false;
    }

    /// <summary>
    /// Moves the recipe content just enough to bring a child fully into view, doing nothing if the
    /// child is already inside the viewport.
    /// </summary>
    public void ScrollChildIntoRecipesView(RectTransform child)
    {
        if (child == null)
        {
            return;
        }

        ScrollRect sr = GetRecipesScrollRect();
        if (sr == null || sr.content == null || sr.viewport == null)
        {
            return;
        }

        RectTransform content = sr.content;
        RectTransform viewport = sr.viewport;
        Canvas.ForceUpdateCanvases();

        // World corners are ordered bottom-left, top-left, top-right, bottom-right, so index 1
        // gives the top edge and index 0 the bottom edge.
        Vector3[] childCorners = new Vector3[4];
        Vector3[] viewportCorners = new Vector3[4];
        child.GetWorldCorners(childCorners);
        viewport.GetWorldCorners(viewportCorners);

        float childTop = childCorners[1].y;
        float childBottom = childCorners[0].y;
        float viewportTop = viewportCorners[1].y;
        float viewportBottom = viewportCorners[0].y;

        float overshootYWorld = 0f;
        // A positive overshoot means the child pokes out above the viewport; a negative one means
        // it pokes out below. Only one side is corrected, and the top takes priority.
        if (childTop > viewportTop)
        {
            overshootYWorld = childTop - viewportTop;
        }
        else if (childBottom < viewportBottom)
        {
            overshootYWorld = childBottom - viewportBottom;
        }

        // Gaps under one world unit are ignored so tiny rounding differences don't make the
        // content jitter.
        if (Mathf.Abs(overshootYWorld) < 1f)
        {
            return;
        }

        Vector2 pos = content.anchoredPosition;
        // World units are converted to the content's local units by its world scale; the 0.0001
        // floor guards against dividing by a zero scale.
        float scaleY = content.lossyScale.y;
        if (scaleY < 0.0001f)
        {
            scaleY = 1f;
        }

        // Example: a child 30 world units above the viewport top with scale 0.5 gives overshoot
        // 30, so y drops by 60 local units and the content moves down to reveal it.
        pos.y -= overshootYWorld / scaleY;
        content.anchoredPosition = pos;
    }

    /// <summary>
    /// Destroys and rebuilds every recipe row for the current table type, restoring remembered
    /// quantities and working out each craft button's enabled state and tooltip.
    /// </summary>
    public void RefreshRecipes()
    {
        if (goRecipesContainer == null)
        {
            return;
        }
        UtilsUnity.DeleteAllChildren(goRecipesContainer);
        availableRecipes = ServerGameSettingsManager.GetServerRecipes(currentCraftingTableType);
        Account account = Engine.GetAccount();

        foreach (CraftingRecipe recipe in availableRecipes)
        {
            GameObject recipeGo = GameObject.Instantiate(RessourcesManager.Main.UICraftingRecipeItem);
            recipeGo.transform.SetParent(goRecipesContainer.transform);
            recipeGo.transform.localScale = Vector3.one;
            UICraftingRecipeItem uiRecipeItem = recipeGo.GetComponent<UICraftingRecipeItem>();
            if (uiRecipeItem != null)
            {
                // Passes OnRecipeCraftClicked for craft clicks and RememberCraftQty so quantity
                // changes in the row are stored in the dictionary.
                uiRecipeItem.SetupWithRecipe(recipe, OnRecipeCraftClicked, RememberCraftQty);

                // Only stored values above 1 are applied; anything else leaves the row at quantity
                // 1.
                int savedQty = 1;
                if (!string.IsNullOrEmpty(recipe.recipeName) &&
                    rememberedCraftQtyByRecipe.TryGetValue(recipe.recipeName, out int saved) &&
                    saved > 1)
                {
                    savedQty = saved;
                }

                uiRecipeItem.SetWantedQuantity(savedQty, false);

                // The quantity is read back from the row instead of using savedQty, so the
                // ingredient check uses whatever value the row actually holds.
                int craftQty = uiRecipeItem.GetWantedQuantity();
                // With no account the profession check passes; the ingredient check then fails,
                // because HasRequiredIngredients returns false without an account.
                bool hasProfession = account == null || ProfessionCatalog.CanCraft(account.ProfessionXp, recipe);
                bool hasIngredients = HasRequiredIngredients(recipe, craftQty);

                string craftTooltip = null;
                // A profession lock comes first: its text replaces the ingredient tooltip, and the
                // row also shows a locked label.
                if (!hasProfession)
                {
                    string lockText = BuildProfessionCraftLockText(recipe);
                    uiRecipeItem.SetLockedLabel(lockText);
                    craftTooltip = string.IsNullOrEmpty(lockText) ? null : TooltipStyle.TitleLine(lockText);
                }
                else if (!hasIngredients)
                {
                    craftTooltip = BuildMissingIngredientsTooltip(recipe, account, craftQty);
                }

                uiRecipeItem.UpdateCraftButtonState(hasProfession && hasIngredients, craftTooltip);
            }
        }

        // The rows were replaced, so any cached guide targets that point at the old objects are
        // dropped.
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    /// <summary>Lock text shown when the required profession level is not reached.</summary>
    private static string BuildProfessionCraftLockText(CraftingRecipe recipe)
    {
        // Returns null when no profession requirement is set, which leads the caller to a null
        // tooltip.
        if (recipe == null
            || string.IsNullOrEmpty(recipe.requiredProfessionId)
            || recipe.requiredProfessionLevel <= 0)
        {
            return null;
        }

        ProfessionCatalog.ProfessionDef prof = ProfessionCatalog.Get(recipe.requiredProfessionId);
        // Falls back to the raw profession id when the catalog has no entry for it; the result
        // reads like "Required <name> LVL 5".
        string profName = prof != null
            ? UiCatalogLoc.Profession(prof.id, prof.displayName)
            : recipe.requiredProfessionId;
        return Translate.Get("Required") + " " + profName + " "
            + Translate.Get("LVL") + " " + recipe.requiredProfessionLevel;
    }

    /// <summary>
    /// Lists each ingredient that is short for the batch, one coloured line each, under a "Missing
    /// ingredients" title.
    /// </summary>
    private static string BuildMissingIngredientsTooltip(CraftingRecipe recipe, Account account, int craftQuantity = 1)
    {
        craftQuantity = CraftingBatch.ClampQuantity(craftQuantity);
        if (recipe?.ingredients == null || recipe.ingredients.Count == 0)
        {
            return TooltipStyle.TitleLine("Missing ingredients");
        }

        List<string> lines = new List<string>(recipe.ingredients.Count + 1)
        {
            TooltipStyle.TitleLine("Missing ingredients")
        };

        for (int i = 0; i < recipe.ingredients.Count; i++)
        {
            GdbCharacterInventoryItem req = recipe.ingredients[i];
            if (req == null || req.quantity <= 0)
            {
                continue;
            }

            // Example: 3 per craft with quantity 4 needs 12; owning 5 adds the line "<name> x7".
            // Ingredients that are fully covered add no line.
            int required = req.quantity * craftQuantity;
            int owned = account != null
                ? CommonUtilityInventory.GetTotalItemQuantity(account.ItemsInventory, req.type, req.sprite_id)
                : 0;
            int missing = required - owned;
            if (missing <= 0)
            {
                continue;
            }

            // A missing type is looked up as "resource" for the display name only; the owned count
            // above uses the type exactly as stored.
            InventoryItemSetting setting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(
                string.IsNullOrEmpty(req.type) ? "resource" : req.type, req.sprite_id);
            string name = setting != null ? UiCatalogLoc.Item(setting) : ("Item#" + req.sprite_id);
            lines.Add(TooltipStyle.Colored(name + " x" + missing, "#FF7A7A"));
        }

        // If every ingredient is covered, only the title line is returned, the same as for a
        // recipe with no ingredients.
        return lines.Count > 1 ? TooltipStyle.JoinLines(lines.ToArray()) : TooltipStyle.TitleLine("Missing ingredients");
    }

    /// <summary>
    /// Stores the clamped quantity under the recipe name; recipes without a name are never
    /// remembered.
    /// </summary>
    private void RememberCraftQty(string recipeName, int qty)
    {
        if (string.IsNullOrEmpty(recipeName))
        {
            return;
        }

        rememberedCraftQtyByRecipe[recipeName] = CraftingBatch.ClampQuantity(qty);
    }

    /// <summary>
    /// Entry point from a row's craft button: it clamps and remembers the quantity, checks the
    /// scaled ingredients, then selects the recipe and starts the mini-game.
    /// </summary>
    public void OnRecipeCraftClicked(CraftingRecipe recipe, int craftQuantity = 1)
    {
        if (recipe == null)
        {
            return;
        }

        craftQuantity = CraftingBatch.ClampQuantity(craftQuantity);
        RememberCraftQty(recipe.recipeName, craftQuantity);

        // When ingredients are short, an error is shown and the panel resets two seconds later,
        // which also hides the message; no run starts.
        if (!HasRequiredIngredients(recipe, craftQuantity))
        {
            ShowResult("Missing required ingredients!", Color.red);
            if (resetCoroutine != null)
            {
                StopCoroutine(resetCoroutine);
            }
            resetCoroutine = StartCoroutine(ResetAfterDelay(2f));
            return;
        }

        AudioManager.Instance.PlaySfx(EnumSfx.OPEN_CRAFTING_TABLE_ANVIL);
        currentRecipe = recipe;
        currentCraftQuantity = craftQuantity;
        StartMiniGame(recipe);
    }

    /// <summary>
    /// Sets up a run: difficulty from rarity, shows the zones and buttons, sets the step count from
    /// the batch size, places the cursor and zones, then turns the crafting channel on.
    /// </summary>
    private void StartMiniGame(CraftingRecipe recipe)
    {
        if (recipe == null)
        {
            return;
        }
        // A reset still pending from an earlier result is cancelled, so it can't wipe out this new
        // run two seconds later.
        if (resetCoroutine != null)
        {
            StopCoroutine(resetCoroutine);
            resetCoroutine = null;
        }
        isMiniGameActive = true;
        QuestUiGpsTargetResolver.InvalidateCache();
        float rarityMultiplier = GetRarityMultiplier(recipe.rarity);
        // Example: Common (0.5) gives green 0.225, yellow extension 0.125 and speed 1.25;
        // Legendary (1.5) gives green 0.075, extension 0.175 and speed 1.75. For the listed
        // rarities the width stays between 0.075 and 0.225.
        greenZoneWidth = 0.3f - (0.15f * rarityMultiplier);
        greenZoneWidth = Mathf.Clamp(greenZoneWidth, 0.05f, 0.4f);
        yellowZoneExtension = 0.1f + (0.05f * rarityMultiplier);
        cursorSpeed = 1.0f + (0.5f * rarityMultiplier);
        if (goMiniGameGreenZone != null)
        {
            goMiniGameGreenZone.SetActive(true);
        }
        if (goMiniGameYellowZone != null)
        {
            goMiniGameYellowZone.SetActive(true);
        }
        if (goMiniGameRedZone != null)
        {
            goMiniGameRedZone.SetActive(true);
        }
        if (goButtonCraft != null)
        {
            goButtonCraft.SetActive(true);
        }
        if (goButtonPayForCraft != null)
        {
            goButtonPayForCraft.SetActive(true);
        }
        if (goTextPriceForInstantCraft != null)
        {
            goTextPriceForInstantCraft.SetActive(true);
        }
        RefreshPayForCraftAffordability();
        if (goMiniGameResultText != null)
        {
            goMiniGameResultText.SetActive(true);
        }
        // Must follow the assignment of currentCraftQuantity in OnRecipeCraftClicked, because the
        // batch size decides how many steps are needed.
        craftStepsRequired = CraftingBatch.GetMiniGameSteps(currentCraftQuantity);
        craftStepsCompleted = 0;
        craftProgress = 0f;
        if (goPityCounterText != null)
        {
            goPityCounterText.SetActive(true);
        }
        UpdateProgressDisplay();
        // The result text starts as "0/N" and OnCraftSuccess advances it.
        ShowResult($"0/{craftStepsRequired}", Color.white);
        TeleportCursorAndReorganizeZones();
        SetCraftMakingActionChannel(true);
    }

    /// <summary>
    /// Sends a message only when the state actually changes, so repeated calls to turn the channel
    /// off, such as failure followed by reset, send one message.
    /// </summary>
    private void SetCraftMakingActionChannel(bool active)
    {
        if (craftMakingActionActive == active)
        {
            return;
        }

        craftMakingActionActive = active;
        CharacterContainer.Mine?.SetIsMakingAction(active);

        if (Engine.Main == null)
        {
            return;
        }

        // The table is named by its GameObject name, or an empty string when no table object was
        // given.
        string targetName = currentGameObjectCraftingTable != null
            ? currentGameObjectCraftingTable.name
            : "";

        Engine.Main.SendClass(new CTSCrafting_CraftChannel
        {
            isActive = active,
            goTargetCraftingTable = targetName
        });
    }

    /// <summary>
    /// Hides the interactive parts and turns the channel off, but keeps the recipe, quantity and
    /// step counts; ResetMiniGame clears those.
    /// </summary>
    private void StopMiniGame()
    {
        SetCraftMakingActionChannel(false);
        isMiniGameActive = false;
        if (resetCoroutine != null)
        {
            StopCoroutine(resetCoroutine);
            resetCoroutine = null;
        }
        if (goButtonCraft != null)
        {
            goButtonCraft.SetActive(false);
        }
        if (goButtonPayForCraft != null)
        {
            goButtonPayForCraft.SetActive(false);
        }
        if (goMiniGameGreenZone != null)
        {
            goMiniGameGreenZone.SetActive(false);
        }
        if (goMiniGameYellowZone != null)
        {
            goMiniGameYellowZone.SetActive(false);
        }
        if (goMiniGameRedZone != null)
        {
            goMiniGameRedZone.SetActive(false);
        }
    }

    /// <summary>
    /// Full reset used on show and after the two-second delay: it stops the run, clears the
    /// selection and counters, hides the result text and puts the cursor back at the centre.
    /// </summary>
    private void ResetMiniGame()
    {
        StopMiniGame();
        currentRecipe = null;
        currentCraftQuantity = 1;
        craftStepsRequired = 3;
        craftStepsCompleted = 0;
        craftProgress = 0f;
        if (goMiniGameResultText != null)
        {
            goMiniGameResultText.SetActive(false);
        }
        if (goMiniGameCursor != null)
        {
            RectTransform cursorRect = goMiniGameCursor.GetComponent<RectTransform>();
            if (cursorRect != null)
            {
                cursorPosition = 0.5f;
                isMovingRight = true;
                cursorRect.anchorMin = new Vector2(0f, cursorRect.anchorMin.y);
                cursorRect.anchorMax = new Vector2(0f, cursorRect.anchorMax.y);
                cursorRect.anchoredPosition = new Vector2(BAR_WIDTH / 2f, cursorRect.anchoredPosition.y);
            }
        }
        if (goPityCounterText != null)
        {
            goPityCounterText.SetActive(false);
        }
        UpdateProgressDisplay();
    }

    /// <summary>
    /// Handles one craft attempt from the button or from PollCraftMiniGameInput; it does nothing
    /// when GuestGate blocks it, when no run is active or when no recipe is selected.
    /// </summary>
    private void OnCraftButtonClicked()
    {
        if (GuestGate.Block("craft")) return;
        if (!isMiniGameActive || currentRecipe == null)
        {
            return;
        }
        AudioManager.Instance.PlaySfx(EnumSfx.OPEN_CRAFTING_TABLE_ANVIL);
        GameAnalytics.Record("craft_attempt", "recipe", currentRecipe.recipeName);
        CraftResult result = CheckCraftResult();
        if (result == CraftResult.Success)
        {
            OnCraftSuccess();
        }
        else if (result == CraftResult.PartialSuccess)
        {
            OnCraftPartialSuccess();
        }
        else
        {
            OnCraftFailure();
        }
    }

    /// <summary>
    /// Reads the cursor at the moment of the click. Green is checked first, so a position inside
    /// both zones counts as a full success, and everything outside yellow is a failure.
    /// </summary>
    private CraftResult CheckCraftResult()
    {
        float cursorPos = Mathf.Clamp01(cursorPosition);
        if (cursorPos >= greenZoneStart && cursorPos <= greenZoneEnd)
        {
            AudioManager.Instance.PlaySfx(EnumSfx.BUTTON_ACTION_CLICK);
            return CraftResult.Success;
        }
        if (cursorPos >= yellowZoneStart && cursorPos <= yellowZoneEnd)
        {
            AudioManager.Instance.PlaySfx(EnumSfx.BUTTON_ACTION_CLICK);
            return CraftResult.PartialSuccess;
        }
        return CraftResult.Failure;
    }

    /// <summary>
    /// Each success adds one step. Example: 2 of 3 gives progress 66.67, shown as "67%" in yellow;
    /// the third success sets 100 and completes the craft.
    /// </summary>
    private void OnCraftSuccess()
    {
        craftStepsCompleted++;
        if (craftStepsRequired < 1)
        {
            craftStepsRequired = 3;
        }
        craftProgress = (float)craftStepsCompleted / craftStepsRequired * 100f;
        if (craftStepsCompleted >= craftStepsRequired)
        {
            craftProgress = 100f;
            OnCraftComplete(false);
        }
        else
        {
            ShowResult($"{craftStepsCompleted}/{craftStepsRequired}", Color.green);
            UpdateProgressDisplay();
            // After a step that isn't the last, the cursor and zones are moved to new random
            // places for the next hit.
            TeleportCursorAndReorganizeZones();
        }
    }

    /// <summary>
    /// A yellow hit is a coin flip: below 0.5 it counts as a full step, otherwise the whole attempt
    /// fails.
    /// </summary>
    private void OnCraftPartialSuccess()
    {
        float random = UnityEngine.Random.Range(0f, 1f);
        if (random < 0.5f)
        {
            OnCraftSuccess();
        }
        else
        {
            OnCraftTotalFailure();
        }
    }

    private void OnCraftFailure()
    {
        OnCraftTotalFailure();
    }

    /// <summary>
    /// Loses all progress and ends the run but keeps the recipe and quantity until the scheduled
    /// reset clears them two seconds later.
    /// </summary>
    private void OnCraftTotalFailure()
    {
        AudioManager.Instance.PlaySfx(EnumSfx.CRAFT_FAILED);
        GameAnalytics.Record("craft_fail", "recipe", currentRecipe != null ? currentRecipe.recipeName : "");
        craftProgress = 0f;
        craftStepsCompleted = 0;
        SetCraftMakingActionChannel(false);
        isMiniGameActive = false;
        ShowResult("Failed", Color.red);
        UpdateProgressDisplay();
        if (resetCoroutine != null)
        {
            StopCoroutine(resetCoroutine);
        }
        resetCoroutine = StartCoroutine(ResetAfterDelay(2f));
    }

    /// <summary>
    /// Completes the craft without the mini-game after checking ingredients, then money. Only
    /// currentRecipe is checked, not isMiniGameActive, so it acts whenever a recipe is still
    /// selected.
    /// </summary>
    private void OnPayForCraftButtonClicked()
    {
        if (GuestGate.Block("craft_pay")) return;
        if (currentRecipe == null)
        {
            return;
        }
        if (!HasRequiredIngredients(currentRecipe, currentCraftQuantity))
        {
            ShowResult("Missing required ingredients!", Color.red);
            if (resetCoroutine != null)
            {
                StopCoroutine(resetCoroutine);
            }
            resetCoroutine = StartCoroutine(ResetAfterDelay(2f));
            return;
        }
        // No money is taken here; the paid flag travels in the crafted-item message that
        // OnCraftComplete sends.
        if (!CanAffordInstantCraft())
        {
            RefreshPayForCraftAffordability();
            ShowResult(Translate.Get("Not enough money!"), PriceUnaffordableColor);
            AudioManager.Instance?.PlaySfx(EnumSfx.CRAFT_FAILED);
            return;
        }

        OnCraftComplete(true);
    }

    /// <summary>
    /// The price comes from the batch helper for the selected recipe and quantity;
    /// BuildPayForCraftTooltip, CanAffordInstantCraft and the price text all use it.
    /// </summary>
    private int GetCurrentInstantCraftPrice()
    {
        return CraftingBatch.GetInstantCraftPrice(currentRecipe, currentCraftQuantity);
    }

    /// <summary>
    /// False without a selected recipe or an account; otherwise the money must be at least the
    /// price, so an exact match is enough.
    /// </summary>
    private bool CanAffordInstantCraft()
    {
        if (currentRecipe == null)
        {
            return false;
        }

        Account account = Engine.GetAccount();
        if (account == null)
        {
            return false;
        }

        int price = GetCurrentInstantCraftPrice();
        return account.money >= price;
    }

    /// <summary>
    /// Example: price 120, quantity 3 and 200 money gives "Skip mini-game x3 (-120g)"; with 100
    /// money it reports the 120 needed and the 100 held.
    /// </summary>
    private string BuildPayForCraftTooltip()
    {
        if (currentRecipe == null)
        {
            return "Pay to skip the mini-game";
        }

        int price = GetCurrentInstantCraftPrice();
        int craftQty = CraftingBatch.ClampQuantity(currentCraftQuantity);
        Account account = Engine.GetAccount();
        int money = account != null ? account.money : 0;
        string batchSuffix = craftQty > 1 ? " x" + craftQty : "";
        if (money >= price)
        {
            return "Skip mini-game" + batchSuffix + " (-" + price + "g)";
        }

        return "Not enough money (need " + price + "g, have " + money + "g)";
    }

    /// <summary>
    /// Updates the price label and its colour; called when a run starts and again after a failed
    /// pay attempt, since the player's money may have changed.
    /// </summary>
    public void RefreshPayForCraftAffordability()
    {
        if (currentRecipe == null || goTextPriceForInstantCraft == null)
        {
            return;
        }

        int price = GetCurrentInstantCraftPrice();
        bool canAfford = CanAffordInstantCraft();
        TextMeshProUGUI priceText = goTextPriceForInstantCraft.GetComponent<TextMeshProUGUI>();
        if (priceText == null)
        {
            return;
        }

        priceText.text = "-" + price;
        priceText.color = canAfford ? PriceAffordableColor : PriceUnaffordableColor;
    }

    /// <summary>
    /// Finishes a craft from the mini-game (false) or from payment (true). The "Success" text shows
    /// first, but inventory removal and the server message happen only if the scaled ingredients
    /// are still present.
    /// </summary>
    private void OnCraftComplete(bool hasPaidForCraft = false)
    {
        AudioManager.Instance.PlaySfx(EnumSfx.CRAFT_SUCCESS);

        SetCraftMakingActionChannel(false);
        isMiniGameActive = false;
        // The same clamped amount is used for the text, the ingredient check, the removal and the
        // message's craftQuantity, so all four agree.
        int craftedAmount = CraftingBatch.ClampQuantity(currentCraftQuantity);
        ShowResult(craftedAmount > 1 ? "Success x" + craftedAmount : "Success", Color.green);
        if (HasRequiredIngredients(currentRecipe, craftedAmount))
        {
            RemoveIngredientsFromInventory(currentRecipe, craftedAmount);
            string targetName = currentGameObjectCraftingTable != null
                ? currentGameObjectCraftingTable.name
                : "";
            Engine.Main.SendClass(new CTSCrafting_SuccessfullyCraftedItem
            {
                recipeName = currentRecipe.recipeName,
                goTargetCraftingTable = targetName,
                resultItemSpriteId = currentRecipe.resultItem.sprite_id,
                hasPaidForCraft = hasPaidForCraft,
                craftQuantity = craftedAmount
            });
        }
        // The scroll is saved before the rebuild and restored after it, so the list keeps its
        // place while ingredient counts and button states update.
        SaveRecipesScroll();
        RefreshRecipes();
        ScheduleApplyRecipesScroll(resetToTop: false);
        if (resetCoroutine != null)
        {
            StopCoroutine(resetCoroutine);
        }
        resetCoroutine = StartCoroutine(ResetAfterDelay(2f));
    }

    private void ShowResult(string message, Color color)
    {
        if (goMiniGameResultText != null)
        {
            goMiniGameResultText.SetActive(true);
            var resultText = goMiniGameResultText.GetComponent<TextMeshProUGUI>();
            if (resultText != null)
            {
                resultText.text = message;
                resultText.color = color;
            }
        }
    }

    /// <summary>
    /// The text shows the rounded percentage; the colour follows the step fraction: green when
    /// complete, yellow from 0.66, white below.
    /// </summary>
    private void UpdateProgressDisplay()
    {
        if (goPityCounterText != null)
        {
            var progressText = goPityCounterText.GetComponent<TextMeshProUGUI>();
            if (progressText != null)
            {
                progressText.text = $"{craftProgress:F0}%";

                // With a step count of zero, the fraction falls back to the stored percentage.
                float progress01 = craftStepsRequired > 0
                    ? (float)craftStepsCompleted / craftStepsRequired
                    : craftProgress / 100f;
                if (progress01 >= 1f || craftProgress >= 100f)
                    progressText.color = Color.green;
                else if (progress01 >= 0.66f)
                    progressText.color = Color.yellow;
                else
                    progressText.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Places the cursor at a random point moving in a random direction, then draws a new green
    /// zone and a yellow zone around it.
    /// </summary>
    private void TeleportCursorAndReorganizeZones()
    {
        if (goMiniGameCursor == null || goMiniGameBar == null)
        {
            return;
        }

        cursorPosition = UnityEngine.Random.Range(0f, 1f);
        isMovingRight = UnityEngine.Random.Range(0f, 1f) < 0.5f;

        RectTransform cursorRect = goMiniGameCursor.GetComponent<RectTransform>();
        if (cursorRect != null)
        {
            cursorRect.anchorMin = new Vector2(0f, cursorRect.anchorMin.y);
            cursorRect.anchorMax = new Vector2(0f, cursorRect.anchorMax.y);
            float pos = BAR_WIDTH * cursorPosition;
            cursorRect.anchoredPosition = new Vector2(pos, cursorRect.anchoredPosition.y);
        }

        float marginMin = 0f;
        // The start is limited to the range from 0 to 1 - width, so green always fits on the bar.
        // Example: width 0.225 and start 0.7 give end 0.925.
        float marginMax = 1f - greenZoneWidth;

        greenZoneStart = UnityEngine.Random.Range(marginMin, marginMax);
        greenZoneEnd = greenZoneStart + greenZoneWidth;

        greenZoneStart = Mathf.Clamp01(greenZoneStart);
        greenZoneEnd = Mathf.Clamp01(greenZoneEnd);

        if (greenZoneEnd - greenZoneStart < greenZoneWidth)
        {
            greenZoneEnd = Mathf.Min(1f, greenZoneStart + greenZoneWidth);
        }

        // In that example the yellow zone would run from 0.575 to 1.05 and is clamped to 1; yellow
        // can be narrower on the side that touches a bar edge.
        float potentialYellowStart = greenZoneStart - yellowZoneExtension;
        float potentialYellowEnd = greenZoneEnd + yellowZoneExtension;

        yellowZoneStart = Mathf.Clamp01(potentialYellowStart);
        yellowZoneEnd = Mathf.Clamp01(potentialYellowEnd);

        // These checks keep the yellow zone enclosing the green one, so a green hit is always
        // inside yellow as well.
        if (greenZoneStart < yellowZoneStart)
        {
            yellowZoneStart = greenZoneStart;
        }
        if (greenZoneEnd > yellowZoneEnd)
        {
            yellowZoneEnd = greenZoneEnd;
        }

        greenZoneStart = Mathf.Clamp01(greenZoneStart);
        greenZoneEnd = Mathf.Clamp01(greenZoneEnd);
        yellowZoneStart = Mathf.Clamp01(yellowZoneStart);
        yellowZoneEnd = Mathf.Clamp01(yellowZoneEnd);

        if (greenZoneStart < yellowZoneStart)
        {
            yellowZoneStart = greenZoneStart;
        }
        if (greenZoneEnd > yellowZoneEnd)
        {
            yellowZoneEnd = greenZoneEnd;
        }

        UpdateZoneVisuals();
    }

    /// <summary>
    /// Turns the normalized bounds into pixel offset and width from the bar's left edge; the red
    /// zone always spans the full bar behind the other two.
    /// </summary>
    private void UpdateZoneVisuals()
    {
        if (goMiniGameBar == null)
        {
            return;
        }

        RectTransform barRect = goMiniGameBar.GetComponent<RectTransform>();
        if (barRect == null)
        {
            return;
        }

        if (goMiniGameGreenZone != null)
        {
            RectTransform greenZoneRect = goMiniGameGreenZone.GetComponent<RectTransform>();
            if (greenZoneRect != null)
            {
                greenZoneRect.anchorMin = new Vector2(0f, greenZoneRect.anchorMin.y);
                greenZoneRect.anchorMax = new Vector2(0f, greenZoneRect.anchorMax.y);
                float normalizedStart = Mathf.Clamp01(greenZoneStart);
                float normalizedEnd = Mathf.Clamp01(greenZoneEnd);
                float normalizedWidth = normalizedEnd - normalizedStart;
                float pixelWidth = BAR_WIDTH * normalizedWidth;
                float zoneStart = BAR_WIDTH * normalizedStart;
                greenZoneRect.anchoredPosition = new Vector2(zoneStart, greenZoneRect.anchoredPosition.y);
                greenZoneRect.sizeDelta = new Vector2(pixelWidth, greenZoneRect.sizeDelta.y);
            }
        }

        if (goMiniGameYellowZone != null)
        {
            RectTransform yellowZoneRect = goMiniGameYellowZone.GetComponent<RectTransform>();
            if (yellowZoneRect != null)
            {
                yellowZoneRect.anchorMin = new Vector2(0f, yellowZoneRect.anchorMin.y);
                yellowZoneRect.anchorMax = new Vector2(0f, yellowZoneRect.anchorMax.y);
                float normalizedStart = Mathf.Clamp01(yellowZoneStart);
                float normalizedEnd = Mathf.Clamp01(yellowZoneEnd);
                float normalizedWidth = normalizedEnd - normalizedStart;
                float pixelWidth = BAR_WIDTH * normalizedWidth;
                float zoneStart = BAR_WIDTH * normalizedStart;
                yellowZoneRect.anchoredPosition = new Vector2(zoneStart, yellowZoneRect.anchoredPosition.y);
                yellowZoneRect.sizeDelta = new Vector2(pixelWidth, yellowZoneRect.sizeDelta.y);
            }
        }

        if (goMiniGameRedZone != null)
        {
            RectTransform redZoneRect = goMiniGameRedZone.GetComponent<RectTransform>();
            if (redZoneRect != null)
            {
                redZoneRect.anchorMin = new Vector2(0f, redZoneRect.anchorMin.y);
                redZoneRect.anchorMax = new Vector2(0f, redZoneRect.anchorMax.y);
                redZoneRect.anchoredPosition = new Vector2(0f, redZoneRect.anchoredPosition.y);
                redZoneRect.sizeDelta = new Vector2(BAR_WIDTH, redZoneRect.sizeDelta.y);
            }
        }
    }

    /// <summary>
    /// Scales difficulty from 0.5 for Common to 1.5 for Legendary; any other rarity uses 1.0, the
    /// same as Rare.
    /// </summary>
    private float GetRarityMultiplier(RecipeRarity rarity)
    {
        switch (rarity)
        {
            case RecipeRarity.Common:
                return 0.5f;
            case RecipeRarity.Uncommon:
                return 0.75f;
            case RecipeRarity.Rare:
                return 1.0f;
            case RecipeRarity.Epic:
                return 1.25f;
            case RecipeRarity.Legendary:
                return 1.5f;
            default:
                return 1.0f;
        }
    }

    /// <summary>
    /// After the delay, resets only if the field still points at a pending reset; the field is
    /// nulled afterwards so later code sees nothing scheduled.
    /// </summary>
    private IEnumerator ResetAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (resetCoroutine != null)
        {
            ResetMiniGame();
            resetCoroutine = null;
        }
    }
    /// <summary>
    /// Each frame of an active run, input is read before the cursor moves, so a press is judged
    /// against the position from the previous frame.
    /// </summary>
    void Update()
    {
        if (!isMiniGameActive)
        {
            return;
        }

        PollCraftMiniGameInput();

        // The cursor bounces between the two ends of the bar. At speed 1.25 it crosses the whole
        // bar in 0.8 seconds, and it stops exactly at 0 or 1 before turning.
        if (isMovingRight)
        {
            cursorPosition += cursorSpeed * Time.deltaTime;
            if (cursorPosition >= 1f)
            {
                cursorPosition = 1f;
                isMovingRight = false;
            }
        }
        else
        {
            cursorPosition -= cursorSpeed * Time.deltaTime;
            if (cursorPosition <= 0f)
            {
                cursorPosition = 0f;
                isMovingRight = true;
            }
        }

        cursorPosition = Mathf.Clamp01(cursorPosition);

        if (goMiniGameCursor != null && goMiniGameBar != null)
        {
            RectTransform barRect = goMiniGameBar.GetComponent<RectTransform>();
            RectTransform cursorRect = goMiniGameCursor.GetComponent<RectTransform>();
            if (barRect != null && cursorRect != null)
            {
                cursorRect.anchorMin = new Vector2(0f, cursorRect.anchorMin.y);
                cursorRect.anchorMax = new Vector2(0f, cursorRect.anchorMax.y);
                float pos = BAR_WIDTH * cursorPosition;
                cursorRect.anchoredPosition = new Vector2(pos, cursorRect.anchoredPosition.y);
            }
        }
    }

    /// <summary>
    /// Space, 'e' or a joystick tap triggers a craft attempt, unless an input field has focus.
    /// </summary>
    private void PollCraftMiniGameInput()
    {
        if (CanvasInterface.IsUserBusyWithInterfaceInputfield())
        {
            return;
        }

        bool spacePressed = Input.GetKeyDown(KeyCode.Space);
        bool ePressed = Input.GetKeyDown(KeyCode.E);
        bool joystickTapPressed = CanvasInterface.Instance != null
            && CanvasInterface.Instance.IsJoystickThrowBallTriggered();
        if (spacePressed || ePressed || joystickTapPressed)
        {
            OnCraftButtonClicked();
        }
    }

    /// <summary>
    /// False on a null recipe, null ingredients, a missing account or inventory; otherwise each
    /// ingredient is scaled by the batch quantity before the inventory is checked.
    /// </summary>
    private bool HasRequiredIngredients(CraftingRecipe recipe, int craftQuantity = 1)
    {
        if (recipe == null || recipe.ingredients == null)
        {
            return false;
        }

        Account account = Engine.GetAccount();
        if (account == null || account.ItemsInventory == null)
        {
            return false;
        }

        List<GdbCharacterInventoryItem> scaled = CraftingBatch.ScaleIngredients(recipe.ingredients, craftQuantity);
        return CommonUtilityInventory.HasRequiredIngredients(account.ItemsInventory, scaled);
    }

    /// <summary>
    /// Removes the batch-scaled ingredients from the local inventory and refreshes the inventory
    /// panel if it exists; nothing happens without an account or inventory.
    /// </summary>
    private void RemoveIngredientsFromInventory(CraftingRecipe recipe, int craftQuantity = 1)
    {
        if (recipe == null || recipe.ingredients == null)
        {
            return;
        }

        Account account = Engine.GetAccount();
        if (account == null || account.ItemsInventory == null)
        {
            return;
        }

        List<GdbCharacterInventoryItem> scaled = CraftingBatch.ScaleIngredients(recipe.ingredients, craftQuantity);
        CommonUtilityInventory.RemoveIngredientsFromInventory(account.ItemsInventory, scaled);
        PanelInventory.Instance?.Refresh();
    }
}

/*
 * Builds one crafting-recipe row: it shows the recipe name, the ingredient icons and the result
 * icon, lets the player choose a batch quantity, and turns the craft button on or off.
 * SetupWithRecipe stores the recipe and its callbacks. Setup then rebuilds the icons, records each
 * ingredient's per-craft need and the result's per-craft amount, and wires the quantity field.
 * Every quantity change goes through the same path: read the field text, parse it, clamp it to
 * what the inventory can afford, scale the icons, then refresh the button. The suppressQtyNotify
 * flag mutes the change handler while the code itself writes the field.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class UICraftingRecipeItem : MonoBehaviour
{
    public GameObject goRecipeName;
    public GameObject goIngredientsContainer;
    public GameObject goResultItemContainer;
    public GameObject goButtonCraft;
    public GameObject goButtonCraftText;
    public GameObject goInputQtyWanted;

    /// <summary>
    /// Stays null until SetupWithRecipe runs. While it is null, the notify, button-refresh and
    /// craft paths do nothing, and the affordability cap falls back to 1000.
    /// </summary>
    private CraftingRecipe currentRecipe;
    private System.Action<CraftingRecipe, int> onCraftCallback;
    private System.Action<string, int> onQtyChangedCallback;
    private UIInventoryItem resultUiItem;
    private TMPro.TMP_InputField qtyTmpInput;
    private UnityEngine.UI.InputField qtyLegacyInput;
    /// <summary>
    /// Becomes true once a TMP or legacy field has been configured, so the wiring runs only once.
    /// It stays false when no field is found, so later calls try again.
    /// </summary>
    private bool qtyWired;
    /// <summary>
    /// Set while the code writes the quantity field itself, so OnQtyInputChanged ignores those
    /// writes instead of re-notifying.
    /// </summary>
    private bool suppressQtyNotify;
    /// <summary>
    /// The name of the child object that SetDisabledCraftTooltip looks up again by Transform.Find,
    /// so it reuses one catcher instead of creating a new one each time.
    /// </summary>
    private const string DisabledTooltipCatcherName = "DisabledTooltipCatcher";

    /// <summary>
    /// This list runs in parallel with ingredientBaseNeed: index i in both refers to the same
    /// ingredient. Both lists are added to together, only when the spawned object has a
    /// UIInventoryItem, so the indices stay aligned.
    /// </summary>
    private readonly List<UIInventoryItem> ingredientUiItems = new List<UIInventoryItem>();
    private readonly List<int> ingredientBaseNeed = new List<int>();
    /// <summary>
    /// The result amount produced by one craft, never below 1. ApplyQtyToDisplays multiplies it by
    /// the batch quantity.
    /// </summary>
    private int resultBaseQty = 1;

    /// <summary>
    /// Colors for the quantity text: normal, equal to the affordable maximum, and above it.
    /// ApplyQtyColorFeedback picks between them.
    /// </summary>
    private static readonly Color QtyInputNormal = Color.white;
    private static readonly Color QtyInputAtMax = new Color(0.49f, 0.86f, 0.54f, 1f);
    private static readonly Color QtyInputOverMax = new Color(1f, 0.71f, 0.33f, 1f);

    private void Start()
    {
        if (goButtonCraft != null)
        {
            var btn = goButtonCraft.GetComponent<Button>();
            if (btn != null)
            {
                // Clears listeners added from script before adding this one, so one click sends
                // one craft request.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => OnCraftButtonClicked());
            }
        }
        // Setup also calls this method, and qtyWired keeps the repeat call harmless whichever runs
        // first.
        WireQtyInputIfNeeded();
    }

    /// <summary>
    /// The order matters. DisplayIngredients fills the base-need lists that ApplyQtyToDisplays
    /// reads. WireQtyInputIfNeeded must run before GetWantedQuantity, or the read falls back to the
    /// literal "1".
    /// </summary>
    public void Setup(string recipeName, System.Collections.Generic.List<GdbCharacterInventoryItem> ingredients, GdbCharacterInventoryItem resultItem)
    {
        if (goRecipeName != null)
        {
            var recipeNameText = goRecipeName.GetComponent<TMPro.TextMeshProUGUI>();
            if (recipeNameText != null)
            {
                recipeNameText.text = recipeName;
            }
        }

        DisplayIngredients(ingredients);
        DisplayResultItem(resultItem, ingredients);
        WireIngredientsScrollToRecipesList();
        WireQtyInputIfNeeded();
        var numInput = goInputQtyWanted != null
            ? goInputQtyWanted.GetComponentInChildren<NumberInput>(true)
            : null;
        if (numInput != null)
        {
            // When a NumberInput is present it owns the 1 to 1000 range and is seeded with the
            // current wanted quantity.
            numInput.ConfigureForIntegerRange(1f, 1000f, GetWantedQuantity());
        }
        ApplyQtyToDisplays(GetWantedQuantity());
    }

    /// <summary>Lets the inner ingredients ScrollRect hand scrolling off to the outer recipes ScrollRect.</summary>
    private void WireIngredientsScrollToRecipesList()
    {
        if (goIngredientsContainer == null) return;

        // We need both the inner (ingredients) ScrollRect and the parent (recipes) ScrollRect.
        // The inner is usually on an ancestor of the ingredients container; the parent is
        // further up the chain. Avoid GetComponentInParent because the container itself may
        // carry one and we'd wire it to itself.
        ScrollRect inner = goIngredientsContainer.GetComponent<ScrollRect>();
        if (inner == null) inner = goIngredientsContainer.GetComponentInParent<ScrollRect>();
        if (inner == null) return;

        // Walk up from the inner's parent to find a different ScrollRect (the outer one).
        ScrollRect parent = null;
        // The walk starts at the inner ScrollRect's parent and also rejects the inner itself, so
        // the inner can never be wired to itself.
        Transform cur = inner.transform.parent;
        while (cur != null)
        {
            var candidate = cur.GetComponent<ScrollRect>();
            if (candidate != null && candidate != inner)
            {
                parent = candidate;
                break;
            }
            cur = cur.parent;
        }
        if (parent == null) return;

        // Wiring happens only when both an inner and a distinct outer ScrollRect were found;
        // otherwise the method returned earlier.
        NestedScrollRect.WireNestedToParent(inner, parent);
    }

    public void SetupWithRecipe(CraftingRecipe recipe, System.Action<CraftingRecipe, int> onCraft, System.Action<string, int> onQtyChanged = null)
    {
        // A null recipe is ignored, and the row keeps whatever it showed before.
        if (recipe == null) return;

        // The recipe is stored before Setup, so DisplayResultItem passes this recipe to
        // SetCraftingRecipe and the clamping uses its ingredients.
        this.currentRecipe = recipe;
        this.onCraftCallback = onCraft;
        this.onQtyChangedCallback = onQtyChanged;

        Setup(recipe.recipeName, recipe.ingredients, recipe.resultItem);
        // Resets the batch to 1 without firing onQtyChanged, so the caller is not told about the
        // initial build.
        SetWantedQuantity(1, false);
    }

    /// <summary>
    /// Empty text, text that is not a number, or values below 1 all give 1; anything else is
    /// clamped. For example, "0" gives 1, and "50" with 12 affordable crafts gives 12.
    /// </summary>
    public int GetWantedQuantity()
    {
        var text = GetQtyInputText();
        if (string.IsNullOrWhiteSpace(text)) return 1;

        if (!int.TryParse(text.Trim(), out var qty) || qty < 1) return 1;

        return ClampWantedToAffordable(qty);
    }

    /// <summary>
    /// Values below 1 are raised to 1 before clamping. The field is written under suppressQtyNotify
    /// so its change handler does not run again. After clamping the value never exceeds the
    /// affordable maximum, so the color here is either normal or at-max.
    /// </summary>
    public void SetWantedQuantity(int qty, bool notify = true)
    {
        int clamped = ClampWantedToAffordable(qty < 1 ? 1 : qty);
        suppressQtyNotify = true;
        var numInput = goInputQtyWanted != null
            ? goInputQtyWanted.GetComponentInChildren<NumberInput>(true)
            : null;
        if (numInput != null)
        {
            numInput.ConfigureForIntegerRange(1f, 1000f, clamped);
        }
        else
        {
            SetQtyInputText(clamped.ToString(), false);
        }
        suppressQtyNotify = false;

        ApplyQtyToDisplays(clamped);
        ApplyQtyColorFeedback(clamped);
        if (notify)
        {
            NotifyQtyChanged(clamped);
        }
    }

    /// <summary>
    /// The quantity first passes through CraftingBatch.ClampQuantity, then it is capped at the
    /// affordable maximum. For example, 50 becomes 12 when the estimate is 12, provided
    /// ClampQuantity leaves 50 as it is.
    /// </summary>
    private int ClampWantedToAffordable(int qty)
    {
        qty = CraftingBatch.ClampQuantity(qty);
        int maxAffordable = GetMaxAffordableQuantity();
        if (maxAffordable > 0 && qty > maxAffordable)
        {
            qty = maxAffordable;
        }
        return qty;
    }

    /// <summary>
    /// Returns 1000 when there is no recipe, or when the estimate is zero or less. Otherwise it
    /// returns the estimate capped at 1000: 3 gives 3, and 5000 gives 1000.
    /// </summary>
    private int GetMaxAffordableQuantity()
    {
        if (currentRecipe == null) return 1000;

        var account = Engine.GetAccount();
        int maxCrafts = InventoryItemTooltip.EstimateMaxCrafts(currentRecipe.ingredients, account != null ? account.ItemsInventory : null);
        if (maxCrafts <= 0) return 1000;

        return System.Math.Min(1000, maxCrafts);
    }

    /// <summary>
    /// A TMP field is searched for on the object, then on its children, and likewise for a legacy
    /// field. When a TMP field exists it wins and the legacy branch is skipped. Both accept
    /// integers only, up to 4 characters. Listeners are replaced, not stacked. Only the TMP branch
    /// gets the select-all-on-focus behavior.
    /// </summary>
    private void WireQtyInputIfNeeded()
    {
        if (goInputQtyWanted == null || qtyWired) return;

        qtyTmpInput = goInputQtyWanted.GetComponent<TMPro.TMP_InputField>();
        if (qtyTmpInput == null)
            qtyTmpInput = goInputQtyWanted.GetComponentInChildren<TMPro.TMP_InputField>(true);

        qtyLegacyInput = goInputQtyWanted.GetComponent<UnityEngine.UI.InputField>();
        if (qtyLegacyInput == null)
            qtyLegacyInput = goInputQtyWanted.GetComponentInChildren<UnityEngine.UI.InputField>(true);

        if (qtyTmpInput != null)
        {
            qtyTmpInput.contentType = TMPro.TMP_InputField.ContentType.IntegerNumber;
            qtyTmpInput.characterLimit = 4;
            SetQtyPlaceholder(qtyTmpInput, "1");
            qtyTmpInput.onValueChanged.RemoveAllListeners();
            qtyTmpInput.onValueChanged.AddListener(OnQtyInputChanged);
            qtyTmpInput.onEndEdit.RemoveAllListeners();
            qtyTmpInput.onEndEdit.AddListener(OnQtyInputEndEdit);
            qtyTmpInput.onSelect.RemoveAllListeners();
            qtyTmpInput.onSelect.AddListener(_ => OnQtyFocused());
            CursorHover.Ensure(qtyTmpInput.gameObject, CursorHoverKind.Text);
            qtyWired = true;
            return;
        }

        if (qtyLegacyInput != null)
        {
            qtyLegacyInput.contentType = UnityEngine.UI.InputField.ContentType.IntegerNumber;
            qtyLegacyInput.characterLimit = 4;
            SetQtyPlaceholderLegacy(qtyLegacyInput, "1");
            qtyLegacyInput.onValueChanged.RemoveAllListeners();
            qtyLegacyInput.onValueChanged.AddListener(OnQtyInputChanged);
            qtyLegacyInput.onEndEdit.RemoveAllListeners();
            qtyLegacyInput.onEndEdit.AddListener(OnQtyInputEndEdit);
            CursorHover.Ensure(qtyLegacyInput.gameObject, CursorHoverKind.Text);
            qtyWired = true;
        }
    }

    private static void SetQtyPlaceholder(TMPro.TMP_InputField field, string placeholder)
    {
        if (field == null || field.placeholder == null) return;

        // The placeholder graphic can be either a TMP text or a legacy Text, so whichever type
        // matches gets the text.
        if (field.placeholder is TMPro.TextMeshProUGUI tmpText)
        {
            tmpText.text = placeholder;
            return;
        }

        if (field.placeholder is UnityEngine.UI.Text legacyText)
        {
            legacyText.text = placeholder;
        }
    }

    private static void SetQtyPlaceholderLegacy(UnityEngine.UI.InputField field, string placeholder)
    {
        if (field == null || field.placeholder == null) return;

        // A legacy InputField's placeholder is a Graphic, so the Text component is fetched from
        // it.
        var text = field.placeholder.GetComponent<UnityEngine.UI.Text>();
        if (text != null)
        {
            text.text = placeholder;
        }
    }

    private string GetQtyInputText()
    {
        if (qtyTmpInput != null) return qtyTmpInput.text;
        if (qtyLegacyInput != null) return qtyLegacyInput.text;
        // With no field present, this returns "1", which GetWantedQuantity then parses as a batch
        // of 1.
        return "1";
    }

    /// <summary>
    /// When notify is false, nothing reaches OnQtyInputChanged. When it is true, the handler is
    /// called directly once. The flag is reset to false on exit, whatever it held before.
    /// </summary>
    private void SetQtyInputText(string text, bool notify)
    {
        WireQtyInputIfNeeded();
        suppressQtyNotify = !notify;
        if (qtyTmpInput != null)
        {
            qtyTmpInput.SetTextWithoutNotify(text);
            if (notify) OnQtyInputChanged(text);
        }
        else if (qtyLegacyInput != null)
        {
            // The legacy field has no silent setter, so the listener is detached around the
            // assignment to keep the change event from reaching the handler.
            qtyLegacyInput.onValueChanged.RemoveListener(OnQtyInputChanged);
            qtyLegacyInput.text = text;
            qtyLegacyInput.onValueChanged.AddListener(OnQtyInputChanged);
            if (notify) OnQtyInputChanged(text);
        }
        suppressQtyNotify = false;
    }

    /// <summary>
    /// Selects the whole text on focus, so typing replaces the number instead of appending to it.
    /// </summary>
    private void OnQtyFocused()
    {
        if (qtyTmpInput != null)
        {
            qtyTmpInput.selectionAnchorPosition = 0;
            qtyTmpInput.selectionFocusPosition = qtyTmpInput.text != null ? qtyTmpInput.text.Length : 0;
        }
    }

    /// <summary>
    /// Runs on each keystroke. It reads the field's current text rather than the argument. The
    /// color uses the raw typed value, while the icons and the callback use the clamped one. For
    /// example, with 12 affordable, typing 20 turns the text orange, scales the icons to 12 and
    /// notifies 12, but the field still shows 20 until editing ends.
    /// </summary>
    private void OnQtyInputChanged(string value)
    {
        if (suppressQtyNotify) return;

        int qty = 1;
        string text = GetQtyInputText();
        int typed = 0;
        bool valid = !string.IsNullOrWhiteSpace(text) && int.TryParse(text.Trim(), out typed) && typed >= 1;
        if (valid)
        {
            qty = ClampWantedToAffordable(typed);
        }

        ApplyQtyColorFeedback(valid ? typed : qty);
        ApplyQtyToDisplays(qty);
        NotifyQtyChanged(qty);
    }

    /// <summary>
    /// When editing ends, the field is rewritten silently to the normalized value, so "20" becomes
    /// "12" and "abc" becomes "1". Displays and the callback then follow.
    /// </summary>
    private void OnQtyInputEndEdit(string value)
    {
        int qty = GetWantedQuantity();
        SetQtyInputText(qty.ToString(), false);
        ApplyQtyColorFeedback(qty);
        ApplyQtyToDisplays(qty);
        NotifyQtyChanged(qty);
    }

    /// <summary>
    /// Above the affordable maximum the text is orange, equal to it green, below it white. With a
    /// maximum of 12: 13 is orange, 12 is green, 5 is white.
    /// </summary>
    private void ApplyQtyColorFeedback(int typedOrClamped)
    {
        int maxAffordable = GetMaxAffordableQuantity();
        Color color = QtyInputNormal;
        if (maxAffordable > 0)
        {
            if (typedOrClamped > maxAffordable)
                color = QtyInputOverMax;
            else if (typedOrClamped >= maxAffordable)
                color = QtyInputAtMax;
        }

        if (qtyTmpInput != null && qtyTmpInput.textComponent != null)
        {
            qtyTmpInput.textComponent.color = color;
            return;
        }

        if (qtyLegacyInput != null && qtyLegacyInput.textComponent != null)
        {
            qtyLegacyInput.textComponent.color = color;
        }
    }

    private void NotifyQtyChanged(int qty)
    {
        // Fires only when a callback was given and a recipe is set, and passes the recipe name
        // together with the quantity.
        if (onQtyChangedCallback != null && currentRecipe != null)
        {
            onQtyChangedCallback(currentRecipe.recipeName, qty);
        }
    }

    /// <summary>
    /// Each ingredient icon shows its base need times the quantity, with a missing base need
    /// counted as 0. For example, a need of 3 at quantity 4 shows 12. The result icon shows its
    /// base amount times the quantity, at least 1: a base of 2 at quantity 5 shows 10. The maximum
    /// craft count is recomputed against the current inventory on every call.
    /// </summary>
    private void ApplyQtyToDisplays(int qty)
    {
        qty = CraftingBatch.ClampQuantity(qty);
        for (int i = 0; i < ingredientUiItems.Count; i++)
        {
            var uiItem = ingredientUiItems[i];
            if (uiItem == null) continue;

            int baseNeed = i < ingredientBaseNeed.Count ? ingredientBaseNeed[i] : 0;
            uiItem.SetupAvailability(baseNeed * qty);
        }

        if (resultUiItem != null)
        {
            int resultQty = System.Math.Max(1, resultBaseQty * qty);
            bool hasResult = currentRecipe != null && currentRecipe.resultItem != null;
            resultUiItem.Setup(
                hasResult ? currentRecipe.resultItem.type : "resource",
                resultQty,
                hasResult ? currentRecipe.resultItem.sprite_id : 0,
                true);
            resultUiItem.SetDragEnabled(false);

            var account = Engine.GetAccount();
            int maxCrafts = InventoryItemTooltip.EstimateMaxCrafts(currentRecipe?.ingredients, account != null ? account.ItemsInventory : null);
            resultUiItem.SetMaxCraftsFromRecipe(maxCrafts);
            resultUiItem.SetCraftingRecipe(currentRecipe);
        }

        RefreshCraftButtonForQty(qty);
    }

    private void RefreshCraftButtonForQty(int qty)
    {
        if (currentRecipe == null) return;

        var account = Engine.GetAccount();
        // With no account, the profession check counts as passed but the ingredient check fails,
        // so the button stays disabled.
        bool hasProfession = account == null || ProfessionCatalog.CanCraft(account.ProfessionXp, currentRecipe);
        // Ingredients are scaled to the whole batch before the inventory check, so a batch of 5
        // needs five times each amount.
        var scaled = CraftingBatch.ScaleIngredients(currentRecipe.ingredients, qty);
        bool hasIngredients = account != null && account.ItemsInventory != null
            && CommonUtilityInventory.HasRequiredIngredients(account.ItemsInventory, scaled);

        string tooltip = null;
        if (!hasProfession)
        {
            var def = !string.IsNullOrEmpty(currentRecipe.requiredProfessionId)
                ? ProfessionCatalog.Get(currentRecipe.requiredProfessionId)
                : null;
            string professionName = def != null
                ? UiCatalogLoc.Profession(def.id, def.displayName)
                : currentRecipe.requiredProfessionId;
            // A missing profession with a required level of 0 produces no tooltip line, so no
            // catcher is shown.
            string line = currentRecipe.requiredProfessionLevel > 0
                ? Translate.Get("Required", null, null, null, null) + " " + professionName + " "
                  + Translate.Get("LVL", null, null, null, null) + " " + currentRecipe.requiredProfessionLevel.ToString()
                : null;
            tooltip = string.IsNullOrEmpty(line) ? null : TooltipStyle.TitleLine(line);
        }
        else if (!hasIngredients)
        {
            tooltip = TooltipStyle.TitleLine("Missing ingredients");
        }

        // Crafting is allowed only when both checks pass. Both values are already computed, so the
        // non-short-circuit & changes nothing.
        UpdateCraftButtonState(hasProfession & hasIngredients, tooltip);
    }

    private void DisplayIngredients(List<GdbCharacterInventoryItem> ingredients)
    {
        // The lists are cleared before the container check, so stale icons are never scaled even
        // when the container is missing.
        ingredientUiItems.Clear();
        ingredientBaseNeed.Clear();

        if (goIngredientsContainer == null) return;

        UtilsUnity.DeleteAllChildren(goIngredientsContainer);

        if (ingredients == null || ingredients.Count == 0) return;

        var account = Engine.GetAccount();

        foreach (var ingredient in ingredients)
        {
            int available = 0;
            if (account != null && account.ItemsInventory != null)
            {
                // The amount the player holds, summed from the inventory by type and sprite id; it
                // stays 0 without an account or inventory.
                available = CommonUtilityInventory.GetTotalItemQuantity(
                    account.ItemsInventory, ingredient.type, ingredient.sprite_id);
            }

            var itemObj = Object.Instantiate(RessourcesManager.Main.UIInventoryItem);
            var itemRT = itemObj.GetComponent<RectTransform>();
            itemRT.SetParent(goIngredientsContainer.GetComponent<RectTransform>(), false);
            itemRT.localScale = Vector3.one;
            itemRT.anchorMin = new Vector2(0.5f, 0.5f);
            itemRT.anchorMax = new Vector2(0.5f, 0.5f);
            itemRT.anchoredPosition = Vector2.zero;

            var uiItem = itemObj.GetComponent<UIInventoryItem>();
            if (uiItem != null)
            {
                // The icon shows the held amount, and SetupAvailability receives the per-craft
                // need. ApplyQtyToDisplays later replaces that need with the batch-scaled value.
                uiItem.Setup(ingredient.type, available, ingredient.sprite_id, ingredient.metadata, true);
                uiItem.SetupAvailability(ingredient.quantity);
                uiItem.SetDragEnabled(false);
                ingredientUiItems.Add(uiItem);
                // A negative recipe quantity is stored as a base need of 0.
                ingredientBaseNeed.Add(System.Math.Max(0, ingredient.quantity));
            }
        }
    }

    private void DisplayResultItem(GdbCharacterInventoryItem resultItem, List<GdbCharacterInventoryItem> ingredients)
    {
        // These are reset first, so a missing container or result leaves no reference to a
        // destroyed icon.
        resultUiItem = null;
        resultBaseQty = 1;

        if (goResultItemContainer == null) return;

        UtilsUnity.DeleteAllChildren(goResultItemContainer);

        if (resultItem == null) return;

        var itemObj = Object.Instantiate(RessourcesManager.Main.UIInventoryItem);
        var itemRT = itemObj.GetComponent<RectTransform>();
        itemRT.SetParent(goResultItemContainer.GetComponent<RectTransform>(), false);
        itemRT.localScale = Vector3.one;
        itemRT.anchorMin = new Vector2(0.5f, 0.5f);
        itemRT.anchorMax = new Vector2(0.5f, 0.5f);
        itemRT.anchoredPosition = Vector2.zero;
        // The result icon gets a fixed 80 by 80 size; the ingredient icons keep the prefab's size.
        itemRT.sizeDelta = new Vector2(80f, 80f);

        var uiItem = itemObj.GetComponent<UIInventoryItem>();
        if (uiItem != null)
        {
            resultBaseQty = System.Math.Max(1, resultItem.quantity);
            uiItem.Setup(resultItem.type, resultItem.quantity, resultItem.sprite_id, true);
            uiItem.SetDragEnabled(false);

            var account = Engine.GetAccount();
            int maxCrafts = InventoryItemTooltip.EstimateMaxCrafts(ingredients, account != null ? account.ItemsInventory : null);
            uiItem.SetMaxCraftsFromRecipe(maxCrafts);
            // This uses whatever currentRecipe holds at this moment, which is why SetupWithRecipe
            // assigns it before calling Setup.
            uiItem.SetCraftingRecipe(currentRecipe);
            resultUiItem = uiItem;
        }
    }

    /// <summary>
    /// The quantity is read and written back silently before the callback runs, so the field shows
    /// the same clamped value that is sent.
    /// </summary>
    private void OnCraftButtonClicked()
    {
        if (currentRecipe == null || onCraftCallback == null) return;

        int wanted = GetWantedQuantity();
        SetWantedQuantity(wanted, false);
        onCraftCallback(currentRecipe, wanted);
    }

    public CraftingRecipe GetRecipe()
    {
        return currentRecipe;
    }

    /// <summary>
    /// Nothing changes when goButtonCraft is null, including the text color. The tooltip is shown
    /// only while the button is disabled.
    /// </summary>
    public void UpdateCraftButtonState(bool canCraft, string disabledTooltip = null)
    {
        if (goButtonCraft != null)
        {
            var button = goButtonCraft.GetComponent<Button>();
            if (button != null)
            {
                button.interactable = canCraft;
            }

            if (goButtonCraftText != null)
            {
                var buttonText = goButtonCraftText.GetComponent<TMPro.TextMeshProUGUI>();
                if (buttonText != null)
                {
                    buttonText.color = canCraft ? Color.white : Color.gray;
                }
            }

            SetDisabledCraftTooltip(canCraft ? null : disabledTooltip);
        }
    }

    /// <summary>
    /// The catcher is a transparent image stretched over the whole button that still receives
    /// raycasts. It gives the pointer something to hover and shows a tooltip while the button is
    /// not interactable. It is hidden, not destroyed, when no tooltip is needed, and it is bound
    /// again on every call.
    /// </summary>
    private void SetDisabledCraftTooltip(string tooltip)
    {
        if (goButtonCraft == null) return;

        var existing = goButtonCraft.transform.Find(DisabledTooltipCatcherName);
        var catcher = existing != null ? existing.gameObject : null;

        if (string.IsNullOrEmpty(tooltip))
        {
            if (catcher != null)
                catcher.SetActive(false);
            return;
        }

        if (catcher == null)
        {
            catcher = new GameObject(
                DisabledTooltipCatcherName,
                typeof(RectTransform),
                typeof(UnityEngine.UI.Image));
            catcher.transform.SetParent(goButtonCraft.transform, false);

            var rt = catcher.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            var image = catcher.GetComponent<UnityEngine.UI.Image>();
            image.color = Color.clear;
            image.raycastTarget = true;
        }

        catcher.SetActive(true);
        TooltipSourceHandler.Bind(catcher, tooltip, KeyCode.None, TooltipPlacement.AboveCursor);
    }

    /// <summary>Append a small marker under the recipe name.</summary>
    public void SetLockedLabel(string label)
    {
        // Each call appends one more red, smaller line to the current name. Setup clears these
        // lines because it rewrites the name.
        if (goRecipeName == null || string.IsNullOrEmpty(label)) return;

        var recipeNameText = goRecipeName.GetComponent<TMPro.TextMeshProUGUI>();
        if (recipeNameText != null)
        {
            recipeNameText.text = recipeNameText.text + "\n<color=#FF6B6B><size=75%>" + label + "</size></color>";
        }
    }
}

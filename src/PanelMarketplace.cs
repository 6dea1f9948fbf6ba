/*
 * Runs the player marketplace window: one listing area switches between other players' listings
 * (Buy) and the player's own listings (Sell Listings), while a shared sell box and two input
 * fields either prepare a new listing or filter the list. Requests go out through
 * Engine.Main.SendClass, and the server's replies come back through ApplyBrowse, ApplyMyListings
 * and the On...Result and OnSoldNotify handlers, which refill the cached lists and update local
 * gold and inventory. Rows are drawn only from the cached lists, so editing a filter redraws
 * without a server round trip. A bag item picked by click or drag becomes _selectedInv; in Sell
 * Listings it seeds price and quantity, and in Buy it only narrows the list to that item. Price
 * and quantity text is saved per mode, so SaveCurrentModeInputs must run before _listingsMode
 * changes and RestoreModeInputs after it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Global marketplace panel — browse player listings, list your items, buy, cancel.
/// </summary>
public class PanelMarketplace : PanelBase
{
    /// <summary>
    /// Set in Awake; EnsureExists searches the scene for it, inactive objects included, when
    /// nothing has set it yet.
    /// </summary>
    public static PanelMarketplace Instance;

    /// <summary>
    /// Browse shows other players' listings and uses price/qty as filters; MyListings shows the
    /// player's own listings and is the only mode where the List button shows and SubmitListing
    /// goes ahead.
    /// </summary>
    private enum ListingsMode { Browse, MyListings }

    [Header("Lists")]
    public Transform listingsContent;
    public UIMarketplaceListingRow listingRowPrefab;

    [Header("Status / search")]
    public TextMeshProUGUI statusLabel;
    public TMP_InputField searchInput;
    public Button browseButton;   // "Available"     — other players
    public Button myListingsButton; // "My listings"  — yours
    [Tooltip("TMP label showing your listing slots used/max (e.g. 3/25). Hover = unlock hint.")]
    public GameObject goListingsSlotsCounter;

    [Header("Sell")]
    public UIInventoryItem sellItemPreview;
    public GameObject sellEmptyHint;
    public MarketplaceItemDropZone sellDropZone;
    /// <summary>Label above Qty — selected item + gold total / bag count.</summary>
    public TextMeshProUGUI selectedItemLabel;
    public TMP_InputField priceInput;
    public TMP_InputField qtyInput;
    public Button listButton;
    public Button closeButton;

    /// <summary>
    /// Sent as durationDays with each new listing and also fed to the fee formulas, so the
    /// tooltip's fee figures use the same duration as the request.
    /// </summary>
    private const int ListingDurationDays = 30;
    /// <summary>
    /// UpdateModeButtons gives the button of the current mode InactiveAlpha (0.5) and the other
    /// button ActiveAlpha (1).
    /// </summary>
    private const float ModeButtonInactiveAlpha = 0.5f;
    private const float ModeButtonActiveAlpha = 1f;

    /// <summary>
    /// Server replies are copied into these lists; every redraw and every local filter works on
    /// them rather than on fresh requests.
    /// </summary>
    private List<GdbMarketplaceListing> _cachedBrowseListings = new List<GdbMarketplaceListing>();
    private List<GdbMarketplaceListing> _cachedMyListings = new List<GdbMarketplaceListing>();
    /// <summary>
    /// Total count and page number from the last Browse reply, shown in the status line when no
    /// filter is active.
    /// </summary>
    private int _cachedBrowseTotalCount, _cachedBrowsePage;
    /// <summary>
    /// Slot usage from the last MyListings reply; a max of 0 means no reply has arrived yet, and
    /// callers then compute the limit locally.
    /// </summary>
    private int _cachedMyUsedSlots, _cachedMyMaxSlots;
    private ListingsMode _listingsMode = ListingsMode.Browse;

    [Header("Sell clear")]
    [Tooltip("Cross/cancel icon on sell preview — wire cancel.png if empty")]
    public Sprite sellClearIcon;

    /// <summary>
    /// Item filter taken from the selected bag item and cleared with it; a sprite id of -1 means no
    /// item filter.
    /// </summary>
    private string _listingFilterItemType;
    private int _listingFilterSpriteId = -1;
    /// <summary>
    /// Saved price/qty text for each mode, swapped into the two shared input fields when the mode
    /// changes.
    /// </summary>
    private string _buyPriceText = "";
    private string _buyQtyText = "";
    private string _sellPriceText = "";
    private string _sellQtyText = "";
    /// <summary>
    /// A new record built from the picked item rather than the bag entry itself; its quantity is
    /// the bag-wide total, not the clicked stack's count.
    /// </summary>
    private GdbCharacterInventoryItem _selectedInv;
    /// <summary>
    /// Bag-wide count of the selected item, used as the upper bound for any quantity that is
    /// listed.
    /// </summary>
    private int _selectedStackQty;

    /// <summary>
    /// While true, OnHide clears sell selection (ESC, bag button, close X).
    /// </summary>
    private bool _onHideCleanupEnabled;

    protected override void Awake()
    {
        // Set before base.Awake, so code reached from there already sees this panel as Instance.
        Instance = this;
        base.Awake();
        // Buttons are wired once here; the input listeners below are added only in Awake.
        WireButtons();

        if (sellDropZone != null)
            sellDropZone.panel = this;

        if (qtyInput != null)
        {
            // Every keystroke re-runs the live refresh; only leaving the qty field rewrites its
            // text to a valid clamped count.
            qtyInput.onValueChanged.AddListener(_ => OnSellOrFilterInputsChanged());
            qtyInput.onEndEdit.AddListener(OnSellQtyEndEdit);
        }

        if (priceInput != null)
            priceInput.onValueChanged.AddListener(_ => OnSellOrFilterInputsChanged());

        WireListButtonTooltip();
        // Starts with no item, empty fields and the empty-invite preview drawn for Browse mode.
        ClearSellSelection();
        UpdateModeButtons();
        // Set last, so an OnHide that runs while Awake is still in progress skips the selection
        // cleanup.
        _onHideCleanupEnabled = true;
    }

    /// <summary>
    /// Re-applies labels, alphas and List button visibility for _listingsMode; the sell box label,
    /// placeholders, tooltips and preview also depend on the mode, so this runs after every mode
    /// change.
    /// </summary>
    private void UpdateModeButtons()
    {
        SetButtonLabel(browseButton, Translate.Get("Buy"));
        SetButtonLabel(myListingsButton, Translate.Get("Sell Listings"));
        SetButtonAlpha(browseButton, _listingsMode == ListingsMode.Browse ? ModeButtonInactiveAlpha : ModeButtonActiveAlpha);
        SetButtonAlpha(myListingsButton, _listingsMode == ListingsMode.MyListings ? ModeButtonInactiveAlpha : ModeButtonActiveAlpha);
        // Listings can only be created from Sell Listings, so the List button is hidden in Browse.
        if (listButton != null)
            listButton.gameObject.SetActive(_listingsMode == ListingsMode.MyListings);
        RefreshSellAreaChrome();
        // false leaves the typed qty text as it is; only the preview count follows it.
        RefreshSellQtyDisplay(false);
    }

    private bool IsSellMode() => _listingsMode == ListingsMode.MyListings;

    /// <summary>An item from bag is selected and we are in sell mode — show price/qty for a new listing.</summary>
    private bool IsPreparingSale() => IsSellMode() && _selectedInv != null;

    /// <summary>
    /// Label, placeholders and tooltips all depend on both the mode and the selection, so they are
    /// refreshed together.
    /// </summary>
    private void RefreshSellAreaChrome()
    {
        RefreshSelectedItemLabel();
        RefreshInputPlaceholders();
        WireSellAreaInputTooltips();
    }

    /// <summary>
    /// Label text is a prompt when no item is picked; during sale prep it is either a qty × price
    /// total or the bag count; in Browse it is a filter line.
    /// </summary>
    private void RefreshSelectedItemLabel()
    {
        if (selectedItemLabel == null)
            return;

        if (_selectedInv == null)
        {
            selectedItemLabel.text = IsSellMode()
                ? Translate.Get("Pick an item to sell")
                : Translate.Get("Optional: pick an item to filter");
            return;
        }

        string itemName = UiCatalogLoc.Item(_selectedInv.sprite_id, ResolveItemNameFallback(_selectedInv.type, _selectedInv.sprite_id));

        if (IsPreparingSale())
        {
            // Both fields must parse as positive integers; otherwise the label falls back to
            // showing the bag count.
            if (TryParseOptionalPositive(qtyInput != null ? qtyInput.text : null, out var qty)
                && TryParseOptionalPositive(priceInput != null ? priceInput.text : null, out var price))
            {
                // Same clamp as SubmitListing, so the label shows what will be sent: qty 8 with 5
                // in bag at price 10 reads "5 x 10g = 50g".
                qty = ClampSellQty(qty);
                // The long product keeps a large price times a large quantity from overflowing
                // int.
                long total = (long)price * qty;
                selectedItemLabel.text = $"{Translate.Get("Sell")}: {itemName} - {qty} x {price}g = {total}g";
                return;
            }

            selectedItemLabel.text = $"{Translate.Get("Sell")}: {itemName} ({Translate.Get("have")} {GetSelectedHaveQty()})";
            return;
        }

        selectedItemLabel.text = $"{Translate.Get("Filter")}: {itemName}";
    }

    /// <summary>Minimalist tooltips on price / qty while prepping a sale or filtering.</summary>
    private void WireSellAreaInputTooltips()
    {
        // The price and qty tooltips are rebound on every refresh, so their fixed text follows the
        // current selection and inputs.
        bool selling = IsPreparingSale();

        string priceTip;
        if (selling)
        {
            // For an NPC sell value of 12 the recommendation is 60 (12 × 5).
            int recommended = GetRecommendedUnitPrice(_selectedInv);
            // Shown next to the recommendation and clamped to at least 1, the same floor that
            // GetRecommendedUnitPrice applies.
            int npcUnit = _selectedInv != null
                ? Mathf.Max(1, CommonSettings.GetInventoryItemPrice(_selectedInv.type, _selectedInv.sprite_id, "SELL"))
                : 0;

            if (TryParseOptionalPositive(qtyInput != null ? qtyInput.text : null, out var qty)
                && TryParseOptionalPositive(priceInput != null ? priceInput.text : null, out var price))
            {
                qty = ClampSellQty(qty);
                long total = (long)price * qty;
                priceTip = TooltipStyle.JoinLines(
                    TooltipStyle.TitleLine("Price each"),
                    TooltipStyle.Hint("Gold per item - what buyers see and compare"),
                    recommended > 0
                        ? TooltipStyle.Row("Game recommended", $"{recommended}g (NPC sell {npcUnit}g x5)", "#7EC8FF")
                        : null,
                    TooltipStyle.Row("Qty", TooltipStyle.FormatInt(qty), "#F2F4F8"),
                    TooltipStyle.Row("Buyer pays", $"{total}g", "#7EC8FF"),
                    TooltipStyle.Hint("Listing fee is % of that total"));
            }
            else
            {
                priceTip = TooltipStyle.JoinLines(
                    TooltipStyle.TitleLine("Price each"),
                    TooltipStyle.Hint("Gold per item - what buyers see and compare"),
                    recommended > 0
                        ? TooltipStyle.Row("Game recommended", $"{recommended}g (NPC sell {npcUnit}g x5)", "#7EC8FF")
                        : null,
                    TooltipStyle.Hint("Total = price each x qty (shown above + on List)"));
            }
        }
        else
        {
            // Outside sale prep both fields act as filters, so the tooltips describe max price and
            // min qty instead.
            priceTip = TooltipStyle.JoinLines(
                TooltipStyle.TitleLine("Max price each"),
                TooltipStyle.Hint("Hide listings above this price per item"),
                TooltipStyle.Hint("Leave empty for no price filter"));
        }

        TooltipSourceHandler.Bind(
            priceInput,
            priceTip,
            placement: TooltipPlacement.AboveCursor);

        if (selling)
        {
            TooltipSourceHandler.Bind(
                qtyInput,
                TooltipStyle.JoinLines(
                    TooltipStyle.TitleLine("Quantity to sell"),
                    TooltipStyle.Hint("How many to list - stacks all matching items in your bag"),
                    TooltipStyle.Row("In bag", TooltipStyle.FormatInt(GetSelectedHaveQty()), "#F2F4F8"),
                    TooltipStyle.Hint("Total ask updates when you set price each")),
                placement: TooltipPlacement.AboveCursor);
        }
        else
        {
            TooltipSourceHandler.Bind(
                qtyInput,
                TooltipStyle.JoinLines(
                    TooltipStyle.TitleLine("Min quantity"),
                    TooltipStyle.Hint("Hide listings with less stock"),
                    TooltipStyle.Hint("Leave empty for no qty filter")),
                placement: TooltipPlacement.AboveCursor);
        }
    }

    /// <summary>
    /// Writes into the first TMP label under the button, inactive children included; a null button
    /// or empty label is ignored.
    /// </summary>
    private static void SetButtonLabel(Button button, string label)
    {
        if (button == null || string.IsNullOrEmpty(label))
            return;

        var tmp = button.GetComponentInChildren<TextMeshProUGUI>(true);
        if (tmp != null)
            tmp.text = label;
    }

    /// <summary>
    /// Alpha is applied through a CanvasGroup, which is added on first use when the button has
    /// none.
    /// </summary>
    private static void SetButtonAlpha(Button button, float alpha)
    {
        if (button == null)
            return;

        var group = button.GetComponent<CanvasGroup>();
        if (group == null)
            group = button.gameObject.AddComponent<CanvasGroup>();
        group.alpha = alpha;
    }

    /// <summary>
    /// Each button drops its existing listeners first, so calling this again never stacks duplicate
    /// handlers.
    /// </summary>
    private void WireButtons()
    {
        if (browseButton != null)
        {
            browseButton.onClick.RemoveAllListeners();
            browseButton.onClick.AddListener(() =>
            {
                // Saving must happen while _listingsMode still names the old mode; otherwise the
                // text would be filed under the wrong mode.
                SaveCurrentModeInputs();
                _listingsMode = ListingsMode.Browse;
                RestoreModeInputs(ListingsMode.Browse);
                UpdateModeButtons();
                // Redraws the cached Browse rows at once; the request below then replaces the
                // cache, and ApplyBrowse redraws again.
                RefreshListingsDisplay();
                // Always asks for the first page with 40 rows, using whatever is in the search
                // field.
                Engine.Main?.SendClass(new CTSMarketplace_Browse
                {
                    search = searchInput != null ? searchInput.text : "",
                    page = 0,
                    pageSize = 40
                });
            });
        }

        if (myListingsButton != null)
        {
            myListingsButton.onClick.RemoveAllListeners();
            myListingsButton.onClick.AddListener(() =>
            {
                // Same save, switch and restore order as Browse; the rows are redrawn when
                // ApplyMyListings handles the reply.
                SaveCurrentModeInputs();
                _listingsMode = ListingsMode.MyListings;
                RestoreModeInputs(ListingsMode.MyListings);
                UpdateModeButtons();
                Engine.Main?.SendClass(new CTSMarketplace_MyListings());
            });
        }

        if (listButton != null)
        {
            listButton.onClick.RemoveAllListeners();
            listButton.onClick.AddListener(SubmitListing);
        }

        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(Hide);
        }

        TooltipSourceHandler.Bind(browseButton, TooltipStyle.JoinLines(
            TooltipStyle.TitleLine("Buy"),
            TooltipStyle.Hint("Browse listings to buy"),
            TooltipStyle.Hint("Optional: Max price / Min qty filter the list")),
            placement: TooltipPlacement.AboveCursor);
        TooltipSourceHandler.Bind(myListingsButton, TooltipStyle.JoinLines(
            TooltipStyle.TitleLine("Sell Listings"),
            TooltipStyle.Hint("Your listings - cancel or reclaim expired ones")),
            placement: TooltipPlacement.AboveCursor);
    }

    /// <summary>
    /// BindDynamic builds the text on each hover, so the fee breakdown reflects the fields at that
    /// moment.
    /// </summary>
    private void WireListButtonTooltip()
    {
        if (listButton == null)
            return;

        TooltipSourceHandler.BindDynamic(
            listButton,
            () => BuildListButtonTooltip(),
            placement: TooltipPlacement.AboveCursor);
    }

    public static void EnsureExists()
    {
        // Keeps an Instance that is already set; otherwise searches the scene, inactive objects
        // included, and only logs a warning if none is found.
        if (Instance != null)
            return;

        Instance = FindFirstObjectByType<PanelMarketplace>(FindObjectsInactive.Include);
        if (Instance == null)
            Debug.LogWarning("PanelMarketplace missing in scene — add under CanvasInterface.");
    }

    /// <summary>
    /// Each opening starts in Browse with both fields empty; the saved Browse filter texts are not
    /// restored into them here.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        _listingsMode = ListingsMode.Browse;
        ClearPriceAndQtyInputs();
        UpdateModeButtons();
        RefreshSlotsCounter();
        // Both lists are requested, so the slot counter and the My listings cache are current
        // before the player switches modes.
        Engine.Main?.SendClass(new CTSMarketplace_Browse { page = 0, pageSize = 40 });
        Engine.Main?.SendClass(new CTSMarketplace_MyListings());
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    public override void OnHide()
    {
        base.OnHide();
        // Cleanup is skipped only until Awake has finished.
        if (!_onHideCleanupEnabled)
            return;
        ClearSellSelection();
        if (InventoryItemPreviewPanel.Instance != null)
            InventoryItemPreviewPanel.Instance.Hide();
    }

    /// <summary>
    /// Quest UIGPS when focus is on marketplace selling UI — spriteId optional (-1 = any).
    /// </summary>
    public bool HasSelectedSprite(int spriteId)
    {
        // Any spriteId of 0 or below matches every selected item, not only -1.
        if (_selectedInv == null)
            return false;
        return spriteId <= 0 || _selectedInv.sprite_id == spriteId;
    }

    /// <summary>
    /// Picks the next control a quest guide should point at: the Sell Listings button when not in
    /// that mode, then an unfilled qty field, an unfilled price field, the List button; without a
    /// matching item, the sell preview and then the drop zone. With an item in Sell mode, qty "2"
    /// and an empty price, the price field is chosen.
    /// </summary>
    public bool TryGetUiGpsTarget(int spriteId, out RectTransform rect)
    {
        rect = null;
        if (IsHidden())
            return false;
        if (HasSelectedSprite(spriteId))
        {
            if (_listingsMode != ListingsMode.MyListings && myListingsButton != null)
            {
                rect = myListingsButton.transform as RectTransform;
                if (rect != null)
                    return true;
            }
            // "Unfilled" means not a positive integer, so "0" or non-numeric text also counts as
            // missing.
            if (!TryParseOptionalPositive(qtyInput != null ? qtyInput.text : null, out _)
                && qtyInput != null && qtyInput.gameObject.activeInHierarchy)
            {
                rect = qtyInput.transform as RectTransform;
                return rect != null;
            }
            if (!TryParseOptionalPositive(priceInput != null ? priceInput.text : null, out _)
                && priceInput != null && priceInput.gameObject.activeInHierarchy)
            {
                rect = priceInput.transform as RectTransform;
                return rect != null;
            }
            if (listButton != null && listButton.gameObject.activeInHierarchy)
            {
                rect = listButton.transform as RectTransform;
                return rect != null;
            }
        }
        // Also reached when an item matches but the List button is hidden.
        if (sellItemPreview != null)
        {
            rect = sellItemPreview.transform as RectTransform;
            if (rect != null)
                return true;
        }
        if (sellDropZone != null)
        {
            rect = sellDropZone.transform as RectTransform;
            return rect != null;
        }
        return false;
    }

    /// <summary>
    /// Shared by drag-and-drop and inventory clicks; replaces the selection, seeds sell inputs in
    /// Sell mode and narrows the listings in either mode.
    /// </summary>
    public void SetSelectedFromDrag(string itemType, int spriteId, string metadata, int quantity)
    {
        // The bag-wide total replaces the dragged stack's count, so a listing can span several
        // stacks: stacks of 3 and 4 give 7.
        int haveQty = ResolveHaveQtyInBag(itemType, spriteId, quantity);
        _selectedStackQty = haveQty;
        _selectedInv = new GdbCharacterInventoryItem
        {
            type = itemType,
            sprite_id = spriteId,
            metadata = metadata,
            quantity = haveQty
        };

        // Only Sell mode seeds qty 1 and the recommended price; in Browse the typed filter text
        // stays as it is.
        if (IsSellMode())
            ApplySellInputDefaults();

        // The picked item also becomes the listing filter in both modes.
        SyncListingFilterFromSellItem();
        RefreshSellAreaChrome();
        RefreshSellQtyDisplay(false);
        RefreshListingsDisplay();
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    /// <summary>
    /// Falls back to the dragged stack size, at least 1, when no account or bag is loaded or the
    /// bag total is 0.
    /// </summary>
    private static int ResolveHaveQtyInBag(string itemType, int spriteId, int fallbackStackQty)
    {
        var account = Engine.GetAccount();
        if (account?.ItemsInventory != null)
        {
            int bagTotal = CommonUtilityInventory.GetTotalItemQuantity(account.ItemsInventory, itemType, spriteId);
            if (bagTotal > 0)
                return bagTotal;
        }
        return Mathf.Max(1, fallbackStackQty);
    }

    /// <summary>
    /// Never below 1, so the clamp below always has a valid range even when nothing was counted.
    /// </summary>
    private int GetSelectedHaveQty() => Mathf.Max(1, _selectedStackQty);

    /// <summary>
    /// With 5 in the bag: 0 becomes 1, 3 stays 3, and 9 becomes 5.
    /// </summary>
    private int ClampSellQty(int qty)
    {
        return Mathf.Clamp(qty, 1, GetSelectedHaveQty());
    }

    /// <summary>
    /// SetTextWithoutNotify keeps OnSellOrFilterInputsChanged from firing; the saved sell texts are
    /// updated too, so a later mode switch restores these defaults.
    /// </summary>
    private void ApplySellInputDefaults()
    {
        if (qtyInput != null)
            qtyInput.SetTextWithoutNotify("1");

        int recommended = GetRecommendedUnitPrice(_selectedInv);
        if (priceInput != null)
            priceInput.SetTextWithoutNotify(recommended > 0 ? recommended.ToString() : "");

        _sellQtyText = "1";
        _sellPriceText = recommended > 0 ? recommended.ToString() : "";
    }

    /// <summary>
    /// Recommended sell price each: NPC sell value × 5 (marketplace markup for players).
    /// </summary>
    private static int GetRecommendedUnitPrice(GdbCharacterInventoryItem item)
    {
        // Returns 0 only when there is no item; an item worth 0 or less is treated as worth 1,
        // which gives a recommendation of 5.
        if (item == null)
            return 0;

        int npcUnit = CommonSettings.GetInventoryItemPrice(item.type, item.sprite_id, "SELL");
        if (npcUnit < 1)
            npcUnit = 1;
        return Mathf.Max(1, npcUnit * 5);
    }

    /// <summary>Store price/qty per mode so Sell Listings and Browse keep separate amounts.</summary>
    private void SaveCurrentModeInputs()
    {
        string p = priceInput != null ? priceInput.text : "";
        string q = qtyInput != null ? qtyInput.text : "";
        // Which saved slot is written depends on _listingsMode, so this must run before the mode
        // changes.
        if (_listingsMode == ListingsMode.Browse)
        {
            _buyPriceText = p ?? "";
            _buyQtyText = q ?? "";
        }
        else
        {
            _sellPriceText = p ?? "";
            _sellQtyText = q ?? "";
        }
    }

    /// <summary>
    /// Browse puts its saved filters back unchanged; Sell first fills any empty saved value with a
    /// default.
    /// </summary>
    private void RestoreModeInputs(ListingsMode mode)
    {
        if (mode == ListingsMode.Browse)
        {
            SetInputText(priceInput, _buyPriceText);
            SetInputText(qtyInput, _buyQtyText);
            return;
        }

        // Opening Sell Listings with a bag item — seed default x5 price + 1 qty.
        if (_selectedInv != null && string.IsNullOrEmpty(_sellPriceText) && string.IsNullOrEmpty(_sellQtyText))
        {
            ApplySellInputDefaults();
            return;
        }

        // Only the missing half is defaulted: a saved qty "4" with no saved price keeps 4 and
        // gains the recommended price.
        if (_selectedInv != null && string.IsNullOrEmpty(_sellPriceText))
        {
            int recommended = GetRecommendedUnitPrice(_selectedInv);
            _sellPriceText = recommended > 0 ? recommended.ToString() : "";
        }
        if (_selectedInv != null && string.IsNullOrEmpty(_sellQtyText))
            _sellQtyText = "1";

        SetInputText(priceInput, _sellPriceText);
        SetInputText(qtyInput, _sellQtyText);
    }

    private static void SetInputText(TMP_InputField field, string text)
    {
        if (field == null)
            return;
        // Null text is written as an empty string, and without notify, so no change handler runs.
        field.SetTextWithoutNotify(text ?? "");
    }

    /// <summary>
    /// Runs on every keystroke in either field; the preview updates first, then the text is saved,
    /// then labels and filtered rows read the new values.
    /// </summary>
    private void OnSellOrFilterInputsChanged()
    {
        // false lets the preview follow the typed count without rewriting the field while the
        // player is still typing.
        if (IsPreparingSale())
            RefreshSellQtyDisplay(false);
        SaveCurrentModeInputs();
        RefreshSellAreaChrome();
        RefreshListingsDisplay();
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    private void OnSellQtyEndEdit(string _)
    {
        if (!IsPreparingSale())
            return;
        // On leaving the field the text is replaced by the clamped value: "12" with 5 in the bag
        // becomes "5", and unparsable text becomes "1".
        RefreshSellQtyDisplay(true);
        RefreshSellAreaChrome();
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    // ==================================================
    // INVENTORY CLICK INTEGRATION
    // ==================================================

    /// <summary>
    /// Toggle sell prep: click same bag item again to clear price/qty and show inventory/search again.
    /// Always consume inventory clicks while the panel is open (never equip from an open marketplace).
    /// </summary>
    public bool TryHandleInventoryClick(GdbCharacterInventoryItem item)
    {
        // Returns true whenever the panel is open and an item is given, so the caller treats the
        // click as used and does not act on it itself.
        if (item == null || IsHidden())
            return false;

        // A second click on the same type, sprite and metadata drops the selection instead of
        // reselecting it.
        if (IsSameSellItem(item))
        {
            ClearSellSelection();
            if (InventoryItemPreviewPanel.Instance != null)
                InventoryItemPreviewPanel.Instance.Hide();
            return true;
        }

        SetSelectedFromDrag(item.type, item.sprite_id, item.metadata, item.quantity);
        if (InventoryItemPreviewPanel.Instance != null)
            InventoryItemPreviewPanel.Instance.Hide();
        return true;
    }

    /// <summary>
    /// Type and metadata compare ignoring case, and null metadata equals empty metadata.
    /// </summary>
    private bool IsSameSellItem(GdbCharacterInventoryItem item)
    {
        if (_selectedInv == null || item == null)
            return false;
        if (!string.Equals(_selectedInv.type, item.type, StringComparison.OrdinalIgnoreCase))
            return false;
        if (_selectedInv.sprite_id != item.sprite_id)
            return false;
        return string.Equals(_selectedInv.metadata ?? "", item.metadata ?? "", StringComparison.OrdinalIgnoreCase);
    }

    private void RefreshSellQtyDisplay(bool rewriteQtyField = true)
    {
        // With no item the preview turns into the empty invite instead.
        if (_selectedInv == null)
        {
            ClearSellPreviewVisual();
            return;
        }

        int haveQty = GetSelectedHaveQty();

        // Browse / filter — click shows the same preview as Sell, but search is optional and unchanged.
        if (!IsSellMode())
        {
            if (sellEmptyHint != null)
                sellEmptyHint.SetActive(false);

            // In Browse the preview shows a count of 1 with a magnifier icon, and its action
            // button clears the selection.
            sellItemPreview?.ShowSellPreview(
                _selectedInv.type,
                _selectedInv.sprite_id,
                _selectedInv.metadata,
                1,
                haveQty,
                ResolveFilterActionIcon(),
                ClearSellSelection);
            return;
        }

        // Sell listing — qty + price form below.
        int qty = 1;
        // An empty or invalid qty shows as 1 in the preview.
        bool qtyValid = TryParseOptionalPositive(qtyInput != null ? qtyInput.text : null, out var typedQty);
        if (qtyValid)
            qty = ClampSellQty(typedQty);
        else if (rewriteQtyField)
            qty = 1;
        else
            qty = 1;

        // Rewrites only when the text differs, and without notify, so no change event fires back
        // into this method.
        if (rewriteQtyField && qtyInput != null && qty.ToString() != qtyInput.text)
            qtyInput.SetTextWithoutNotify(qty.ToString());

        if (sellEmptyHint != null)
            sellEmptyHint.SetActive(false);

        sellItemPreview?.ShowSellPreview(
            _selectedInv.type,
            _selectedInv.sprite_id,
            _selectedInv.metadata,
            qty,
            haveQty,
            ResolveSellClearIcon(),
            ClearSellSelection);
    }

    /// <summary>
    /// Order of choice: the assigned sprite, then whatever sprite the preview's action icon already
    /// holds, else null.
    /// </summary>
    private Sprite ResolveSellClearIcon()
    {
        if (sellClearIcon != null)
            return sellClearIcon;

        // Fall back to the icon already on the sell preview's action button.
        if (sellItemPreview != null && sellItemPreview.goSpriteActionIcon != null)
        {
            var img = sellItemPreview.goSpriteActionIcon.GetComponent<Image>();
            if (img != null && img.sprite != null)
                return img.sprite;
        }

        return null;
    }

    /// <summary>
    /// The invite's click opens the bag; its icon is the bag sprite in Sell mode and the magnifier
    /// in Browse.
    /// </summary>
    private void ClearSellPreviewVisual()
    {
        if (sellEmptyHint != null)
            sellEmptyHint.SetActive(false);

        Sprite inviteIcon = IsSellMode() ? ResolveInventoryToggleIcon() : ResolveFilterActionIcon();
        sellItemPreview?.ShowEmptySellInvite(inviteIcon, OpenInventoryForSell);
    }

    private Sprite ResolveInventoryToggleIcon()
    {
        // Falls back to the sell-clear icon chain when no bag sprite is configured.
        if (RessourcesManager.Main != null && RessourcesManager.Main.SPRITE_BAG != null)
            return RessourcesManager.Main.SPRITE_BAG;
        return ResolveSellClearIcon();
    }

    /// <summary>Magnifying glass when clicking an item does not switch to Sell Listings (browse / filter mode).</summary>
    private static Sprite ResolveFilterActionIcon()
    {
        // A single sprite asset loads directly; LoadAll is the second try and takes the first
        // sprite under that path. Nothing is cached, so each call loads again.
        var mag = Resources.Load<Sprite>("UIIcons/magnifying-glass");
        if (mag != null)
            return mag;
        var all = Resources.LoadAll<Sprite>("UIIcons/magnifying-glass");
        if (all != null && all.Length > 0)
            return all[0];
        return null;
    }

    /// <summary>
    /// Opens the bag without closing the marketplace — so you can keep the browse filter
    /// and add an item to search for while both windows stay on screen.
    /// </summary>
    private void OpenInventoryForSell()
    {
        // Does nothing when no inventory panel exists; the marketplace stays open either way.
        if (PanelInventory.Instance == null)
            return;

        PanelInventory.Instance.Show();
        PanelInventory.Instance.Refresh();
        // Raised once now; the coroutine raises it again later in case other UI reorders it in
        // between.
        PanelInventory.Instance.BringToFrontAbove(transform);
        QuestUiGpsTargetResolver.InvalidateCache();

        // Re-apply after a frame so the bag stays above this panel.
        StartCoroutine(CoEnsureInventoryAboveMarketplace());
    }

    /// <summary>
    /// Re-push the bag above this panel after the next frame and again at end of frame, while both stay open.
    /// </summary>
    private System.Collections.IEnumerator CoEnsureInventoryAboveMarketplace()
    {
        // Waits one frame, then re-raises the bag; stops if the bag was closed in the meantime.
        yield return null;
        if (PanelInventory.Instance == null || PanelInventory.Instance.IsHidden())
            yield break;

        PanelInventory.Instance.BringToFrontAbove(transform);
        // Raised once more at the end of that frame, after the frame's other UI updates.
        yield return new UnityEngine.WaitForEndOfFrame();

        if (PanelInventory.Instance == null || PanelInventory.Instance.IsHidden())
            yield break;

        PanelInventory.Instance.BringToFrontAbove(transform);
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    /// <summary>Clear sell-list prep — price, qty, item.</summary>
    private void ClearSellSelection()
    {
        // The selection is cleared first so the refreshes below see no item; the fields are
        // written without notify, so the change handler never runs and these refreshes are done
        // here instead.
        _selectedInv = null;
        _selectedStackQty = 0;
        _sellPriceText = "";
        _sellQtyText = "";
        ClearPriceAndQtyInputs();
        // In Browse the saved filter texts come back into the fields; in Sell the fields stay
        // empty.
        if (_listingsMode == ListingsMode.Browse)
            RestoreModeInputs(ListingsMode.Browse);
        ClearSellPreviewVisual();
        ClearListingFilter();
        RefreshSellAreaChrome();
        RefreshListingsDisplay();
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    private void ClearPriceAndQtyInputs()
    {
        // Clears both fields without notify; saved per-mode texts are not touched here.
        if (priceInput != null)
            priceInput.SetTextWithoutNotify("");
        if (qtyInput != null)
            qtyInput.SetTextWithoutNotify("");
    }

    private void RefreshInputPlaceholders()
    {
        // Placeholders read Price each / Qty only during sale prep; otherwise Max price / Min qty,
        // including in Sell Listings with no item picked.
        if (IsPreparingSale())
        {
            SetInputPlaceholder(priceInput, "Price each");
            SetInputPlaceholder(qtyInput, "Qty");
            return;
        }

        SetInputPlaceholder(priceInput, "Max price");
        SetInputPlaceholder(qtyInput, "Min qty");
    }

    /// <summary>
    /// Handles both TMP and legacy UI placeholders; any other placeholder type is left unchanged.
    /// </summary>
    private static void SetInputPlaceholder(TMP_InputField field, string placeholder)
    {
        if (field == null || string.IsNullOrEmpty(placeholder))
            return;

        if (field.placeholder is TextMeshProUGUI tmp)
            tmp.text = placeholder;
        else if (field.placeholder is Text legacy)
            legacy.text = placeholder;
    }

    /// <summary>
    /// Localised name looked up by sprite id, with the settings name as fallback.
    /// </summary>
    private static string ResolveItemName(string itemType, int spriteId)
    {
        CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(itemType, spriteId);
        string fallback = ResolveItemNameFallback(itemType, spriteId);
        return UiCatalogLoc.Item(spriteId, fallback);
    }

    /// <summary>
    /// Uses the configured item name when it is present, else "Item #" and the sprite id, e.g.
    /// "Item #42".
    /// </summary>
    private static string ResolveItemNameFallback(string itemType, int spriteId)
    {
        var setting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(itemType, spriteId);
        if (setting != null && setting.Name != null && !string.IsNullOrEmpty(setting.Name.ToString()))
            return setting.Name.ToString();
        return "Item #" + spriteId;
    }

    /// <summary>
    /// Three shapes: no item gives the general fee terms; a missing qty or price gives prompts;
    /// both present give the full breakdown.
    /// </summary>
    private string BuildListButtonTooltip()
    {
        // Percent truncated to int for display only.
        int feePercent = (int)MarketplaceCatalog.GetListingFeePercent(ListingDurationDays);
        // The sale cut percent is display text only; the figures shown come from ComputeSellerPayout.
        int saleCutPercent = (int)MarketplaceCatalog.SaleCutPercent;

        if (_selectedInv == null)
        {
            return TooltipStyle.JoinLines(
                TooltipStyle.TitleLine("List on marketplace"),
                TooltipStyle.Hint("Drop or click an inventory item first"),
                TooltipStyle.Hint("Then set qty + unit price"),
                TooltipStyle.Row("Listing fee", $"{feePercent}% of total - paid now, kept", "#F2F4F8"),
                TooltipStyle.Row("Sale cut", $"{saleCutPercent}% - taken when someone buys", "#F2F4F8"),
                TooltipStyle.Hint($"Duration {ListingDurationDays} days - reclaim item if expired"));
        }

        string itemName = ResolveItemName(_selectedInv.type, _selectedInv.sprite_id);
        bool qtyOk = TryParseOptionalPositive(qtyInput != null ? qtyInput.text : null, out var qtyParsed);
        bool priceOk = TryParseOptionalPositive(priceInput != null ? priceInput.text : null, out var priceParsed);

        if (!qtyOk || !priceOk)
        {
            return TooltipStyle.JoinLines(
                TooltipStyle.TitleLine($"List {itemName}"),
                TooltipStyle.Row("In bag", TooltipStyle.FormatInt(GetSelectedHaveQty()), "#F2F4F8"),
                !qtyOk ? TooltipStyle.Hint("Enter qty to list") : TooltipStyle.Row("Qty", TooltipStyle.FormatInt(qtyParsed), "#F2F4F8"),
                !priceOk ? TooltipStyle.Hint("Enter price each (gold per item)") : TooltipStyle.Row("Price each", $"{priceParsed}g", "#F2F4F8"),
                TooltipStyle.Row("Listing fee", $"{feePercent}% of total - paid now, kept", "#F2F4F8"),
                TooltipStyle.Row("Sale cut", $"{saleCutPercent}% - taken when sold", "#F2F4F8"),
                TooltipStyle.Hint($"Duration {ListingDurationDays} days"));
        }

        // Clamped like SubmitListing, so the breakdown matches what would be sent.
        int qty = ClampSellQty(qtyParsed);
        long total = (long)priceParsed * qty;
        int fee = MarketplaceCatalog.ComputeListingFee(priceParsed, qty, ListingDurationDays);
        int salePayout = MarketplaceCatalog.ComputeSellerPayout(priceParsed, qty);
        // The sale cut is whatever the payout leaves out of the total, and the net also subtracts
        // the listing fee, shown in red when negative. If total were 300, payout 270 and fee 15:
        // cut 30, net 255.
        long saleCut = total - salePayout;
        long netAfterSale = salePayout - fee;

        return TooltipStyle.JoinLines(
            TooltipStyle.TitleLine($"List {itemName}"),
            TooltipStyle.Row("Qty", $"{TooltipStyle.FormatInt(qty)} / {TooltipStyle.FormatInt(GetSelectedHaveQty())}", "#F2F4F8"),
            TooltipStyle.Row("Price each", $"{priceParsed}g", "#F2F4F8"),
            TooltipStyle.Row("Buyer pays", $"{total}g", "#7EC8FF"),
            TooltipStyle.Row("Pay now (listing)", $"{fee}g ({feePercent}%) - non-refundable", "#FFB454"),
            TooltipStyle.Row("Sale cut if sold", $"{saleCut}g ({saleCutPercent}%)", "#F2F4F8"),
            TooltipStyle.Row("You receive if sold", $"{salePayout}g", "#7DDB8A"),
            TooltipStyle.Row("Net after all fees", $"{netAfterSale}g", netAfterSale >= 0 ? "#7DDB8A" : "#FF7A7A"),
            TooltipStyle.Hint($"{ListingDurationDays} days online - cancel anytime, fee stays paid - reclaim item if expired"));
    }

    // ==================================================
    // FILTERING
    // ==================================================

    private void SyncListingFilterFromSellItem()
    {
        // The filter follows the selection, and no selection clears it.
        if (_selectedInv != null)
        {
            _listingFilterItemType = _selectedInv.type;
            _listingFilterSpriteId = _selectedInv.sprite_id;
        }
        else
        {
            ClearListingFilter();
        }
    }

    private void ClearListingFilter()
    {
        _listingFilterItemType = null;
        _listingFilterSpriteId = -1;
    }

    /// <summary>
    /// A filter is on whenever the sprite id is 0 or more, so sprite id 0 still filters.
    /// </summary>
    private bool HasListingFilter() => _listingFilterSpriteId >= 0;

    /// <summary>
    /// A row passes when it matches the item filter and, outside sale prep, the max price and min
    /// qty; an empty field means that test is skipped.
    /// </summary>
    private bool ListingMatchesFilter(GdbMarketplaceListing listing)
    {
        if (listing == null)
            return false;

        if (HasListingFilter())
        {
            // Item type is compared exactly and case-sensitively here, unlike in IsSameSellItem.
            if (listing.item_type != _listingFilterItemType || listing.item_sprite_id != _listingFilterSpriteId)
                return false;
        }

        // Price/qty only when NOT in sell mode — they serve as filter inputs then.
        if (!IsPreparingSale())
        {
            // A max of 50 hides a 60g-each listing, and a min qty of 5 hides a listing of 3.
            if (TryParseOptionalPositive(priceInput != null ? priceInput.text : null, out var maxPrice) && listing.unit_price > maxPrice)
                return false;
            if (TryParseOptionalPositive(qtyInput != null ? qtyInput.text : null, out var minQty) && listing.quantity < minQty)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the same test as ListingMatchesFilter, so the status line mentions a price/qty filter
    /// exactly when those inputs are filtering.
    /// </summary>
    private bool HasPriceOrQtyFilter()
    {
        if (IsPreparingSale()) return false;
        return TryParseOptionalPositive(priceInput != null ? priceInput.text : null, out _)
            || TryParseOptionalPositive(qtyInput != null ? qtyInput.text : null, out _);
    }

    private void RefreshListingsDisplay()
    {
        // Draws only the list for the current mode; the other cache is left as it is.
        if (_listingsMode == ListingsMode.Browse)
            RefreshBrowseListingsDisplay();
        else
            RefreshMyListingsDisplay();
    }

    private void RefreshBrowseListingsDisplay()
    {
        if (listingsContent == null || listingRowPrefab == null)
            return;

        // Old rows are removed before re-adding; filtering only ever sees the rows of the cached
        // page.
        UiListUtil.Clear(listingsContent, listingRowPrefab);

        int shownCount = 0;
        for (int i = 0; i < _cachedBrowseListings.Count; i++)
        {
            var listing = _cachedBrowseListings[i];
            if (!ListingMatchesFilter(listing))
                continue;

            AddListingRow(listing, false);
            shownCount++;
        }

        if (statusLabel != null && _listingsMode == ListingsMode.Browse)
        {
            bool hasItemFilter = HasListingFilter();
            bool hasPriceQty = HasPriceOrQtyFilter();
            // With a filter the count is the rows shown from the cached page; without one it is
            // the server total and page, e.g. "120 listings · page 0".
            if (hasItemFilter || hasPriceQty)
            {
                string s = $"{shownCount} listings";
                if (hasItemFilter) s += " · item filter";
                if (hasPriceQty) s += " · price/qty filter";
                statusLabel.text = s;
            }
            else
            {
                statusLabel.text = $"{_cachedBrowseTotalCount} listings · page {_cachedBrowsePage}";
            }
        }
    }

    /// <summary>
    /// The same item, price and qty filters apply to the player's own rows.
    /// </summary>
    private void RefreshMyListingsDisplay()
    {
        if (listingsContent == null || listingRowPrefab == null)
            return;

        UiListUtil.Clear(listingsContent, listingRowPrefab);

        int shownCount = 0;
        for (int i = 0; i < _cachedMyListings.Count; i++)
        {
            var listing = _cachedMyListings[i];
            if (!ListingMatchesFilter(listing))
                continue;

            AddListingRow(listing, true);
            shownCount++;
        }

        if (statusLabel != null && _listingsMode == ListingsMode.MyListings)
        {
            // Reads e.g. "Your slots: 3/25 · 2 shown · filter active" when a filter hides one of
            // three rows.
            string baseStatus = $"Your slots: {_cachedMyUsedSlots}/{_cachedMyMaxSlots}";
            if (HasListingFilter() || HasPriceOrQtyFilter())
                statusLabel.text = $"{baseStatus} · {shownCount} shown · filter active";
            else
                statusLabel.text = baseStatus;
        }
    }

    /// <summary>
    /// Local estimate of the slot limit from account level (1 without an account) plus the
    /// progression bonus, used until the server has sent its own max.
    /// </summary>
    private int GetLocalMaxListingSlots()
    {
        var account = Engine.GetAccount();
        int level = account != null ? account.Level : 1;
        int bonus = PlayerProgressionManager.Instance != null
            ? PlayerProgressionManager.Instance.GetMarketplaceSlotsBonus()
            : 0;
        return MarketplaceCatalog.GetMaxSlotsPerPlayer(level, bonus);
    }

    // ==================================================
    // ACTIONS
    // ==================================================

    private void SubmitListing()
    {
        // Guest accounts are stopped here before any check or request.
        if (GuestGate.Block("marketplace_list"))
            return;

        if (_listingsMode != ListingsMode.MyListings)
            return;

        // With no item the label already shows the pick prompt; refreshing it is the only
        // feedback.
        if (_selectedInv == null)
        {
            RefreshSelectedItemLabel();
            return;
        }
        if (!TryParseOptionalPositive(qtyInput != null ? qtyInput.text : null, out int qty))
        {
            CanvasInterface.Instance?.AddCanalMessage("Enter a quantity to list", EnumCanalMessageType.ERROR);
            return;
        }
        if (!TryParseOptionalPositive(priceInput != null ? priceInput.text : null, out int unit))
        {
            CanvasInterface.Instance?.AddCanalMessage("Enter a price each (gold per item)", EnumCanalMessageType.ERROR);
            return;
        }

        // Qty 9 with 5 in the bag is sent as 5.
        qty = ClampSellQty(qty);

        int level = Engine.GetAccount()?.Level ?? 1;
        // Uses the server max when known, else the local estimate; 25 used of 25 blocks the
        // request and shows the unlock hint.
        int maxSlots = _cachedMyMaxSlots > 0 ? _cachedMyMaxSlots : GetLocalMaxListingSlots();
        if (_cachedMyUsedSlots >= maxSlots)
        {
            CanvasInterface.Instance?.AddCanalMessage(
                $"Marketplace full ({maxSlots} slots). {MarketplaceCatalog.GetSlotsUnlockHint(level)}",
                EnumCanalMessageType.ROOM);
            return;
        }

        // The selection and fields stay as they are until OnCreateResult, which reads qty again.
        Engine.Main?.SendClass(new CTSMarketplace_CreateListing
        {
            itemType = _selectedInv.type,
            itemSpriteId = _selectedInv.sprite_id,
            itemMetadata = _selectedInv.metadata,
            quantity = qty,
            unitPrice = unit,
            durationDays = ListingDurationDays
        });
    }

    private static int ParseInt(string s, int fallback)
    {
        // Non-numeric text, zero and negative numbers all give fallback.
        if (!int.TryParse(s, out int v) || v <= 0) return fallback;
        return v;
    }

    /// <summary>Empty = no filter (value 0).</summary>
    private static bool TryParseOptionalPositive(string s, out int value)
    {
        // Surrounding spaces are allowed, so " 7 " gives 7; "0", "-3" and "1.5" give false. On
        // false, value can still hold a parsed non-positive number such as -3, so callers read it
        // only after true.
        value = 0;
        if (string.IsNullOrWhiteSpace(s))
            return false;
        return int.TryParse(s.Trim(), out value) && value > 0;
    }

    // ==================================================
    // STC HANDLERS
    // ==================================================

    public void ApplyBrowse(STCMarketplace_Browse data)
    {
        // Without a list container, a row prefab or a listings array, the reply is dropped, cache
        // included.
        if (listingsContent == null || listingRowPrefab == null || data?.listings == null)
            return;

        // A Browse reply updates the cache but only redraws when Browse is still the current view.
        // The listings are copied so later changes to the reply list do not alter the cache.
        _cachedBrowseListings = new List<GdbMarketplaceListing>(data.listings);
        _cachedBrowseTotalCount = data.totalCount;
        _cachedBrowsePage = data.page;

        // A reply that arrives after switching to Sell Listings only refreshes the cache.
        if (_listingsMode != ListingsMode.Browse)
            return;

        // Re-applies mode-dependent chrome before the rows are redrawn.
        UpdateModeButtons();
        RefreshBrowseListingsDisplay();
    }

    public void ApplyMyListings(STCMarketplace_MyListings data)
    {
        if (data?.listings == null)
            return;

        // Cache and slot counts are always stored, so the counter and SubmitListing's slot check
        // stay current even while Browse is shown.
        _cachedMyListings = new List<GdbMarketplaceListing>(data.listings);
        _cachedMyUsedSlots = data.usedSlots;
        _cachedMyMaxSlots = data.maxSlots;

        RefreshSlotsCounter();

        // Rows are redrawn only when Sell Listings is showing and a list container and row prefab
        // exist.
        if (_listingsMode != ListingsMode.MyListings || listingsContent == null || listingRowPrefab == null)
            return;

        UpdateModeButtons();
        RefreshMyListingsDisplay();
    }

    /// <summary>Updates the "x/y" slots counter label in the marketplace panel.</summary>
    private void RefreshSlotsCounter()
    {
        // Does nothing when no counter object is assigned.
        if (goListingsSlotsCounter == null)
            return;

        var account = Engine.GetAccount();
        int level = account?.Level ?? 1;
        // Same fallback as SubmitListing: the local estimate until the server max is known.
        int maxSlots = _cachedMyMaxSlots > 0 ? _cachedMyMaxSlots : GetLocalMaxListingSlots();

        // Looks on the object itself first, then in its children, inactive ones included.
        var tmp = goListingsSlotsCounter.GetComponent<TMPro.TextMeshProUGUI>();
        if (tmp == null)
            tmp = goListingsSlotsCounter.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
        if (tmp != null)
        {
            tmp.text = $"{_cachedMyUsedSlots}/{maxSlots}";
            // The text must take raycasts for the hover unlock hint to appear.
            tmp.raycastTarget = true;
        }

        TooltipSourceHandler.Bind(
            goListingsSlotsCounter,
            TooltipStyle.Hint(MarketplaceCatalog.GetSlotsUnlockHint(level)),
            placement: TooltipPlacement.AboveCursor);
    }

    /// <summary>
    /// Builds one row; mine chooses between Collect/Reclaim/Cancel and Buy, and each row gets its
    /// own click action and tooltip.
    /// </summary>
    private void AddListingRow(GdbMarketplaceListing listing, bool mine)
    {
        var row = UiListUtil.Spawn(listingsContent, listingRowPrefab);
        if (row == null)
            return;

        // Status strings are matched exactly; any other status is treated as active.
        bool expired = listing.status == "EXPIRED";
        bool sold = listing.status == "SOLD";
        // Three at 10g reads "x3 @ 10g (total 30g) · " followed by the raw status.
        long total = (long)listing.unit_price * listing.quantity;
        int sellerPayout = MarketplaceCatalog.ComputeSellerPayout(listing.unit_price, listing.quantity);

        string line;
        if (sold)
            line = $"SOLD x{listing.quantity} · collect {sellerPayout}g";
        else
            line = $"x{listing.quantity} @ {listing.unit_price}g (total {total}g) · {listing.status}";

        // Other players' rows add the seller name; the player's own sold rows become bold green.
        if (!mine)
            line += $" · {listing.seller_playername}";
        else if (sold)
            line = TooltipStyle.BoldColored(line, "#7DDB8A");

        // Copied into locals, so the click handler and tooltip capture this listing's values.
        string uuid = listing.uuid;
        var listingSnap = listing;

        if (mine)
        {
            // All three actions send the same CancelOrReclaim message; OnCancelResult then handles
            // either gold or returned items.
            string actionLabel = sold ? "Collect" : (expired ? "Reclaim" : "Cancel");
            Sprite actionIcon = ResolveMyListingActionSprite(sold, expired);
            Sprite badgeIcon = sold ? ResolveSoldBadgeSprite() : null;
            row.Bind(listing, line, actionLabel, expired, () =>
            {
                if (GuestGate.Block("marketplace_reclaim"))
                    return;

                Engine.Main?.SendClass(new CTSMarketplace_CancelOrReclaim
                {
                    listingUuid = uuid
                });
            }, actionIcon, sold, badgeIcon);

            // Built once when the row is drawn, not on hover.
            TooltipSourceHandler.Bind(
                row.GetActionTooltipTarget(),
                BuildMyListingActionTooltip(listingSnap, expired, sold),
                placement: TooltipPlacement.AboveCursor);
        }
        else
        {
            row.Bind(listing, line, "Buy", false, () =>
            {
                if (GuestGate.Block("marketplace_buy"))
                    return;

                Engine.Main?.SendClass(new CTSMarketplace_Buy { listingUuid = uuid });
            }, ResolveBuyActionSprite());

            // Built on each hover, so the affordability line uses the gold held at that moment.
            TooltipSourceHandler.BindDynamic(
                row.GetActionTooltipTarget(),
                () => BuildBuyListingTooltip(listingSnap),
                placement: TooltipPlacement.AboveCursor);
        }
    }

    private static Sprite ResolveBuyActionSprite()
    {
        // Tries the configured buy sprite, then the buy-card sprite, then the buy-card resource.
        if (RessourcesManager.Main != null && RessourcesManager.Main.SPRITE_BUY != null)
            return RessourcesManager.Main.SPRITE_BUY;
        if (RessourcesManager.Main != null && RessourcesManager.Main.SPRITE_BUY_CARD != null)
            return RessourcesManager.Main.SPRITE_BUY_CARD;
        return Resources.Load<Sprite>("UIIcons/buy-card");
    }

    /// <summary>Action icon for your own listings: collect, reclaim or cancel.</summary>
    private static Sprite ResolveMyListingActionSprite(bool sold, bool expired)
    {
        // Sold gives the money hand and expired gives the bag, each falling back to a resource
        // path when the manager sprite is missing; active tries the cancel resource, then the sell
        // sprite.
        if (sold)
        {
            if (RessourcesManager.Main != null && RessourcesManager.Main.SPRITE_HAND_RECEIVE_MONEY != null)
                return RessourcesManager.Main.SPRITE_HAND_RECEIVE_MONEY;
            return Resources.Load<Sprite>("UIIcons/receive-money");
        }

        if (expired)
        {
            if (RessourcesManager.Main != null && RessourcesManager.Main.SPRITE_BAG != null)
                return RessourcesManager.Main.SPRITE_BAG;
            return Resources.Load<Sprite>("UIIcons/hand-bag");
        }

        // Cancel: prefer cancel.png; sell icon remains as fallback.
        var cancelIcon = Resources.Load<Sprite>("UIIcons/cancel");
        if (cancelIcon != null)
            return cancelIcon;
        return RessourcesManager.Main != null ? RessourcesManager.Main.SPRITE_SELL : null;
    }

    private static Sprite ResolveSoldBadgeSprite()
    {
        // Coins sprite from the resource manager, else loaded from resources.
        if (RessourcesManager.Main != null && RessourcesManager.Main.SPRITE_COINS != null)
            return RessourcesManager.Main.SPRITE_COINS;
        return Resources.Load<Sprite>("UIIcons/coins");
    }

    private static string BuildBuyListingTooltip(GdbMarketplaceListing listing)
    {
        // With no listing only a title is returned.
        if (listing == null)
            return TooltipStyle.TitleLine("Buy");

        string itemName = ResolveItemName(listing.item_type, listing.item_sprite_id);
        long total = (long)listing.unit_price * listing.quantity;
        // With no account the gold counts as 0.
        int gold = Engine.GetAccount()?.money ?? 0;
        // A total of 300 with 250 gold gives "need 50g more" in red; 300 gold or more shows green.
        long need = total - gold;
        bool canAfford = need <= 0;

        string goldLine = canAfford
            ? TooltipStyle.Row("Your gold", $"{gold}g", "#7DDB8A")
            : TooltipStyle.Row("Your gold", $"{gold}g - need {need}g more", "#FF7A7A");

        string sellerLine = string.IsNullOrEmpty(listing.seller_playername) ? null
            : TooltipStyle.Row("Seller", listing.seller_playername, "#F2F4F8");

        return TooltipStyle.JoinLines(
            TooltipStyle.TitleLine($"Buy {itemName}"),
            sellerLine,
            TooltipStyle.Row("Qty", TooltipStyle.FormatInt(listing.quantity), "#F2F4F8"),
            TooltipStyle.Row("Unit price", $"{listing.unit_price}g", "#F2F4F8"),
            TooltipStyle.Row("You pay", $"{total}g", "#7EC8FF"),
            goldLine,
            canAfford
                ? TooltipStyle.Hint("Pays now - item goes to your inventory")
                : TooltipStyle.Hint("Not enough gold to buy this listing"));
    }

    private static string BuildMyListingActionTooltip(GdbMarketplaceListing listing, bool expired, bool sold = false)
    {
        // Without a listing only a title is returned, chosen with sold first, then expired, else
        // cancel.
        if (listing == null)
        {
            if (sold)
                return TooltipStyle.TitleLine("Collect gold");
            return expired
                ? TooltipStyle.TitleLine("Reclaim")
                : TooltipStyle.TitleLine("Cancel listing");
        }

        string itemName = ResolveItemName(listing.item_type, listing.item_sprite_id);
        long total = (long)listing.unit_price * listing.quantity;
        // The fee recorded on the listing is shown, not recomputed.
        int fee = listing.listing_fee_paid;
        int salePayout = MarketplaceCatalog.ComputeSellerPayout(listing.unit_price, listing.quantity);

        if (sold)
        {
            return TooltipStyle.JoinLines(
                TooltipStyle.TitleLine("Collect gold"),
                TooltipStyle.Row("Status", "Sold - waiting for you", "#7DDB8A"),
                TooltipStyle.Row("Item", itemName, "#F2F4F8"),
                TooltipStyle.Row("Qty", TooltipStyle.FormatInt(listing.quantity), "#F2F4F8"),
                TooltipStyle.Row("You receive", $"{salePayout}g", "#7DDB8A"),
                fee > 0
                    ? TooltipStyle.Row("Listing fee paid", $"{fee}g - already kept", "#7A8494")
                    : null,
                TooltipStyle.Hint("Tap to take your gold and free the slot"));
        }

        if (expired)
        {
            return TooltipStyle.JoinLines(
                TooltipStyle.TitleLine($"Reclaim {itemName}"),
                TooltipStyle.Row("Status", "Expired - buyers cannot see it", "#FFB454"),
                TooltipStyle.Row("Qty", TooltipStyle.FormatInt(listing.quantity), "#F2F4F8"),
                TooltipStyle.Row("Was listed at", $"{listing.unit_price}g each ({total}g)", "#F2F4F8"),
                fee > 0
                    ? TooltipStyle.Row("Listing fee paid", $"{fee}g - already kept", "#7A8494")
                    : null,
                TooltipStyle.Hint("Returns the item to your inventory"),
                TooltipStyle.Hint("Frees this marketplace slot"));
        }

        return TooltipStyle.JoinLines(
            TooltipStyle.TitleLine($"Cancel {itemName}"),
            TooltipStyle.Row("Status", "Active - still visible to buyers", "#7EC8FF"),
            TooltipStyle.Row("Qty", TooltipStyle.FormatInt(listing.quantity), "#F2F4F8"),
            TooltipStyle.Row("Asking", $"{listing.unit_price}g each ({total}g)", "#F2F4F8"),
            fee > 0
                ? TooltipStyle.Row("Listing fee", $"{fee}g already paid - not refunded", "#FFB454")
                : TooltipStyle.Row("Listing fee", "Already paid - not refunded", "#FFB454"),
            TooltipStyle.Hint("Returns the item to your inventory now"),
            TooltipStyle.Hint("Frees this marketplace slot"));
    }

    public void OnCreateResult(STCMarketplace_CreateListing data)
    {
        // A null reply is ignored.
        if (data == null)
            return;

        if (data.success)
        {
            var account = Engine.GetAccount();
            if (account != null)
            {
                // Gold is taken from the server's figure rather than reduced locally.
                account.money = data.moneyLeft;
                if (_selectedInv != null)
                {
                    // The removed count comes from the qty field at reply time, clamped like
                    // SubmitListing, so it matches what was sent only while the field is unchanged
                    // since submitting.
                    int qtyToRemove = 1;
                    if (TryParseOptionalPositive(qtyInput != null ? qtyInput.text : null, out var qty))
                        qtyToRemove = ClampSellQty(qty);
                    // Only the local in-memory copy changes; the inventory panel is then redrawn
                    // from it.
                    CommonUtilityInventory.RemoveInventoryItemMemoryOnly(
                        account.ItemsInventory,
                        _selectedInv.type,
                        _selectedInv.sprite_id,
                        qtyToRemove);
                    PanelInventory.Instance?.Refresh();
                }
            }

            CanvasInterface.Instance?.AddCanalMessage(
                $"Listed! Fee: {data.listingFeePaid}g",
                EnumCanalMessageType.ROOM);

            // Clears the item and fields, then shows Sell Listings and asks the server for the
            // list that now holds the new listing.
            ClearSellSelection();
            _listingsMode = ListingsMode.MyListings;
            UpdateModeButtons();
            Engine.Main?.SendClass(new CTSMarketplace_MyListings());
            return;
        }

        // On failure the selection and fields stay, so the player can adjust them and try again.
        CanvasInterface.Instance?.AddCanalMessage(
            $"List failed: {data.error}",
            EnumCanalMessageType.ROOM);
    }

    public void OnBuyResult(STCMarketplace_Buy data)
    {
        if (data == null)
            return;

        // Both success and a returned listing are needed before gold and inventory change.
        if (data.success && data.listing != null)
        {
            var account = Engine.GetAccount();
            if (account != null)
            {
                account.money = data.moneyLeft;
                // The bought stack goes into the local inventory with its metadata; the sprite id
                // is passed as text.
                account.AddInventoryResourceItemFrontendOnly(new SkChestGain[]
                {
                    new SkChestGain
                    {
                        Type = data.listing.item_type,
                        Value = data.listing.item_sprite_id.ToString(),
                        Quantity = data.listing.quantity,
                        Metadata = data.listing.item_metadata
                    }
                });
            }

            CanvasInterface.Instance?.AddCanalMessage("Purchased!", EnumCanalMessageType.ROOM);
            // Requests page 0 with no search text, so the bought listing drops out of the Browse
            // rows.
            Engine.Main?.SendClass(new CTSMarketplace_Browse { page = 0, pageSize = 40 });
            return;
        }

        CanvasInterface.Instance?.AddCanalMessage(
            $"Buy failed: {data.error}",
            EnumCanalMessageType.ROOM);
    }

    public void OnCancelResult(STCMarketplace_CancelOrReclaim data)
    {
        // A null reply is ignored.
        if (data == null)
            return;

        if (data.success && data.listing != null)
        {
            // A positive amount means gold was collected from a sold listing; otherwise the listed
            // items came back.
            if (data.moneyReceived > 0)
            {
                var account = Engine.GetAccount();
                // A moneyLeft of 0 leaves the local gold unchanged.
                if (account != null && data.moneyLeft > 0)
                    account.money = data.moneyLeft;
                PanelInventory.Instance?.Refresh();
                CanvasInterface.Instance?.AddCanalMessage(
                    $"Collected +{data.moneyReceived}g!",
                    EnumCanalMessageType.ROOM);
            }
            else
            {
                var account = Engine.GetAccount();
                account?.AddInventoryResourceItemFrontendOnly(new SkChestGain[]
                {
                    new SkChestGain
                    {
                        Type = data.listing.item_type,
                        Value = data.listing.item_sprite_id.ToString(),
                        Quantity = data.listing.quantity,
                        Metadata = data.listing.item_metadata
                    }
                });
                CanvasInterface.Instance?.AddCanalMessage("Items returned", EnumCanalMessageType.ROOM);
            }

            // Requests the list again so the freed slot and removed row show up.
            Engine.Main?.SendClass(new CTSMarketplace_MyListings());
            return;
        }

        CanvasInterface.Instance?.AddCanalMessage(
            $"Cancel failed: {data.error}",
            EnumCanalMessageType.ROOM);
    }

    public void OnSoldNotify(STCMarketplace_SoldNotify data)
    {
        if (data == null) return;
        // Uses the server's amount, else the payout computed from the listing; with neither, the
        // message has no figure.
        int toast = data.moneyReceived;
        if (toast <= 0 && data.listing != null)
            toast = MarketplaceCatalog.ComputeSellerPayout(data.listing.unit_price, data.listing.quantity);
        CanvasInterface.Instance?.AddCanalMessage(
            toast > 0 ? $"Sold! Collect +{toast}g in Sell Listings" : "Sold! Collect your gold in Sell Listings",
            EnumCanalMessageType.ROOM);
        // Refreshed only while Sell Listings is on screen; switching to it sends the same request
        // anyway.
        if (_listingsMode == ListingsMode.MyListings)
            Engine.Main?.SendClass(new CTSMarketplace_MyListings());
    }

}

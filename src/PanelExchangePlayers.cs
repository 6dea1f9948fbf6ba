using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Trade window between two players: each side offers items and money, and the trade completes only
/// when an incoming offer has both sides accepting and neither declining.
/// </summary>
public class PanelExchangePlayers : PanelBase
{
    public static PanelExchangePlayers Instance;

    public GameObject goPlayerDestNameText;
    public GameObject goPlayerMeNameText;
    public GameObject goPlayerDestMoneyText;
    public GameObject goPlayerMeMoneyText;
    public GameObject goPlayerDestItemsContainer;
    public GameObject goPlayerMeItemsContainer;

    public GameObject goDestAcceptingOfferIcon;
    public GameObject goSenderAcceptingOfferIcon;
    public GameObject goAcceptDealButton;
    public GameObject goCancelDealButton;
    public GameObject goCloseButton;

    /// <summary>
    /// Sender and dest game objects are resolved from incoming offers and kept until replaced;
    /// each later offer naming a player overwrites the matching target.
    /// </summary>
    private GameObject goTargetPlayerSender; // Sender sets this
    private GameObject goTargetPlayerDest;   // Dest (received) sets this

    private List<GdbCharacterInventoryItem> itemsPlayerMeOffer;
    private List<GdbCharacterInventoryItem> itemsPlayerDestOffer;
    private int moneyPlayerDestOffer;
    private int moneyPlayerMeOffer;

    /// <summary>
    /// Compared every frame against the account balance, so any balance change while the panel is
    /// open resets the agreement.
    /// </summary>
    private int previousMoneyValue; // Track money changes while panel is open

    private bool isSenderAccepting = false;
    private bool isSenderDeclining = false;
    private bool isDestAccepting = false;
    private bool isDestDeclining = false;

    /// <summary>
    /// Instance is assigned before base.Awake so other code can reach the panel even if the base
    /// hides it.
    /// </summary>
    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    void Start()
    {
        Hide();
        // Lists may already have been filled by an offer received before Start, so they are only
        // created when still null.
        if (itemsPlayerMeOffer == null) itemsPlayerMeOffer = new List<GdbCharacterInventoryItem>();
        if (itemsPlayerDestOffer == null) itemsPlayerDestOffer = new List<GdbCharacterInventoryItem>();
    }

    void Update()
    {
        // Check if money has changed while panel is open
        if (Engine.GetAccount() != null)
        {
            int currentMoney = Engine.GetAccount().money;
            // Only reacts while visible; while hidden the stored value goes stale, and OnShow
            // resyncs it before the first comparison.
            if (currentMoney != previousMoneyValue && !IsHidden())
            {
                // Money changed while panel is open
                previousMoneyValue = currentMoney;
                // The offer is then clamped to the new balance by Refresh, e.g. offering 500 with
                // a balance dropping to 300 leaves an offer of 300.
                moneyPlayerMeOffer = Math.Min(moneyPlayerMeOffer, currentMoney); // Update my offer value
                // Cancelling also clears both acceptances and sends the updated offer, so the
                // other side cannot accept terms that changed.
                OnCancelDealButtonClicked(); // Refresh to show new money value
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        // Initialize previous money value
        if (Engine.GetAccount() != null)
        {
            // Taken at show time so the first Update does not see a difference and cancel the
            // deal.
            previousMoneyValue = Engine.GetAccount().money;
            // Initialize my offer to 0 - the player decides how much to offer
            moneyPlayerMeOffer = 0;
            // Set the input field to 0
            var inputField = goPlayerMeMoneyText?.GetComponent<InputField>();
            // Looked up on the object itself here, while Refresh searches children; the field is
            // only reset when it sits on that object.
            if (inputField != null)
            {
                inputField.text = "0";
            }
        }

        // Auto-open inventory panel if it's not already open
        if (PanelInventory.Instance != null && PanelInventory.Instance.IsHidden())
        {
            PanelInventory.Instance.Show();
            PanelInventory.Instance.Refresh();
        }
    }

    /// <summary>
    /// Rebuilds the whole window from the stored offer state; it may run many times, so listeners
    /// are removed before being added again.
    /// </summary>
    public void Refresh()
    {
        // Player names
        goPlayerDestNameText.GetComponent<TextMeshProUGUI>().text = goTargetPlayerDest?.GetComponent<CharacterContainer>().GetUsername();
        // Throws if no account is loaded, unlike the null-checked clamping below.
        goPlayerMeNameText.GetComponent<TextMeshProUGUI>().text = Engine.GetAccount().playername;

        // Destination player's money (read-only)
        goPlayerDestMoneyText.GetComponent<TextMeshProUGUI>().text = moneyPlayerDestOffer.ToString() ?? "";

        // My money - make the InputField editable
        var moneyInputField = goPlayerMeMoneyText.GetComponentInChildren<InputField>();

        // Clamp existing offer to current max money
        var account = Engine.GetAccount();
        if (account != null)
        {
            // Keeps the offer within 0..balance, e.g. 800 with a balance of 500 becomes 500;
            // negatives become 0.
            moneyPlayerMeOffer = Math.Max(0, Math.Min(moneyPlayerMeOffer, account.money));
        }
        else
        {
            moneyPlayerMeOffer = Math.Max(0, moneyPlayerMeOffer);
        }

        // The text is set without notifying listeners still attached from the previous
        // Refresh, which are removed only after this line.
        moneyInputField.SetTextWithoutNotify(moneyPlayerMeOffer.ToString());

        // Configure as number-only input
        moneyInputField.contentType = InputField.ContentType.IntegerNumber;

        // Clear existing listeners to prevent duplicates
        moneyInputField.onValueChanged.RemoveAllListeners();
        // Without this, each Refresh would stack another pair of handlers, and every keystroke
        // would cancel and send the offer several times.
        moneyInputField.onEndEdit.RemoveAllListeners();

        // Add listener to update moneyPlayerMeOffer when user edits
        moneyInputField.onValueChanged.AddListener((value) =>
        {
            // An empty field counts as 0 without rewriting the text, so the player can clear it
            // and type a new value.
            if (string.IsNullOrEmpty(value))
            {
                moneyPlayerMeOffer = 0;
                return;
            }

            // Prevent minus and enforce keyboard entry
            if (value == "-")
            {
                // A lone minus sign would fail to parse and reset; it is replaced by 0 with the
                // caret after it so typing continues from there.
                moneyInputField.text = "0";
                moneyInputField.caretPosition = 1;
                moneyPlayerMeOffer = 0;
                return;
            }

            if (int.TryParse(value, out int newValue))
            {
                var acc = Engine.GetAccount();
                // With no account there is no upper bound.
                int max = acc != null ? acc.money : int.MaxValue;
                int clampedValue = Math.Max(0, Math.Min(newValue, max));
                // Rewriting the text re-enters this listener with the clamped value, which then
                // passes through unchanged.
                if (clampedValue != newValue)
                {
                    moneyInputField.text = clampedValue.ToString();
                    moneyInputField.caretPosition = moneyInputField.text.Length;
                }
                // Every accepted edit cancels the agreement and sends an offer, so typing sends
                // one message per keystroke.
                moneyPlayerMeOffer = clampedValue;

                // Stop active agreement immediately
                OnCancelDealButtonClicked();
            }
            else
            {
                // Unparsable text, such as a number beyond int range, reverts to the last valid
                // offer.
                moneyInputField.text = moneyPlayerMeOffer.ToString();
            }
        });

        // Also update on end edit as backup
        moneyInputField.onEndEdit.AddListener((value) =>
        {
            if (string.IsNullOrEmpty(value))
            {
                moneyPlayerMeOffer = 0;
                moneyInputField.text = "0";
                return;
            }

            // End of edit goes through the same clamping, which cancels and resends the deal when the amount changed.
            OnPlayerMeMoneyValueChanged(value);
        });

        // Buttons
        goAcceptDealButton.GetComponent<Button>().onClick.RemoveAllListeners();
        goCancelDealButton.GetComponent<Button>().onClick.RemoveAllListeners();
        goAcceptDealButton.GetComponent<Button>().onClick.AddListener(() => { OnAcceptDealButtonClicked(); });
        goCancelDealButton.GetComponent<Button>().onClick.AddListener(() => { OnCancelDealButtonClicked(); });

        // Status icons - show based on button reversal logic
        if (goDestAcceptingOfferIcon != null)
        {
            // A side's acceptance icon is hidden while the other side is marked as declining.
            goDestAcceptingOfferIcon.SetActive(isDestAccepting && !isSenderDeclining);
        }
        if (goSenderAcceptingOfferIcon != null)
        {
            goSenderAcceptingOfferIcon.SetActive(isSenderAccepting && !isDestDeclining);
        }

        // Button states - reversed logic
        if (goAcceptDealButton != null)
        {
            // Accept disappears once this client has accepted; Cancel appears as soon as either
            // side has accepted.
            goAcceptDealButton.SetActive(!isSenderAccepting);  // Hide if sender is accepting
        }
        if (goCancelDealButton != null)
        {
            goCancelDealButton.SetActive(isSenderAccepting || isDestAccepting);  // Show if either is accepting
        }

        // Destinataire items
        UtilsUnity.DeleteAllChildren(goPlayerDestItemsContainer);
        if (itemsPlayerDestOffer != null)
        {
            foreach (GdbCharacterInventoryItem item in itemsPlayerDestOffer)
            {
                // Rows are rebuilt from scratch on each refresh; the final true argument is passed
                // to Setup for both offer lists.
                GameObject uiNewObject = Instantiate(RessourcesManager.Main.UIInventoryItem);
                uiNewObject.transform.SetParent(goPlayerDestItemsContainer.transform);
                uiNewObject.transform.localScale = Vector3.one;
                uiNewObject.GetComponent<UIInventoryItem>().Setup(item.type, item.quantity, item.sprite_id, item.metadata, true);
            }
        }

        // My items
        UtilsUnity.DeleteAllChildren(goPlayerMeItemsContainer);
        if (itemsPlayerMeOffer != null)
        {
            foreach (GdbCharacterInventoryItem item in itemsPlayerMeOffer)
            {
                GameObject uiNewObject = Instantiate(RessourcesManager.Main.UIInventoryItem);
                uiNewObject.transform.SetParent(goPlayerMeItemsContainer.transform);
                uiNewObject.transform.localScale = Vector3.one;
                uiNewObject.GetComponent<UIInventoryItem>().Setup(item.type, item.quantity, item.sprite_id, item.metadata, true);
            }
        }
    }

    /// <summary>
    /// Clears all four flags without refreshing or sending anything.
    /// </summary>
    private void ResetAllAcceptanceFlags()
    {
        isSenderAccepting = false;
        isSenderDeclining = false;
        isDestAccepting = false;
        isDestDeclining = false;
    }

    /// <summary>
    /// Adds one unit of an inventory item to this player's offer; ignored while hidden or when the
    /// item is not in the inventory.
    /// </summary>
    public void AddItemToPlayer2Container(GdbCharacterInventoryItem item)
    {
        if (item == null || IsHidden())
            return;

        var account = Engine.GetAccount();
        if (account == null || account.ItemsInventory == null)
            return;

        // Find the item in player_me's inventory
        var invItem = account.ItemsInventory.Find(invItem => invItem.type == item.type && invItem.sprite_id == item.sprite_id);
        if (invItem == null)
            return;

        int playerMeQuantity = invItem.quantity;

        // Find if item already exists in the offer
        var existingItem = itemsPlayerMeOffer.Find(i => i.type == item.type && i.sprite_id == item.sprite_id);

        if (existingItem != null)
        {
            // Item exists - increment by 1 but don't exceed available amount
            int newQty = existingItem.quantity + 1;
            // Never exceeds what the inventory holds, e.g. 3 owned and 3 offered stays at 3 after
            // another click.
            existingItem.quantity = Math.Min(newQty, playerMeQuantity);  // Cap by available amount
        }
        else
        {
            // Item doesn't exist - add new GdbCharacterInventoryItem with quantity 1
            var newItem = new GdbCharacterInventoryItem
            {
                type = item.type,
                sprite_id = item.sprite_id,
                quantity = Math.Min(1, playerMeQuantity),  // Cap by available amount
                playername = account.playername
            };
            // A stack with quantity 0 is still added here with quantity 0.
            itemsPlayerMeOffer.Add(newItem);
        }

        // Reset acceptance flags and refresh UI
        OnCancelDealButtonClicked();
    }

    /// <summary>
    /// Sends the full state, both offers and all four flags, so the receiver can replace its view
    /// completely.
    /// </summary>
    private void SendExchangeOffer()
    {
        // Only Player Me (sender) sends the offer
        if (goTargetPlayerDest == null || Engine.Main == null)
            return;

        // Extract username from goTargetPlayerDest (CharacterContainer)
        string playerNameDest = goTargetPlayerDest.GetComponent<CharacterContainer>()?.GetUsername();
        // No offer is sent without a resolved destination name.
        if (string.IsNullOrEmpty(playerNameDest))
            return;

        // Create and send the offer
        var exchangeOffer = new CTSCommerce_SendExchangeOfferToPlayer
        {
            playerNameDestOffer = playerNameDest,
            isDestAcceptingCurrentOffer = isDestAccepting,
            isDestDecliningCurrentOffer = isDestDeclining,
            isSenderAcceptingCurrentOffer = isSenderAccepting,
            isSenderDecliningCurrentOffer = isSenderDeclining,
            itemsDestOffer = itemsPlayerDestOffer != null ? itemsPlayerDestOffer.ToArray() : new GdbCharacterInventoryItem[] { },
            itemsSenderOffer = itemsPlayerMeOffer != null ? itemsPlayerMeOffer.ToArray() : new GdbCharacterInventoryItem[] { },
            moneyDestOffer = moneyPlayerDestOffer,
            moneySenderOffer = moneyPlayerMeOffer
        };

        Engine.Main.SendClass(exchangeOffer);
    }

    /// <summary>
    /// Applies the trade locally only: money and items are adjusted on the client account, not
    /// sent.
    /// </summary>
    public void ExchangeSuccess()
    {
        CanvasInterface.Instance.AddCanalMessage(
            "Exchange completed",
            EnumCanalMessageType.INFO_GAME);
        PanelInventory.Instance.Refresh();
        PanelInventory.Instance.Hide();

        // Update account balance
        Engine.GetAccount().AddMoneyFrontendOnly(moneyPlayerDestOffer);
        // Net change is received minus given, e.g. receiving 200 and giving 50 gives +150.
        Engine.GetAccount().AddMoneyFrontendOnly(-moneyPlayerMeOffer);

        // Add items - convert GdbCharacterInventoryItem to SkChestGain
        foreach (var item in itemsPlayerDestOffer)
        {
            Engine.GetAccount().AddInventoryResourceItemFrontendOnly(new SkChestGain[] {
                new SkChestGain {
                    Type = item.type,
                    Value = item.sprite_id.ToString(),
                    Quantity = item.quantity,
                },
            });
        }

        // Remove items - convert GdbCharacterInventoryItem to EnumRessourcesSpriteId
        foreach (var item in itemsPlayerMeOffer)
        {
            // The sprite id is cast directly to the resource enum to find which stack to remove.
            Engine.GetAccount().RemoveInventoryItemFrontendOnly((EnumRessourcesSpriteId)item.sprite_id, item.quantity);
        }

        Hide();
    }

    public void ShowWithReceiveExchangeOffer(STCCommerce_SendExchangeOfferToPlayer offer)
    {
        if (offer == null)
            return;

        // Only both sides accepting with neither declining completes the trade; any other
        // combination just updates the view.
        if (!offer.isDestDecliningCurrentOffer && offer.isDestAcceptingCurrentOffer && !offer.isSenderDecliningCurrentOffer && offer.isSenderAcceptingCurrentOffer)
        {
            ExchangeSuccess();
            Hide();
            return;
        }

        // Show the panel
        Show();

        // Update offer data
        if (offer.itemsSenderOffer != null)
        {
            // Offer lists are copied into new lists so later local edits do not change the
            // received arrays.
            itemsPlayerMeOffer = new List<GdbCharacterInventoryItem>(offer.itemsSenderOffer);
        }
        else
        {
            itemsPlayerMeOffer = new List<GdbCharacterInventoryItem>();
        }

        if (offer.itemsDestOffer != null)
        {
            itemsPlayerDestOffer = new List<GdbCharacterInventoryItem>(offer.itemsDestOffer);
        }
        else
        {
            itemsPlayerDestOffer = new List<GdbCharacterInventoryItem>();
        }

        moneyPlayerDestOffer = offer.moneyDestOffer;
        moneyPlayerMeOffer = offer.moneySenderOffer;

        // Update target players
        if (!string.IsNullOrEmpty(offer.playerNameSenderOffer))
        {
            var sender = CharacterContainer.Find(offer.playerNameSenderOffer);
            if (sender != null)
            {
                goTargetPlayerSender = sender.gameObject;
            }
        }

        if (!string.IsNullOrEmpty(offer.playerNameDestOffer))
        {
            var dest = CharacterContainer.Find(offer.playerNameDestOffer);
            if (dest != null)
            {
                goTargetPlayerDest = dest.gameObject;
            }
        }

        // Update acceptance flags
        isDestAccepting = offer.isDestAcceptingCurrentOffer;
        isDestDeclining = offer.isDestDecliningCurrentOffer;
        isSenderAccepting = offer.isSenderAcceptingCurrentOffer;
        isSenderDeclining = offer.isSenderDecliningCurrentOffer;

        Refresh();
    }

    public void OnAcceptDealButtonClicked()
    {
        isSenderAccepting = true;
        isSenderDeclining = false;  // Cancel any declining
        isDestDeclining = false;   // Reset dest's declining flag when sender accepts
        Refresh();
        SendExchangeOffer();
    }

    public void OnCancelDealButtonClicked()
    {
        isSenderAccepting = false;
        isSenderDeclining = true;
        isDestAccepting = false;    // Reset destinataire's acceptance when sender declines
        isDestDeclining = false;    // Reset destinataire's declining flag
        Refresh();
        SendExchangeOffer();
    }

    public void OnCloseButtonClicked()
    {
        Hide();
    }

    /// <summary>
    /// End-of-edit handler: clamps to 0..balance, rewrites the field if the value changed, and
    /// cancels the deal when the amount changed; invalid text only restores the field.
    /// </summary>
    private void OnPlayerMeMoneyValueChanged(string value)
    {
        int previousOffer = moneyPlayerMeOffer;
        if (string.IsNullOrEmpty(value))
        {
            moneyPlayerMeOffer = 0;
        }
        else if (int.TryParse(value, out int newValue))
        {
            // Limit the money to not exceed the player's balance
            var account = Engine.GetAccount();
            int maxMoney = account != null ? account.money : int.MaxValue;
            moneyPlayerMeOffer = Math.Max(0, Math.Min(newValue, maxMoney));

            // Update the input field text to reflect the clamped value
            var inputField = goPlayerMeMoneyText.GetComponent<InputField>();
            if (inputField != null && inputField.text != moneyPlayerMeOffer.ToString())
            {
                inputField.text = moneyPlayerMeOffer.ToString();
            }
        }
        else
        {
            // Invalid input, reset to last valid value
            var inputField = goPlayerMeMoneyText.GetComponent<InputField>();
            if (inputField != null)
            {
                inputField.text = moneyPlayerMeOffer.ToString();
            }
            // Returns early so invalid input does not reset the agreement.
            return;
        }

        // Reset agreement since offer changed after acceptance
        if (moneyPlayerMeOffer != previousOffer) OnCancelDealButtonClicked();
    }
}

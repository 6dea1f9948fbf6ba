/*
 * Binds a marketplace listing to a row: item preview, info text, unit price, background tint, an
 * optional sold badge and an action button. Bind is the single entry point and runs the helpers in
 * a fixed order. A null listing clears the preview and hides the price. Each helper resets what it
 * touches: listeners are cleared, the icon and the text label swap visibility, and the badge is
 * hidden when the listing is not sold. As a result, the row shows only what the latest Bind
 * arguments describe, even when the row is reused.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Single marketplace listing row (browse or my-listings tab).
/// Prefab wiring on MarketplaceListingRow.prefab:
/// - itemPreview → IconCanvas (UIInventoryItem)
/// - infoText    → MainText (quantity, seller, expired note)
/// - goLabelPrice → LabelPrice (unit price only; assign in prefab)
/// - background  → MarketBackground
/// - actionButton / actionLabel → ActionButton (+ optional goActionIcon for Collect / Reclaim icons)
/// </summary>
public class UIMarketplaceListingRow : MonoBehaviour
{
    public UIInventoryItem itemPreview;
    public TextMeshProUGUI infoText;

    public GameObject goLabelPrice;

    public Image background;
    public Button actionButton;
    public TextMeshProUGUI actionLabel;

    [Tooltip("Image on the action button (Cancel / Collect / Reclaim). Assign in prefab — tinted black when sprite is set.")]
    public GameObject goActionIcon;

    [Tooltip("Optional: sold badge above the row (coins). Auto-created if null.")]
    public Image soldBadgeImage;

    static readonly Color BgDefault = new Color(0.16f, 0.2f, 0.28f);
    static readonly Color BgExpired = new Color(0.35f, 0.25f, 0.15f);
    static readonly Color BgSold = new Color(0.14f, 0.28f, 0.18f);
    static readonly Color PriceSold = new Color(0.49f, 0.86f, 0.54f, 1f);
    static readonly Color PriceNormal = Color.white;
    static readonly Color ActionIconBlack = Color.black;

    public void Bind(
        GdbMarketplaceListing listing,
        string info,
        string actionText,
        bool highlightExpired,
        Action onAction,
        Sprite actionSprite = null,
        bool isSold = false,
        Sprite soldBadgeSprite = null)
    {
        if (listing != null && itemPreview != null)
        {
            itemPreview.ShowItemPreview(
                listing.item_type,
                listing.item_sprite_id,
                listing.item_metadata,
                listing.quantity,
                -1);
        }
        else if (itemPreview != null)
        {
            itemPreview.ClearPreview();
        }

        if (infoText != null)
            infoText.text = info ?? "";

        ApplyPriceLabel(listing, isSold);

        if (background != null)
        {
            // Sold takes priority over expired, and expired takes priority over the default tint.
            if (isSold)
                background.color = BgSold;
            else if (highlightExpired)
                background.color = BgExpired;
            else
                background.color = BgDefault;
        }

        ApplySoldBadge(isSold, soldBadgeSprite);
        ApplyActions(actionText, actionSprite, onAction);
    }

    /// <summary>Action button object, used as tooltip target.</summary>
    public GameObject GetActionTooltipTarget()
    {
        if (actionButton == null)
            return null;
        return actionButton.gameObject;
    }

    void ApplyActions(string actionText, Sprite actionSprite, Action onAction)
    {
        if (actionButton != null)
        {
            // The button is reactivated on every bind. A null onAction leaves it visible but with
            // no listener.
            actionButton.gameObject.SetActive(true);
            actionButton.onClick.RemoveAllListeners();
            if (onAction != null)
                actionButton.onClick.AddListener(() => onAction());
        }

        // The icon replaces the text label only when both a sprite and an icon object exist;
        // otherwise the text is shown.
        bool hasActionSprite = actionSprite != null && goActionIcon != null;
        SetActionIcon(hasActionSprite ? actionSprite : null);

        if (actionLabel != null)
        {
            actionLabel.gameObject.SetActive(!hasActionSprite);
            actionLabel.text = hasActionSprite ? "" : (actionText ?? "");
        }
    }

    void SetActionIcon(Sprite sprite)
    {
        if (goActionIcon == null)
            return;

        if (sprite == null)
        {
            goActionIcon.SetActive(false);
            return;
        }

        goActionIcon.SetActive(true);

        // Looks on the object itself first, then in its children, including inactive ones.
        Image iconImage = goActionIcon.GetComponent<Image>();
        if (iconImage == null)
            iconImage = goActionIcon.GetComponentInChildren<Image>(true);
        if (iconImage == null)
            return;

        iconImage.sprite = sprite;
        // The icon is tinted black and has raycastTarget off, so it does not take pointer events
        // itself.
        iconImage.color = ActionIconBlack;
        iconImage.preserveAspect = true;
        iconImage.enabled = true;
        iconImage.raycastTarget = false;
    }

    void ApplyPriceLabel(GdbMarketplaceListing listing, bool isSold)
    {
        // The price object is visible only when a listing exists, and its TMP text must sit on
        // that same object rather than a child.
        if (goLabelPrice != null)
            goLabelPrice.SetActive(listing != null);

        TextMeshProUGUI priceText = goLabelPrice != null
            ? goLabelPrice.GetComponent<TextMeshProUGUI>()
            : null;
        if (priceText == null)
            return;

        if (listing == null)
        {
            priceText.text = "";
            return;
        }

        if (isSold)
        {
            // Sold prices are bolded through rich text and use the green sold tint.
            priceText.text = $"<b>{listing.unit_price}</b>";
            priceText.color = PriceSold;
            return;
        }

        priceText.text = listing.unit_price.ToString();
        priceText.color = PriceNormal;
    }

    void ApplySoldBadge(bool isSold, Sprite soldBadgeSprite)
    {
        // The badge needs both a sold state and a sprite; otherwise any existing badge is hidden.
        if (!isSold || soldBadgeSprite == null)
        {
            if (soldBadgeImage != null)
                soldBadgeImage.gameObject.SetActive(false);
            return;
        }

        EnsureSoldBadge();
        if (soldBadgeImage == null)
            return;

        soldBadgeImage.gameObject.SetActive(true);
        soldBadgeImage.sprite = soldBadgeSprite;
        soldBadgeImage.preserveAspect = true;
        soldBadgeImage.raycastTarget = false;
        // The badge uses the same tint as a sold price.
        soldBadgeImage.color = PriceSold;
    }

    /// <summary>
    /// Resolves the badge in this order: the assigned field, then a direct child named SoldBadge
    /// that has an Image, then a newly created object.
    /// </summary>
    void EnsureSoldBadge()
    {
        if (soldBadgeImage != null)
            return;

        Transform existing = transform.Find("SoldBadge");
        if (existing != null)
        {
            soldBadgeImage = existing.GetComponent<Image>();
            if (soldBadgeImage != null)
                return;
        }

        var badgeObj = new GameObject("SoldBadge", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        badgeObj.transform.SetParent(transform, false);

        RectTransform rt = badgeObj.GetComponent<RectTransform>();
        // Anchored at the top centre with a bottom pivot raised 2 units, so the 28x28 badge sits
        // just above the row's top edge.
        rt.anchorMin = new Vector2(0.5f, 1f);
        rt.anchorMax = new Vector2(0.5f, 1f);
        rt.pivot = new Vector2(0.5f, 0f);
        rt.anchoredPosition = new Vector2(0f, 2f);
        rt.sizeDelta = new Vector2(28f, 28f);

        soldBadgeImage = badgeObj.GetComponent<Image>();
        soldBadgeImage.raycastTarget = false;
        soldBadgeImage.preserveAspect = true;
        // Created inactive; ApplySoldBadge activates it once it has a sprite to show.
        badgeObj.SetActive(false);
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class UIInventoryItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("References (drag from prefab)")]
    public GameObject goTextQuantity;
    public GameObject goTextQuantityNeeded;
    public GameObject goSpriteItem;
    public GameObject goBg;
    public GameObject goButtonAction;
    public GameObject goSpriteActionIcon;
    public GameObject goDurabilityBarContainer;   // "ContainerDurabilityBar" 
    public GameObject goDurabilityBar;            // "ContainerDurabilityBar > DurabilityBar"
    public GameObject goButtonActionWithText;
    public GameObject goIconCoins;

    private SkChestGain _SkChestGain;
    private int _quantity;
    private int _quantityNeeded;
    private string _metadata;
    private bool isMouseOver = false;
    
    // Cache for performance optimization
    private RectTransform rectTransform;
    private Canvas canvas;
    private bool _cachedVisibility = true;
    private float _lastVisibilityCheck = -1f;
    private const float VISIBILITY_CHECK_INTERVAL = 0.1f; // Check visibility at most 10 times per second

    private string _cachedTooltipText = "";
    private int _lastCachedQuantity = -1;
    private int _lastCachedQuantityNeeded = -1;
    private float _lastCachedDurability = -1f;
    /// <summary>Crafts obtenibles por recipe context (-1 = no establecido).</summary>
    private int _maxCraftsFromRecipe = -1;
    /// <summary>
    /// Starts at -2 rather than -1 so the first hover never matches the unset _maxCraftsFromRecipe
    /// value of -1 and always builds the tooltip.
    /// </summary>
    private int _lastCachedMaxCrafts = -2;

    // Full cached visibility chain (avoids GetComponent on every mouse event)
    private PanelBase[] _cachedPanelBases;
    private CanvasGroup[] _cachedCanvasGroups;
    private bool _cacheInitialized = false;

    /// <summary>Recipe ref for crafting tooltip (optional, set by context).</summary>
    private CraftingRecipe _recipeForTooltip;
    private int _lastCachedProfessionLevel = -1;

    /// <summary>Lote consumible / feed: líneas tipo &quot;Nv: +x Stat&quot; para tooltip (opcional).</summary>
    private string _feedEffectLine;
    private string _lastCachedFeedEffectLine;

    /// <summary>Merchant stock status — null when in stock, "No stock, try again later" otherwise.</summary>
    private string _merchantStatusLine;
    private string _lastCachedMerchantStatusLine;
    private bool _merchantOutOfStock;

    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            // GetComponentInParent also checks this object first, so this only matters when the
            // slot itself has no RectTransform.
            rectTransform = GetComponentInParent<RectTransform>();
        }
        canvas = GetComponentInParent<Canvas>();
        InitializeVisibilityCache();
    }

    private void Update()
    {
        // Check visibility periodically instead of every frame (saves CPU)
        if (Time.time - _lastVisibilityCheck >= VISIBILITY_CHECK_INTERVAL)
        {
            // With a 0.1 s interval, a slot hidden by its panel can keep its tooltip open for up
            // to about 100 ms.
            _lastVisibilityCheck = Time.time;
            bool wasVisible = _cachedVisibility;
            _cachedVisibility = IsVisibleCached();
            
            // If visibility changed, hide tooltip if needed
            if (!_cachedVisibility && wasVisible && isMouseOver)
            {
                isMouseOver = false;
                OnMouseExit();
            }
        }
    }

    #region Pointer Events

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Only show tooltips if the element is visible (use cached check)
        if (!IsVisibleCached())
            return;
            
        isMouseOver = true;
        OnMouseOver();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Only hide tooltips when pointer truly leaves this element (not moving to child)
        // This prevents flickering when moving between buttons
        try
        {
            // IsChildOf also returns true for this transform itself, so moving onto the slot's own
            // graphic keeps the tooltip open.
            if (eventData.pointerCurrentRaycast.gameObject != null)
            {
                // Check if we're moving to a child element - if so, don't hide
                if (eventData.pointerCurrentRaycast.gameObject.transform.IsChildOf(transform))
                {
                    return; // Still within this slot, don't hide (fixes flickering)
                }
            }
        }
        catch
        {
            // If we can't determine, fall through and hide
        }
        
        isMouseOver = false;
        OnMouseExit();
    }

    #endregion
    
    private void InitializeVisibilityCache()
    {
        // Cache PanelBase and CanvasGroup references up the hierarchy once
        List<PanelBase> panelBases = new List<PanelBase>();
        List<CanvasGroup> canvasGroups = new List<CanvasGroup>();
        
        // The walk starts at this object, so a PanelBase or CanvasGroup on the slot itself is
        // included.
        Transform current = transform;
        while (current != null)
        {
            var panelBase = current.GetComponent<PanelBase>();
            if (panelBase != null) panelBases.Add(panelBase);
            
            var canvasGroup = current.GetComponent<CanvasGroup>();
            if (canvasGroup != null) canvasGroups.Add(canvasGroup);
            
            current = current.parent;
        }
        
        _cachedPanelBases = panelBases.ToArray();
        _cachedCanvasGroups = canvasGroups.ToArray();
        _cacheInitialized = true;
    }
    
    private bool IsVisibleCached()
    {
        // Optimized visibility check - cache the expensive GetComponent calls
        if (!gameObject.activeInHierarchy)
            return false;
            
        if (canvas == null || !canvas.gameObject.activeInHierarchy || !canvas.enabled)
            return false;
            
        if (rectTransform == null)
            return false;
        
        // Use cached component references for faster checking
        if (_cacheInitialized)
        {
            for (int i = 0; i < _cachedPanelBases.Length; i++)
            {
                // Unity's overloaded null check drops panels or groups destroyed after the cache
                // was built, instead of throwing.
                if (_cachedPanelBases[i] != null && _cachedPanelBases[i].IsHidden())
                    return false;
            }
            
            for (int i = 0; i < _cachedCanvasGroups.Length; i++)
            {
                // Only a fully transparent group counts as hidden; any partial alpha, for example
                // during a fade, still counts as visible.
                if (_cachedCanvasGroups[i] != null && _cachedCanvasGroups[i].alpha == 0f)
                    return false;
            }
        }
        else
        {
            // Fallback to original method if cache not initialized
            return IsVisible();
        }
        
        return true;
    }

    private bool IsVisible()
    {
        // Check if the GameObject and its parent panel are visible
        if (!gameObject.activeInHierarchy)
            return false;
            
        if (canvas == null || !canvas.gameObject.activeInHierarchy || !canvas.enabled)
            return false;
            
        if (rectTransform == null)
            return false;
        
        // Check for PanelBase in parent hierarchy
        var current = transform;
        while (current != null)
        {
            var panelBase = current.GetComponent<PanelBase>();
            if (panelBase != null && panelBase.IsHidden())
                return false;
                
            // Check if the parent has been hidden by animation
            var canvasGroup = current.GetComponent<CanvasGroup>();
            if (canvasGroup != null && canvasGroup.alpha == 0f)
                return false;
                
            current = current.parent;
        }
        
        return true;
    }

    public SkChestGain GetSkChestGain()
    {
        return _SkChestGain;
    }

    /// <summary>Updates merchant stock status and disables/enables buy buttons accordingly.</summary>
    public void SetMerchantInStock(bool inStock)
    {
        _merchantOutOfStock = !inStock;
        var newStatus = inStock ? null : "No stock, try again later";
        if (_merchantStatusLine != newStatus)
        {
            _merchantStatusLine = newStatus;
            _cachedTooltipText = ""; // invalidate tooltip cache
            // The cache key is updated along with the line; clearing _cachedTooltipText is what
            // forces the rebuild. Calling again with the same stock state leaves the cache
            // untouched, because null and the same literal compare equal.
            _lastCachedMerchantStatusLine = newStatus;
        }

        // Dim the item image when out of stock
        if (goSpriteItem != null)
        {
            var img = goSpriteItem.GetComponent<Image>();
            if (img != null)
                img.color = inStock ? Color.white : new Color(1f, 1f, 1f, 0.35f);
        }

        SetBuyButtonsInteractable(inStock);
    }

    private void SetBuyButtonsInteractable(bool interactable)
    {
        // Handle action button (icon only, top-right corner)
        if (goButtonAction != null)
        {
            var button = goButtonAction.GetComponent<Button>();
            if (button != null)
                button.interactable = interactable;
        }

        // Handle action button with text (bottom coins button)
        if (goButtonActionWithText != null)
        {
            var button = goButtonActionWithText.GetComponent<Button>();
            if (button != null)
                button.interactable = interactable;

            // Dim the text/coin display too
            var textComp = goButtonActionWithText.GetComponentInChildren<TextMeshProUGUI>();
            if (textComp != null)
            {
                var c = textComp.color;
                // Only alpha is changed, so whatever tint the label already has is kept.
                c.a = interactable ? 1f : 0.45f;
                textComp.color = c;
            }
        }
    }

    public void SetupButtonAction(Sprite RessourcesManager_SPRITE_, Func<GameObject, bool> funcButtonAction, string textButtonAction)
    {
        ClearActionButtons();
        // Unlike the other setup methods, this one dereferences every reference without null
        // checks, so all of them must be assigned in the prefab.
        goTextQuantityNeeded.SetActive(false);

        goButtonAction.SetActive(true);
        // ClearActionButtons has already removed earlier listeners, so repeated setup does not
        // stack callbacks. Both buttons call the same function with this slot's GameObject.
        goButtonAction.GetComponent<Button>().onClick.AddListener(() => { funcButtonAction(gameObject); });
        goSpriteActionIcon.GetComponent<Image>().sprite = RessourcesManager_SPRITE_;

        goButtonActionWithText.SetActive(true);
        goButtonActionWithText.GetComponent<Image>().enabled = true;
        goButtonActionWithText.GetComponent<Button>().interactable = !_merchantOutOfStock;
        goIconCoins.SetActive(true);
        var actionLabel = goButtonActionWithText.GetComponentInChildren<TextMeshProUGUI>(true);
        actionLabel.gameObject.SetActive(true);
        actionLabel.text = textButtonAction;
        goButtonActionWithText.GetComponent<Button>().onClick.AddListener(() => { funcButtonAction(gameObject); });
    }

    /// <summary>Desktop-style quick action: cross/close control and no coin badge.</summary>
    public void SetupIconAction(Sprite icon, Action onClick, Color? iconColor = null)
    {
        ClearActionButtons();

        if (goTextQuantityNeeded != null)
            goTextQuantityNeeded.SetActive(false);

        if (goButtonActionWithText != null)
        {
            goButtonActionWithText.SetActive(true);
            var actionButton = goButtonActionWithText.GetComponent<Button>();
            if (actionButton != null)
            {
                actionButton.onClick.RemoveAllListeners();
                // The text button stays active but cannot be clicked and its image is hidden. It
                // is kept active because goButtonAction may be one of its children, which the loop
                // below skips so that it stays visible.
                actionButton.interactable = false;
            }

            var actionImage = goButtonActionWithText.GetComponent<Image>();
            if (actionImage != null)
                actionImage.enabled = false;

            for (int i = 0; i < goButtonActionWithText.transform.childCount; i++)
            {
                var child = goButtonActionWithText.transform.GetChild(i);
                if (goButtonAction != null && child.gameObject == goButtonAction)
                    continue;

                child.gameObject.SetActive(false);
            }
        }

        if (goIconCoins != null)
            goIconCoins.SetActive(false);

        if (goButtonAction != null)
        {
            goButtonAction.SetActive(true);
            // Ensure close/unequip always renders above pin/bookmark on crafting rows.
            goButtonAction.transform.SetAsLastSibling();

            var button = goButtonAction.GetComponent<Button>();
            if (button != null && onClick != null)
            {
                button.onClick.AddListener(() => onClick());
            }
        }

        if (goSpriteActionIcon != null)
        {
            goSpriteActionIcon.SetActive(true);
            var image = goSpriteActionIcon.GetComponent<Image>();
            if (image != null)
            {
                if (icon != null)
                    image.sprite = icon;
                image.enabled = true;
                // Passing null for the color resets the icon to white, so a tint from an earlier
                // setup does not carry over.
                image.color = iconColor ?? Color.white;
            }
        }
    }

    public void ClearActionButtons()
    {
        if (goButtonAction != null)
        {
            var primaryButton = goButtonAction.GetComponent<Button>();
            if (primaryButton != null)
                primaryButton.onClick.RemoveAllListeners();
            goButtonAction.SetActive(false);
        }

        if (goButtonActionWithText != null)
        {
            var secondaryButton = goButtonActionWithText.GetComponent<Button>();
            if (secondaryButton != null)
                secondaryButton.onClick.RemoveAllListeners();
            goButtonActionWithText.SetActive(false);
        }

        if (goIconCoins != null)
            goIconCoins.SetActive(false);
    }

    /// <summary>Setup without metadata (no durability bar).</summary>
    public void Setup(string SkChestGain_TYPE_, int quantity, int spriteId, bool hasBackground = true)
    {
        // Passing null metadata keeps the durability bar hidden.
        Setup(SkChestGain_TYPE_, quantity, spriteId, null, hasBackground);
    }

    /// <summary>Metadata enables durability bar for equipment.</summary>
    public void Setup(string SkChestGain_TYPE_, int quantity, int spriteId, string metadata, bool hasBackground = true)
    {
        _quantity = quantity;
        _quantityNeeded = 0;
        _metadata = metadata;
        // Pooled slots are rebound through Setup, so every tooltip input and cache key is reset
        // here. The -1 and -2 sentinels keep the first hover from reusing text left over from the
        // previous item.
        _cachedTooltipText = "";
        _lastCachedQuantity = -1;
        _lastCachedQuantityNeeded = -1;
        _lastCachedDurability = -1f;
        _maxCraftsFromRecipe = -1;
        _lastCachedMaxCrafts = -2;
        _recipeForTooltip = null;
        _lastCachedProfessionLevel = -1;
        _feedEffectLine = null;
        _lastCachedFeedEffectLine = null;
        if (_merchantOutOfStock)
            SetMerchantInStock(true);

        // Clear transient action presentation when rebinding pooled slots.
        if (goButtonAction != null)
            goButtonAction.SetActive(false);
        if (goButtonActionWithText != null)
            goButtonActionWithText.SetActive(false);
        if (goIconCoins != null)
            goIconCoins.SetActive(false);
        if (goTextQuantityNeeded != null)
            goTextQuantityNeeded.SetActive(false);

        // Only "resource" is expected. Other types are logged, but the slot is still built with
        // them.
        if (SkChestGain_TYPE_ != "resource")
        {
            Debug.LogError("Setup(string type, int quantity, int spriteId) { type " + SkChestGain_TYPE_ + " not supported ");
        }

        _SkChestGain = new SkChestGain()
        {
            Type = SkChestGain_TYPE_,
            Quantity = quantity,
            Value = spriteId.ToString(),
        };

        // Configure drag metadata
        var dragSource = GetComponent<InventoryActionBarDragSource>();
        if (dragSource == null)
        {
            dragSource = gameObject.AddComponent<InventoryActionBarDragSource>();
        }
        dragSource.itemType = SkChestGain_TYPE_;
        dragSource.itemSpriteId = spriteId;
        dragSource.quantity = quantity;
        dragSource.itemMetadata = _metadata;
        InventoryDragForwarder.AttachToChildren(gameObject, dragSource);

        // Passing true includes inactive parents, so a slot built while the inventory panel is
        // hidden still gets drag enabled.
        bool isInventoryPanel =
            GetComponentInParent<PanelInventory>(true) != null;
        SetDragEnabled(isInventoryPanel);

        goTextQuantity.SetActive(false);
        var tmpQuantity = goTextQuantity.GetComponent<TextMeshProUGUI>();
        tmpQuantity.text = quantity.ToString();
        tmpQuantity.color = Color.white;
        // A count of 1 or less is hidden; SetDisplayedQuantity and SetupAvailability can show it
        // again afterwards.
        if (quantity > 1)
        {
            goTextQuantity.SetActive(true);
        }

        goSpriteItem.SetActive(false);
        Sprite sprite_ = InventoryItemsManager.GetSpriteByTypeAndItemId(SkChestGain_TYPE_, spriteId);
        if (sprite_ != null)
        {
            goSpriteItem.SetActive(true);
            goSpriteItem.GetComponent<Image>().sprite = sprite_;
        }

        goBg.SetActive(false);
        if (hasBackground)
        {
            goBg.SetActive(true);
        }

        SetupDurabilityBar(metadata);
    }

    /// <summary>Feed UI: score only on qty (+ recipe progress when wired).</summary>
    public void SetDisplayedQuantity(int qty)
    {
        if (goTextQuantity == null) return;
        goTextQuantity.SetActive(true);
        var tmp = goTextQuantity.GetComponent<TextMeshProUGUI>();
        if (tmp != null)
        {
            tmp.text = qty.ToString();
            tmp.color = Color.white;
        }
    }

    public void SetDragEnabled(bool enabled)
    {
        var dragSource = GetComponent<InventoryActionBarDragSource>();
        if (dragSource != null)
        {
            dragSource.enabled = enabled;
        }

        var forwarders = GetComponentsInChildren<InventoryDragForwarder>(true);
        for (int i = 0; i < forwarders.Length; i++)
        {
            if (forwarders[i] != null)
                forwarders[i].enabled = enabled;
        }
    }

    /// <summary>Snapshot del recipe (rieles / barco sin orden), para tooltips coherentes.</summary>
    public void SetMaxCraftsFromRecipe(int maxCrafts)
    {
        // Returning early when the value is unchanged keeps a valid cached tooltip.
        if (_maxCraftsFromRecipe == maxCrafts) return;
        _maxCraftsFromRecipe = maxCrafts;
        _cachedTooltipText = "";
    }

    /// <summary>Vincula el receta para tooltips (rieles) incluso si MaxCraftsFromRecipe no se puso.</summary>
    public void SetCraftingRecipe(CraftingRecipe recipe)
    {
        _recipeForTooltip = recipe;
        // This always invalidates the cache, even when the same recipe is set again.
        _cachedTooltipText = "";
    }

    /// <summary>Disable action buttons / tinting when used as a static preview (e.g. ammo row slot).</summary>
    public void ConfigureAsStaticPreview()
    {
        ClearActionButtons();
        if (goTextQuantityNeeded != null)
            goTextQuantityNeeded.SetActive(false);
        SetDragEnabled(false);
    }

    /// <summary>Borde/equip: GameObject activo y preview estático para asegurar clones visibles tras desactivar pooling.</summary>
    public void ShowItemPreview(string itemType, int spriteId, string metadata, int displayQty, int stackQtyForSetup = -1)
    {
        // A stack quantity of zero or less falls back to the shown amount; for example -1 with
        // displayQty 5 sets up a stack of 5.
        int stackQty = stackQtyForSetup > 0 ? stackQtyForSetup : displayQty;
        gameObject.SetActive(true);
        Setup(itemType, stackQty, spriteId, metadata, true);
        // This runs after Setup because Setup hides a count of 1 or less; here the count is always
        // shown.
        SetDisplayedQuantity(displayQty);
        ConfigureAsStaticPreview();
    }

    /// <summary>Venta: igual que preview pero con icono de acción (cerrar) arriba a la derecha.</summary>
    public void ShowSellPreview(string itemType, int spriteId, string metadata, int displayQty, int stackQtyForSetup, Sprite clearIcon, Action onClear)
    {
        int stackQty = stackQtyForSetup > 0 ? stackQtyForSetup : displayQty;
        gameObject.SetActive(true);
        Setup(itemType, stackQty, spriteId, metadata, true);
        SetDisplayedQuantity(displayQty);
        ConfigureAsStaticPreview();
        // This must come after ConfigureAsStaticPreview, which clears all action buttons.
        SetupIconAction(clearIcon, onClear, Color.black);
    }

    /// <summary>Slot vacío para destino de drop desde inventario (sell).</summary>
    public void ShowEmptySellInvite(Sprite actionIcon, Action onToggleInventory)
    {
        gameObject.SetActive(true);
        // A null gain makes OnMouseOver return early, so an empty slot shows no tooltip.
        _SkChestGain = null;
        _quantity = 0;
        _metadata = null;
        if (goSpriteItem != null) goSpriteItem.SetActive(false);
        if (goTextQuantity != null) goTextQuantity.SetActive(false);
        if (goTextQuantityNeeded != null) goTextQuantityNeeded.SetActive(false);
        if (goDurabilityBarContainer != null) goDurabilityBarContainer.SetActive(false);
        if (goBg != null) goBg.SetActive(true);
        ConfigureAsStaticPreview();
        SetupIconAction(actionIcon, onToggleInventory, Color.black);
    }

    public void ClearPreview()
    {
        gameObject.SetActive(false);
    }

    public void SetupAvailability(int quantityNeeded)
    {
        _quantityNeeded = quantityNeeded;
        // Invalidate the tooltip cache when the needed quantity changes
        if (_lastCachedQuantityNeeded != quantityNeeded)
        {
            _cachedTooltipText = "";
            _lastCachedQuantityNeeded = quantityNeeded;
        }

        if (goTextQuantityNeeded != null)
            goTextQuantityNeeded.SetActive(false);

        // A need of zero or less always counts as enough. For example, having 3 with 5 needed
        // shows "3/5" in QtyShort and dims the icon to alpha 0.35.
        bool hasEnough = quantityNeeded <= 0 || _quantity >= quantityNeeded;

        if (goTextQuantity != null)
        {
            // The count is shown whenever something is needed, even if the player has 0 or 1.
            goTextQuantity.SetActive(quantityNeeded > 0 || _quantity > 1);
            var tmpQty = goTextQuantity.GetComponent<TextMeshProUGUI>();

            if (tmpQty != null)
            {
                if (quantityNeeded > 0)
                {
                    tmpQty.text = _quantity.ToString() + "/" + quantityNeeded.ToString();
                    tmpQty.color = hasEnough ? QtyHaveEnough : QtyShort;
                }
                else
                {
                    tmpQty.text = _quantity.ToString();
                    tmpQty.color = QtyHaveEnough;
                }
            }
        }

        if (goSpriteItem != null)
        {
            var img = goSpriteItem.GetComponent<Image>();
            // This assumes goSpriteItem has an Image; it is not null-checked here.
            img.color = hasEnough ? Color.white : new Color(1f, 1f, 1f, 0.35f);
        }
    }

    /// <summary>
    /// Comida / recursos de cocina / materiales: solo cantidad en inventario (sin &quot;/ necesario&quot;, sin icono coin,
    /// sin tinte de insuficiencia). Opcionalmente línea de efecto vía metadata para el tooltip.
    /// </summary>
    public void SetupFeedContext(int quantityNeeded, string feedEffectLine)
    {
        _feedEffectLine = feedEffectLine;
        if (_lastCachedFeedEffectLine != feedEffectLine)
        {
            _cachedTooltipText = "";
            _lastCachedFeedEffectLine = feedEffectLine;
        }
        // The feed line is stored before SetupAvailability runs. The coin icon is hidden
        // afterwards, and this method only ever hides it.
        SetupAvailability(quantityNeeded);
        if (goIconCoins != null)
            goIconCoins.SetActive(false);
    }

    /// <summary>Shows durability in the bottom-right mini bar (0-100).</summary>
    private void SetupDurabilityBar(string metadata)
    {
        // Hide by default
        if (goDurabilityBarContainer != null)
            goDurabilityBarContainer.SetActive(false);

        if (string.IsNullOrEmpty(metadata))
            return;

        // Read durability from metadata (Float type, -1 if absent)
        float durability = (float)GdbCharacterInventoryItem.ReadMetadataIfExists(
            metadata, "durability", MetadataValueType.Float);

        // Meta not found / not applicable
        if (durability < 0f)
            return;

        // Show the container
        if (goDurabilityBarContainer != null)
            goDurabilityBarContainer.SetActive(true);

        // Fill the durability bar (goDurabilityBar must be Image Type "Filled")
        if (goDurabilityBar != null)
        {
            var img = goDurabilityBar.GetComponent<Image>();
            if (img != null)
            {
                // Durability is on a 0 to 100 scale, so 75 fills 0.75. Values above 100 clamp to a
                // full bar, and 0 shows an empty one.
                float fillAmount = Mathf.Clamp01(durability / 100f);
                img.fillAmount = fillAmount;
            }
        }
    }

    #region Mouse Interactions

    private void OnMouseOver()
    {
        // Show tooltip when mouse is over
        if (!IsVisibleCached() || _SkChestGain == null)
        {
            // If we shouldn't show tooltips, ensure we're not in mouse over state
            if (!IsVisibleCached() && isMouseOver)
            {
                isMouseOver = false;
                OnMouseExit();
            }
            return;
        }
        
        // Get current durability for cache invalidation
        float currentDurability = -1f;
        if (!string.IsNullOrEmpty(_metadata))
        {
            currentDurability = (float)GdbCharacterInventoryItem.ReadMetadataIfExists(
                _metadata, "durability", MetadataValueType.Float);
        }
        
        int profLevelForTip = -1;
        // The profession level is part of the cache key, so leveling up while hovering rebuilds
        // the text. When no progression manager exists, the level is read from the account's XP.
        if (_recipeForTooltip != null && !string.IsNullOrEmpty(_recipeForTooltip.requiredProfessionId))
            profLevelForTip = PlayerProgressionManager.Instance != null
                ? PlayerProgressionManager.Instance.GetProfessionLevel(_recipeForTooltip.requiredProfessionId)
                : ProfessionCatalog.GetLevel(Engine.GetAccount()?.ProfessionXp, _recipeForTooltip.requiredProfessionId);

        // Check if we can reuse cached tooltip
        if (_cachedTooltipText != "" && 
            _lastCachedQuantity == _quantity && 
            _lastCachedQuantityNeeded == _quantityNeeded &&
            _lastCachedMaxCrafts == _maxCraftsFromRecipe &&
            _lastCachedProfessionLevel == profLevelForTip &&
            _lastCachedFeedEffectLine == _feedEffectLine &&
            _lastCachedMerchantStatusLine == _merchantStatusLine &&
            (currentDurability < 0 || Mathf.Abs(_lastCachedDurability - currentDurability) <= VISIBILITY_CHECK_INTERVAL))
        {
            if (!string.IsNullOrEmpty(_cachedTooltipText))
                PanelTooltip.ShowText(_cachedTooltipText, TooltipPlacement.AboveCursor);
            return;
        }
        
        // Value was stored by Setup as spriteId.ToString(), so this parse reads back the same id.
        // Slots cleared by ShowEmptySellInvite have a null gain and have already returned above.
        int spriteId = int.Parse(_SkChestGain.Value);
        string newTooltipText = InventoryItemTooltip.Build(
            _SkChestGain.Type,
            spriteId,
            _quantity,
            _quantityNeeded,
            _metadata,
            _maxCraftsFromRecipe,
            _recipeForTooltip,
            _feedEffectLine,
            _merchantStatusLine);

        _cachedTooltipText = newTooltipText;
        _lastCachedQuantity = _quantity;
        _lastCachedQuantityNeeded = _quantityNeeded;
        _lastCachedDurability = currentDurability;
        _lastCachedMaxCrafts = _maxCraftsFromRecipe;
        _lastCachedProfessionLevel = profLevelForTip;
        _lastCachedFeedEffectLine = _feedEffectLine;
        _lastCachedMerchantStatusLine = _merchantStatusLine;

        if (!string.IsNullOrEmpty(newTooltipText))
            PanelTooltip.ShowText(newTooltipText, TooltipPlacement.AboveCursor);
    }

    private void OnMouseExit()
    {
        // Hide tooltip when mouse exits
        PanelTooltip.HideMe();
    }

    private void OnDisable()
    {
        // Ensure tooltip is hidden when GameObject is disabled
        if (isMouseOver)
        {
            isMouseOver = false;
            OnMouseExit();
        }
    }

    private void OnEnable()
    {
        // Reset state when GameObject is enabled
        if (isMouseOver)
        {
            isMouseOver = false;
            OnMouseExit();
        }
        
        // Re-initialize visibility cache when enabled
        _cacheInitialized = false;
        InitializeVisibilityCache();
        _cachedVisibility = IsVisibleCached();
        // Stamping the time here keeps Update from re-checking visibility again in the same frame.
        _lastVisibilityCheck = Time.time;
    }

    private void OnDestroy()
    {
        // Cleanup when destroyed
        if (isMouseOver)
        {
            isMouseOver = false;
            OnMouseExit();
        }
    }

    #endregion

    // Shared static colors — avoids allocating 3+ Color structs per Setup() call (pool rebind)
    private static readonly Color QtyHaveEnough = Color.white;
    /// <summary>
    /// A red tint for "not enough"; the static field avoids creating a new Color on every refresh.
    /// </summary>
    private static readonly Color QtyShort = new Color(1f, 0.48f, 0.48f, 1f);
}

/*
 * The action bar: SpellCatalog.ActionBarCols × ActionBarRows (10 × 2 = 20) UIActionBarSlots at the
 * bottom of the interface canvas, built in code by EnsureExists. Slot contents come from
 * PlayerProgressionManager.ActionBarSlots (kind 0 = spell id, kind 1 = inventory item); dragging
 * and dropping them is done by the slots' own drag components. Using a slot (click, or keys 1..0
 * for the first row and Shift+1..0 for the second) casts its spell or uses one of its items.
 *
 * Casting is done here for every caller (slots, spell book, Space, mouse, joystick, world attack
 * button, magic-ball aim mode): utilities run on the client, spells pass the client gate (level,
 * cooldown, energy, required target), spend their energy locally and send CTSCastSpell. The
 * server's STCCastSpell then starts the cooldown. A magic ball with no combat target selected
 * opens the aim mode instead when it is used from its slot.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelActionBar : MonoBehaviour
{
    public static PanelActionBar Instance;

    const float SlotSize = 56f;
    const float SlotSpacing = 4f;
    const float BarPadding = 6f;
    const float BottomMargin = 8f;
    const float IconInset = 5f;

    /// <summary>First repeat of a held key (hotkey or Space) comes after this delay...</summary>
    const float HoldRepeatDelaySeconds = 0.35f;
    /// <summary>...and the following ones at this interval.</summary>
    const float HoldRepeatIntervalSeconds = 0.3f;
    /// <summary>
    /// The cooldown starts only when STCCastSpell comes back, so a spell sent this recently is not
    /// sent again meanwhile.
    /// </summary>
    const float ResendGuardSeconds = 0.25f;
    /// <summary>Quantities, energy and level tints are re-read at this interval.</summary>
    const float FullRefreshSeconds = 0.5f;
    /// <summary>World distance of the aim point for a throw that has only a direction.</summary>
    const float ThrowReach = 4f;
    /// <summary>Cooldowns shorter than this fail silently instead of posting a chat line.</summary>
    const float CooldownMessageMinSeconds = 1f;

    /// <summary>Keys of the first row; the second row uses the same keys with Shift.</summary>
    static readonly KeyCode[] RowKeys =
    {
        KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5,
        KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0
    };

    static readonly Color BarBackgroundColor = new Color(0.05f, 0.06f, 0.09f, 0.55f);
    static readonly Color SlotBackgroundColor = new Color(0.12f, 0.14f, 0.18f, 0.92f);
    static readonly Color CooldownOverlayColor = new Color(0f, 0f, 0f, 0.62f);
    static readonly Color EmptyIconColor = new Color(1f, 1f, 1f, 0f);
    static readonly Color SpellFallbackColor = new Color(0.45f, 0.6f, 0.95f, 1f);
    static readonly Color NextTargetFallbackColor = new Color(0.4f, 0.85f, 0.95f, 1f);
    static readonly Color UtilityFallbackColor = new Color(0.55f, 0.75f, 0.45f, 1f);
    static readonly Color ItemFallbackColor = new Color(0.85f, 0.7f, 0.4f, 1f);
    /// <summary>Multiplied into the icon of a locked spell or an item no longer in the bag.</summary>
    static readonly Color UnavailableTint = new Color(1f, 1f, 1f, 0.35f);
    static readonly Color NoEnergyTint = new Color(0.55f, 0.6f, 1f, 0.75f);

    static readonly Dictionary<string, float> s_lastSentAt = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
    static float s_nextSpaceThrowAt;

    readonly UIActionBarSlot[] _slots = new UIActionBarSlot[SpellCatalog.ActionBarSlots];
    /// <summary>Longest remaining time seen per running cooldown, used as its full length.</summary>
    readonly Dictionary<string, float> _cooldownFull = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
    PlayerProgressionManager _subscribedTo;
    bool _built;
    float _nextFullRefreshAt;
    int _heldSlot = -1;
    KeyCode _heldKey;
    float _nextHoldRepeatAt;

    /// <summary>
    /// Finds the bar (inactive included) or builds it under CanvasInterface. Until that canvas
    /// exists nothing is built and Instance stays null.
    /// </summary>
    public static void EnsureExists()
    {
        if (Instance != null)
            return;

        Instance = FindFirstObjectByType<PanelActionBar>(FindObjectsInactive.Include);
        if (Instance != null)
        {
            Instance.BuildIfNeeded();
            return;
        }

        if (CanvasInterface.Instance == null)
        {
            Debug.LogWarning("PanelActionBar: CanvasInterface not ready, action bar not built yet.");
            return;
        }

        var go = new GameObject("PanelActionBar", typeof(RectTransform));
        go.transform.SetParent(CanvasInterface.Instance.transform, false);
        Instance = go.AddComponent<PanelActionBar>();
    }

    void Awake()
    {
        Instance = this;
        BuildIfNeeded();
    }

    void OnEnable()
    {
        EnsureProgressionSubscription();
    }

    void OnDisable()
    {
        Unsubscribe();
        _heldSlot = -1;
    }

    void OnDestroy()
    {
        Unsubscribe();
        if (Instance == this)
            Instance = null;
    }

    /// <summary>Shows the bar and redraws every slot.</summary>
    public void ShowBar()
    {
        BuildIfNeeded();
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        RefreshVisuals();
    }

    /// <summary>Redraws every slot from the local action bar, the bag, level, energy and cooldowns.</summary>
    public void RefreshVisuals()
    {
        _nextFullRefreshAt = Time.unscaledTime + FullRefreshSeconds;
        var ppm = PlayerProgressionManager.Instance;
        var account = Engine.GetAccount();
        for (int i = 0; i < _slots.Length; i++)
            RefreshSlot(i, GetSlotDto(i), account, ppm);
    }

    void Update()
    {
        EnsureProgressionSubscription();
        if (Time.unscaledTime >= _nextFullRefreshAt)
            RefreshVisuals();
        else
            RefreshCooldownFills();
        PollHotkeys();
    }

    // ---------------------------------------------------------------- building

    void BuildIfNeeded()
    {
        if (_built)
            return;
        _built = true;

        var root = transform as RectTransform;
        if (root == null)
            root = gameObject.AddComponent<RectTransform>();
        int cols = SpellCatalog.ActionBarCols;
        int rows = SpellCatalog.ActionBarRows;
        root.anchorMin = new Vector2(0.5f, 0f);
        root.anchorMax = new Vector2(0.5f, 0f);
        root.pivot = new Vector2(0.5f, 0f);
        root.sizeDelta = new Vector2(
            cols * SlotSize + (cols - 1) * SlotSpacing + 2f * BarPadding,
            rows * SlotSize + (rows - 1) * SlotSpacing + 2f * BarPadding);
        root.anchoredPosition = new Vector2(0f, BottomMargin);
        root.localScale = Vector3.one;

        var background = GetComponent<Image>();
        if (background == null)
            background = gameObject.AddComponent<Image>();
        background.color = BarBackgroundColor;
        // Gaps between slots let clicks through to the game.
        background.raycastTarget = false;

        for (int i = 0; i < _slots.Length; i++)
        {
            if (_slots[i] == null)
                _slots[i] = CreateSlot(i);
        }
    }

    /// <summary>
    /// Row 0 (keys 1..0) is the bottom row. The slot object is built inactive so that
    /// UIActionBarSlot's Awake, which copies slotIndex into its drop target and drag source, only
    /// runs once slotIndex and the child references are set.
    /// </summary>
    UIActionBarSlot CreateSlot(int index)
    {
        var go = new GameObject("ActionBarSlot" + index, typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(transform, false);

        int cols = SpellCatalog.ActionBarCols;
        int col = index % cols;
        int row = index / cols;
        var rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.zero;
        rt.pivot = Vector2.zero;
        rt.sizeDelta = new Vector2(SlotSize, SlotSize);
        rt.anchoredPosition = new Vector2(
            BarPadding + col * (SlotSize + SlotSpacing),
            BarPadding + row * (SlotSize + SlotSpacing));

        var background = go.AddComponent<Image>();
        background.color = SlotBackgroundColor;
        background.raycastTarget = true;

        var button = go.AddComponent<Button>();
        button.targetGraphic = background;
        int captured = index;
        button.onClick.AddListener(() => OnSlotClicked(captured));

        var icon = CreateImage(go.transform, "Icon", IconInset);
        icon.preserveAspect = true;
        icon.color = EmptyIconColor;

        var cooldown = CreateImage(go.transform, "Cooldown", 0f);
        cooldown.type = Image.Type.Filled;
        cooldown.fillMethod = Image.FillMethod.Radial360;
        cooldown.fillOrigin = (int)Image.Origin360.Top;
        cooldown.fillClockwise = false;
        cooldown.fillAmount = 0f;
        cooldown.color = CooldownOverlayColor;

        var keyLabel = CreateLabel(go.transform, "KeyLabel", new Vector2(0f, 0.6f), Vector2.one, 12f,
            TextAlignmentOptions.TopLeft);
        var nameLabel = CreateLabel(go.transform, "NameLabel", Vector2.zero, new Vector2(1f, 0.3f), 9f,
            TextAlignmentOptions.Bottom);
        var qtyLabel = CreateLabel(go.transform, "QtyLabel", new Vector2(0.5f, 0.25f), new Vector2(1f, 0.55f), 11f,
            TextAlignmentOptions.BottomRight);
        qtyLabel.gameObject.SetActive(false);

        var slot = go.AddComponent<UIActionBarSlot>();
        slot.slotIndex = index;
        slot.icon = icon;
        slot.cooldownFill = cooldown;
        slot.keyLabel = keyLabel;
        slot.nameLabel = nameLabel;
        slot.qtyLabel = qtyLabel;
        slot.button = button;
        keyLabel.text = GetHotkeyLabelForSlot(index);

        go.SetActive(true);
        return slot;
    }

    static Image CreateImage(Transform parent, string name, float inset)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(inset, inset);
        rt.offsetMax = new Vector2(-inset, -inset);
        var image = go.GetComponent<Image>();
        // Only the slot background takes raycasts, so drags and hovers land on the slot root.
        image.raycastTarget = false;
        return image;
    }

    static TextMeshProUGUI CreateLabel(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax,
        float fontSize, TextAlignmentOptions alignment)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.offsetMin = new Vector2(3f, 2f);
        rt.offsetMax = new Vector2(-3f, -2f);
        var label = go.GetComponent<TextMeshProUGUI>();
        label.fontSize = fontSize;
        label.enableAutoSizing = true;
        label.fontSizeMin = 6f;
        label.fontSizeMax = fontSize;
        label.alignment = alignment;
        label.enableWordWrapping = false;
        label.overflowMode = TextOverflowModes.Ellipsis;
        label.raycastTarget = false;
        label.text = "";
        return label;
    }

    // ---------------------------------------------------------------- visuals

    void RefreshSlot(int index, SpellCatalog.ActionBarSlotDto dto, Account account, PlayerProgressionManager ppm)
    {
        var slot = _slots[index];
        if (slot == null)
            return;
        string key = GetHotkeyLabelForSlot(index);

        if (!TryGetSlotPresentation(dto, out Sprite sprite, out Color color))
        {
            slot.SetVisual(null, EmptyIconColor, "", 0f, key, null);
            return;
        }

        if (dto.kind == (int)SpellCatalog.SpellSlotKind.InventoryItem)
        {
            string itemType = ItemTypeOf(dto);
            int quantity = CommonUtilityInventory.GetTotalItemQuantity(account?.ItemsInventory, itemType, dto.itemSpriteId);
            string itemName = UiCatalogLoc.Item(CommonSettings.GetInventoryItemBySpriteId(itemType, dto.itemSpriteId));
            slot.SetVisual(sprite, color, itemName, 0f, key, TooltipStyle.FormatInt(quantity));
            if (quantity <= 0)
                TintIcon(slot, UnavailableTint);
            return;
        }

        var def = SpellCatalog.Get(dto.spellId);
        string spellName = def != null ? UiCatalogLoc.Spell(def.id, def.displayName) : dto.spellId;
        slot.SetVisual(sprite, color, spellName, CooldownFill(dto.spellId), key, null);
        if (def == null || def.isUtility)
            return;
        int level = account != null ? Mathf.Max(1, account.Level) : 1;
        if (!SpellCatalog.IsUnlocked(def.id, level))
            TintIcon(slot, UnavailableTint);
        else if (def.energyCost > 0f && ppm != null && !ppm.CanAffordEnergy(def.energyCost))
            TintIcon(slot, NoEnergyTint);
    }

    static void TintIcon(UIActionBarSlot slot, Color tint)
    {
        if (slot.icon != null)
            slot.icon.color = slot.icon.color * tint;
    }

    void RefreshCooldownFills()
    {
        for (int i = 0; i < _slots.Length; i++)
        {
            var slot = _slots[i];
            if (slot == null || slot.cooldownFill == null)
                continue;
            var dto = GetSlotDto(i);
            bool isSpell = dto != null && dto.kind == (int)SpellCatalog.SpellSlotKind.Spell && !string.IsNullOrEmpty(dto.spellId);
            slot.cooldownFill.fillAmount = isSpell ? CooldownFill(dto.spellId) : 0f;
        }
    }

    /// <summary>
    /// The full length of a cooldown is the remaining time first seen after it started (the
    /// server's length with skill reductions), so the overlay starts full and empties to 0.
    /// </summary>
    float CooldownFill(string spellId)
    {
        var ppm = PlayerProgressionManager.Instance;
        if (ppm == null || string.IsNullOrEmpty(spellId))
            return 0f;
        float remaining = ppm.GetCooldownRemaining(spellId);
        if (remaining <= 0f)
        {
            _cooldownFull.Remove(spellId);
            return 0f;
        }
        if (!_cooldownFull.TryGetValue(spellId, out float full) || remaining > full)
        {
            full = remaining;
            _cooldownFull[spellId] = full;
        }
        return ppm.GetCooldownFill01(spellId, full);
    }

    /// <summary>
    /// Icon and tint of a slot's content: the spell icon or the item sprite, with a solid
    /// fallback colour when there is no art. False for an empty slot.
    /// </summary>
    public static bool TryGetSlotPresentation(SpellCatalog.ActionBarSlotDto dto, out Sprite sprite, out Color color)
    {
        sprite = null;
        color = EmptyIconColor;
        if (PlayerProgressionManager.IsActionBarSlotEmpty(dto))
            return false;

        if (dto.kind == (int)SpellCatalog.SpellSlotKind.InventoryItem)
        {
            sprite = InventoryItemsManager.GetSpriteByTypeAndItemId(ItemTypeOf(dto), dto.itemSpriteId);
            color = sprite != null ? Color.white : ItemFallbackColor;
            return true;
        }

        var def = SpellCatalog.Get(dto.spellId);
        if (def != null && def.iconIndex >= 0)
            sprite = SpellIconLoader.Get(def.iconIndex);
        if (sprite != null)
            color = Color.white;
        else if (def != null && def.isUtility)
            color = string.Equals(def.id, SpellCatalog.IdSelectNext, StringComparison.OrdinalIgnoreCase)
                ? NextTargetFallbackColor
                : UtilityFallbackColor;
        else
            color = SpellFallbackColor;
        return true;
    }

    /// <summary>"1".."0" for the first row, "Shift+1".."Shift+0" for the second; empty on mobile.</summary>
    public static string GetHotkeyLabelForSlot(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= SpellCatalog.ActionBarSlots)
            return "";
        if (Application.isMobilePlatform)
            return "";
        int cols = SpellCatalog.ActionBarCols;
        string key = KeyboardKeyIconLoader.KeyCodeToResourceName(RowKeys[slotIndex % cols]).ToUpperInvariant();
        return slotIndex < cols ? key : "Shift+" + key;
    }

    /// <summary>The slot holding spellId (first one), for quest pointers.</summary>
    public bool TryGetSpellSlotRect(string spellId, out RectTransform rect)
    {
        rect = null;
        if (string.IsNullOrEmpty(spellId))
            return false;
        for (int i = 0; i < _slots.Length; i++)
        {
            var dto = GetSlotDto(i);
            if (_slots[i] == null || dto == null || dto.kind != (int)SpellCatalog.SpellSlotKind.Spell)
                continue;
            if (!string.Equals(dto.spellId, spellId, StringComparison.OrdinalIgnoreCase))
                continue;
            rect = _slots[i].transform as RectTransform;
            return rect != null;
        }
        return false;
    }

    public static bool IsSlotMagicBall(int slotIndex)
    {
        var dto = GetSlotDto(slotIndex);
        return dto != null
               && dto.kind == (int)SpellCatalog.SpellSlotKind.Spell
               && string.Equals(dto.spellId, SpellCatalog.IdMagicBall, StringComparison.OrdinalIgnoreCase);
    }

    static SpellCatalog.ActionBarSlotDto GetSlotDto(int slotIndex)
    {
        var slots = PlayerProgressionManager.Instance != null ? PlayerProgressionManager.Instance.ActionBarSlots : null;
        if (slots == null || slotIndex < 0 || slotIndex >= slots.Length)
            return null;
        return slots[slotIndex];
    }

    /// <summary>An item slot without a type stands for a resource, as in the slot tooltip.</summary>
    static string ItemTypeOf(SpellCatalog.ActionBarSlotDto dto)
    {
        return string.IsNullOrEmpty(dto.itemType) ? "resource" : dto.itemType;
    }

    void EnsureProgressionSubscription()
    {
        var ppm = PlayerProgressionManager.Instance;
        if (ppm == _subscribedTo)
            return;
        Unsubscribe();
        if (ppm == null)
            return;
        ppm.OnActionBarChanged += RefreshVisuals;
        _subscribedTo = ppm;
    }

    void Unsubscribe()
    {
        if (!ReferenceEquals(_subscribedTo, null))
            _subscribedTo.OnActionBarChanged -= RefreshVisuals;
        _subscribedTo = null;
    }

    // ---------------------------------------------------------------- using slots

    void OnSlotClicked(int slotIndex)
    {
        UseSlot(slotIndex, false);
    }

    /// <summary>
    /// Keys are ignored while a text field has focus. A held key repeats its spell when the
    /// catalogue allows it (not Sit or Sleep); item slots never repeat.
    /// </summary>
    void PollHotkeys()
    {
        if (Engine.Main == null || Engine.GetAccount() == null || Engine.IsSoftReconnecting
            || CanvasInterface.IsSelectedInWritableArea())
        {
            _heldSlot = -1;
            return;
        }

        float now = Time.unscaledTime;
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        for (int k = 0; k < RowKeys.Length; k++)
        {
            if (!Input.GetKeyDown(RowKeys[k]))
                continue;
            int slotIndex = shift ? k + SpellCatalog.ActionBarCols : k;
            _heldSlot = slotIndex;
            _heldKey = RowKeys[k];
            _nextHoldRepeatAt = now + HoldRepeatDelaySeconds;
            UseSlot(slotIndex, false);
            return;
        }

        if (_heldSlot < 0)
            return;
        if (!Input.GetKey(_heldKey))
        {
            _heldSlot = -1;
            return;
        }
        if (now < _nextHoldRepeatAt)
            return;
        _nextHoldRepeatAt = now + HoldRepeatIntervalSeconds;
        var dto = GetSlotDto(_heldSlot);
        if (dto == null || dto.kind != (int)SpellCatalog.SpellSlotKind.Spell || !SpellCatalog.AllowsHoldRepeat(dto.spellId))
            return;
        UseSlot(_heldSlot, true);
    }

    /// <summary>A repeat (key held) fails silently and never opens or cancels the aim mode.</summary>
    void UseSlot(int slotIndex, bool repeat)
    {
        var dto = GetSlotDto(slotIndex);
        if (PlayerProgressionManager.IsActionBarSlotEmpty(dto))
            return;

        if (dto.kind == (int)SpellCatalog.SpellSlotKind.InventoryItem)
        {
            if (!repeat)
                UseItemSlot(dto);
            return;
        }

        if (string.Equals(dto.spellId, SpellCatalog.IdMagicBall, StringComparison.OrdinalIgnoreCase))
        {
            UseMagicBallSlot(repeat);
            return;
        }

        CastSpellInternal(dto.spellId, repeat);
    }

    /// <summary>
    /// With a combat target the ball is thrown at it; without one the aim mode opens. Using the
    /// slot again while aiming cancels it.
    /// </summary>
    static void UseMagicBallSlot(bool repeat)
    {
        if (MagicBallAimMode.IsActive)
        {
            if (!repeat)
                MagicBallAimMode.Cancel("slot");
            return;
        }

        if (CombatTargetManager.Instance != null && CombatTargetManager.Instance.GetTargetPetDbId() != 0)
        {
            CastSpellInternal(SpellCatalog.IdMagicBall, repeat);
            return;
        }
        if (repeat)
            return;

        if (!CanClientGateCast(SpellCatalog.IdMagicBall, out string reason))
        {
            PostReason(reason);
            return;
        }
        // Without the aim overlay (no interface canvas) the ball is thrown straight ahead.
        if (!MagicBallAimMode.TryBegin())
            CastSpellInternal(SpellCatalog.IdMagicBall, false);
    }

    /// <summary>
    /// Uses one unit of the item through the inventory's own use path. With no stack left a bare
    /// item still goes through it, so the player gets its "No stock left" message.
    /// </summary>
    static void UseItemSlot(SpellCatalog.ActionBarSlotDto dto)
    {
        var account = Engine.GetAccount();
        if (account == null)
            return;
        string itemType = ItemTypeOf(dto);
        GdbCharacterInventoryItem stack = null;
        if (account.ItemsInventory != null)
        {
            for (int i = 0; i < account.ItemsInventory.Count; i++)
            {
                var item = account.ItemsInventory[i];
                if (item != null && item.type == itemType && item.sprite_id == dto.itemSpriteId && item.quantity > 0)
                {
                    stack = item;
                    break;
                }
            }
        }
        if (stack == null)
            stack = new GdbCharacterInventoryItem { type = itemType, sprite_id = dto.itemSpriteId, quantity = 0 };

        if (InventoryItemPreviewPanel.TryUseItem(stack) && Instance != null)
            Instance.RefreshVisuals();
    }

    // ---------------------------------------------------------------- casting

    /// <summary>
    /// Space (down, then repeats while held). Throws the magic ball at the combat target, or
    /// ahead / toward the cursor or throw stick when there is none. Does nothing while aiming.
    /// </summary>
    public static void PollMagicBallThrow(bool down, bool held)
    {
        if (!down && !held)
            return;
        if (MagicBallAimMode.IsActive)
            return;
        float now = Time.unscaledTime;
        if (!down && now < s_nextSpaceThrowAt)
            return;
        s_nextSpaceThrowAt = now + (down ? HoldRepeatDelaySeconds : HoldRepeatIntervalSeconds);
        CastSpellInternal(SpellCatalog.IdMagicBall, !down);
    }

    /// <summary>Casts id with its default aim (combat target, else input direction). True when sent or run.</summary>
    public static bool CastSpell(string id)
    {
        return CastSpellInternal(id, false);
    }

    /// <summary>Casts id toward the world point aim (magic-ball aim mode).</summary>
    public static bool CastSpell(string id, Vector2 aim)
    {
        var def = SpellCatalog.Get(id);
        if (def == null)
            return false;
        if (def.isUtility)
            return UseUtility(def.id);
        if (!CanClientGateCast(def.id, out string reason))
        {
            PostReason(reason);
            return false;
        }

        Vector2 origin = GetMyPosition(out bool facingRight);
        Vector2 dir = aim - origin;
        dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : FacingVector(facingRight);
        return SendCast(def, aim, dir, facingRight, false);
    }

    static bool CastSpellInternal(string id, bool quiet)
    {
        var def = SpellCatalog.Get(id);
        if (def == null)
            return false;
        if (def.isUtility)
            return UseUtility(def.id);
        if (!CanClientGateCast(def.id, out string reason))
        {
            if (!quiet)
                PostReason(reason);
            return false;
        }

        ResolveDefaultAim(out Vector2 aim, out Vector2 dir, out bool facingRight);
        return SendCast(def, aim, dir, facingRight, quiet);
    }

    /// <summary>
    /// Client-side checks before a spell is sent: known spell, connected, unlocked at the player's
    /// level, off cooldown, enough energy, a wild target when one is required, and not just sent.
    /// reason is the line to show the player, empty when the refusal should stay silent.
    /// </summary>
    public static bool CanClientGateCast(string spellId, out string reason)
    {
        reason = "";
        var def = SpellCatalog.Get(spellId);
        if (def == null)
        {
            reason = Translate.Get("Unknown spell");
            return false;
        }
        var account = Engine.GetAccount();
        if (Engine.Main == null || account == null || Engine.IsSoftReconnecting)
            return false;
        if (def.isUtility)
            return true;

        string name = UiCatalogLoc.Spell(def.id, def.displayName);
        if (!SpellCatalog.IsUnlocked(def.id, Mathf.Max(1, account.Level)))
        {
            reason = Translate.Get("{0} unlocks at level {1}", name, TooltipStyle.FormatInt(def.unlockLevel));
            return false;
        }

        PlayerProgressionManager.EnsureExists();
        var ppm = PlayerProgressionManager.Instance;
        float cooldown = ppm.GetCooldownRemaining(def.id);
        if (cooldown > 0f)
        {
            if (cooldown >= CooldownMessageMinSeconds)
                reason = Translate.Get("{0} is ready in {1}s", name, TooltipStyle.FormatInt(Mathf.CeilToInt(cooldown)));
            return false;
        }

        if (!ppm.CanAffordEnergy(def.energyCost))
        {
            reason = Translate.Get("Not enough energy ({0} needed)",
                TooltipStyle.FormatNumber(ppm.AdjustedEnergyCost(def.energyCost)));
            return false;
        }

        if (def.targetMode == SpellCatalog.SpellTargetMode.RequiredWild
            && (CombatTargetManager.Instance == null || CombatTargetManager.Instance.GetTargetPetDbId() == 0))
        {
            reason = Translate.Get("{0} needs a wild target (Tab)", name);
            return false;
        }

        if (s_lastSentAt.TryGetValue(def.id, out float sentAt) && Time.unscaledTime - sentAt < ResendGuardSeconds)
            return false;
        return true;
    }

    /// <summary>Next Target, Sit and Sleep run on the client and need no cast packet.</summary>
    static bool UseUtility(string spellId)
    {
        if (Engine.Main == null || Engine.GetAccount() == null || Engine.IsSoftReconnecting)
            return false;

        if (string.Equals(spellId, SpellCatalog.IdSelectNext, StringComparison.OrdinalIgnoreCase))
        {
            CombatTargetManager.EnsureExists();
            // Reports "select_target" itself when a wild is picked.
            CombatTargetManager.Instance.CycleNextTarget();
            return true;
        }
        if (string.Equals(spellId, SpellCatalog.IdSit, StringComparison.OrdinalIgnoreCase))
        {
            Engine.Main.SendClass(new CTSSetPosture { PostureId = "sit" });
            QuestsManager.ReportCombatHudAction("sit");
            return true;
        }
        if (string.Equals(spellId, SpellCatalog.IdSleep, StringComparison.OrdinalIgnoreCase))
        {
            Engine.Main.SendClass(new CTSSetPosture { PostureId = "sleep" });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Spends the (skill- and cloth-reduced) energy locally, as jumps and chat do, then sends the
    /// cast with the combat target's id. A magic ball counts as the HUD "attack" action.
    /// </summary>
    static bool SendCast(SpellCatalog.SpellDef def, Vector2 aim, Vector2 dir, bool facingRight, bool quiet)
    {
        PlayerProgressionManager.EnsureExists();
        float cost = PlayerProgressionManager.Instance.AdjustedEnergyCost(def.energyCost);
        if (cost > 0f && !Engine.Main.RemoveMyEnergyFullFlow(cost))
        {
            if (!quiet)
                PostReason(Translate.Get("Not enough energy ({0} needed)", TooltipStyle.FormatNumber(cost)));
            return false;
        }

        var targets = CombatTargetManager.Instance;
        s_lastSentAt[def.id] = Time.unscaledTime;
        Engine.Main.SendClass(new CTSCastSpell
        {
            spellId = def.id,
            targetPetId = targets != null ? targets.GetTargetPetDbId() : 0,
            aimX = aim.x,
            aimY = aim.y,
            aimRight = Mathf.Abs(dir.x) > 0.0001f ? dir.x > 0f : facingRight,
            dirX = dir.x,
            dirY = dir.y
        });

        if (targets != null && (def.targetMode == SpellCatalog.SpellTargetMode.OptionalWild
                                || def.targetMode == SpellCatalog.SpellTargetMode.RequiredWild))
            targets.NoteCombatIntent();
        if (string.Equals(def.id, SpellCatalog.IdMagicBall, StringComparison.OrdinalIgnoreCase))
            QuestsManager.ReportCombatHudAction("attack");
        return true;
    }

    /// <summary>
    /// Default aim of a cast without an explicit point. The input direction is the throw stick
    /// when it just fired, else the cursor in cursor-hit mode, else the facing side; the combat
    /// target, when there is one, overrides it (CombatTargetManager.GetAimDirectionFallback).
    /// </summary>
    static void ResolveDefaultAim(out Vector2 aim, out Vector2 dir, out bool facingRight)
    {
        Vector2 origin = GetMyPosition(out facingRight);
        Vector2 inputDir = FacingVector(facingRight);
        bool hasPoint = false;
        Vector2 point = origin;

        var canvas = CanvasInterface.Instance;
        if (canvas != null && canvas.IsJoystickThrowBallTriggered())
        {
            Vector2 stick = canvas.GetThrowBallInterfaceDirection();
            if (stick.sqrMagnitude > 0.0001f)
                inputDir = stick.normalized;
        }
        else if (Engine.Main != null && Engine.Main.isCursorHitEnabled && TryGetMouseWorld(out Vector2 mouse))
        {
            Vector2 toMouse = mouse - origin;
            if (toMouse.sqrMagnitude > 0.0001f)
            {
                inputDir = toMouse.normalized;
                point = mouse;
                hasPoint = true;
            }
        }

        var targets = CombatTargetManager.Instance;
        dir = targets != null ? targets.GetAimDirectionFallback(inputDir) : inputDir;
        if (targets != null && targets.CurrentTarget != null)
            aim = targets.CurrentTarget.transform.position;
        else
            aim = hasPoint ? point : origin + dir * ThrowReach;
    }

    static Vector2 GetMyPosition(out bool facingRight)
    {
        facingRight = true;
        var me = CharacterContainer.Mine;
        if (me == null)
            return Vector2.zero;
        var platformer = me.GetComponent<PlatformerCharacter2DCustom>();
        if (platformer != null)
            facingRight = platformer.IsFacingRight;
        return me.transform.position;
    }

    static Vector2 FacingVector(bool facingRight)
    {
        return facingRight ? Vector2.right : Vector2.left;
    }

    static bool TryGetMouseWorld(out Vector2 world)
    {
        world = Vector2.zero;
        var cam = Camera.main;
        if (cam == null)
            return false;
        Vector3 mouse = Input.mousePosition;
        Vector3 p = cam.ScreenToWorldPoint(new Vector3(mouse.x, mouse.y, Mathf.Abs(cam.transform.position.z)));
        world = new Vector2(p.x, p.y);
        return true;
    }

    static void PostReason(string reason)
    {
        if (!string.IsNullOrEmpty(reason))
            CanvasInterface.Instance?.AddCanalMessage(reason, EnumCanalMessageType.ERROR);
    }
}

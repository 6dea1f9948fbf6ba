/*
 * Shows one inventory stack in a preview panel and applies an item's use effect. ShowWithItem
 * looks up the item's server setting by type and sprite id, fills the name, description, weight
 * and value texts, and stores the item in currentDisplayedItem. Hide clears that item, and the Use
 * and Delete buttons read it. Use goes through the static TryUseItem, which checks local stock,
 * applies the effect chosen by the setting's usableFor, removes one unit locally and sends the use
 * to the server. The panel hides only if that call returns true, while Delete opens the quantity
 * selection panel and leaves this panel shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using Newtonsoft.Json;
using TMPro;
using Unity.VectorGraphics;

public class InventoryItemPreviewPanel : MonoBehaviour
{
    /// <summary>
    /// Singleton handle assigned in Awake; if several panels wake, the last one to run Awake is the
    /// one kept.
    /// </summary>
    public static InventoryItemPreviewPanel Instance;

    public GameObject goMainContainer;
    public GameObject goUseButton;
    public GameObject goDeleteButton;
    public GameObject goCloseButton;
    public GameObject goItemName;
    public GameObject goItemDescription;
    public GameObject goItemWeightText;
    public GameObject goItemValueText;
    public GameObject goItemWeightPerUnitText;
    public GameObject goItemValuePerUnitText;

    /// <summary>
    /// The item last passed to ShowWithItem, null while hidden; IsVisible, IsShowingItem and both
    /// action buttons depend on it.
    /// </summary>
    private GdbCharacterInventoryItem currentDisplayedItem;

    /// <summary>
    /// Registers the singleton and starts hidden, so the panel appears only after ShowWithItem
    /// succeeds.
    /// </summary>
    void Awake ()
    {
        Instance = this;
        Hide();
    }

    /// <summary>
    /// Each button GameObject may hold the Button itself or on a child; a missing object or Button
    /// just leaves that action unwired.
    /// </summary>
    void Start()
    {
        // Close button : masque le panneau
        if (goCloseButton != null)
        {
            Button closeButton = goCloseButton.GetComponentInChildren<Button>();
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(() => Hide());
            }
        }

        // Delete button : affiche le panel de sélection de quantité
        if (goDeleteButton != null)
        {
            Button deleteButton = goDeleteButton.GetComponentInChildren<Button>();
            if (deleteButton != null)
            {
                deleteButton.onClick.AddListener(() => OnDeleteButtonClicked());
            }
        }

        // Use button : utilise l'objet de l'inventaire
        if (goUseButton != null)
        {
            Button useButton = goUseButton.GetComponentInChildren<Button>();
            if (useButton != null)
            {
                useButton.onClick.AddListener(() => useInventoryItem());
            }
        }
    }

    public void ShowWithItem (GdbCharacterInventoryItem item)
    {
        // Closes any quantity selection left open from an earlier item before the new item is
        // shown.
        if (QuantityItemSelectionPanel.Instance != null)
        {
            QuantityItemSelectionPanel.Instance.Hide();
        }

        // The setting must match both type and sprite id; with no match the panel hides rather
        // than showing partial data.
        InventoryItemSetting inventoryItemSetting = ServerGameSettingsManager.GetServerInventoryItems().Find(v => v.InventoryItemType == item.type && v.SpriteId == item.sprite_id);
        if (inventoryItemSetting == null)
        {
            Hide();
            return;
        }

        goMainContainer.GetComponentInChildren<UIInventoryItem>().Setup(inventoryItemSetting.InventoryItemType, item.quantity, inventoryItemSetting.SpriteId, item.metadata, true);
        if (goUseButton != null)
        {
            // Use is offered only when the setting has an effect other than None.
            goUseButton.SetActive(inventoryItemSetting.usableFor != EnumInventoryItemUsableFor.None);
        }
        goMainContainer.SetActive(true);

        goItemName.GetComponent<TextMeshProUGUI>().text = UiCatalogLoc.Item(inventoryItemSetting);

        goItemDescription.GetComponent<TextMeshProUGUI>().text = InventoryItemSetting.GetHumanReadableCharacteristicsInfo(item);

        Debug.Log("Inventory Item Metadata: " + item.metadata);

        if (goItemWeightText != null)
        {
            // Totals are integer products, e.g. Weight 3 and quantity 4 give "12", while the
            // per-unit line below reads "4x 3".
            int totalWeight = inventoryItemSetting.Weight * item.quantity;
            goItemWeightText.GetComponent<TextMeshProUGUI>().text = totalWeight.ToString();
        }

        if (goItemValueText != null)
        {
            int totalValue = inventoryItemSetting.MoneyValue * item.quantity;
            goItemValueText.GetComponent<TextMeshProUGUI>().text = totalValue.ToString();
        }

        if (goItemWeightPerUnitText != null)
        {
            goItemWeightPerUnitText.GetComponent<TextMeshProUGUI>().text = string.Format("{0}x {1}", item.quantity, inventoryItemSetting.Weight);
        }

        if (goItemValuePerUnitText != null)
        {
            goItemValuePerUnitText.GetComponent<TextMeshProUGUI>().text = string.Format("{0}x {1}", item.quantity, inventoryItemSetting.MoneyValue);
        }
        // Stored last, so a failed setting lookup above leaves currentDisplayedItem null through
        // Hide.
        currentDisplayedItem = item;
    }

    public void Hide ()
    {
        if (goMainContainer != null)
        {
            goMainContainer.SetActive(false);
        }
        // Clearing the item makes IsVisible and IsShowingItem return false until the next
        // ShowWithItem.
        currentDisplayedItem = null;
    }

    /// <summary>
    /// Items match only by uuid; if either uuid is null or empty the result is false, even for the
    /// same object.
    /// </summary>
    public bool IsShowingItem(GdbCharacterInventoryItem item)
    {
        if (currentDisplayedItem == null || item == null)
        {
            return false;
        }
        // Comparer par UUID si disponible
        if (!string.IsNullOrEmpty(currentDisplayedItem.uuid) && !string.IsNullOrEmpty(item.uuid))
        {
            return currentDisplayedItem.uuid == item.uuid;
        }
        return false;
    }

    public bool IsVisible()
    {
        // The container being active is not enough; an item must also be set.
        return goMainContainer != null && goMainContainer.activeSelf && currentDisplayedItem != null;
    }

    public GdbCharacterInventoryItem GetCurrentDisplayedItem()
    {
        return currentDisplayedItem;
    }

    /// <summary>
    /// Re-renders with the new stack while visible and still holding quantity; a null item or
    /// quantity of 0 or less hides the panel. Nothing happens while hidden.
    /// </summary>
    public void RefreshWithUpdatedItem(GdbCharacterInventoryItem updatedItem)
    {
        if (updatedItem != null && updatedItem.quantity > 0 && IsVisible())
        {
            ShowWithItem(updatedItem);
        }
        else if (IsVisible())
        {
            Hide();
        }
    }

    /// <summary>
    /// If no quantity selection panel exists, the click does nothing.
    /// </summary>
    private void OnDeleteButtonClicked()
    {
        if (QuantityItemSelectionPanel.Instance != null)
        {
            QuantityItemSelectionPanel.Instance.ShowWithItem(currentDisplayedItem);
            // Ne pas cacher le InventoryItemPreviewPanel : on reste visible en fond pendant la sélection.
        }
    }

    void useInventoryItem ()
    {
        if (currentDisplayedItem == null)
        {
            return;
        }

        // A refused use keeps the panel open so the item stays on screen.
        if (!TryUseItem(currentDisplayedItem)) return;

        Hide();
    }

    /// <summary>
    /// Applique l'effet d'un item (UI + envoi serveur + RemoveInventoryItemFrontendOnly).
    /// Retourne false si GuestGate, stock introuvable en local, ou setting introuvable.
    /// </summary>
    public static bool TryUseItem(GdbCharacterInventoryItem item)
    {
        // Checks run in order: guest block, null item, missing engine or account; any failure
        // returns false with nothing sent.
        if (GuestGate.Block("inventory_use")) return false;
        if (item == null) return false;
        if (Engine.Main == null || Engine.GetAccount() == null) return false;

        int availableStock = 0;
        Account account = Engine.GetAccount();
        if (account.ItemsInventory != null)
        {
            // Stock is summed over every stack with the same type and sprite id, e.g. stacks of 2
            // and 3 give 5; uuid is not compared here.
            for (int i = 0; i < account.ItemsInventory.Count; i++)
            {
                GdbCharacterInventoryItem itemFromInventory = account.ItemsInventory[i];
                if (itemFromInventory != null && itemFromInventory.type == item.type && itemFromInventory.sprite_id == item.sprite_id)
                {
                    availableStock += itemFromInventory.quantity;
                }
            }
        }

        if (availableStock <= 0) {
            CanvasInterface.Instance?.AddCanalMessage("No stock left", EnumCanalMessageType.ERROR);
            return false;
        }

        InventoryItemSetting inventoryItemSetting = ServerGameSettingsManager.GetServerInventoryItems().Find(v => v.InventoryItemType == item.type && v.SpriteId == item.sprite_id);
        if (inventoryItemSetting == null) return false;

        // The server is told about exactly one unit, keeping the item's uuid and metadata but
        // using the account's playername.
        GdbCharacterInventoryItem inventoryItemCopy = new GdbCharacterInventoryItem()
        {
            playername = account.playername,
            type = item.type,
            sprite_id = item.sprite_id,
            quantity = 1,
            uuid = item.uuid,
            metadata = item.metadata,
        };

        switch (inventoryItemSetting.usableFor)
        {
            case EnumInventoryItemUsableFor.SetPlayerEffectColor:
                Engine.Main.SendClass(new CTSApplyEffect { Username = account.playername, characterEffect = new CharacterEffect { EffectType = ApplyEffectType.SET_COLOR, stringValue = inventoryItemSetting.usableParam } });
                break;
            case EnumInventoryItemUsableFor.HealLife:
                // Params are parsed with the invariant culture so "1.5" reads the same in any
                // locale; a param that fails to parse throws before the local removal and server
                // message below.
                float healAmount = float.Parse(inventoryItemSetting.usableParam, NumberStyles.Float, CultureInfo.InvariantCulture);
                UseHealItemVfx.PlayLocal(item.sprite_id, healAmount);
                break;
            case EnumInventoryItemUsableFor.RegenEnergy:
                Engine.Main.AddMyEnergyFullFlow(float.Parse(inventoryItemSetting.usableParam, CultureInfo.InvariantCulture));
                break;
            case EnumInventoryItemUsableFor.ChangeCharacterSpeed:
                float newCustomSpeed = float.Parse(inventoryItemSetting.usableParam, CultureInfo.InvariantCulture);
                // The speed is stored on the account and, when the local character exists, applied
                // to its controller at once.
                account.customSpeed = newCustomSpeed;
                if (CharacterContainer.Mine != null)
                {
                    CharacterContainer.Mine.GetComponentInChildren<PlatformerCharacter2DCustom>().SetSpeed(newCustomSpeed);
                }
                break;
            case EnumInventoryItemUsableFor.Transparency:
                Engine.Main.SendClass(new CTSApplyEffect { Username = account.playername, characterEffect = new CharacterEffect { EffectType = ApplyEffectType.SET_OPACITY, floatValue = float.Parse(inventoryItemSetting.usableParam, CultureInfo.InvariantCulture) } });
                break;
            case EnumInventoryItemUsableFor.SizeUp:
                Engine.Main.SendClass(new CTSApplyEffect { Username = account.playername, characterEffect = new CharacterEffect { EffectType = ApplyEffectType.SET_SIZE, floatValue = float.Parse(inventoryItemSetting.usableParam, CultureInfo.InvariantCulture) } });
                break;
            case EnumInventoryItemUsableFor.SizeDown:
                Engine.Main.SendClass(new CTSApplyEffect { Username = account.playername, characterEffect = new CharacterEffect { EffectType = ApplyEffectType.SET_SIZE, floatValue = float.Parse(inventoryItemSetting.usableParam, CultureInfo.InvariantCulture) } });
                break;
            case EnumInventoryItemUsableFor.Teleportation:
                if (PanelWorldMap.Instance != null)
                {
                    PanelWorldMap.Instance.Show();
                }
                // Returns before the local removal and the use message, so this effect only opens
                // the world map.
                return true;
            case EnumInventoryItemUsableFor.ChristmasDecoration:
                // Outside a room with a sticky decoration collider the item is refused and nothing
                // is removed.
                if (!StickyDecorationCollider.HasAnyStickyDecorationCollider())
                {
                    CanvasInterface.Instance.AddCanalMessage("This item can't be used in this room", EnumCanalMessageType.SYSTEM);
                    return false;
                }
                else
                {
                    // The decoration is created at the origin in editor mode, then moved to the
                    // point inside a collider nearest the local character, keeping its own z.
                    GameObject stickyDecoration = StickyDecorationPrefab.CreateStickyDecoration(item.uuid, item.sprite_id, 0, 0, account.playername, 0, null);
                    if (stickyDecoration == null)
                    {
                        return false;
                    }
                    stickyDecoration.GetComponentInChildren<StickyDecorationPrefab>().SetEditorModeEnabled(true);
                    Vector2 closestPointInsideAnyCollider = StickyDecorationCollider.GetClosestPointInsideAnyCollider(new Vector2(CharacterContainer.Mine.transform.position.x, CharacterContainer.Mine.transform.position.y));
                    stickyDecoration.transform.position = new Vector3(closestPointInsideAnyCollider.x, closestPointInsideAnyCollider.y, stickyDecoration.transform.position.z);
                    PanelInventory.Instance?.Hide();
                }
                break;
            case EnumInventoryItemUsableFor.None:
                break;
        }
        // Mise à jour immédiate de l'affichage local avant la réponse serveur
        account.RemoveInventoryItemFrontendOnly((EnumRessourcesSpriteId)item.sprite_id, 1);
        // Sends the one-unit copy built above; the local stock was already reduced by one just
        // before.
        Engine.Main.SendClass(new CTSManualUseInventoryItem { jsonInventoryItemUsageMetadata = null, inventoryItemUsed = inventoryItemCopy });
        return true;
    }

    void Update ()
    {
    }
}

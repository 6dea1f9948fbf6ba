/*
 * Keeps the inventory grid, the money text and the used/max weight text in step with the account
 * returned by Engine. OnShow calls Refresh, which updates the money, resyncs any open item
 * preview, rebuilds the grid by reusing pooled cells, and recomputes the weight only when the item
 * list differs from a snapshot copy. A click on a cell goes first to the player exchange panel,
 * then to the marketplace, and otherwise toggles the preview. The static grid builder serves other
 * containers by destroying and recreating every cell, and can attach buy or sell price buttons
 * instead of the click chain.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's inventory panel.
/// Shows all owned items in a grid, the player's money and total inventory weight (used/max).
///
/// Clicking an item cell uses a priority chain:
///   1. PanelExchangePlayers open and not hidden   -> item goes to the player 2 container.
///   2. PanelMarketplace open and it handles it    -> nothing else happens.
///   3. Otherwise the item preview panel is toggled for that item.
/// </summary>
public class PanelInventory : PanelBase
{
    /// <summary>
    /// Assigned in Awake so other code can reach the live inventory panel; if several exist, the
    /// last Awake to run wins.
    /// </summary>
    public static PanelInventory Instance;

    /// <summary>
    /// Parent of the item cells: Start empties it, and the pool parents every cell it creates under
    /// it.
    /// </summary>
    public GameObject goItemsCellsContainer;

    /// <summary>
    /// The three text objects below have their TextMeshProUGUI components cached in Start; Refresh
    /// looks a component up again while its cache is still null.
    /// </summary>
    public GameObject goMoneyText;
    public GameObject goWeightText;
    public GameObject goMaxWeightText;

    private SkInventoryStack[] stacks;
    /// <summary>
    /// Cells in display order: entry i shows item i of the last list filled, and entries beyond the
    /// item count are kept but deactivated.
    /// </summary>
    private List<GameObject> pooledInventoryItems = new List<GameObject>();
    private TextMeshProUGUI cachedMoneyText;
    private TextMeshProUGUI cachedWeightText;
    private TextMeshProUGUI cachedMaxWeightText;
    /// <summary>
    /// -1 means the weight has never been computed, so the first Refresh computes it even when the
    /// lists compare equal, for example when both are empty.
    /// </summary>
    private int cachedWeight = -1;
    /// <summary>
    /// Items as they were at the last weight computation, compared against the live list by
    /// HasItemsChanged.
    /// </summary>
    private List<GdbCharacterInventoryItem> lastItemsInfo = new List<GdbCharacterInventoryItem>();
    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        Hide();
    }

    void Start()
    {
        Hide();
        // Clears any cells left in the container at scene start, because the pool starts empty and
        // only tracks cells it creates itself.
        UtilsUnity.DeleteAllChildren(goItemsCellsContainer);
        CanvasInterface.Instance.panelInventory = this;

        if (goMoneyText != null)
        {
            cachedMoneyText = goMoneyText.GetComponent<TextMeshProUGUI>();
        }
        if (goWeightText != null)
        {
            cachedWeightText = goWeightText.GetComponent<TextMeshProUGUI>();
        }
        if (goMaxWeightText != null)
        {
            cachedMaxWeightText = goMaxWeightText.GetComponent<TextMeshProUGUI>();
        }
    }

    public override void OnShow()
    {
        // When the guest gate blocks this panel, it is hidden again at once and nothing is
        // refreshed.
        if (GuestGate.Block("panel_inventory")) { Hide(); return; }
        base.OnShow();
        Refresh();
        InventoryWeightUx.RemindIfOverweight(false);
        // With the marketplace open, the inventory is raised above it so items can be clicked
        // across to it.
        if (PanelMarketplace.Instance != null && !PanelMarketplace.Instance.IsHidden())
            BringToFrontAbove(PanelMarketplace.Instance.transform);
        // Cell positions can change after a refresh, so cached GPS targets that may point at cells
        // are dropped.
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    /// <summary>Screen rect for the inventory cell showing this sprite (paper GPS target).</summary>
    public bool TryGetItemCellRect(int spriteId, out RectTransform rect)
    {
        rect = null;
        if (IsHidden() || spriteId <= 0 || goItemsCellsContainer == null)
            return false;

        for (int i = 0; i < pooledInventoryItems.Count; i++)
        {
            GameObject go = pooledInventoryItems[i];
            if (go == null || !go.activeInHierarchy)
                continue;
            UIInventoryItem ui = go.GetComponent<UIInventoryItem>();
            if (ui == null)
                continue;
            SkChestGain gain = ui.GetSkChestGain();
            if (gain != null && int.TryParse(gain.Value, out int cellSprite)
                && cellSprite == spriteId)
            {
                rect = go.transform as RectTransform;
                return rect != null;
            }
        }
        return false;
    }

    /// <summary>
    /// Order matters: money, then preview resync, then the change check against the snapshot, then
    /// the grid, max weight, used weight and its colour. The grid is rebuilt on every call; only
    /// the weight computation depends on the change check.
    /// </summary>
    public void Refresh()
    {
        PanelMerchant.Main?.Refresh();

        // Uses the cached money text when present; otherwise it fetches the component and caches
        // it for the next call.
        if (cachedMoneyText != null && Engine.GetAccount() != null)
        {
            cachedMoneyText.text = (Engine.GetAccount().money).ToString();
        }
        else if (goMoneyText != null)
        {
            cachedMoneyText = goMoneyText.GetComponent<TextMeshProUGUI>();
            if (cachedMoneyText != null && Engine.GetAccount() != null)
            {
                cachedMoneyText.text = (Engine.GetAccount().money).ToString();
            }
        }

        // Without an account or an inventory list, only the money step runs, and the grid and
        // weight keep their previous contents.
        if (Engine.GetAccount() == null || Engine.GetAccount().ItemsInventory == null)
            return;

        List<GdbCharacterInventoryItem> itemsInfo = Engine.GetAccount().ItemsInventory;

        // The open preview is matched to the first new item with the same type and sprite_id; if
        // that item is gone, Find yields null and null is passed on.
        if (InventoryItemPreviewPanel.Instance != null && InventoryItemPreviewPanel.Instance.IsVisible())
        {
            GdbCharacterInventoryItem currentPreviewItem = InventoryItemPreviewPanel.Instance.GetCurrentDisplayedItem();
            if (currentPreviewItem != null)
            {
                GdbCharacterInventoryItem updatedItem = itemsInfo.Find(item => 
                    item.type == currentPreviewItem.type && item.sprite_id == currentPreviewItem.sprite_id);
                
                InventoryItemPreviewPanel.Instance.RefreshWithUpdatedItem(updatedItem);
            }
        }

        // Computed before the grid is filled, against the snapshot taken at the last weight
        // update.
        bool needsRefresh = HasItemsChanged(itemsInfo, lastItemsInfo);
        
        FillUpGameObjectGridLayoutWithGdbCharacterInventoryItemsOptimized(goItemsCellsContainer, itemsInfo);

        int playerLevel = Engine.GetAccount() != null ? Engine.GetAccount().Level : 1;
        int bonusKg = InventoryWeightUx.GetCapacityBonus();
        // The cap combines the player level with the capacity bonus from InventoryWeightUx.
        int totalMaxWeight = CommonSettings.GetMaxWeight(playerLevel, bonusKg);

        if (cachedMaxWeightText != null)
        {
            // Shown beside the used weight, so 95 used of 120 reads "95 / 120".
            cachedMaxWeightText.text = "/ " + totalMaxWeight;
        }
        else if (goMaxWeightText != null)
        {
            cachedMaxWeightText = goMaxWeightText.GetComponent<TextMeshProUGUI>();
            if (cachedMaxWeightText != null)
            {
                cachedMaxWeightText.text = "/ " + totalMaxWeight;
            }
        }

        // The weight is recomputed and the snapshot retaken only when the items differ or nothing
        // has been computed yet; otherwise the cached value is shown.
        if (needsRefresh || cachedWeight == -1)
        {
            cachedWeight = CommonSettings.GetInventoryTotalWeight(itemsInfo);
            // The items are copied too, so a quantity changed in place on a stack is detected.
            lastItemsInfo = itemsInfo.ConvertAll(i => new GdbCharacterInventoryItem { type = i.type, sprite_id = i.sprite_id, quantity = i.quantity, metadata = i.metadata });
        }

        if (cachedWeightText != null)
        {
            cachedWeightText.text = cachedWeight.ToString();
        }
        else if (goWeightText != null)
        {
            cachedWeightText = goWeightText.GetComponent<TextMeshProUGUI>();
            if (cachedWeightText != null)
            {
                cachedWeightText.text = cachedWeight.ToString();
            }
        }

        if (cachedWeightText != null)
        {
            // At or above the cap the text turns light red: 120 of 120 is red, while 119 of 120
            // stays white.
            cachedWeightText.color = (cachedWeight >= totalMaxWeight)
                ? new Color(1f, 0.48f, 0.48f, 1f)
                : Color.white;
        }
    }

    // ----------------------------------------------------------------
    // Pool helpers.
    //
    //   FillUpGameObjectGridLayoutWithGdbCharacterInventoryItemsOptimized(
    //       goGridLayoutContainer, itemsInfo)
    //
    //     Reuses GameObjects in `pooledInventoryItems` instead of destroying
    //     and recreating every cell on each Refresh, and deactivates the
    //     surplus ones at the end.
    //
    //   HasItemsChanged(current, last)
    //     Diff check used by Refresh() to decide whether to recompute the
    //     inventory weight. Compares per-cell type/sprite_id/quantity/metadata.
    // ----------------------------------------------------------------
    private bool HasItemsChanged(List<GdbCharacterInventoryItem> current, List<GdbCharacterInventoryItem> last)
    {
        // The comparison is positional, so the same items in a different order count as a change;
        // two null lists count as unchanged.
        if (current == null && last == null) return false;
        if (current == null || last == null) return true;
        if (current.Count != last.Count) return true;
        for (int i = 0; i < current.Count; i++)
        {
            if (!AreItemsEqual(current[i], last[i])) return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false without touching the pool when the container or the list is null. In NONE
    /// mode, the only one Refresh uses, each cell gets the click chain; BUY and SELL put a price
    /// label on the cell's button instead.
    /// </summary>
    private bool FillUpGameObjectGridLayoutWithGdbCharacterInventoryItemsOptimized(GameObject goGridLayoutContainer, List<GdbCharacterInventoryItem> itemsInfo, string mode_BUY_or_SELL_or_NONE = "NONE", Func<GameObject, bool> funcButtonActionWithGoAsParameter = null)
    {
        if (goGridLayoutContainer == null || itemsInfo == null)
        {
            return false;
        }

        int newCount = itemsInfo.Count;
        int oldCount = pooledInventoryItems.Count;

        for (int i = 0; i < newCount; i++)
        {
            GameObject prefabInstance;
            // A reused cell is reactivated and moved to sibling index i, so the on-screen order
            // follows the item list.
            if (i < oldCount)
            {
                prefabInstance = pooledInventoryItems[i];
                if (!prefabInstance.activeSelf) prefabInstance.SetActive(true);
                prefabInstance.transform.SetSiblingIndex(i);
            }
            else
            {
                // A new cell is parented under the container with its local scale reset to one,
                // then recorded in the pool at the same index as its item.
                prefabInstance = UnityEngine.Object.Instantiate(RessourcesManager.Main.UIInventoryItem);
                prefabInstance.transform.SetParent(goGridLayoutContainer.transform);
                prefabInstance.transform.localScale = Vector3.one;
                prefabInstance.transform.SetSiblingIndex(i);
                pooledInventoryItems.Add(prefabInstance);
            }

            GdbCharacterInventoryItem itemInfo = itemsInfo[i];
            UIInventoryItem uiItem = prefabInstance.GetComponent<UIInventoryItem>();

            if (uiItem != null)
            {
                uiItem.Setup(itemInfo.type, itemInfo.quantity, itemInfo.sprite_id, itemInfo.metadata, true);
            }

            if (mode_BUY_or_SELL_or_NONE == "BUY")
            {
                // The price comes from CommonSettings for this mode and is shown as the button
                // label.
                int multiplier = CommonSettings.GetInventoryItemPrice(itemInfo.type, itemInfo.sprite_id, mode_BUY_or_SELL_or_NONE);
                uiItem?.SetupButtonAction(RessourcesManager.Main.SPRITE_BUY, funcButtonActionWithGoAsParameter, multiplier.ToString());
            }
            else if (mode_BUY_or_SELL_or_NONE == "SELL")
            {
                int multiplier = CommonSettings.GetInventoryItemPrice(itemInfo.type, itemInfo.sprite_id, mode_BUY_or_SELL_or_NONE);
                uiItem?.SetupButtonAction(RessourcesManager.Main.SPRITE_COINS, funcButtonActionWithGoAsParameter, multiplier.ToString());
            }

            if (mode_BUY_or_SELL_or_NONE == "NONE")
            {
                // The Button is added when the prefab has none; a reused cell keeps the one from
                // the previous fill.
                Button itemButton = prefabInstance.GetComponent<Button>();
                if (itemButton == null)
                {
                    itemButton = prefabInstance.AddComponent<Button>();
                }
                else
                {
                    // Cells re-use their Button across refreshes: remove every
                    // captured onClick handler before adding a new one,
                    // otherwise the click would still act on the old item.
                    itemButton.onClick.RemoveAllListeners();
                }

                // Hover affordance: clickable cells are the full-detail trigger.
                CursorHover.Ensure(itemButton.gameObject, CursorHoverKind.Hand);

                // Declared inside the loop, so each cell's handler refers to its own item and not
                // to the last one filled.
                GdbCharacterInventoryItem capturedItem = itemInfo;
                itemButton.onClick.AddListener(() =>
                {
                    // The exchange panel takes priority, and the return stops the marketplace and
                    // the preview from also acting.
                    if (PanelExchangePlayers.Instance != null && !PanelExchangePlayers.Instance.IsHidden())
                    {
                        PanelExchangePlayers.Instance.AddItemToPlayer2Container(capturedItem);
                        return;
                    }

                    // The marketplace ends the chain only when TryHandleInventoryClick returns
                    // true; otherwise the click falls through to the preview.
                    if (PanelMarketplace.Instance != null && !PanelMarketplace.Instance.IsHidden()
                        && PanelMarketplace.Instance.TryHandleInventoryClick(capturedItem))
                    {
                        return;
                    }

                    if (InventoryItemPreviewPanel.Instance != null)
                    {
                        // Clicking the item already shown closes the preview; clicking any other
                        // item switches the preview to it.
                        if (InventoryItemPreviewPanel.Instance.IsShowingItem(capturedItem))
                        {
                            InventoryItemPreviewPanel.Instance.Hide();
                        }
                        else
                        {
                            InventoryItemPreviewPanel.Instance.ShowWithItem(capturedItem);
                        }
                    }
                });
            }
        }

        // Surplus cells are deactivated, not destroyed: with 10 pooled cells and 7 items, cells 7
        // to 9 are hidden and reused when the list grows.
        for (int i = newCount; i < oldCount; i++)
        {
            if (pooledInventoryItems[i].activeSelf) pooledInventoryItems[i].SetActive(false);
        }

        return true;
    }

    /// <summary>
    /// Two nulls are equal and one null differs; otherwise type, sprite_id, quantity and metadata
    /// must all match.
    /// </summary>
    private bool AreItemsEqual(GdbCharacterInventoryItem item1, GdbCharacterInventoryItem item2)
    {
        if (item1 == null && item2 == null) return true;
        if (item1 == null || item2 == null) return false;
        return item1.type == item2.type &&
               item1.sprite_id == item2.sprite_id &&
               item1.quantity == item2.quantity &&
               item1.metadata == item2.metadata;
    }
    /// <summary>
    /// Destroys every child of the container and instantiates one fresh cell per item, keeping no
    /// pool. Fresh buttons carry no earlier listeners, so nothing needs removing. BUY and SELL
    /// attach price buttons as in the pooled version.
    /// </summary>
    public static void FillUpGameObjectGridLayoutWithGdbCharacterInventoryItems(GameObject goGridLayoutContainer, List<GdbCharacterInventoryItem> itemsInfo, string mode_BUY_or_SELL_or_NONE = "NONE", Func<GameObject, bool> funcButtonActionWithGoAsParameter = null)
    {
        if (goGridLayoutContainer)
        {
            UtilsUnity.DeleteAllChildren(goGridLayoutContainer);
        }

        // A null list is treated as empty, leaving the container with no cells.
        int nbItemsToDisplay = (itemsInfo != null) ? itemsInfo.Count : 0;

        for (int itemIndex = 0; itemIndex < nbItemsToDisplay; itemIndex++)
        {
            GdbCharacterInventoryItem itemInfo = itemsInfo[itemIndex];
            GameObject prefabInstance = UnityEngine.Object.Instantiate(RessourcesManager.Main.UIInventoryItem);
            prefabInstance.transform.SetParent(goGridLayoutContainer.transform);
            prefabInstance.transform.localScale = Vector3.one;
            prefabInstance.GetComponent<UIInventoryItem>().Setup(itemInfo.type, itemInfo.quantity, itemInfo.sprite_id, itemInfo.metadata, true);

            if (mode_BUY_or_SELL_or_NONE == "BUY")
            {
                int multiplier = CommonSettings.GetInventoryItemPrice(itemInfo.type, itemInfo.sprite_id, mode_BUY_or_SELL_or_NONE);
                prefabInstance.GetComponent<UIInventoryItem>().SetupButtonAction(RessourcesManager.Main.SPRITE_BUY, funcButtonActionWithGoAsParameter, multiplier.ToString());               
            }

            if (mode_BUY_or_SELL_or_NONE == "SELL")
            {
                int multiplier = CommonSettings.GetInventoryItemPrice(itemInfo.type, itemInfo.sprite_id, mode_BUY_or_SELL_or_NONE);
                prefabInstance.GetComponent<UIInventoryItem>().SetupButtonAction(RessourcesManager.Main.SPRITE_COINS, funcButtonActionWithGoAsParameter, multiplier.ToString());
            }

            if (mode_BUY_or_SELL_or_NONE == "NONE")
            {
                Button itemButton = prefabInstance.GetComponent<Button>();
                if (itemButton == null)
                {
                    itemButton = prefabInstance.AddComponent<Button>();
                }

                // Hover affordance: clickable cells are the full-detail trigger.
                CursorHover.Ensure(itemButton.gameObject, CursorHoverKind.Hand);

                // The handler captures itemInfo, which is declared inside the loop, so each cell
                // acts on its own item.
                itemButton.onClick.AddListener(() =>
                {
                    // If we're in trade mode, add the item to player2's container instead of showing preview
                    if (PanelExchangePlayers.Instance != null && !PanelExchangePlayers.Instance.IsHidden())
                    {
                        PanelExchangePlayers.Instance.AddItemToPlayer2Container(itemInfo);
                        return;
                    }

                    // If we're in marketplace mode, add it to the sell container instead of showing preview
                    if (PanelMarketplace.Instance != null && !PanelMarketplace.Instance.IsHidden()
                        && PanelMarketplace.Instance.TryHandleInventoryClick(itemInfo))
                    {
                        return;
                    }

                    // Normal behavior: toggle preview
                    if (InventoryItemPreviewPanel.Instance != null)
                    {
                        // If the same item is already being shown, hide it (toggle behavior)
                        if (InventoryItemPreviewPanel.Instance.IsShowingItem(itemInfo))
                        {
                            InventoryItemPreviewPanel.Instance.Hide();
                        }
                        else
                        {
                            // Show the item details
                            InventoryItemPreviewPanel.Instance.ShowWithItem(itemInfo);
                        }
                    }
                });
            }
        }
    }

    void Update()
    {
    }
}

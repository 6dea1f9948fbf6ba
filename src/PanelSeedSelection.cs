/*
 * Shows the player's seed resources as clickable cells so one can be planted on a chosen plant
 * object. OpenForSelection shows the panel and clears the previous cells. It keeps only resource
 * items whose sprite id is in the seed list, merges entries that share a sprite id, and sorts them
 * by map priority for the current room tile. It then spawns one cell per seed, and clicking a cell
 * plants that seed and hides the panel. TryGetSeedCellRect reads those cells back for quest GPS,
 * so it only finds something after OpenForSelection has run and while the panel is still shown.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PanelSeedSelection : PanelBase
{
    /// <summary>
    /// Assigned in Awake, so it points at the last instance that woke up.
    /// </summary>
    public static PanelSeedSelection Instance;

    public GameObject goItemsCellsContainer;
    public GameObject goHelpTextWhenNoSeeds;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        // Start hides the panel again, so it starts closed even if it was shown between Awake and
        // Start.
        Hide();
    }

    private void Start()
    {
        Hide();
    }

    void Update()
    {
    }

    public void OpenForSelection(GameObject goPlayerPlant)
    {
        Show();

        if (goItemsCellsContainer)
        {
            // Old cells are removed first, so opening the panel again does not stack a second set
            // of cells.
            UtilsUnity.DeleteAllChildren(goItemsCellsContainer);
        }

        // Seed ids are cast to int so they can be compared with the inventory items' sprite_id.
        var seeds = CommonPlantsSeedsSettings.SeedsList.Select(v => (int)v).ToArray();
        var inventory = Engine.GetAccount().ItemsInventory.FindAll(item => item.type == "resource" && seeds.Contains(item.sprite_id));

        // For example, two stacks of sprite 12 with quantities 3 and 5 become one item with
        // quantity 8, keeping the first entry's uuid, metadata and order index.
        inventory = inventory.GroupBy(item => item.sprite_id).Select(g => new GdbCharacterInventoryItem
        {
            uuid = g.First().uuid,
            playername = g.First().playername,
            type = g.First().type,
            sprite_id = g.First().sprite_id,
            quantity = g.Sum(i => i.quantity),
            metadata = g.First().metadata,
            order_index = g.First().order_index
        }).ToList();

        // With no seeds, the help text is shown and no cells are built.
        if (inventory.Count == 0)
        {
            if (goHelpTextWhenNoSeeds) goHelpTextWhenNoSeeds.SetActive(true);
        }
        else
        {
            if (goHelpTextWhenNoSeeds) goHelpTextWhenNoSeeds.SetActive(false);

            GameFormula.TryParseRoomTile(Engine.GetAccount()?.roomName, out var tileX, out var tileY);
            // Tile coordinates parsed from the account's room name decide which seeds come first.
            inventory = MapPlantingCatalog.OrderInventorySeedsByMapPriority(
                tileX, tileY, inventory, item => item.sprite_id);

            foreach (var inventoryItem in inventory)
            {
                GameObject item = Instantiate(RessourcesManager.Main.UIInventoryItem);
                item.transform.SetParent(goItemsCellsContainer.transform);
                item.transform.localScale = Vector3.one;

                UIInventoryItem cell = item.GetComponent<UIInventoryItem>();
                cell.Setup(
                    inventoryItem.type,
                    inventoryItem.quantity,
                    inventoryItem.sprite_id,
                    inventoryItem.metadata,
                    true);

                cell.SetDragEnabled(false); // click to plant here → no drag ghost in seed mode

                // Each iteration captures its own inventoryItem, so every button plants its own
                // seed. The guest gate returns before anything is planted or hidden.
                item.GetComponentInChildren<Button>().onClick.AddListener(() =>
                {
                    if (GuestGate.Block("plant_seed")) return;
                    goPlayerPlant.GetComponent<PlayerPlant>().PlantSeed(inventoryItem);
                    Hide();
                });
            }
        }

        // The cells just changed, so cached GPS targets are dropped and will be looked up again.
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    /// <summary>Finds a seed cell in the panel for quest GPS (call after OpenForSelection in exchange flows).</summary>
    public bool TryGetSeedCellRect(int seedSpriteId, out RectTransform target)
    {
        target = null;
        // A hidden panel or a missing container yields false with a null target.
        if (IsHidden() || goItemsCellsContainer == null) return false;
        // Inactive cells are left out.
        var cells = goItemsCellsContainer.GetComponentsInChildren<UIInventoryItem>(false);
        if (cells == null || cells.Length == 0) return false;
        for (int i = 0; i < cells.Length; i++)
        {
            var cell = cells[i];
            if (cell == null) continue;
            var chest = cell.GetSkChestGain();
            if (chest == null || string.IsNullOrEmpty(chest.Value)) continue;
            // The seed id is read from the cell's chest value text, and cells whose text is not an
            // integer are skipped.
            if (!int.TryParse(chest.Value, out var sid)) continue;
            // A seedSpriteId of zero or less matches the first cell with a parsable id.
            if (seedSpriteId > 0 && sid != seedSpriteId) continue;
            target = cell.transform as RectTransform;
            return target != null;
        }
        return false;
    }

}

/*
 * Each frame, Update offers an action button within 0.5 units whose callback opens this table
 * type's crafting panel.
 */
using UnityEngine;

public class InteractiveCraftTable : MonoBehaviour
{

    public CraftingTableType craftingTableType;

    private void Start()
    {
    }

    private bool TryOpenCraftTable()
    {
        PanelCraftingTable.Instance.ShowWith(craftingTableType, gameObject);
        // The quest message is skipped when Engine.Main is null; the panel still opens.
        Engine.Main?.SendClass(new CTSModuleQuests_MapObjectInteracted() { objectKey = MapSpecialObjectCatalog.KeyFor(craftingTableType) });
        return true;
    }

    private void Update()
    {
        Engine.DisplayActionButtonIfNearby(gameObject, transform, 0.5f, true, TryOpenCraftTable);
    }
}

/*
 * Lays out one cell per SEED_ECALUPTOS stack in the account's stack inventory, in a single
 * horizontal row. Start registers the panel with CanvasInterface, hides it and creates the cell
 * list, so Refresh depends on Start having run. Each Refresh destroys the cells from the previous
 * call and then adds fresh ones with a rising index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelSelectSeeds : PanelBase
{

    /// <summary>
    /// Used both as the gap between cells and as the offset from the content's top-left corner.
    /// </summary>
    private float margin = 5;

    public GameObject goContent;
    private List<UIStackPlantSeed> stacks;
    private void Start()
    {
        CanvasInterface.Instance.panelSelectSeeds = this;
        Hide();
        stacks = new List<UIStackPlantSeed>();
    }

    void Update()
    {

    }

    internal void Refresh()
    {
        int index = 0;
        Log.show("Refresh()", EnumLogLevel.NORMAL);
        foreach (UIStackPlantSeed oldStack in stacks)
        {
            // Cells already destroyed elsewhere compare equal to null and are skipped.
            if (oldStack != null)
            {
                Destroy(oldStack.gameObject);
            }
        }
        stacks.Clear();
        foreach (SkInventoryStack stack in Engine.GetAccount().StacksInventory)
        {
            if (stack.ItemId == EnumItemId.SEED_ECALUPTOS)
            {
                Log.show("AddStack(stack, i);", EnumLogLevel.NORMAL);
                this.AddStack(stack, index);
                index++;
            }
        }
    }

    /// <summary>
    /// Earlier cells are removed by Refresh before new cells are added.
    /// </summary>
    private void AddStack(SkInventoryStack stack, int indexX)
    {
        GameObject stackTestObject = Instantiate(RessourcesManager.Main.UIStackPlantSeed);
        stackTestObject.transform.SetParent(goContent.transform);
        // Each index steps by 100 plus the margin: index 0 is at x 5, index 1 at x 110 and index 2
        // at x 215, all at y -5.
        stackTestObject.transform.localPosition =  new Vector2((100 + margin) * indexX + margin, -margin);

        this.stacks.Add(stackTestObject.GetComponent<UIStackPlantSeed>());
    }
}

/*
 * Shows one inventory stack as a quantity text and an item icon; SetItem copies quantity and id
 * from the stack and redraws, and Start draws the initial empty state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStackInventory : MonoBehaviour
{
    public GameObject goTextQuantity;
    public GameObject goIcon;

    int quantity = 0;
    EnumItemId itemId = EnumItemId.NONE;

    void Start()
    {
        Refresh();
    }


    void Update()
    {
        
    }

    public void SetItem(SkInventoryStack inventoryStack)
    {
        quantity = inventoryStack.Quantity;
        itemId = inventoryStack.ItemId;
        Refresh();
    }

    void Refresh()
    {
        // A positive quantity shows the count and the sprite for itemId; zero or less blanks the
        // text and hides the icon.
        if (quantity > 0)
        {
            goTextQuantity.GetComponent<Text>().text = quantity.ToString();
            goIcon.GetComponent<Image>().enabled = true;
            goIcon.GetComponent<Image>().overrideSprite = RessourcesManager.GetSpriteFromItemID(itemId);
        }
        else
        {
            goTextQuantity.GetComponent<Text>().text = "";
            goIcon.GetComponent<Image>().enabled = false;
        }
    }
}

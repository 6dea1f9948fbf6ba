/*
 * One cloth slot of the character (hat, haircut, glasses, cape, t-shirt, a glove, pants, a shoe
 * or the face tattoo). setClothId shows the catalogue sprite of that id from ClothesManager on the
 * slot's SpriteRenderer, or hides the slot for a negative id (an empty slot) or an id the
 * catalogue does not have.
 */
using UnityEngine;

public class ClothCharacterElement : MonoBehaviour
{
    public EnumClothType clothType;

    public void setClothId(int newClothId)
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            return;
        }

        Sprite sprite = null;
        if (newClothId >= 0 && ClothesManager.Main != null)
        {
            sprite = ClothesManager.Main.getClothSpriteById(clothType, newClothId);
        }
        spriteRenderer.sprite = sprite;
        spriteRenderer.enabled = sprite != null;
    }
}

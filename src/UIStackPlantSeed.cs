/*
 * Shows a seed stack as "x N" text and, when plant settings exist for the id, the sprite of the
 * plant's final growth step.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStackPlantSeed : MonoBehaviour
{
    public GameObject goTextQuantity;
    public GameObject goPreviewFinalPlant;
    public GameObject goPreviewIconInventory;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    internal void SetItem(EnumRessourcesSpriteId itemId, int quantity = 1)
    {
        // Each step can yield null (no PlantsManager.Main, no settings, no last step or sprite),
        // and the final-plant preview then keeps its current sprite.
        PlantSpritesSetting plantSpriteSetting = PlantsManager.Main != null ? PlantsManager.Main.GetPlantSpritesSetting(itemId) : null;
        PlantStepSetting lastPlantStep = plantSpriteSetting != null ? plantSpriteSetting.GetLastStep() : null;

        if (goPreviewFinalPlant != null && lastPlantStep != null && lastPlantStep.Sprite != null)
            goPreviewFinalPlant.GetComponent<Image>().overrideSprite = lastPlantStep.Sprite;

        if (goTextQuantity != null)
            goTextQuantity.GetComponent<Text>().text = "x " + quantity.ToString();
    }
}

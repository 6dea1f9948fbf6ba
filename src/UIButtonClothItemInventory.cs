/*
 * Configures one wardrobe button. It shows either a color swatch for skin color or the sprite of a
 * numbered clothing item, adjusts the image per clothing type, and wires a click that applies the
 * choice to the account. The image's first transform is recorded and restored on every Setup, so a
 * reused button does not carry earlier adjustments.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButtonClothItemInventory : MonoBehaviour
{
	
	public Image ImageCloth;

	private string stringFrameId;
	private EnumClothType clothType;


	private SkWardrobeItem wardrobeItem;

	private bool hasBaseTransform;
	private Vector3 baseLocalScale;
	private Vector3 baseLocalPosition;

	public void Setup(EnumClothType pClothType, string stringClothIdOrHtmlColorCode)
	{
		Setup(pClothType, stringClothIdOrHtmlColorCode, null);
	}

	public void Setup(EnumClothType pClothType, string stringClothIdOrHtmlColorCode, SkWardrobeItem item)
	{
		stringFrameId = stringClothIdOrHtmlColorCode;
		wardrobeItem = item;

		Transform imageTransform = ImageCloth.transform;
		// Base scale and position are captured only on the first Setup, and later calls reset to
		// them. A TSHIRT image with base scale 1 is therefore 1.25 after each call, not 1.5625
		// after two.
		if (!hasBaseTransform)
		{
			baseLocalScale = imageTransform.localScale;
			baseLocalPosition = imageTransform.localPosition;
			hasBaseTransform = true;
		}
		imageTransform.localScale = baseLocalScale;
		imageTransform.localPosition = baseLocalPosition;

		// Clearing earlier runtime listeners stops a reused button from also applying a previous
		// choice.
		GetComponent<Button>().onClick.RemoveAllListeners();

		if (pClothType == EnumClothType.SKIN_COLOR)
		{
			var skinSprite = ClothesManager.Main.circleColorSelector;
			ImageCloth.sprite = skinSprite;
			ImageCloth.color = RecolorElement.htmlColorToColor(stringClothIdOrHtmlColorCode);
			
			gameObject.GetComponent<Button>().onClick.AddListener(() =>
			{
				Engine.GetAccount().SetNewClothe(EnumClothType.SKIN_COLOR, stringClothIdOrHtmlColorCode);
			});
		}
		else
		{
			// Non-skin types need an integer string, and int.Parse throws on anything else. A
			// negative id clears the sprite and hides the image.
			int clothId = int.Parse(stringClothIdOrHtmlColorCode);
			clothType = pClothType;
			if (clothId >= 0)
			{
				ImageCloth.gameObject.SetActive(true);
				Sprite sprite = ClothesManager.Main.getClothSpriteById(clothType, clothId);
				ImageCloth.sprite = sprite;
			}
			else
			{
				ImageCloth.sprite = null;
				ImageCloth.gameObject.SetActive(false);
			}
		

		// Fix for each sprite.
		if (clothType == EnumClothType.HAIRCUP)
		{
			ImageCloth.gameObject.transform.Translate(new Vector3(0,-5));
		}

		if (clothType == EnumClothType.TSHIRT)
		{
			ImageCloth.gameObject.transform.localScale *= 1.25f;
		}

		if (clothType == EnumClothType.PANTS)
		{
			ImageCloth.gameObject.transform.localScale *= 1.25f;
		}
		
		if (clothType == EnumClothType.LEFT_SHOE)
		{
			ImageCloth.gameObject.transform.localScale *= 1.5f;

		}
		if (clothType == EnumClothType.GLASSES)
		{
			ImageCloth.gameObject.transform.localScale *= 1.25f;
		}

		if (clothType == EnumClothType.LEFT_GLOVE)
		{
			ImageCloth.gameObject.transform.localScale *= 0.85f;
		}
			

		gameObject.GetComponent<Button>().onClick.AddListener(() =>
		{
			// Directly set the clothing item without checking ownership
			Engine.GetAccount().SetNewClothe(clothType, clothId, wardrobeItem);
		});
			
		}
	}

	public SkWardrobeItem GetWardrobeItem()
	{
		return wardrobeItem;
	}
}

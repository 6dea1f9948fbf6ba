/*
 * Shows an emoji from RessourcesManager's emoji sprites above a character for three seconds. It
 * follows the character on screen with the same zoom-scaled 50 px lift as the nameplate and
 * removes itself early if the character is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICharacterSmileyPrefab : MonoBehaviour
{
    private CharacterContainer characterContainer;

    private void Start()
    {

    }

    void Update()
    {
        if (characterContainer && characterContainer.transform)
        {
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(characterContainer.transform.position);
            float zoomPixelsPerUnit = Engine.Main.GetGameAreaZoomPixelsPerUnit();
            float zoomScale = zoomPixelsPerUnit / 100f;
            float baseOffset = 50f;
            float scaledOffset = baseOffset + (zoomScale - 1f) * 50f;
            screenPosition.y += scaledOffset;
            transform.position = screenPosition;
        }
        else
        {
            GameObject.Destroy(this.gameObject);
        }
    }

    internal void Setup(CharacterContainer characterContainer, int indexSmiley)
    {
        this.characterContainer = characterContainer;
        // indexSmiley must be a valid index into spritesEmojis.
        GetComponentInChildren<Image>().sprite = RessourcesManager.Main.spritesEmojis[indexSmiley];
        transform.SetParent(PanelUIGame.Instance.transform);
        // Stays off-screen until Update places it; the 3 s Destroy runs regardless of Update.
        transform.position = new Vector3(-999f, -999f, -999f);
        Destroy(this.gameObject, 3f);
    }
}

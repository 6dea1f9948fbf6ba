/*
 * Keeps a screen-space nameplate above a character. Setup binds the CharacterContainer and parents
 * the plate under the game UI panel. Each Update projects the character's world position to the
 * screen, lifts the plate by a zoom-dependent offset, and destroys the plate once the character is
 * gone. The plate also shows the player's country flag and an animated typing indicator toggled by
 * SetIsWriting.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unity.VectorGraphics;


public class UICharacterPlayernamePrefab : MonoBehaviour
{
    public GameObject goTextUsername;
    public GameObject goWritingText;
    public GameObject goPremiumBg;

    public GameObject goFlagFr;
    public GameObject goFlagEn;
    public GameObject goFlagPt;
    public GameObject goFlagCountry;
        
    private CharacterContainer characterContainer;


    public bool IsWriting = false;

    private Coroutine coIEWritingAnim;

    private void Start()
    {
        // Also called from Setup; it does nothing until Setup has assigned the container.
        UpdateFlagDisplay();
    }

    public void UpdateFlagDisplay()
    {
        if (characterContainer == null)
            return;

        SetFlagGoActive(goFlagFr, false);
        SetFlagGoActive(goFlagPt, false);

        // goFlagCountry is preferred as the flag holder, with goFlagEn as the fallback. The French
        // and Portuguese flags are always hidden.
        GameObject flagHost = goFlagCountry != null ? goFlagCountry : goFlagEn;
        if (goFlagEn != null && flagHost != goFlagEn)
            SetFlagGoActive(goFlagEn, false);

        if (characterContainer.IsNPC)
        {
            SetFlagGoActive(flagHost, false);
            return;
        }

        // An NPC, a failed flag load or a missing holder each end with the holder hidden.
        Sprite flagSprite = FlagCountryIconLoader.Load(characterContainer.countryCode);
        if (flagSprite == null || flagHost == null)
        {
            SetFlagGoActive(flagHost, false);
            return;
        }

        if (!TryApplyFlagSprite(flagHost, flagSprite))
        {
            SetFlagGoActive(flagHost, false);
            return;
        }

        SetFlagGoActive(flagHost, true);
    }

    private static void SetFlagGoActive(GameObject go, bool active)
    {
        if (go != null)
            go.SetActive(active);
    }

    private static bool TryApplyFlagSprite(GameObject host, Sprite sprite)
    {
        // An SVGImage on the host or any child, inactive ones included, wins over a plain Image.
        // Returns false if neither exists.
        SVGImage svgImage = host.GetComponent<SVGImage>();
        if (svgImage == null)
            svgImage = host.GetComponentInChildren<SVGImage>(true);
        if (svgImage != null)
        {
            svgImage.sprite = sprite;
            svgImage.enabled = true;
            return true;
        }

        Image image = host.GetComponent<Image>();
        if (image == null)
            image = host.GetComponentInChildren<Image>(true);
        if (image != null)
        {
            image.sprite = sprite;
            image.enabled = true;
            return true;
        }

        return false;
    }

    void Update()
    {
        if (characterContainer && characterContainer.transform)
        {
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(characterContainer.transform.position);
            float zoomPixelsPerUnit = Engine.Main.GetGameAreaZoomPixelsPerUnit();
            float zoomScale = zoomPixelsPerUnit / 100f;
            // The lift is 50 px at 100 ppu and grows 50 px per extra 100 ppu, so 200 ppu gives 100
            // px and 50 ppu gives 25 px.
            float nameplateOffset = 50f + (zoomScale - 1f) * 50f;
            screenPosition.y += nameplateOffset;
            transform.position = screenPosition;
        }
        else
        {
            // Unity's null check succeeds once the character is destroyed, so the plate removes
            // itself along with it.
            Object.Destroy(gameObject);
        }
    }

    public void SetText(string text, bool isPremium = false)
    {
        if ((bool)goTextUsername.GetComponent<Text>())
        {
            goTextUsername.GetComponent<Text>().text = text;
        }
        else if ((bool)goTextUsername.GetComponent<TextMeshProUGUI>())
        {
            goTextUsername.GetComponent<TextMeshProUGUI>().text = text;
        }

        goPremiumBg.SetActive(isPremium);
    }

    public void Setup(CharacterContainer pCharacterContainer)
    {
        characterContainer = pCharacterContainer;
        transform.SetParent(PanelUIGame.Instance.transform);
        transform.localScale = new Vector3(1f, 1f, 1f);
        // Parked off-screen until the first Update positions it.
        transform.position = new Vector3(-999f, -999f, -999f);

        UpdateFlagDisplay();
    }

    public void SetIsWriting(bool isWriting = false)
    {
        IsWriting = isWriting;

        // Any running dot animation is stopped first, so two coroutines never write to the label
        // at once.
        if (coIEWritingAnim != null)
        {
            StopCoroutine(coIEWritingAnim);
        }

        goWritingText.SetActive(isWriting);

        if (IsWriting)
        {
            coIEWritingAnim = StartCoroutine(IEWritingAnim());
        }
    }

    IEnumerator IEWritingAnim()
    {
        // Cycles ".", "..", "..." every 0.2 s; the loop condition is only checked after each full
        // 0.6 s cycle.
        while (IsWriting)
        {
            for (int i = 0; i < 3; i++)
            {
                if (i == 0)
                {
                    goWritingText.GetComponentInChildren<Text>().text = ".";
                }
                if (i == 1)
                {
                    goWritingText.GetComponentInChildren<Text>().text = "..";
                }
                if (i == 2)
                {
                    goWritingText.GetComponentInChildren<Text>().text = "...";
                }
                yield return new WaitForSeconds(0.2f);
            }
        }
        yield return null;
    }

}

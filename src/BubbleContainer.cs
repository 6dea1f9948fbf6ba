/*
 * Keeps a speech bubble UI element on screen over a world-space target, choosing which arrow image
 * points at the target. SetMessage sets the text, parents the bubble to the game UI panel and
 * hides it off-screen until the first LateUpdate positions it. Each LateUpdate projects the target
 * to screen space, clamps the bubble inside margins and swaps in side or top arrows when the
 * target lies beyond the edges. Once the target is gone, the bubble destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleContainer : MonoBehaviour
{
    public GameObject goTextMessage;
    public GameObject goBaseDownRightArrowBubble;
    public GameObject goBaseDownLeftArrowBubble;
    public GameObject goTopArrowBubble;
    public GameObject goRightArrowBubble;
    public GameObject goLeftArrowBubble;
    public AudioSource audioSource;
    public Vector3 offset = new Vector3(0, 7.5f, 0);

    public Transform target;
    string _message;

    // Update is called once per frame
    void LateUpdate()
    {
        if (target != null)
        {
            Vector3 position = Camera.main.WorldToScreenPoint(target.position);

            // Arrow state is reset every frame so that only the checks below decide which arrow
            // shows.
            goBaseDownRightArrowBubble.SetActive(true);
            goBaseDownLeftArrowBubble.SetActive(false);
            goTopArrowBubble.SetActive(false);
            goRightArrowBubble.SetActive(false);
            goLeftArrowBubble.SetActive(false);

            // Example with width 1920: a target at x = 1950 passes both checks, so the right arrow
            // shows and x becomes 1820; at x = 1850 only the clamp applies and the down arrow
            // stays.
            if (position.x > Screen.width - 100)
            {
                if (position.x > Screen.width)
                {
                    goBaseDownRightArrowBubble.SetActive(false);
                    goRightArrowBubble.SetActive(true);
                }
                position.x = Screen.width - 100;
            }

            if (position.x < 100)
            {
                if (position.x < 0)
                {
                    goBaseDownRightArrowBubble.SetActive(false);
                    goLeftArrowBubble.SetActive(true);
                }
                position.x = 100;
            }

            var rectHeight = goTextMessage.transform.GetComponent<RectTransform>().rect.height;
            // With height 1080 and text height 100, the limit is 1080 - 50 - 200 = 830, and the
            // top arrow is placed just above the text.
            if (position.y > Screen.height - (rectHeight * 0.5f) - 200)     // Image arrow height gives to 200 pixels the limit of the watcher game zone
            {
                position.y = Screen.height - (rectHeight * 0.5f) - 200;
                goBaseDownRightArrowBubble.SetActive(false);
                goTopArrowBubble.SetActive(true);
                var po = goTopArrowBubble.transform.localPosition;
                po.y = rectHeight + 40;
                goTopArrowBubble.transform.localPosition = po;
            }

            if (position.y < -50)
            {
                position.y = -50;
            }

            // When the target is off to one side and also above the limit, the side arrow wins and
            // the top arrow is hidden.
            if (goTopArrowBubble.activeSelf)
            {
                if (goRightArrowBubble.activeSelf)
                {
                    goTopArrowBubble.SetActive(false);
                }

                if (goLeftArrowBubble.activeSelf)
                {
                    goTopArrowBubble.SetActive(false);
                }
            }
            // Shifts the down-arrow bubble by the zoom: at 150 pixels per unit the ratio is 0.5,
            // so it moves up 25 pixels; at 100 there is no shift.
            if (goBaseDownRightArrowBubble.activeSelf)
            {
                float gameAreaPixelsPerUnits = Engine.Main.GetGameAreaZoomPixelsPerUnit();
                float diferenciaRatio = ((gameAreaPixelsPerUnits / 100) - 1);
                position.y = position.y + (diferenciaRatio * 50);
            }

            transform.position = position;
        }
        else
        {
            // A null target, including one whose object was destroyed, ends the bubble.
            Destroy(this.gameObject);
        }
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetMessage(string message, Transform transformTarget)
    {
        target = transformTarget;
        transform.SetParent(PanelUIGame.Instance.transform);
        transform.localScale = new Vector3(1, 1, 1);
        // Parked off-screen until LateUpdate first places it.
        transform.position = new Vector3(-999, -999, -999);

        // Supports either a legacy Text or a TextMeshPro label on the message object.
        if (goTextMessage.GetComponent<Text>())
            goTextMessage.GetComponent<Text>().text = message;
        if (goTextMessage.GetComponent<TMPro.TextMeshProUGUI>())
            goTextMessage.GetComponent<TMPro.TextMeshProUGUI>().text = message;
    }
}

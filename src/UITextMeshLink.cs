/*
 * Makes the <link> tags of a TextMeshPro text clickable. It sits on the NPC dialogue text of
 * PanelRPCMessage: a click on a link hands the link's index and id to PanelRPCMessage.OnClickLink,
 * which accepts, advances or finishes quests, opens the trade or closes the dialogue. While the
 * pointer is over a link the cursor turns to a hand.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITextMeshLink : MonoBehaviour, IPointerClickHandler, IPointerMoveHandler, IPointerExitHandler
{
    private TMP_Text text;
    private Canvas canvas;
    private bool hoveringLink;

    public void OnPointerClick(PointerEventData eventData)
    {
        int linkIndex = FindLinkAt(eventData.position);
        if (linkIndex < 0)
            return;

        // The panel that owns this text is preferred; the static instance covers a text placed
        // outside the panel's hierarchy.
        PanelRPCMessage panel = GetComponentInParent<PanelRPCMessage>();
        if (panel == null)
            panel = PanelRPCMessage.Instance;
        if (panel == null)
            return;

        string linkId = GetText().textInfo.linkInfo[linkIndex].GetLinkID();
        panel.OnClickLink(linkIndex, linkId);
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        RefreshLinkCursor(eventData.position);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ClearHandCursor();
    }

    private void OnDisable()
    {
        ClearHandCursor();
    }

    /// <summary>
    /// Index of the link under a screen position, or -1. An overlay canvas takes no camera; the
    /// other canvas modes map the point through the canvas's camera.
    /// </summary>
    private int FindLinkAt(Vector2 screenPosition)
    {
        TMP_Text tmp = GetText();
        if (tmp == null)
            return -1;
        if (canvas == null)
            canvas = GetComponentInParent<Canvas>();
        Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        return TMP_TextUtilities.FindIntersectingLink(tmp, screenPosition, cam);
    }

    /// <summary>
    /// Looked up on first use rather than in Awake, since the component may be added before the
    /// text itself.
    /// </summary>
    private TMP_Text GetText()
    {
        if (text == null)
            text = GetComponent<TMP_Text>();
        return text;
    }

    private void RefreshLinkCursor(Vector2 screenPosition)
    {
        if (FindLinkAt(screenPosition) >= 0)
        {
            hoveringLink = true;
            CursorManager.changeCursorToHand();
        }
        else
        {
            ClearHandCursor();
        }
    }

    private void ClearHandCursor()
    {
        // Only a hand this component set is reset, so other owners of the cursor are left alone.
        if (!hoveringLink)
            return;
        hoveringLink = false;
        CursorManager.changeCursorToArrow();
    }
}

/*
 * Handles clicks and the hover cursor on a TextMeshPro quest line. A click over a link id is
 * offered to QuestsManager.TryHandleLocationLink first; an unhandled link or plain text runs the
 * callback given to Bind. Pointer moves and a per-frame poll show the hand cursor while over a
 * link, and the arrow is restored only when this component set the hand.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>Clic sur <c>&lt;link&gt;</c> GPS → monde ; hand cursor on hover like UITextMeshLink.</summary>
public class TextMeshQuestTrackerClick : MonoBehaviour, IPointerClickHandler, IPointerMoveHandler, IPointerExitHandler
{
    TMP_Text _text;
    Action _onNonLinkClick;
    bool _hoveringLink;

    public void Bind(TMP_Text text, Action onNonLinkClick)
    {
        _text = text;
        _onNonLinkClick = onNonLinkClick;
    }

    void Awake()
    {
        // Finds the text if Bind has not supplied it yet; Bind later overrides it.
        if (_text == null)
            _text = GetComponent<TMP_Text>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_text == null)
            return;

        // Hit-tests the live mouse position with a null camera, which matches a Screen Space
        // Overlay canvas.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_text, Input.mousePosition, null);
        if (linkIndex >= 0)
        {
            string linkId = _text.textInfo.linkInfo[linkIndex].GetLinkID();
            // A link id the manager does not handle falls through to the plain-line action.
            if (QuestsManager.TryHandleLocationLink(linkId))
                return;
        }

        _onNonLinkClick?.Invoke();
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        RefreshLinkCursor();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ClearHandCursor();
    }

    void Update()
    {
        // Polls each frame so the cursor also updates when text moves under a stationary pointer.
        if (_text != null && _text.gameObject.activeInHierarchy)
            RefreshLinkCursor();
    }

    void OnDisable()
    {
        ClearHandCursor();
    }

    void RefreshLinkCursor()
    {
        if (_text == null)
            return;

        bool overLink = TMP_TextUtilities.FindIntersectingLink(_text, Input.mousePosition, null) >= 0;
        if (overLink)
        {
            _hoveringLink = true;
            CursorManager.changeCursorToHand();
        }
        else if (_hoveringLink)
        {
            ClearHandCursor();
        }
    }

    void ClearHandCursor()
    {
        // Resets only a hand cursor this component set, leaving cursors set by other code alone.
        if (!_hoveringLink)
            return;

        _hoveringLink = false;
        CursorManager.changeCursorToArrow();
    }
}

/*
 * Keeps a hand or text cursor showing while the pointer is over an element. Unity's
 * OnMouseOver/OnMouseExit messages and the EventSystem pointer callbacks both set the same hover
 * flag. While that flag is true, Update and LateUpdate reapply the cursor every frame, and either
 * exit path switches it back to the arrow. Static helpers attach or reconfigure the component on
 * buttons, toggles and input fields under a root.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Hover cursor for interactive UI.
/// </summary>
public sealed class CursorHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler {
    public CursorHoverKind kind = CursorHoverKind.Hand;

    /// <summary>
    /// Shared by the collider messages and the pointer callbacks: enter sets it, exit clears it,
    /// and the per-frame methods read it.
    /// </summary>
    private bool isMouseOver = false;

    /// <summary>
    /// Applies the hover cursor; called every frame while hovered.
    /// </summary>
    private void ApplyHoverCursor() {
        if (kind == CursorHoverKind.Text) {
            CursorManager.changeCursorToText();
        } else {
            CursorManager.changeCursorToHand();
        }
    }

    private void OnMouseOver() {
        isMouseOver = true;
        ApplyHoverCursor();
    }

    private void OnMouseExit() {
        isMouseOver = false;
        CursorManager.changeCursorToArrow();
    }

    public void OnPointerEnter(PointerEventData eventData) {
        isMouseOver = true;
        ApplyHoverCursor();
    }

    public void OnPointerMove(PointerEventData eventData) {
        ApplyHoverCursor();
    }

    public void OnPointerExit(PointerEventData eventData) {
        isMouseOver = false;
        CursorManager.changeCursorToArrow();
    }

    public void Update() {
        if (isMouseOver) {
            ApplyHoverCursor();
        }
    }

    /// <summary>
    /// Reapplies the cursor a second time each frame, after Update, for as long as the flag is set.
    /// </summary>
    public void LateUpdate() {
        if (isMouseOver) {
            ApplyHoverCursor();
        }
    }

    /// <summary>
    /// Reuses an existing component rather than adding a second one, and always overwrites its
    /// kind. A null target returns null.
    /// </summary>
    public static CursorHover Ensure(GameObject target, CursorHoverKind kind) {
        if (target == null) {
            return null;
        }

        CursorHover hover = target.GetComponent<CursorHover>();
        if (hover == null) {
            hover = target.AddComponent<CursorHover>();
        }

        hover.kind = kind;
        return hover;
    }

    public static void WireInteractiveUnder(Transform root) {
        if (root == null) {
            return;
        }

        // Passing true includes inactive children, so controls that are currently hidden get wired
        // as well.
        Button[] buttons = root.GetComponentsInChildren<Button>(true);
        for (int index = 0; index < buttons.Length; index++) {
            if (buttons[index] != null) {
                Ensure(buttons[index].gameObject, CursorHoverKind.Hand);
            }
        }

        Toggle[] toggles = root.GetComponentsInChildren<Toggle>(true);
        for (int index = 0; index < toggles.Length; index++) {
            if (toggles[index] != null) {
                Ensure(toggles[index].gameObject, CursorHoverKind.Hand);
            }
        }

        InputField[] legacyInputs = root.GetComponentsInChildren<InputField>(true);
        for (int index = 0; index < legacyInputs.Length; index++) {
            if (legacyInputs[index] != null) {
                Ensure(legacyInputs[index].gameObject, CursorHoverKind.Text);
            }
        }

        TMPro.TMP_InputField[] tmpInputs = root.GetComponentsInChildren<TMPro.TMP_InputField>(true);
        for (int index = 0; index < tmpInputs.Length; index++) {
            TMPro.TMP_InputField input = tmpInputs[index];
            // TMP input fields are skipped if they are non-interactable or read-only when this
            // runs. Legacy InputFields above get no such check.
            if (input == null || !input.interactable || input.readOnly) {
                continue;
            }

            Ensure(input.gameObject, CursorHoverKind.Text);
        }
    }

    public static void WireInteractiveUnder(GameObject root) {
        if (root != null) {
            WireInteractiveUnder(root.transform);
        }
    }
}

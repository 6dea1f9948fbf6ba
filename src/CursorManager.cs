using UnityEngine;

/// <summary>
/// Cursor hooks kept for existing call sites; they currently do nothing.
/// </summary>
public class CursorManager : MonoBehaviour {
    /// <summary>
    /// Empty on purpose; callers may invoke these every frame, so any real body has to be cheap.
    /// </summary>
    public static void changeCursorToHand() {
    }

    public static void changeCursorToText() {
    }

    public static void changeCursorToArrow() {
    }
}

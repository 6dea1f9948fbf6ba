using UnityEngine;

/// <summary>
/// The press and release of a hold-to-repeat button (wired in WireButton): a press steps once at
/// once, then TickHold repeats after holdRepeatDelay while held.
/// </summary>
public partial class UIInputFieldQuantity
{
    void OnPointerDown(int direction)
    {
        ApplyStep(direction);
        var hold = new HoldState { held = true, nextFireAt = Time.unscaledTime + holdRepeatDelay };
        if (direction < 0) _holdMinus = hold; else _holdPlus = hold;
    }

    void OnPointerUp(int direction)
    {
        if (direction < 0) _holdMinus.held = false; else _holdPlus.held = false;
    }
}

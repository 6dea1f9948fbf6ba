/*
 * Keeps an integer quantity inside a configurable range and keeps it in sync with a TMP input
 * field and optional minus and plus buttons. Awake finds missing references, attaches listeners
 * and sets the default value without notifying. SetValue is the main path that clamps the value,
 * writes the field, refreshes which buttons are interactable and raises onValueChanged only when
 * the value really changes. Buttons step either on click or, when holdToRepeat is set at wiring
 * time, through EventTrigger pointer events that Update turns into timed repeats. Typed text
 * updates the value live whenever it parses, and end-edit reparses the text and rewrites the
 * field.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Prefab: UIInputFieldQuantity (parent) with child "Input" (TMP_InputField) and optional
/// "ButtonMinus" / "ButtonPlus".
/// </summary>
[DisallowMultipleComponent]
public partial class UIInputFieldQuantity : MonoBehaviour
{
    [Header("Refs")]
    public TMP_InputField inputField;
    public Button buttonMinus;
    public Button buttonPlus;

    [Header("Range")]
    public int minValue = 1;
    public int maxValue = 999;
    public int step = 1;
    public int defaultValue = 1;

    [Tooltip("Parse & clamp when the field loses focus or Submit is pressed.")]
    public bool clampOnEndEdit = true;

    [Tooltip("While typing, allow empty / partial text until end-edit.")]
    public bool allowEmptyWhileEditing = true;

    [Tooltip("Grey out − at min / + at max (ignored if wrapAround).")]
    public bool disableButtonsAtBounds = true;

    [Header("Behavior")]
    [Tooltip("If true, +/− wrap at min/max instead of clamping.")]
    public bool wrapAround = false;

    [Tooltip("Hold Shift while clicking or holding +/− to use step × shiftStepMultiplier.")]
    public bool enableShiftBoost = true;
    public int shiftStepMultiplier = 10;

    [Header("Hold repeat")]
    public bool holdToRepeat = true;
    [Tooltip("Delay before hold starts repeating.")]
    public float holdRepeatDelay = 0.35f;
    [Tooltip("Interval between repeats while held.")]
    public float holdRepeatInterval = 0.08f;

    [Header("Events")]
    public UnityEvent<int> onValueChanged;

    /// <summary>
    /// Authoritative value, clamped to the current range on every write path.
    /// </summary>
    private int _value;
    /// <summary>
    /// Raised only while WriteToField pushes text, so OnInputValueChanged ignores that programmatic
    /// edit.
    /// </summary>
    private bool _suppressInputCallback;

    /// <summary>
    /// Read by TickHold for each button; StopHolds resets both copies to default, which clears
    /// held.
    /// </summary>
    private struct HoldState
    {
        public bool held;
        public float nextFireAt;
    }

    private HoldState _holdMinus;
    private HoldState _holdPlus;

    public int Value
    {
        get => _value;
        set => SetValue(value, true);
    }

    public int MinValue
    {
        get => minValue;
        // Raising the min above the max drags the max up with it, then the current value is
        // reclamped and listeners are notified if it moved.
        set
        {
            minValue = value;
            if (maxValue < minValue)
                maxValue = minValue;
            SetValue(_value, true);
        }
    }

    public int MaxValue
    {
        get => maxValue;
        // Lowering the max below the min pulls the min down to match before the value is
        // reclamped.
        set
        {
            maxValue = value;
            if (minValue > maxValue)
                minValue = maxValue;
            SetValue(_value, true);
        }
    }

    void Awake()
    {
        EnsureRefs();
        Wire();
        // Notify is false, so no event fires during setup. _value starts at 0, so a defaultValue
        // of 1 counts as a change and the field text is written.
        SetValue(defaultValue, notify: false);
    }

    void OnEnable()
    {
        RefreshButtons();
    }

    void OnDestroy()
    {
        Unwire();
    }

    void Update()
    {
        if (!holdToRepeat || !isActiveAndEnabled)
            return;

        TickHold(ref _holdMinus, -1);
        TickHold(ref _holdPlus, +1);
    }

    public void SetRange(int min, int max, bool notify = true)
    {
        // An inverted range collapses to a single value: SetRange(10, 5) becomes 10..10.
        if (max < min)
            max = min;
        minValue = min;
        maxValue = max;
        SetValue(_value, notify);
    }

    public void SetValue(int value, bool notify = true)
    {
        // applyWrap is false, so a direct set always clamps even when wrapAround is on; only Add
        // wraps.
        int next = ClampOrWrap(value, applyWrap: false);
        // If the value is unchanged but the field shows other text, for example an out-of-range
        // number typed earlier, the code falls through and rewrites the text without notifying.
        if (next == _value && TextEqualsValue())
        {
            RefreshButtons();
            return;
        }

        bool changed = next != _value;
        _value = next;
        WriteToField();
        RefreshButtons();

        if (notify && changed)
            onValueChanged?.Invoke(_value);
    }

    public void Add(int delta, bool notify = true)
    {
        if (delta == 0)
            return;
        // With wrapAround on a 1..999 range, 999 + 1 becomes 1; without it, the result clamps at
        // 999.
        int next = wrapAround ? Wrap(_value + delta) : Mathf.Clamp(_value + delta, minValue, maxValue);
        SetValue(next, notify);
    }

    public void Increment() => ApplyStep(+1);
    public void Decrement() => ApplyStep(-1);

    void EnsureRefs()
    {
        if (inputField == null)
        {
            inputField = GetComponentInChildren<TMP_InputField>(true);
            if (inputField == null)
            {
                var child =
                    transform.Find("Input") ??
                    transform.Find("InputField");
                if (child != null)
                    inputField = child.GetComponent<TMP_InputField>();
            }
        }

        if (buttonMinus == null)
            buttonMinus = FindButton("Minus", "ButtonMinus", "BtnMinus", "-");
        if (buttonPlus == null)
            buttonPlus = FindButton("Plus", "ButtonPlus", "BtnPlus", "+");
    }

    /// <summary>
    /// Tries each name in order and returns the first Button found on that direct child or its
    /// descendants.
    /// </summary>
    Button FindButton(params string[] names)
    {
        for (int i = 0; i < names.Length; i++)
        {
            var t = transform.Find(names[i]);
            if (t == null)
                continue;
            var btn = t.GetComponent<Button>() ?? t.GetComponentInChildren<Button>(true);
            if (btn != null)
                return btn;
        }
        return null;
    }

    void Wire()
    {
        if (inputField != null)
        {
            // Forces integer-only entry. A lone minus sign still fails TryParseInt and is ignored.
            inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
            inputField.onValueChanged.AddListener(OnInputValueChanged);
            inputField.onEndEdit.AddListener(OnInputEndEdit);
            // Focusing the text field cancels any active button hold.
            inputField.onSelect.AddListener(_ => StopHolds());
        }

        WireButton(buttonMinus, direction: -1);
        WireButton(buttonPlus, direction: +1);
    }

    void Unwire()
    {
        if (inputField != null)
        {
            inputField.onValueChanged.RemoveListener(OnInputValueChanged);
            inputField.onEndEdit.RemoveListener(OnInputEndEdit);
        }

        UnwireButton(buttonMinus);
        UnwireButton(buttonPlus);
    }

    void WireButton(Button button, int direction)
    {
        if (button == null)
            return;

        int dir = direction;

        // The mode is chosen once at wiring time. PointerExit goes to the same handler as
        // PointerUp, so dragging off a button ends the hold.
        if (holdToRepeat)
        {
            var trigger = button.gameObject.GetComponent<EventTrigger>();
            if (trigger == null)
                trigger = button.gameObject.AddComponent<EventTrigger>();

            AddTrigger(trigger, EventTriggerType.PointerDown, _ => OnPointerDown(dir));
            AddTrigger(trigger, EventTriggerType.PointerUp, _ => OnPointerUp(dir));
            AddTrigger(trigger, EventTriggerType.PointerExit, _ => OnPointerUp(dir));
        }
        else
        {
            button.onClick.AddListener(() => ApplyStep(dir));
        }
    }

    void UnwireButton(Button button)
    {
        if (button == null)
            return;

        // Clears every onClick listener and every trigger entry on the button, not just the ones
        // added here.
        button.onClick.RemoveAllListeners();

        var trigger = button.GetComponent<EventTrigger>();
        if (trigger != null)
            trigger.triggers.Clear();
    }

    static void AddTrigger(EventTrigger trigger, EventTriggerType type, UnityAction<BaseEventData> cb)
    {
        var entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(cb);
        trigger.triggers.Add(entry);
    }

    void StopHolds()
    {
        _holdMinus = default;
        _holdPlus = default;
    }

    void TickHold(ref HoldState hold, int direction)
    {
        if (!hold.held)
            return;

        var button = direction < 0 ? buttonMinus : buttonPlus;
        // A hold stops once its button is no longer interactable, for example when RefreshButtons
        // disables plus at maxValue.
        if (button != null && !button.interactable)
        {
            hold.held = false;
            return;
        }

        // Unscaled time keeps repeats running when Time.timeScale is 0.
        float now = Time.unscaledTime;
        if (now < hold.nextFireAt)
            return;

        ApplyStep(direction);
        // The interval is floored at 0.02 s, and at most one step fires per frame. With the
        // defaults, one step fires every 0.08 s.
        float interval = Mathf.Max(0.02f, holdRepeatInterval);
        hold.nextFireAt = now + interval;
    }

    void ApplyStep(int directionSign)
    {
        // A step below 1 counts as 1. With step 1 and a multiplier of 10, holding Shift while
        // pressing plus adds 10.
        int stepAmount = Mathf.Max(1, step);
        if (enableShiftBoost && shiftStepMultiplier > 1)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                stepAmount *= shiftStepMultiplier;
        }

        Add(directionSign * stepAmount);
    }

    void OnInputValueChanged(string text)
    {
        if (_suppressInputCallback)
            return;

        // Empty text is allowed mid-edit when allowEmptyWhileEditing is set; otherwise the value
        // drops to minValue and the field is rewritten.
        if (string.IsNullOrWhiteSpace(text))
        {
            if (allowEmptyWhileEditing)
                return;
            SetValue(minValue);
            return;
        }

        // Unparsable text is left as it is; end-edit handles it later.
        if (!TryParseInt(text, out int parsed))
            return;

        // Live typing clamps the value but not the text. Typing 5000 with a max of 999 notifies
        // 999 at once, while the field keeps showing 5000 until end-edit rewrites it.
        int clamped = Mathf.Clamp(parsed, minValue, maxValue);
        if (clamped == _value)
            return;

        _value = clamped;
        RefreshButtons();
        onValueChanged?.Invoke(_value);
    }

    void OnInputEndEdit(string text)
    {
        if (!clampOnEndEdit)
            return;

        // A failed parse restores the field to the current value silently. A successful parse
        // notifies only if the clamped result differs from _value, which live typing has often
        // already updated.
        if (!TryParseInt(text, out int parsed))
        {
            SetValue(_value, notify: false);
            return;
        }

        SetValue(parsed, notify: true);
    }

    void WriteToField()
    {
        if (inputField == null)
            return;

        string s = _value.ToString();
        if (inputField.text == s)
            return;

        _suppressInputCallback = true;
        inputField.SetTextWithoutNotify(s);
        _suppressInputCallback = false;
    }

    bool TextEqualsValue()
    {
        if (inputField == null)
            return true;
        return inputField.text == _value.ToString();
    }

    void RefreshButtons()
    {
        // With wrapping, both buttons stay usable because stepping past a bound is valid.
        if (!disableButtonsAtBounds || wrapAround)
        {
            if (buttonMinus != null) buttonMinus.interactable = true;
            if (buttonPlus != null) buttonPlus.interactable = true;
            return;
        }

        if (buttonMinus != null)
            buttonMinus.interactable = _value > minValue;
        if (buttonPlus != null)
            buttonPlus.interactable = _value < maxValue;
    }

    int ClampOrWrap(int value, bool applyWrap)
    {
        if (applyWrap && wrapAround)
            return Wrap(value);
        return Mathf.Clamp(value, minValue, maxValue);
    }

    /// <summary>
    /// Maps any int onto minValue..maxValue by modulo. With 1..10 (range 10), 11 gives offset 10 %
    /// 10 = 0, which returns 1, and 0 gives -1 % 10 = -1, then +10 = 9, which returns 10.
    /// </summary>
    int Wrap(int value)
    {
        int range = maxValue - minValue + 1;
        if (range <= 0)
            return minValue;

        int offset = value - minValue;
        offset %= range;
        if (offset < 0)
            offset += range;
        return minValue + offset;
    }

    static bool TryParseInt(string text, out int value)
    {
        return int.TryParse(text?.Trim(), out value);
    }
}

/*
 * Numeric helper for a quantity input field. It sits on the field or next to it (the field is
 * looked up on this object, then below it, then above it; a TMP field wins over a legacy one).
 * ConfigureForIntegerRange sets the allowed range and writes the value into the field; from then
 * on, a value typed outside the range is pulled back into it when editing ends.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NumberInput : MonoBehaviour
{
    float _min;
    float _max = float.MaxValue;
    bool _wholeNumbers;

    TMP_InputField _tmpField;
    InputField _legacyField;
    bool _endEditWired;

    /// <summary>
    /// Sets an integer range and writes value, clamped into it, into the field. Writing raises the
    /// field's onValueChanged as typing would.
    /// </summary>
    public void ConfigureForIntegerRange(float min, float max, int value)
    {
        _min = Mathf.Min(min, max);
        _max = Mathf.Max(min, max);
        _wholeNumbers = true;
        ResolveField();
        WireEndEdit();
        WriteText(FormatValue(ClampValue(value)));
    }

    float ClampValue(float value)
    {
        float clamped = Mathf.Clamp(value, _min, _max);
        return _wholeNumbers ? Mathf.Round(clamped) : clamped;
    }

    string FormatValue(float value)
    {
        return _wholeNumbers
            ? Mathf.RoundToInt(value).ToString(CultureInfo.InvariantCulture)
            : value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    void ResolveField()
    {
        if (_tmpField != null || _legacyField != null)
            return;
        _tmpField = GetComponent<TMP_InputField>();
        if (_tmpField == null)
            _tmpField = GetComponentInChildren<TMP_InputField>(true);
        if (_tmpField == null)
            _tmpField = GetComponentInParent<TMP_InputField>(true);
        if (_tmpField != null)
            return;
        _legacyField = GetComponent<InputField>();
        if (_legacyField == null)
            _legacyField = GetComponentInChildren<InputField>(true);
        if (_legacyField == null)
            _legacyField = GetComponentInParent<InputField>(true);
    }

    /// <summary>
    /// Remove-then-add keeps exactly one listener however often the range is configured, and puts
    /// it back if the owner cleared the field's listeners in between.
    /// </summary>
    void WireEndEdit()
    {
        if (_tmpField != null)
        {
            _tmpField.onEndEdit.RemoveListener(OnFieldEndEdit);
            _tmpField.onEndEdit.AddListener(OnFieldEndEdit);
            _endEditWired = true;
        }
        else if (_legacyField != null)
        {
            _legacyField.onEndEdit.RemoveListener(OnFieldEndEdit);
            _legacyField.onEndEdit.AddListener(OnFieldEndEdit);
            _endEditWired = true;
        }
    }

    void OnDestroy()
    {
        if (!_endEditWired)
            return;
        if (_tmpField != null)
            _tmpField.onEndEdit.RemoveListener(OnFieldEndEdit);
        if (_legacyField != null)
            _legacyField.onEndEdit.RemoveListener(OnFieldEndEdit);
    }

    /// <summary>
    /// Text that is not a number is left for the owner to handle; a number outside the range is
    /// rewritten clamped.
    /// </summary>
    void OnFieldEndEdit(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;
        if (!float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed))
            return;
        float clamped = ClampValue(parsed);
        if (Mathf.Approximately(clamped, parsed))
            return;
        WriteText(FormatValue(clamped));
    }

    void WriteText(string text)
    {
        if (_tmpField != null)
            _tmpField.text = text;
        else if (_legacyField != null)
            _legacyField.text = text;
    }
}

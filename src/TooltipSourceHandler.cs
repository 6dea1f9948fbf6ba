/*
 * Hover tooltip source for any UI object. Bind and BindDynamic put one handler on the target (a
 * second call rebinds the same handler) with either a fixed text or a function that builds the
 * text on hover. Entering the object shows the text through PanelTooltip, leaving it or switching
 * the object off hides it. A bound key becomes the object's keyboard shortcut (ShortcutManager
 * clicks the button under it) and is listed as a row under the text.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipSourceHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>Key that clicks the button on this object (read by ShortcutManager); None for no shortcut.</summary>
    public KeyCode keyCodeShortcut = KeyCode.None;

    /// <summary>How often a dynamic text is rebuilt while the pointer stays over the object.</summary>
    const float DynamicRefreshSeconds = 0.25f;

    string _text;
    Func<string> _textProvider;
    TooltipPlacement _placement = TooltipPlacement.AboveCursor;
    bool _hovered;
    float _nextDynamicRefreshAt;

    public static void Bind(GameObject target, string text, KeyCode key = KeyCode.None,
        TooltipPlacement placement = TooltipPlacement.AboveCursor)
    {
        var handler = GetOrAdd(target);
        if (handler == null)
            return;
        handler._text = text;
        handler._textProvider = null;
        handler.Configure(key, placement);
    }

    public static void Bind(Component target, string text, KeyCode key = KeyCode.None,
        TooltipPlacement placement = TooltipPlacement.AboveCursor)
    {
        Bind(target != null ? target.gameObject : null, text, key, placement);
    }

    public static void BindDynamic(GameObject target, Func<string> textProvider, KeyCode key = KeyCode.None,
        TooltipPlacement placement = TooltipPlacement.AboveCursor)
    {
        var handler = GetOrAdd(target);
        if (handler == null)
            return;
        handler._text = null;
        handler._textProvider = textProvider;
        handler.Configure(key, placement);
    }

    public static void BindDynamic(Component target, Func<string> textProvider, KeyCode key = KeyCode.None,
        TooltipPlacement placement = TooltipPlacement.AboveCursor)
    {
        BindDynamic(target != null ? target.gameObject : null, textProvider, key, placement);
    }

    static TooltipSourceHandler GetOrAdd(GameObject target)
    {
        if (target == null)
            return null;
        var handler = target.GetComponent<TooltipSourceHandler>();
        if (handler == null)
            handler = target.AddComponent<TooltipSourceHandler>();
        return handler;
    }

    void Configure(KeyCode key, TooltipPlacement placement)
    {
        keyCodeShortcut = key;
        _placement = placement;
        // A rebind while hovered updates the open tooltip at once (or hides it for empty text).
        if (_hovered)
            ShowNow();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // No tooltip while something is being dragged over the object.
        if (eventData != null && eventData.pointerDrag != null)
            return;
        _hovered = true;
        ShowNow();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!_hovered)
            return;
        _hovered = false;
        PanelTooltip.HideMe();
    }

    void Update()
    {
        if (!_hovered || _textProvider == null)
            return;
        if (Time.unscaledTime < _nextDynamicRefreshAt)
            return;
        ShowNow();
    }

    void OnDisable()
    {
        // No exit event comes once the object is off, so the tooltip is hidden here.
        if (!_hovered)
            return;
        _hovered = false;
        PanelTooltip.HideMe();
    }

    void ShowNow()
    {
        _nextDynamicRefreshAt = Time.unscaledTime + DynamicRefreshSeconds;
        string body = BuildText();
        if (string.IsNullOrEmpty(body) || string.IsNullOrEmpty(body.Trim()))
        {
            PanelTooltip.HideMe();
            return;
        }
        PanelTooltip.ShowText(body, _placement);
    }

    string BuildText()
    {
        string text = _textProvider != null ? _textProvider() : _text;
        if (string.IsNullOrEmpty(text) || keyCodeShortcut == KeyCode.None)
            return text;
        // Adding the styled row makes the text rich, and PanelTooltip leaves rich text
        // untranslated, so a plain text is translated here first.
        string resolved = text.IndexOf('<') >= 0 ? text : Translate.Get(text);
        string keyLabel = KeyboardKeyIconLoader.KeyCodeToResourceName(keyCodeShortcut).ToUpperInvariant();
        return TooltipStyle.JoinLines(resolved, TooltipStyle.Row("Shortcut", keyLabel, TooltipStyle.Muted));
    }
}

/*
 * Renders one clickable row in a guild list, either a member or a pending invite, and forwards
 * left clicks to a callback. Callers bind text, selection and a click action through BindMember or
 * BindInvite. Both set the invite flag and then go through Bind, which refreshes references,
 * stores the callback and recolors the background. Selection overrides the invite tint.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System;

[RequireComponent(typeof(Image))]
public class UIGuildMemberRow : MonoBehaviour, IPointerClickHandler
{
    public TextMeshProUGUI label;
    public Image background;

    private Action _onClick;
    private bool _selected;
    /// <summary>
    /// Set by the public bind methods before Bind runs, so ApplySelectedVisual uses the invite tint
    /// for unselected invite rows.
    /// </summary>
    private bool _inviteStyle;

    static readonly Color ColorNormal = new Color(0.2f, 0.25f, 0.35f, 1f);
    static readonly Color ColorSelected = new Color(0.35f, 0.55f, 0.35f, 1f);
    static readonly Color ColorInvite = new Color(0.35f, 0.32f, 0.2f, 1f);

    void Awake()
    {
        EnsureRefs();
    }

    void EnsureRefs()
    {
        if (background == null)
            background = GetComponent<Image>();
        // The background image must receive raycasts, otherwise OnPointerClick never fires for the
        // row.
        if (background != null)
            background.raycastTarget = true;
        if (label == null)
            label = GetComponentInChildren<TextMeshProUGUI>(true);
    }

    public void BindMember(string text, bool selected, Action onClick)
    {
        _inviteStyle = false;
        Bind(text, selected, onClick);
    }

    public void BindInvite(string text, bool selected, Action onClick)
    {
        _inviteStyle = true;
        Bind(text, selected, onClick);
    }

    void Bind(string text, bool selected, Action onClick)
    {
        EnsureRefs();
        _onClick = onClick;
        _selected = selected;
        if (label != null)
            label.text = text ?? "";
        ApplySelectedVisual();
    }

    void ApplySelectedVisual()
    {
        if (background == null)
            return;
        if (_selected)
            background.color = ColorSelected;
        else
            background.color = _inviteStyle ? ColorInvite : ColorNormal;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Right and middle clicks are ignored, and an unbound row with no callback does nothing on
        // click.
        if (eventData.button != PointerEventData.InputButton.Left)
            return;
        _onClick?.Invoke();
    }
}

using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Storage list row + live pet portrait (UIPetSkinPortrait on child PetSkinPreview).
/// Map WorldPet is unchanged; the preview uses the same SkinManager build path at runtime.
/// </summary>
[RequireComponent(typeof(Image))]
public class UIPetStorageRow : MonoBehaviour, IPointerClickHandler
{
    public TextMeshProUGUI label;
    public Image background;
    /// <summary>Child PetSkinPreview — wired automatically when missing.</summary>
    public UIPetSkinPortrait portrait;

    static readonly Color ColorNormal = new Color(0.2f, 0.25f, 0.35f, 1f);
    static readonly Color ColorSelected = new Color(0.35f, 0.55f, 0.35f, 1f);

    System.Action _onClick;
    bool _selected;

    void Awake()
    {
        EnsureRefs();
    }

    void EnsureRefs()
    {
        if (background == null)
            background = GetComponent<Image>();

        // Click target must be on the same object that has Image (Unity 6000+ EventSystems input module).
        if (background != null)
            background.raycastTarget = true;

        if (label == null)
            label = GetComponentInChildren<TextMeshProUGUI>(true);

        ConfigureRowRaycasts();
    }

    /// <summary>
    /// Prefab makes every child graphic raycast-able — that covers the actual pet click.
    /// Only the root row receives raycasts; graphics under child buttons keep Play/Rest.
    /// </summary>
    void ConfigureRowRaycasts()
    {
        Graphic[] graphics = GetComponentsInChildren<Graphic>(true);
        for (int i = 0; i < graphics.Length; i++)
        {
            Graphic g = graphics[i];
            if (g == null)
                continue;

            // The root Image stays the single click target for the row.
            if (g.transform == transform)
            {
                g.raycastTarget = true;
                continue;
            }

            // Graphics inside Play/Rest buttons keep their raycasts so those buttons still work.
            if (IsUnderChildButton(g.transform))
                continue;

            g.raycastTarget = false;
        }
    }

    bool IsUnderChildButton(Transform t)
    {
        // Walks up to, but not including, the row root so the root is never counted as a child
        // button.
        for (Transform p = t; p != null && p != transform; p = p.parent)
        {
            if (p.GetComponent<Button>() != null)
                return true;
        }

        return false;
    }

    public void Bind(GdbCharacterPet pet, string text, bool selected, System.Action onClick)
    {
        EnsureRefs();
        if (portrait == null)
            portrait = GetComponentInChildren<UIPetSkinPortrait>(true);

        if (portrait != null)
        {
            if (pet != null)
                portrait.Bind(pet);
            else
                portrait.Clear();
        }

        Bind(text, selected, onClick);
    }

    /// <summary>Caption + colors only (no 3D preview).</summary>
    public void Bind(string text, bool selected, System.Action onClick)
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
        if (background != null)
            background.color = _selected ? ColorSelected : ColorNormal;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        // Clicks that started on a child button belong to that button, not to row selection.
        if (IsClickOnChildButton(eventData))
            return;

        _onClick?.Invoke();
    }

    bool IsClickOnChildButton(PointerEventData eventData)
    {
        // Uses the object hit at press time, not release.
        GameObject target = eventData.pointerPressRaycast.gameObject;
        if (target == null)
            return false;

        return IsUnderChildButton(target.transform);
    }
}

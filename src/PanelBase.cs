/*
 * Base for draggable window panels. Visibility is switched through the CanvasGroup's alpha,
 * interactability and raycast blocking, and the object is never deactivated. Awake hides the
 * panel, wires its close buttons and resize anchors, and caches the RectTransform, Image and
 * parent Canvas that dragging relies on. A drag records the panel and pointer positions at its
 * start, and each move sets the panel to the start position plus the pointer's offset. Showing or
 * dragging reorders siblings to bring the panel forward, taking the ___MaxZIndexPanels object into
 * account when it shares the panel's parent.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.CanvasGroup))]
public class PanelBase : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    
    /// <summary>
    /// This is the panel's own background Image. A drag that starts on exactly this image counts as
    /// grabbing the panel.
    /// </summary>
    private Image dragImage;
    private RectTransform rectTransform;
    private Canvas canvas;
    /// <summary>
    /// These hold the pointer in the canvas's local space and the panel's localPosition at drag
    /// start. OnDrag measures from them, not from the previous frame.
    /// </summary>
    private Vector2 originalLocalPointerPosition;
    private Vector3 originalPanelLocalPosition;
    private bool isDragging = false;
    private bool isDraggable = true;
    protected Transform maxZIndexPanelsTransform;
    /// <summary>
    /// A value of -1 means not yet recorded; the first BringToFront stores the index the panel had
    /// then.
    /// </summary>
    private int originalSiblingIndex = -1;

    virtual public void OnHide()
    {
    }

    virtual public void OnShow()
    {
        // The null-conditional lets panels show silently when no AudioManager exists.
        if (ShouldPlaySfxOnShow())
            AudioManager.Instance?.PlaySfx(EnumSfx.OPEN_PANEL);
    }

    protected virtual bool ShouldPlaySfxOnShow()
    {
        return true;
    }

    protected virtual bool ShouldBringToFrontOnShow()
    {
        return true;
    }

    virtual protected void Awake()
    {
        BootLog.Info("PanelBase " + name + " → Hide()");
        // Every panel starts invisible and lets clicks pass through. Hide runs OnHide overrides
        // here, before the fields below have been assigned.
        Hide();
        BootLog.Info("PanelBase " + name + " → InitButtonClose()");
        InitButtonClose();
        BootLog.Info("PanelBase " + name + " → InitResizeAnchors()");
        InitResizeAnchors();
        BootLog.Info("PanelBase " + name + " → GetComponent RectTransform/Image/Canvas");
        
        rectTransform = GetComponent<RectTransform>();
        dragImage = GetComponent<Image>();
        canvas = GetComponentInParent<Canvas>();
        
        BootLog.Info("PanelBase " + name + " → FindMaxZIndexPanels()");
        // Looks up the top layer object by its exact name. When it is absent, BringToFront falls
        // back to making the panel the last sibling.
        FindMaxZIndexPanels();
        CursorHover.WireInteractiveUnder(transform);
    }

    protected void FindMaxZIndexPanels()
    {
        GameObject maxZIndexPanels = GameObject.Find("___MaxZIndexPanels");
        if (maxZIndexPanels != null)
            maxZIndexPanelsTransform = maxZIndexPanels.transform;
    }

    void InitButtonClose()
    {
        ButtonClose[] buttonCloses = GetComponentsInChildren<ButtonClose>(true);
        foreach(ButtonClose buttonClose in buttonCloses)
        {
            if (buttonClose == null) continue;
            // The Button may sit on the ButtonClose object itself or on any child, including
            // inactive ones.
            Button btn = buttonClose.GetComponentInChildren<Button>(true);
            if (btn == null) continue;
            btn.onClick.AddListener(Hide);
        }
    }
    void InitResizeAnchors() 
    {
        // Without the true argument only active anchors are found, so anchors that are inactive
        // during Awake are never initialized.
        ResizeAnchor[] resizeAnchors = GetComponentsInChildren<ResizeAnchor>();
        foreach(ResizeAnchor resizeAnchor in resizeAnchors)
        {
            resizeAnchor.Initialize(this);
        }
    }

    public void Toggle()
    {
        // A missing CanvasGroup counts as hidden, so Toggle shows the panel.
        if(IsHidden())
        {
            Show();
        }

        else
        {
            Hide();
        }
    }    

    CanvasGroup EnsureCanvasGroup()
    {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        if (cg == null)
            cg = gameObject.AddComponent<CanvasGroup>();
        return cg;
    }

    public void Hide()
    {
        CanvasGroup canvaGroup = EnsureCanvasGroup();
        // Together these three settings make the panel invisible and let clicks reach whatever
        // lies beneath, while the object stays active.
        canvaGroup.alpha = 0f;
        canvaGroup.interactable = false;
        canvaGroup.blocksRaycasts = false;
        OnHide();
    }

    public void Show()
    {
        CanvasGroup canvaGroup = EnsureCanvasGroup();
        canvaGroup.alpha = 1f;
        canvaGroup.interactable = true;
        canvaGroup.blocksRaycasts = true;
        // The panel is reordered before OnShow runs, and cursor hover is rewired for the panel's
        // children on every show.
        if (ShouldBringToFrontOnShow())
            BringToFront();
        OnShow();
        CursorHover.WireInteractiveUnder(transform);
    }    

    public bool IsHidden()
    {
        CanvasGroup canvaGroup = GetComponent<CanvasGroup>();
        // Only an alpha of exactly 0 counts as hidden, so a panel at any partial alpha reads as
        // shown.
        return canvaGroup == null || canvaGroup.alpha == 0f;
    }

    // Sürükleme işlemlerinde
    public void OnBeginDrag(PointerEventData data)
    {
        if (!isDraggable)
            return;

        // Basılan obje panelin sürüklenemez bir çocuğuysa sürüklemeyi başlatma
        GameObject pressed_object = data.pointerPress != null ? data.pointerPress : data.pointerCurrentRaycast.gameObject;
        // A press on a control inside the panel, such as a button or input field, cancels the drag
        // so that control keeps its own interaction.
        if (pressed_object != null && pressed_object != gameObject && pressed_object.transform.IsChildOf(transform) && !IsDraggableChild(pressed_object))
            return;
        
        GameObject current_raycast_object = data.pointerCurrentRaycast.gameObject;
        
        // Eğer raycast hit yapmadıysa sürüklemeyi başlatma
        if (current_raycast_object == null)
            return;
        
        // PanelBase'in kendisine tıklanmış mı? (arka plan panel image)
        // Bu en güvenli kontrol - PanelBase'in kendi Image component'ine tıklandı mı?
        if (current_raycast_object == gameObject)
        {
            // PanelBase'in kendi Image component'ine tıklandı mı?
            Image panel_image = current_raycast_object.GetComponent<Image>();
            if (panel_image != null && panel_image == dragImage)
            {
                // PanelBase'in kendisine tıklanmış, drag başlat
                isDragging = true;
                originalPanelLocalPosition = rectTransform.localPosition;
                // Canvas'ın Transform'ını kullan - Camera referansı yerine
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    canvas.transform as RectTransform,
                    data.position,
                    data.pressEventCamera,
                    out originalLocalPointerPosition);
                BringToFront();
                return;
            }
        }
        
        // Raycast objesi PanelBase'in child'ı mı ve sürüklenebilir çocuk mu?
        if (current_raycast_object.transform.IsChildOf(transform) && IsDraggableChild(current_raycast_object))
        {
            isDragging = true;
            originalPanelLocalPosition = rectTransform.localPosition;
            // Canvas'ın Transform'ını kullan - Camera referansı yerine
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvas.transform as RectTransform,
                data.position,
                data.pressEventCamera,
                out originalLocalPointerPosition);
            BringToFront();
        }
    }

    public virtual void BringToFront()
    {
        if (maxZIndexPanelsTransform == null)
        {
            FindMaxZIndexPanels();
        }

        // Eğer maxZIndexPanels varsa, onun hemen altını hedefle (böylece ___MaxZIndexPanels her zaman en üstte kalır)
        if (originalSiblingIndex == -1)
        {
            originalSiblingIndex = transform.GetSiblingIndex();
        }
        // When the marker shares this panel's parent, the panel moves directly beneath the
        // marker; otherwise it becomes the last sibling.
        if(maxZIndexPanelsTransform != null && maxZIndexPanelsTransform.parent == transform.parent)
        {
            int maxZIndexPanelSiblingIndex = maxZIndexPanelsTransform.GetSiblingIndex();
            if (transform.GetSiblingIndex() < maxZIndexPanelSiblingIndex)
                maxZIndexPanelSiblingIndex--;
            transform.SetSiblingIndex(maxZIndexPanelSiblingIndex);
        }
        else transform.SetAsLastSibling();
    }

    /// <summary>
    /// Places this panel in front of another sibling. It first keeps the other panel below the
    /// marker, then calls BringToFront, and finally sets the index directly if the panel is still
    /// not above.
    /// </summary>
    public void BringToFrontAbove(Transform other)
    {
        if (maxZIndexPanelsTransform == null)
            FindMaxZIndexPanels();

        // This step applies only when other is a different sibling under the same parent and the
        // marker shares that parent too.
        if (other != null
            && other.parent == transform.parent
            && other != transform
            && maxZIndexPanelsTransform != null
            && maxZIndexPanelsTransform.parent == transform.parent)
        {
            int maxSiblingIndex = maxZIndexPanelsTransform.GetSiblingIndex();
            if (other.GetSiblingIndex() >= maxSiblingIndex)
                other.SetSiblingIndex(Mathf.Max(0, maxSiblingIndex - 1));
        }

        BringToFront();

        if (other == null || other.parent != transform.parent || other == transform)
            return;
        // The panel is already above other, so no further reordering is needed.
        if (transform.GetSiblingIndex() > other.GetSiblingIndex())
            return;

        if (maxZIndexPanelsTransform != null && maxZIndexPanelsTransform.parent == transform.parent)
        {
            int maxSiblingIndex = maxZIndexPanelsTransform.GetSiblingIndex();
            other.SetSiblingIndex(Mathf.Max(0, maxSiblingIndex - 1));
            BringToFront();
            if (transform.GetSiblingIndex() > other.GetSiblingIndex())
                return;
        }

        // As a last resort the panel is placed at the index right after other.
        transform.SetSiblingIndex(other.GetSiblingIndex() + 1);
    }
    
    // Child'ın sürüklenebilir olup olmadığını kontrol et
    bool IsDraggableChild(GameObject obj)
    {
        // Kendisi veya parent'lardan biri ButtonClose veya başka bir UI component ise sürüklenemez
        Transform current = obj.transform;
        // Walks from the hit object up to the panel root, stopping before the root. Any
        // ButtonClose, Button, legacy or TMP input field, Toggle, Scrollbar or ScrollRect on the
        // way makes the object non-draggable. An object outside the panel walks up to null and is
        // treated as draggable.
        while(current != null && current != transform)
        {
            if (current.GetComponent<ButtonClose>() != null ||
                current.GetComponent<Button>() != null ||
                current.GetComponent<InputField>() != null ||
                current.GetComponent<TMPro.TMP_InputField>() != null ||
                current.GetComponent<Toggle>() != null ||
                current.GetComponent<Scrollbar>() != null ||
                current.GetComponent<ScrollRect>() != null)
            {
                return false;
            }
            current = current.parent;
        }
        
        return true; // Sürüklenebilir
    }


    // Sürükleme işlemlerinde
    public void OnDrag(PointerEventData data)
    {
        // isDragging is set only when OnBeginDrag accepted the drag, so drags that start on
        // controls never move the panel.
        if (!isDraggable || !isDragging)
            return;

        Vector2 localPointerPosition;
        // Canvas'ın Transform'ını kullan - Camera referansı yerine
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.transform as RectTransform,
            data.position,
            data.pressEventCamera,
            out localPointerPosition))
        {
            // Başlangıç pozisyonundan ne kadar hareket ettiğimizi hesapla
            Vector3 pointerDelta = localPointerPosition - originalLocalPointerPosition;
            rectTransform.localPosition = originalPanelLocalPosition + pointerDelta;
        }
    }

    // Sürükleme işlemi bittiğinde
    public void OnEndDrag(PointerEventData eventData)
    {
        // The flag is cleared even if dragging was disabled mid-drag.
        isDragging = false;
    }

    public void DisableDraggable()
    {
        // Disabling stops new drags and also stops movement of a drag already in progress, because
        // OnDrag checks this flag.
        isDraggable = false;
    }

    public void EnableDraggable()
    {
        isDraggable = true;
    }

     // Ekranın merkezine hareket ettirme
     public void MoveToScreenCenter()
     {
         // Both fields are assigned in Awake, so a call made before Awake does nothing.
         if (rectTransform == null || canvas == null)
             return;
 
         // Canvas'ın RectTransform'ı var mı kontrol et
         RectTransform canvasRect = canvas.GetComponent<RectTransform>();
         if (canvasRect == null)
             return; // Canvas'ın RectTransform'ı yoksa çık
 
         // Panelin pozisyonunu doğrudan lokal olarak 0,0 yap yani çocuk oldugu UiInterface un RectTransform inin 0,0 a denk gelmesini sağlıyoruz, böylelikle ekranın tam ortasında oluyor.
         rectTransform.localPosition = Vector3.zero;
     }

    // Veri resize yapma
    public void OnResize(Vector2 deltaSize, Vector3 deltaPosition = default(Vector3))
    {
        if (rectTransform == null)
            return;
    
        // Yeni boyut hesabı
        Vector2 newSize = rectTransform.sizeDelta + deltaSize;
    
        // Minimum boyutlar
        float minWidth = 200f;
        float minHeight = 150f;
    
        // Boyutları sınırla
        newSize.x = Mathf.Max(newSize.x, minWidth);
        newSize.y = Mathf.Max(newSize.y, minHeight);
    
        // Boyutu güncelle
        rectTransform.sizeDelta = newSize;
        
        // Pozisyonu da güncelle (varsa)
        if (deltaPosition != Vector3.zero)
        {
            // The default argument is zero, so a caller that omits it only resizes the panel.
            rectTransform.localPosition += deltaPosition;
        }
    }
}

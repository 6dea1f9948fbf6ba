using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Decoration placed by a player; in editor mode it can be dragged with the mouse or the move
/// button, rotated, snapped into a sticky decoration collider and confirmed to the server.
/// </summary>
public class StickyDecorationPrefab : MonoBehaviour
{
    public GameObject goStickyDecoration;
    public GameObject goConfirmPositionButton;
    public GameObject goRotateButton;
    public GameObject goIndicator;
    public GameObject goMoveButton;
    
    
    private string decorationId;
    private int spriteId;
    private string username;
    private System.DateTime? placedDate;
    private bool isDragEnabled = false;
    private bool isDragging = false;
    private Vector3 offset;
    private Camera mainCamera;
    private Collider2D myCollider;
    private bool isRotateButtonPressed = false;
    private float lastRotationTime = 0f;
    private float buttonPressStartTime = 0f;
    private bool hasRotatedWhileHeld = false;
    private bool isEditorEnabled = false;
    /// <summary>
    /// A held rotate button turns 9 degrees every 0.1 s, about 90 degrees per second; a press
    /// shorter than 0.1 s that never rotated turns 45 degrees.
    /// </summary>
    private const float ROTATION_INTERVAL = 0.1f;
    private const float MIN_CLICK_TIME = 0.1f;
    private const float ROTATION_AMOUNT_CLICK = 45f;
    private const float ROTATION_AMOUNT_HOLD = 9f;
    
    private bool isMouseOver = false;

    private void Start()
    {
        // Get the main camera
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            mainCamera = FindFirstObjectByType<Camera>();
        }

        // Get the Collider2D component for drag and drop - chercher sur l'objet et ses enfants
        myCollider = GetComponent<Collider2D>();
        if (myCollider == null)
        {
            myCollider = GetComponentInChildren<Collider2D>();
        }
        
        // Vérification de sécurité
        if (myCollider == null)
        {
            Debug.LogWarning("StickyDecorationPrefab: Aucun Collider2D trouvé! Le drag and drop ne fonctionnera pas. Ajoutez un PolygonCollider2D ou BoxCollider2D.");
        }
        else if (!myCollider.enabled)
        {
            Debug.LogWarning("StickyDecorationPrefab: Le Collider2D est désactivé! Le drag and drop ne fonctionnera pas.");
        }
        else
        {
            Debug.Log($"StickyDecorationPrefab: Collider2D trouvé et activé: {myCollider.GetType().Name}");
        }

        // Rotation needs press and release events, not onClick, to tell a hold from a click.
        if (goRotateButton != null && goRotateButton.GetComponentInChildren<Button>() != null)
        {
            // Add EventTrigger component for PointerDown/PointerUp events
            EventTrigger eventTrigger = goRotateButton.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = goRotateButton.AddComponent<EventTrigger>();
            }

            // PointerDown event
            EventTrigger.Entry pointerDownEntry = new EventTrigger.Entry();
            pointerDownEntry.eventID = EventTriggerType.PointerDown;
            pointerDownEntry.callback.AddListener((data) => { OnRotateButtonDown(); });
            eventTrigger.triggers.Add(pointerDownEntry);

            // PointerUp event
            EventTrigger.Entry pointerUpEntry = new EventTrigger.Entry();
            pointerUpEntry.eventID = EventTriggerType.PointerUp;
            pointerUpEntry.callback.AddListener((data) => { OnRotateButtonUp(); });
            eventTrigger.triggers.Add(pointerUpEntry);

            // Also handle PointerExit to be safe
            EventTrigger.Entry pointerExitEntry = new EventTrigger.Entry();
            // Leaving the button counts as a release, so the decoration stops rotating if the
            // pointer slides off while held.
            pointerExitEntry.eventID = EventTriggerType.PointerExit;
            pointerExitEntry.callback.AddListener((data) => { OnRotateButtonUp(); });
            eventTrigger.triggers.Add(pointerExitEntry);
        }

        // Setup confirm position button
        if (goConfirmPositionButton != null)
        {
            Button confirmButton = goConfirmPositionButton.GetComponentInChildren<Button>();
            if (confirmButton != null)
            {
                confirmButton.onClick.AddListener(() => { OnConfirmPositionButtonClicked(); });
            }
        }

        // Setup move button with EventTrigger for PointerDown/PointerUp
        if (goMoveButton != null)
        {
            EventTrigger eventTrigger = goMoveButton.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = goMoveButton.AddComponent<EventTrigger>();
            }

            // PointerDown event - start dragging
            EventTrigger.Entry pointerDownEntry = new EventTrigger.Entry();
            pointerDownEntry.eventID = EventTriggerType.PointerDown;
            pointerDownEntry.callback.AddListener((data) => { OnMoveButtonDown(); });
            eventTrigger.triggers.Add(pointerDownEntry);

            // PointerUp event - stop dragging
            EventTrigger.Entry pointerUpEntry = new EventTrigger.Entry();
            pointerUpEntry.eventID = EventTriggerType.PointerUp;
            pointerUpEntry.callback.AddListener((data) => { OnMoveButtonUp(); });
            eventTrigger.triggers.Add(pointerUpEntry);
        }
    }

    /// <summary>
    /// goConfirmPositionButton, goRotateButton and goIndicator must be assigned; only goMoveButton
    /// may be null here.
    /// </summary>
    public void SetEditorModeEnabled(bool isEditorEnabled)
    {
        bool wasEditorEnabled = this.isEditorEnabled;
        this.isEditorEnabled = isEditorEnabled;
        
        if (isEditorEnabled)
        {
            // Collider display is switched for every sticky decoration collider, not only this
            // one.
            StickyDecorationCollider.ShowAllStickyDecorationColliders(true);
            goConfirmPositionButton.SetActive(true);
            goRotateButton.SetActive(true);
            goIndicator.SetActive(true);
            if (goMoveButton != null)
            {
                goMoveButton.SetActive(true);
            }
            SetDragEnabled(true);
        }
        else
        {
            if (wasEditorEnabled)
            {
                StickyDecorationCollider.ShowAllStickyDecorationColliders(false);
            }
            goConfirmPositionButton.SetActive(false);
            goRotateButton.SetActive(false);
            goIndicator.SetActive(false);
            if (goMoveButton != null)
            {
                goMoveButton.SetActive(false);
            }
            SetDragEnabled(false);
        }
    }

    /// <summary>
    /// The id passed in is replaced by one derived from sprite, position, user and rotation, so the
    /// same placement data always gives the same id, the one RemoveStickyDecoration matches
    /// against.
    /// </summary>
    public void Setup(string id, int spriteId, float x, float y, string username, float rotation = 0f, System.DateTime? placedDate = null)
    {
        decorationId = id;
        decorationId = CTSCharacterPlaceStickyDecoration.GeneratePredictableUuidFromData(new CTSCharacterPlaceStickyDecoration()
        {
            spriteId = spriteId,
            x = x,
            y = y,
            username = username,
            rotation = rotation,
        });
        this.spriteId = spriteId;
        this.username = username;
        // Missing date falls back to now, so the tooltip always has a date row for decorations set
        // up here.
        this.placedDate = placedDate ?? System.DateTime.UtcNow;

        // Set the position
        transform.position = new Vector3(x, y, 0f);
        
        // Appliquer la rotation au goStickyDecoration (ou à l'objet lui-même si goStickyDecoration n'existe pas)
        if (goStickyDecoration != null)
        {
            // Rotation goes on the sprite child when present, leaving the root unrotated so drag
            // and snap work on an unrotated position.
            goStickyDecoration.transform.rotation = Quaternion.Euler(0f, 0f, rotation);
        }
        else
        {
            transform.rotation = Quaternion.Euler(0f, 0f, rotation);
        }

        // Get the sprite renderer and set the sprite
        if (goStickyDecoration != null)
        {
            SpriteRenderer spriteRenderer = goStickyDecoration.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                // Get sprite from InventoryItemsManager using itemType="resource" and itemId=spriteId
                Sprite sprite = InventoryItemsManager.GetSpriteByTypeAndItemId("resource", spriteId);
                if (sprite != null)
                {
                    spriteRenderer.sprite = sprite;
                }
                else
                {
                    Debug.LogWarning($"StickyDecorationPrefab: Could not find sprite for decoration type 'decoration' with sprite ID {spriteId}");
                }
            }
            else
            {
                Debug.LogWarning($"StickyDecorationPrefab: goStickyDecoration does not have a SpriteRenderer component");
            }
        }
        else
        {
            Debug.LogWarning($"StickyDecorationPrefab: goStickyDecoration is not assigned");
        }
    }

    public string GetDecorationId()
    {
        return decorationId;
    }

    public int GetSpriteId()
    {
        return spriteId;
    }

    public string GetUsername()
    {
        return username;
    }
    
    /// <summary>
    /// Called every frame while hovered from Update, which keeps the tooltip following the cursor;
    /// nothing is shown when username is empty.
    /// </summary>
    private void OnMouseOver()
    {
        if (!string.IsNullOrEmpty(username))
            PanelTooltip.ShowText(
                TooltipStyle.JoinLines(
                    TooltipStyle.TitleLine("Decoration"),
                    TooltipStyle.Row("Placed by", username, "#7EC8FF"),
                    placedDate == null ? null : TooltipStyle.Row("On", placedDate.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm"), "#7A8494")
                ),
                TooltipPlacement.AboveCursor);
    }

    private void OnMouseExit() => PanelTooltip.HideMe();

    /// <summary>
    /// Hides the tooltip if the decoration is disabled or destroyed while hovered, since no exit
    /// would be detected afterwards.
    /// </summary>
    private void OnDisable()
    {
        if (isMouseOver)
        {
            isMouseOver = false;
            OnMouseExit();
        }
    }

    private void OnDestroy()
    {
        if (isMouseOver)
        {
            isMouseOver = false;
            OnMouseExit();
        }
    }
    
    /// <summary>
    /// The collider is looked up again rather than reading myCollider, because this can run from
    /// CreateStickyDecoration before Start has set it.
    /// </summary>
    public void SetDragEnabled(bool enabled)
    {
        isDragEnabled = enabled;
        Debug.Log($"StickyDecorationPrefab: SetDragEnabled({enabled})");
        
        // Vérifier que le collider existe quand on active le drag
        Collider2D col = GetComponent<Collider2D>();
        if (col == null)
        {
            col = GetComponentInChildren<Collider2D>();
        }
        
        if (enabled && col == null)
        {
            Debug.LogError("StickyDecorationPrefab: SetDragEnabled(true) mais aucun Collider2D trouvé! Le drag ne fonctionnera pas.");
        }
    }
    
    /// <summary>
    /// Snap this decoration to the closest point inside any sticky decoration collider.
    /// </summary>
    private void SnapToClosestCollider()
    {
        Vector2 snappedPosition = StickyDecorationCollider.GetClosestPointInsideAnyCollider(
            new Vector2(transform.position.x, transform.position.y)
        );
        
        transform.position = new Vector3(snappedPosition.x, snappedPosition.y, transform.position.z);
    }
    
    /// <summary>
    /// Offset keeps the grab point under the cursor, so the decoration does not jump its centre to
    /// the mouse. A camera at the same z as the object would give distance 0 and project every
    /// point onto the camera, so 10 is used instead.
    /// </summary>
    private void BeginDragFromMouse()
    {
        if (!isDragEnabled || isDragging || mainCamera == null)
        {
            return;
        }
        
        isDragging = true;
        
        float distance = Mathf.Abs(mainCamera.transform.position.z - transform.position.z);
        if (distance == 0f)
        {
            distance = 10f;
        }
        
        Vector3 mouseWorldPos = mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, distance));
        mouseWorldPos.z = transform.position.z;
        offset = transform.position - mouseWorldPos;
        
        Debug.Log($"StickyDecorationPrefab: Drag started. Offset: {offset}");
    }

    private void ContinueDragFromMouse()
    {
        if (!isDragEnabled || !isDragging || mainCamera == null)
        {
            return;
        }
        
        float distance = Mathf.Abs(mainCamera.transform.position.z - transform.position.z);
        if (distance == 0f)
        {
            distance = 10f;
        }
        
        Vector3 mouseWorldPos = mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, distance));
        mouseWorldPos.z = transform.position.z;
        
        transform.position = mouseWorldPos + offset;
    }
    
    /// <summary>
    /// Snapping happens only on release, so the decoration can move freely while dragged and ends
    /// inside a valid area.
    /// </summary>
    private void EndDrag()
    {
        if (!isDragging)
        {
            return;
        }
        
        isDragging = false;
        
        SnapToClosestCollider();
        
        Debug.Log($"StickyDecorationPrefab: Drag ended");
    }
    
    private void OnMouseDown()
    {
        Debug.Log($"StickyDecorationPrefab OnMouseDown - isDragEnabled: {isDragEnabled}, isDragging: {isDragging}");
        BeginDragFromMouse();
    }
    
    private void OnMouseDrag()
    {
        ContinueDragFromMouse();
    }
    
    private void OnMouseUp()
    {
        EndDrag();
    }
    
    /// <summary>
    /// Mouse position is projected at the near clip plane with z forced to 0; OverlapPoint only
    /// uses x and y, so the depth makes no difference to the hit test.
    /// </summary>
    private void Update()
    {
        // NOUVEAU: Détection du hover via Collider2D (car OnMouseOver() ne fonctionne pas avec Colliders 2D)
        if (myCollider != null && myCollider.enabled && mainCamera != null)
        {
            // Convertir la position de la souris en position monde
            Vector3 mouseWorldPos = mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, mainCamera.nearClipPlane));
            mouseWorldPos.z = 0; // Collider 2D ignore généralement le Z
            
            bool mouseIsOverCollider = myCollider.OverlapPoint(mouseWorldPos);
            
            if (mouseIsOverCollider && !isMouseOver)
            {
                isMouseOver = true;
                OnMouseOver();
            }
            else if (!mouseIsOverCollider && isMouseOver)
            {
                isMouseOver = false;
                OnMouseExit();
            }
            else if (mouseIsOverCollider && isMouseOver)
            {
                // On continue d'afficher le tooltip tant que la souris est dessus (pour mettre à jour la position)
                OnMouseOver();
            }
        }
        
        // NOUVEAU: Workaround pour OnMouseDown() qui ne fonctionne pas avec Colliders 2D
        // Détection du click directement si pas déjà en drag
        if (isDragEnabled && !isDragging && Input.GetMouseButtonDown(0))
        {
            // Vérifier si la souris est sur ce collider
            if (myCollider != null && myCollider.enabled)
            {
                // Convertir la position de la souris en position monde
                Vector3 mouseWorldPos = mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, mainCamera.nearClipPlane));
                mouseWorldPos.z = 0; // Collider 2D ignore généralement le Z
                
                if (myCollider.OverlapPoint(mouseWorldPos))
                {
                    Debug.Log("StickyDecorationPrefab: Click détecté via Update() - démarrage du drag");
                    BeginDragFromMouse();
                }
            }
        }
        
        // Handle continuous dragging - workaround pour OnMouseDrag() qui ne fonctionne pas en 2D
        if (isDragEnabled && isDragging && Input.GetMouseButton(0))
        {
            if (mainCamera != null)
            {
                ContinueDragFromMouse();
            }
        }
        
        // Fallback: End drag if mouse button is released (backup in case OnMouseUp doesn't fire)
        if (isDragging && Input.GetMouseButtonUp(0))
        {
            EndDrag();
        }
        
        // Handle continuous rotation when rotate button is pressed
        if (isRotateButtonPressed && Time.time - lastRotationTime >= ROTATION_INTERVAL)
        {
            RotateDecoration(ROTATION_AMOUNT_HOLD);
            hasRotatedWhileHeld = true;
            lastRotationTime = Time.time;
        }
    }
    
    private void OnRotateButtonDown()
    {
        isRotateButtonPressed = true;
        hasRotatedWhileHeld = false;
        buttonPressStartTime = Time.time;
        lastRotationTime = Time.time;
    }
    
    private void OnRotateButtonUp()
    {
        isRotateButtonPressed = false;
        
        // Apply 45° rotation if it was a click (short press)
        float pressDuration = Time.time - buttonPressStartTime;
        // A press that already rotated while held does not add 45 degrees on release.
        if (!hasRotatedWhileHeld && pressDuration < MIN_CLICK_TIME)
        {
            RotateDecoration(ROTATION_AMOUNT_CLICK);
        }
    }
    
    private void OnMoveButtonDown()
    {
        // Start dragging when move button is pressed
        BeginDragFromMouse();
    }
    
    private void OnMoveButtonUp()
    {
        // Stop dragging when move button is released
        EndDrag();
    }
    
    private void RotateDecoration(float rotationAmount)
    {
        // Appliquer la rotation au goStickyDecoration (ou à l'objet lui-même si goStickyDecoration n'existe pas)
        if (goStickyDecoration != null)
        {
            goStickyDecoration.transform.Rotate(0f, 0f, rotationAmount);
        }
        else
        {
            // Fallback sur l'objet lui-même si goStickyDecoration n'est pas assigné
            transform.Rotate(0f, 0f, rotationAmount);
        }
    }
    
    /// <summary>
    /// The local instance is destroyed right after sending; the confirmed decoration appears only
    /// when the server sends the data back.
    /// </summary>
    private void OnConfirmPositionButtonClicked()
    {
        // Get current position and rotation
        float x = transform.position.x;
        float y = transform.position.y;
        
        // Get rotation from the decoration sprite GameObject (if available) or use the prefab's rotation
        float rotation = 0f;
        if (goStickyDecoration != null)
        {
            // eulerAngles.z is in 0 to 360, so a rotation of -45 is sent as 315.
            rotation = goStickyDecoration.transform.eulerAngles.z;
        }
        else
        {
            rotation = transform.eulerAngles.z;
        }
        
        // Send update to server
        Engine.Main.SendClass(new CTSCharacterPlaceStickyDecoration()
        {
            spriteId = spriteId,
            x = x,
            y = y,
            rotation = rotation,
            username = username
        });
        
        // Disable editor mode
        SetEditorModeEnabled(false);
        
        // Destroy this prefab instance (it will be recreated when data comes back from server)
        Destroy(gameObject);
    }
    /// <summary>
    /// Static helper method to create a StickyDecorationPrefab instance
    /// </summary>
    public static GameObject CreateStickyDecoration(string decorationId, int spriteId, float x, float y, string username = "", float rotation = 0f, System.DateTime? placedDate = null)
    {
        if (RessourcesManager.Main.StickyDecorationPrefab == null)
        {
            Debug.LogWarning("StickyDecorationPrefab is not assigned in RessourcesManager");
            return null;
        }
        
        GameObject go = UnityEngine.Object.Instantiate(RessourcesManager.Main.StickyDecorationPrefab);
        
        // Setup the StickyDecorationPrefab component
        StickyDecorationPrefab stickyDecorationPrefab = go.GetComponentInChildren<StickyDecorationPrefab>();
        if (stickyDecorationPrefab != null)
        {
            stickyDecorationPrefab.Setup(decorationId, spriteId, x, y, username, rotation, placedDate);
            // Désactiver le mode éditeur par défaut (il sera activé uniquement pour les nouveaux placements)
            stickyDecorationPrefab.SetEditorModeEnabled(false);
        }
        else
        {
            Debug.LogWarning("StickyDecorationPrefab component not found on instantiated prefab");
            UnityEngine.Object.Destroy(go);
        }
        
        return go;
    }
    
    /// <summary>
    /// Remove a sticky decoration by its decorationId
    /// </summary>
    public static void RemoveStickyDecoration(string decorationId)
    {
        // Use FindObjectsByType instead of obsolete FindObjectsOfType
        StickyDecorationPrefab[] prefabs = UnityEngine.Object.FindObjectsByType<StickyDecorationPrefab>();
        
        foreach (StickyDecorationPrefab prefab in prefabs)
        {
            if (prefab.GetDecorationId() == decorationId)
            {
                UnityEngine.Object.Destroy(prefab.gameObject);
                return;
            }
        }
    }
}

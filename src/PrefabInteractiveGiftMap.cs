using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gift that the local player can open when standing within 0.5 units, either by the on-screen
/// button, the touch action or the E key; opening only sends the interaction to the server.
/// </summary>
public class PrefabInteractiveGiftMap : RoomServerPrefab
{
    bool IsGrounded = false;
    bool isAvailable = false;
    bool isTouchShown = false;
    public GameObject goCanvas;
    public GameObject goButtonGet;

    private void Start()
    {
        StartCoroutine(IEStartCheckingIsGrounded());

        goButtonGet.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
            TryOpenGift();
        });
    }

    /// <summary>
    /// Awake runs before Start, so the gift is marked available before the first Update can show
    /// the button.
    /// </summary>
    private void Awake()
    {
        isAvailable = true;
    }

    private void Update()
    {
        // Touch action, canvas and button are hidden whenever the player is out of range or the
        // gift is unavailable, so they never stay visible after walking away.
        if (isMyCharacterNearBy(0.5f))
        {
            if (isAvailable)
            {
                CanvasInterface.Instance?.ShowTouchMain(TryOpenGift);
                isTouchShown = true;
                goCanvas.SetActive(true);
                goButtonGet.SetActive(true);

                // E is ignored while a writable field has focus, so typing the letter in chat does
                // not open the gift.
                if (!CanvasInterface.IsSelectedInWritableArea() && Input.GetKeyDown(KeyCode.E))
                {
                    goButtonGet.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                }
            }
            else
            {
                CanvasInterface.Instance?.HideTouchMain();
                goCanvas.SetActive(false);
                goButtonGet.SetActive(false);
            }
        }
        else
        {
            if (isTouchShown)
            {
                CanvasInterface.Instance?.HideTouchMain();
                isTouchShown = false;
            }
            goCanvas.SetActive(false);
            goButtonGet.SetActive(false);
        }
    }

    /// <summary>
    /// Returns true only when the interaction was sent; guests go through the restricted flow and
    /// get focus given back to the game view instead.
    /// </summary>
    private bool TryOpenGift()
    {
        if (isAvailable) {
            if (!Engine.Main.IsMyPlayerGuestAndTriggerRestrictedFlowIfTrue())
            {
                MyCharacterInteracts();
                return true;
            }
            else
            {
                // Cas où le personnage n'a pas le droit d'ouvrir : remettre la priorité sur le clic de la souris à gauche
                // pour que le joueur puisse déplacer un baril ou autre objet en priorité
                Engine.Main.FocusGameView();
            }
        }

        return false;
    }

    private void FixedUpdate()
    {
    }

    /// <summary>
    /// Physics runs for two seconds after spawn so the gift can settle, then the Rigidbody2D stops
    /// simulating and the object stays put.
    /// </summary>
    IEnumerator IEStartCheckingIsGrounded() {

        // Deux secondes d'attente car l'objet peut exhiber des comportement bizares au chargement de la map
        yield return new WaitForSeconds(2.0f);

        // Désactiver la simulation physique de l'objet
        GetComponentInChildren<Rigidbody2D>().simulated = false;
    }
}

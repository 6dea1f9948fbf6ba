/*
 * Asks how many of one inventory item to remove. ShowWithItem opens the dialog, clears the input
 * and rebinds all listeners. Every edit runs validation, which clamps the number to the item's
 * quantity and shows the confirm button only for 1 up to that quantity. Confirm sends a removal
 * request to the server, closes the dialog, refreshes the inventory panel and subtracts the
 * quantity locally.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuantityItemSelectionPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, before any Start runs.
    /// </summary>
    public static QuantityItemSelectionPanel Instance;

    public GameObject goMainContainer;
    public GameObject goQuantityInputField;
    public GameObject goConfirmButton;
    public GameObject goCancelButton;
    //====================================================================================================
    private GdbCharacterInventoryItem currentDisplayedItem;
    //====================================================================================================
    private void Awake()
    {
        Instance = this;
        // Hiding in Awake keeps the dialog closed from the first frame; goMainContainer must be
        // assigned.
        Hide();
    }
    //====================================================================================================
    private void Start()
    {
    }
    //====================================================================================================
    public void Hide()
    {
        // Only the container is deactivated, so this component and Instance stay usable while
        // closed.
        goMainContainer.SetActive(false);
    }
    //====================================================================================================
    public void ShowWithItem(GdbCharacterInventoryItem item)
    {
        goMainContainer.SetActive(true);
        currentDisplayedItem = item;

        // Réinitialiser l'input field et ses listeners
        InputField inputField = goQuantityInputField.GetComponentInChildren<InputField>();
        inputField.text = "";
        // IntegerNumber allows a leading minus, so negative values reach validation, which keeps
        // confirm hidden for them.
        inputField.contentType = InputField.ContentType.IntegerNumber;
        // Listeners are cleared before adding, because each open would otherwise add another
        // handler to the same field.
        inputField.onValueChanged.RemoveAllListeners();
        inputField.onValueChanged.AddListener((string value) => ValidateAndCorrectInput());
        inputField.onEndEdit.RemoveAllListeners();
        inputField.onEndEdit.AddListener((string value) => ValidateAndCorrectInput());

        // Réinitialiser les boutons et leurs listeners
        Button confirmButton = goConfirmButton.GetComponentInChildren<Button>(true);
        Button cancelButton = goCancelButton.GetComponentInChildren<Button>();
        confirmButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(() => OnConfirmButtonClicked());
        cancelButton.onClick.AddListener(() => Hide());

        // Désactiver initialement le bouton de confirmation
        goConfirmButton.SetActive(false);

        // Focus sur l'input field pour feedback immédiat
        inputField.ActivateInputField();
    }
    //====================================================================================================
    private void ValidateAndCorrectInput()
    {
        // With no item there is no maximum to check against, so confirm stays hidden.
        if (currentDisplayedItem == null)
        {
            goConfirmButton.SetActive(false);
            return;
        }

        InputField inputField = goQuantityInputField.GetComponentInChildren<InputField>();
        string inputText = inputField.text;

        if (string.IsNullOrEmpty(inputText))
        {
            goConfirmButton.SetActive(false);
            return;
        }

        // TryParse also fails on numbers too large for int, such as "99999999999".
        if (!int.TryParse(inputText, out int currentQuantity))
        {
            goConfirmButton.SetActive(false);
            return;
        }

        int maxQuantity = currentDisplayedItem.quantity;
        bool inputCorrected = false;

        // Corriger si la quantité dépasse le maximum
        if (currentQuantity > maxQuantity)
        {
            currentQuantity = maxQuantity;
            inputCorrected = true;
        }

        if (inputCorrected)
        {
            inputField.text = currentQuantity.ToString();
        }

        // Activer le bouton de confirmation uniquement si la quantité est valide (> 0 et <= max)
        if (currentQuantity > 0 && currentQuantity <= maxQuantity)
        {
            goConfirmButton.SetActive(true);
        }
        else
        {
            goConfirmButton.SetActive(false);
        }
    }
    //====================================================================================================
    private void OnConfirmButtonClicked()
    {
        InputField inputField = goQuantityInputField.GetComponentInChildren<InputField>();
        // Parse relies on confirm being visible only after validation accepted the text.
        int quantity = int.Parse(inputField.text);

        // envoyer au serveur pour retrait item de l'inventaire joueur.
        var gdbCharacterInventoryItem = new GdbCharacterInventoryItem
        {
            type = currentDisplayedItem.type,
            sprite_id = currentDisplayedItem.sprite_id,
            quantity = quantity,
            playername = Engine.GetAccount().playername
        };
        var objetASupprimerDansInventaire = new CTSManualRemoveInventoryItem
        {
            GdbCharacterInventoryItem = gdbCharacterInventoryItem
        };
        Engine.Main.SendClass(objetASupprimerDansInventaire);

        // ferme panel choix quantité de l'item à supprimer de l'inventaire.
        Hide();
        // raffraichi panel inventaire.
        PanelInventory.Instance?.Refresh();
        // currentDisplayedItem is still set here because Hide does not clear it; its sprite_id is
        // cast to the sprite enum for the local subtraction.
        Engine.GetAccount().RemoveInventoryItemFrontendOnly((EnumRessourcesSpriteId)currentDisplayedItem.sprite_id, quantity);

    }
    void Update()
    {
    }
}

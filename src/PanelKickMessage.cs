/*
 * Shows a disconnect message and a button that loads the "#Reload" scene. Start sets the default
 * text, labels and wires the button, and only then publishes Instance; SetMessage can later
 * replace the text with any translated message.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Panel that displays a message when the server disconnects the player.
/// </summary>
public class PanelKickMessage : MonoBehaviour
{
    public static PanelKickMessage Instance;

    public GameObject goKickMessage;
    public GameObject goReloadGameButton;

    void Start()
    {
        // Sets the default message first, so a later SetMessage call overrides it.
        SetMessage();


        // Setup reload button
        if (goReloadGameButton)
        {
            // The button label is passed through Translate.Get like the message.
            goReloadGameButton.GetComponentInChildren<Text>().text = Translate.Get("Reload");
            goReloadGameButton.GetComponent<Button>().onClick.AddListener(() => {
                SceneManager.LoadScene("#Reload");
            });
        }

        // Assigned only at the end of Start, so code reaching the panel through Instance cannot do
        // so before it is set up.
        Instance = this;
    }

    void Update()
    {

    }

    /// <summary>
    /// Null or empty text falls back to the default message; any other text is passed through
    /// Translate.Get before it is shown.
    /// </summary>
    public void SetMessage(string text = null)
    {
        if (text != null && text != "")
        {
            goKickMessage.GetComponentInChildren<Text>().text = Translate.Get(text);
        }
        else
        {
            goKickMessage.GetComponentInChildren<Text>().text = Translate.Get("Server disconnected you!");
        }
    }

}

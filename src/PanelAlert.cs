/*
 * Alert popup with one message text and two buttons, both of which only hide it. Start stores the
 * instance in the static Instance and on CanvasInterface, fills in filler message text, and sets
 * the translated button labels. ShowWithMessage replaces the text and then shows the panel.
 * Instance stays null until Start has run, so calls made earlier through Instance find nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelAlert : PanelBase
{
    public GameObject goButtonPrimary;
    public GameObject goButtonSecondary;
    public GameObject goAlertMessage;
    public static PanelAlert Instance;

    void Start()
    {
        Instance = this;
        CanvasInterface.Instance.panelAlert = this;

        if (goAlertMessage)
        {
            Text msgText = goAlertMessage.GetComponent<Text>();
            // This filler text stays visible only until ShowWithMessage writes a real message.
            msgText.text = Translate.Get("Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua.");
        }

        if (goButtonPrimary)
        {
            // Configürasyonu ekle
            Text primaryButtonText = goButtonPrimary.GetComponentInChildren<Text>();
            primaryButtonText.text = Translate.Get("Ok");
            Button primaryButton = goButtonPrimary.GetComponent<Button>();
            // Both buttons close the alert, and neither one reports which was pressed.
            primaryButton.onClick.AddListener(delegate() {
                Hide();
            });

        }
        
        if (goButtonSecondary)
        {
            // Configürasyonu ekle
            UnityEngine.UI.Text secondaryButtonText = goButtonSecondary.GetComponentInChildren<UnityEngine.UI.Text>();
            secondaryButtonText.text = Translate.Get("Close");
            UnityEngine.UI.Button secondaryButton = goButtonSecondary.GetComponent<UnityEngine.UI.Button>();
            secondaryButton.onClick.AddListener(delegate() {
                Hide();
            });
        }

    }

    void Update()
    {
    }

    public void ShowWithMessage(string message)
    {
        if (goAlertMessage)
        {
            UnityEngine.UI.Text msgText = goAlertMessage.GetComponent<UnityEngine.UI.Text>();
            // The message is written as given and is not passed through Translate, unlike the
            // button labels.
            msgText.text = message;
        }
        Show();
    }
}

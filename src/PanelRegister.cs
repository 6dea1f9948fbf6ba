/*
 * Localises the registration panel's gender toggle labels, input placeholders and button text
 * through Translate.Get at Start. It also registers the panel with CanvasInterface and records an
 * analytics event on each register click.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelRegister : PanelBase 
{
    public GameObject goToggleGenderSecret;
    public GameObject goToggleGenderBoy;
    public GameObject goToggleGenderGirl;

    public GameObject goInputFieldUsername;
    public GameObject goInputFieldMail;
    public GameObject goInputFieldPassword;
    
    public GameObject goButtonRegister;


    void Start()
    {
        // Start needs CanvasInterface.Instance and all seven assigned objects with their Text,
        // InputField and Button components; a missing one throws here.
        CanvasInterface.Instance.panelRegister = this;
        goToggleGenderSecret.GetComponentInChildren<Text>().text = Translate.Get("Secret");
        goToggleGenderBoy.GetComponentInChildren<Text>().text = Translate.Get("Boy");
        goToggleGenderGirl.GetComponentInChildren<Text>().text = Translate.Get("Girl");
        goInputFieldUsername.GetComponent<InputField>().placeholder.GetComponent<Text>().text = Translate.Get("Username");
        goInputFieldMail.GetComponent<InputField>().placeholder.GetComponent<Text>().text = Translate.Get("Mail");
        goInputFieldPassword.GetComponent<InputField>().placeholder.GetComponent<Text>().text = Translate.Get("Password");
        goButtonRegister.GetComponentInChildren<Text>().text = Translate.Get("Register");
        // This listener only records the click event.
        goButtonRegister.GetComponent<Button>().onClick.AddListener(delegate { GameAnalytics.Record("register_click"); });
    }

    void Update()
    {

    }
}

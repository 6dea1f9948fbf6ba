/*
 * Shows the intro screen with translated texts. On Accept, it registers the typed username with
 * the socket id appended, along with empty mail and password, and then hides itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelIntro : PanelBase
{
    public GameObject goTextIntro;
    public GameObject goTitleWelcome;
    public GameObject goPlaceHolderUsername;
    public GameObject goInputUsername;
    public GameObject goTextUsername;
    public GameObject goBtnAccept;

    // Start is called before the first frame update
    void Start()
    {
        this.Show();

        goTextIntro.GetComponent<Text>().text = Translate.Get("MESSAGE_INTRO");
        goTitleWelcome.GetComponent<Text>().text = Translate.Get("Welcome");
        goPlaceHolderUsername.GetComponent<Text>().text = Translate.Get("Username");
        goTextUsername.GetComponent<Text>().text = Translate.Get("Username");
        goBtnAccept.GetComponentInChildren<Text>().text = Translate.Get("Accept");

        // Start runs once and this is the only listener added, so each click sends exactly one
        // registration.
        goBtnAccept.GetComponent<Button>().onClick.AddListener(() =>
        {
            // An entry "Sam" is sent as "Sam_" followed by the socket uid from GetSocketUID, and
            // Gender is always 1.
            Engine.Main.SendClass(new CTSRegister() { Username = goInputUsername.GetComponent<InputField>().text + "_" + Engine.Main.GetSocketUID(), Gender = 1, Mail = "", Password = "" });
            this.Hide();
        });
    }

    // Update is called once per frame
    void Update()
    {

    }
}

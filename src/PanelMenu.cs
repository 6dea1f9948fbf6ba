/*
 * Sets up the menu panel's buttons in Start. The panel is hidden first, each button gets its label
 * from Translate.Get, and each gets a click handler: open the website, log out, quit, switch full
 * screen, or open settings. Logout empties the saved token, zeroes the JWT flag, sends the
 * intentional-disconnect notice and reloads the scene. The website and opener buttons are used
 * unconditionally, while the other buttons are wired only when assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelMenu : PanelBase
{
    public GameObject goButtonWebsite;
    public GameObject goButtonLogout;
    public GameObject goExternalButtonOpener;
    public GameObject goButtonQuit;
    public GameObject goButtonFullScreen;
    public GameObject goButtonSettings;

    void Start()
    {
        // The panel starts hidden, and the opener button's Toggle is what reveals it.
        Hide();

        goButtonWebsite.GetComponentInChildren<Text>().text = Translate.Get("Website");
        goButtonWebsite.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Falls back to "en" for the URL language when Engine.Main is null.
            Application.OpenURL(CommonSettings.BuildWebsiteHomeUrl(Engine.Main != null ? Engine.Main.GetLanguageString() : "en"));
            Hide();
        });

        // Unity objects test false when unassigned or destroyed, so a missing logout button is
        // simply skipped.
        if (goButtonLogout)
        {
            goButtonLogout.GetComponentInChildren<Text>().text = Translate.Get("Logout");
            goButtonLogout.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Both stored login values are cleared before the reload, so the reloaded scene no
                // longer holds the previous login.
                PlayerPrefs.SetString(Account.PLAYERPREFS_TOKEN_KEY, "");
                PlayerPrefs.SetInt(Account.PLAYERPREFS_WAS_LOGGED_IN_WITH_JWT_KEY, 0);
                // The disconnect is flagged as intentional before leaving, and this step is
                // skipped when Engine.Main is null.
                Engine.Main?.NotifyIntentionalDisconnect();
                UnityEngine.SceneManagement.SceneManager.LoadScene("#Reload");
            });
        }

        if (goButtonQuit)
        {
            goButtonQuit.GetComponentInChildren<Text>().text = Translate.Get("Quit");
            goButtonQuit.GetComponent<Button>().onClick.AddListener(() =>
            {
                Engine.Main?.NotifyIntentionalDisconnect();
                Application.Quit();
            });
        }

        if (goButtonFullScreen)
        {
            goButtonFullScreen.GetComponentInChildren<Text>().text = Translate.Get("FullScreen On/Off");
            goButtonFullScreen.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Any mode other than exclusive, windowed or borderless alike, switches to
                // exclusive; only exclusive switches back to Windowed.
                bool toExclusive = Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen;
                if (toExclusive)
                {
                    Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
                }
                else
                {
                    Screen.fullScreenMode = FullScreenMode.Windowed;
                }
                // Persists the requested mode, since the change is applied only at the end of the frame.
                GameSettings.SetFullscreen(toExclusive, true);
            });
        }

        if (goButtonSettings)
        {
            var textSettings = goButtonSettings.GetComponentInChildren<Text>();
            if (textSettings != null)
            {
                textSettings.text = Translate.Get("Settings");
            }
            // Unlike the other buttons, the Button is searched for among children, so it may sit
            // below goButtonSettings.
            goButtonSettings.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                // EnsureExists runs before Instance is read; Instance is still null-checked.
                PanelSettings.EnsureExists();
                PanelSettings.Instance?.Toggle();
                Hide();
            });
        }

        goExternalButtonOpener.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            Toggle();
        });
    }

    void Update()
    {

    }
}

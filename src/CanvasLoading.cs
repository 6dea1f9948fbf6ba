/*
 * Drives the loading overlay as a static singleton. Awake stores the instance and fills the
 * translated "Loading..." message and the version label. Other code then goes through Instance to
 * call SetText, Show and Hide, which change the message and switch the Canvas component on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasLoading : MonoBehaviour {
    public static CanvasLoading Instance;
    public GameObject goMessage;
    public GameObject goTextVersion;
    public GameObject goLoadingIcon;
    public GameObject goDesktopKeyboardSchema;

    void Awake() {
        BootLog.Info("CanvasLoading.Awake begin");
        Instance = this;
        goMessage.GetComponent<Text>().text = Translate.Get("Loading...");
        // The "0.0000" format always prints four decimals, so a VERSION of 1.5 shows as "v1.5000".
        goTextVersion.GetComponent<Text>().text = "v" + CommonSettings.VERSION.ToString("0.0000");
        BootLog.Info("CanvasLoading.Awake end");
    }

    void Start() {

    }

    void Update() {

    }

    public void SetText(string str) {
        BootLog.Info("CanvasLoading.SetText: " + str);
        goMessage.GetComponent<Text>().text = Translate.Get(str);
    }

    /// <summary>
    /// An empty str leaves the current message in place. A non-empty str is shown as given, without
    /// the Translate lookup that SetText does. isLogoHidden hides the loading icon and the keyboard
    /// schema together.
    /// </summary>
    public void Show(string str = "", bool isLogoHidden = false) {
        GetComponent<Canvas>().enabled = true;

        if (goLoadingIcon) {
            goLoadingIcon.SetActive(!isLogoHidden);
        }

        if (goDesktopKeyboardSchema) {
            goDesktopKeyboardSchema.SetActive(!isLogoHidden);
        }

        if (str != "") {
            goMessage.GetComponent<Text>().text = str;
        }
    }

    public void Hide() {
        GetComponent<Canvas>().enabled = false;
    }
}

using UnityEngine;

/// <summary>
/// Shows the techtron cost and keyboard shortcut set in the inspector.
/// </summary>
public class ButtonActionTechtron : MonoBehaviour
{
    public UnityEngine.UI.Text goTechtronText;
    public UnityEngine.UI.Text goShortcutText;
    public int TechtronRequired;
    public KeyCode keyboardShortcut;

    // Use this for initialization
    void Start()
    {
        goTechtronText.text = TechtronRequired.ToString();
        goShortcutText.text = keyboardShortcut.ToString();
    }

    // Update is called once per frame
    void Update()
    {
    }
}

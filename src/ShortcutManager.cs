/*
 * Turns keyboard shortcuts into button clicks. Each call checks one key for the current frame. If
 * that key was pressed while the target object is active, it invokes onClick on the first Button
 * found in that object's children. Both helpers return early while a writable input area has
 * focus, so typing text never fires a shortcut.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShortcutManager : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

    public static void ListenForShortcutOnClick(GameObject goExternalGameObjectButton, KeyCode keyCodeShortcut) {

        //Do not listen to shortcut when there a input field ready for receiving text
        if (CanvasInterface.IsSelectedInWritableArea()){return;}

        //Listen for shortcut
        if(goExternalGameObjectButton&& goExternalGameObjectButton.activeSelf && Input.GetKeyDown(keyCodeShortcut)) {
            goExternalGameObjectButton.GetComponentInChildren<Button>().onClick.Invoke();
        }
    }
    static internal void ListenForShortcutTooltipSourceHandler()
    {
        // The scene search for handlers runs before the focus check, so it happens even on frames
        // that then return without doing anything.
        var all = GameObject.FindObjectsByType<TooltipSourceHandler>();

        //Do not listen to shortcut when there a input field ready for receiving text
        if (CanvasInterface.IsSelectedInWritableArea()) { return; }

        //Listen for shortcuts of tooltip source handlers
        foreach (TooltipSourceHandler item in all)
        {
            //Listen for shortcut
            if (item.gameObject && item.gameObject.activeSelf && Input.GetKeyDown(item.keyCodeShortcut))
            {
                item.gameObject.GetComponentInChildren<Button>().onClick.Invoke();
            }
        }
    }
}

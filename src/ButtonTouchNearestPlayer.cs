/*
 * A single clickable button that runs a callback supplied by the caller. Start publishes the
 * instance, hooks the click to onTouchFunction and hides the button. SetActionAndShow activates it
 * with a new callback and label, and Hide deactivates it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ButtonTouchNearestPlayer : MonoBehaviour
{
    public static ButtonTouchNearestPlayer Instance;
    public static Sprite iconUseHand;

    public Func<bool> onTouchFunction;

    // Use this for initialization
    void Start()
    {
        Instance = this;
        GetComponent<Button>().onClick.AddListener(delegate
        {
            onTouchFunction();
        });
        Hide();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetActionAndShow(Func<bool> myMethodName, string text = "", Sprite icon = null)
    {
        gameObject.SetActive(true);
        onTouchFunction = myMethodName;
        GetComponentInChildren<Text>().text = text;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Shows a line of text on this panel for ten seconds and then hides it, through one coroutine
 * whose handle is kept so that a newer message restarts the timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelGameSentenceAlert : PanelBase
{
    public static PanelGameSentenceAlert Instance = null;

    public GameObject goText;

    private Coroutine displayRoutine = null;

    void Start()
    {
        // Instance is only assigned here, so a caller that reaches it before this Start has run
        // finds it null.
        Instance = this;
        this.Hide();
    }

    void Update()
    {

    }

    public void DisplayText(string text)
    {
        // Each call stops any earlier coroutine still waiting, so the newer text has its 10 seconds.
        if (displayRoutine != null)
            StopCoroutine(displayRoutine);
        displayRoutine = StartCoroutine(IEDisplayText(text));
    }

    IEnumerator IEDisplayText(string text)
    {
        goText.GetComponentInChildren<TMPro.TextMeshProUGUI>().SetText(text);
        this.Show();
        yield return new WaitForSeconds(10);
        this.Hide();
    }
}

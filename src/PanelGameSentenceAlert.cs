using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelGameSentenceAlert : PanelBase
{
    public static PanelGameSentenceAlert Instance = null;

    public GameObject goText;

    void Start()
    {
        // Instance is set in Start rather than Awake, so it is null until this object's first
        // frame.
        Instance = this;
        this.Hide();
    }

    void Update()
    {

    }

    public void DisplayText(string text)
    {
        // Each call starts its own coroutine; an earlier one still waiting can hide the panel
        // before the newer text has had its 10 seconds.
        StartCoroutine(IEDisplayText(text));
    }

    IEnumerator IEDisplayText(string text)
    {
        goText.GetComponentInChildren<TMPro.TextMeshProUGUI>().SetText(text);
        this.Show();
        // The banner stays for 10 seconds of scaled time.
        yield return new WaitForSeconds(10);
        this.Hide();
    }
}

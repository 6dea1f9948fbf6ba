/*
 * Shows a jail notice with a real-time countdown and then a release button that asks
 * CanvasInterface to free the current player. DisplayJail starts the countdown coroutine, which
 * sets isDisplayingJail and shows the panel before its first wait. The flag stays set until the
 * release button is clicked or StopJail runs, so DisplayJail calls in between are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class PanelSpecialMapInfo : PanelBase
{
    public GameObject goMainButtonAdaptableSize;
    public GameObject goMainText;

    Coroutine coroutineJail;
    bool isDisplayingJail;
    private void Start () {
        CanvasInterface.Instance.panelSpecialMapInfo = this;
        Hide();
    }

    private void Update () {
    }


    public void DisplayJail(){
        if (!isDisplayingJail) {
            if (coroutineJail != null) StopCoroutine(coroutineJail);
            coroutineJail = StartCoroutine(IEDisplayJail());
        }
    }


    public void StopJail() {
        isDisplayingJail = false;
        Hide();
        if (coroutineJail != null) StopCoroutine(coroutineJail);
    }

    IEnumerator IEDisplayJail() {
        isDisplayingJail = true;
        Show();
        goMainButtonAdaptableSize.SetActive(false);
        int secondsToWait = 300; //pour le test on peut changer la valeur directement ici
        // WaitForSecondsRealtime ignores Time.timeScale, so the countdown keeps running while the
        // game is paused. With 300 seconds, the text reads 300 on the first pass and 1 on the
        // last.
        for (int i = 0; i < secondsToWait; i++) {
            if (goMainText) {
                goMainText.GetComponentInChildren<Text>().text = string.Format(Translate.Get("You are in jail, you must wait here for {0} seconds before making a release request."), (secondsToWait - i));
            }
            yield return new WaitForSecondsRealtime(1);
        }
        // The player name is read only once the wait ends, and the click handler below captures
        // that value.
        string username = Engine.GetAccount().playername;
        if (goMainText) {
            goMainText.GetComponentInChildren<Text>().text = Translate.Get("You can now make a release request.");
        }
        if (goMainButtonAdaptableSize) {
            goMainButtonAdaptableSize.SetActive(true);
            goMainButtonAdaptableSize.GetComponentInChildren<Text>().text = Translate.Get("Release");
            // Each finished run replaces the listener added by any earlier run on the same button.
            goMainButtonAdaptableSize.GetComponent<Button>().onClick.RemoveAllListeners();
            goMainButtonAdaptableSize.GetComponent<Button>().onClick.AddListener(delegate {
                CanvasInterface.Instance.FreeSomeone(username);
                goMainButtonAdaptableSize.SetActive(false);
                Hide();
                isDisplayingJail = false;
            });
        }
    }
}

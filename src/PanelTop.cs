/*
 * Registers itself as CanvasInterface.panelTop during Awake, keeps its techtron amount object
 * inactive, and starts hidden, with BootLog lines tracing each Awake step. SetTechtron also keeps
 * that object inactive.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class PanelTop : PanelBase
{
    public GameObject goTechtronAmount;
    protected override void Awake()
    {
        BootLog.Info("PanelTop.Awake begin");
        base.Awake();
        BootLog.Info("PanelTop → assign CanvasInterface.panelTop");
        CanvasInterface.Instance.panelTop = this;
        if (goTechtronAmount) goTechtronAmount.SetActive(false);
        Hide();
        BootLog.Info("PanelTop.Awake end");
    }

    void Start()
    {
    }

    void Update()
    {
        
    }

    internal void SetTechtron(int techtron) {
        if (goTechtronAmount) goTechtronAmount.SetActive(false);
    }
}

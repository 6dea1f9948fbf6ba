/*
 * Panel type derived from PanelBase whose own Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelKnowledges : PanelBase
{
    void Start()
    {
    }

    void Update()
    {

    }
}

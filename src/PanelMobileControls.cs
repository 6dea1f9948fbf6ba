/*
 * A MonoBehaviour with empty Start and Update callbacks, adding no behaviour.
 */
using UnityEngine;

public class PanelMobileControls : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}

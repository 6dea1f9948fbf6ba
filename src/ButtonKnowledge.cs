using DG.Tweening;
using System.Data.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Empty behaviour kept as a component on a button.
/// </summary>
public class ButtonKnowledge : MonoBehaviour
{
    private void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}

/*
 * At start, fills the two arrow labels with translated text for their keys, skipping any label
 * object that is not assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class PrefabDecorDirectionArrows : MonoBehaviour
{
    public GameObject goTextRight;
    public GameObject goTextLeft;
    public string textRight;
    public string textLeft;

    private void Start()
    {
        
        goTextRight?.GetComponentInChildren<TextMeshProUGUI>()?.SetText(Translate.Get(textRight));
        goTextLeft?.GetComponentInChildren<TextMeshProUGUI>()?.SetText(Translate.Get(textLeft));

    }

    private void Update()
    {

    }
}

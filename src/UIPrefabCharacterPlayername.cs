using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Empty placeholder; no behaviour beyond existing as a component.
/// </summary>
public class UIPrefabCharacterPlayername : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

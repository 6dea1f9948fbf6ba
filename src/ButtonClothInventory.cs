using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the image of one cloth entry in the inventory.
/// </summary>
public class ButtonClothInventory : MonoBehaviour
{
    public UnityEngine.UI.Image texture;

    private void Start()
    {

    }

    void Setup(string name)
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}

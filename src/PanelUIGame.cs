/*
 * Publishes the most recently awakened instance through the static Instance field.
 */
using UnityEngine;

public class PanelUIGame : MonoBehaviour
{
    public static PanelUIGame Instance;
    private void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}

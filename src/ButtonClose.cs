/*
 * Its Start and Update are empty, so attaching it adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonClose : MonoBehaviour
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

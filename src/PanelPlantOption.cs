/*
 * An empty MonoBehaviour: Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PanelPlantOption : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}
}

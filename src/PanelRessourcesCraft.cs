/*
 * Collapsible resource and craft panel. It hides itself at Start, lets its open button toggle it,
 * and hides the bomb and energy buttons when they are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelRessourcesCraft : PanelBase 
{
    public static PanelRessourcesCraft Instance;
    public GameObject goButtonOpenMe;
    public GameObject goButtonPlaceBomb;
    public GameObject goButtonRechargeEnergy;


    void Start()
    {
        Instance = this;
        Hide();

        // The open button must be assigned; the other two are null-checked and start inactive.
        goButtonOpenMe.GetComponentInChildren<Button>().onClick.AddListener(delegate { Toggle(); });
        if (goButtonPlaceBomb != null)
            goButtonPlaceBomb.SetActive(false);
        if (goButtonRechargeEnergy != null)
            goButtonRechargeEnergy.SetActive(false);
    }

    void Update()
    {

    }
}

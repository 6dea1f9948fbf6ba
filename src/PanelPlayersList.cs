/*
 * Refresh fills a legacy Text label with the usernames of non-NPC CharacterContainer objects, one
 * per line. Awake stores the instance in a static field.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelPlayersList : MonoBehaviour
{
    public static PanelPlayersList Instance;

    public GameObject goPlayersListContainer;
    public GameObject goPlayersListText;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {

    }

    void Update()
    {
    }

    internal void Refresh()
    {
        if (goPlayersListText != null)
        {
            string Liste = "";
            // Inactive objects are included. Results are unsorted, so the name order is not fixed.
            foreach (var Objet in GameObject.FindObjectsByType<CharacterContainer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (Objet == null) continue;
                if (Objet.IsNPC) continue;
                Liste += Objet.GetUsername() + "\n";
            }

            // The label object needs a legacy Text component, not a TMP one.
            goPlayersListText.GetComponent<Text>().text = Liste;
        }
    }
}

/*
 * Holds on/off feature switches on one scene component and exposes the instance through a static
 * field, so other code can read the switches without searching the scene.
 */
using UnityEngine;
public class FeaturesManager : MonoBehaviour
{
    public static FeaturesManager Instance;

    public bool MonsterEnabled;
    public bool InventoryEnabled;
    public bool ThrowBallEnabled;
    public bool SeedsEnabled;
    public bool SkillsBarEnabled;
    public bool MultipleMapEnabled;
    public bool KnowledgesPanelEnabled;
    public bool RegisteredUserModeEnabled;

    void Awake()
    {
        BootLog.Info("FeaturesManager.Awake");
        // Each Awake overwrites Instance, so the last instance to wake is the one used; before any
        // Awake runs, Instance is null.
        Instance = this;
    }
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}

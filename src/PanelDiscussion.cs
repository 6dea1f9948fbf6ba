using UnityEngine;
using UnityEngine.SceneManagement;

public class PanelDiscussion : PanelBase
{
    protected override void Awake()
    {
        base.Awake();
        // Shown from Awake so the panel is visible even before Start runs; Start shows it again.
        Show();
    }

    // Start is called before the first frame update
    void Start()
    {
        Show();
    }

    // Update is called once per frame
    void Update()
    {

    }
}

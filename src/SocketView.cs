using System.Collections.Generic;
using UnityEngine;

public class SocketView : MonoBehaviour
{
    public int ViewId;

    void Awake()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public int GetViewId()
    {
        return ViewId;
    }

    /// <summary>
    /// Scans every SocketView in the scene on each call and returns the first whose ViewId matches,
    /// or null if none does. Duplicate ids give whichever is found first.
    /// </summary>
    public static GameObject FindGameObjectById(int id)
    {
        SocketView view = new List<SocketView>(FindObjectsByType<SocketView>()).Find(t => t.ViewId == id);
        GameObject go = view != null ? view.gameObject : null;
        if (go == null)
            return null;
        else
            return go;
    }
}

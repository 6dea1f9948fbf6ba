/*
 * Generic hub for server packets. Engine hands every STC object it parses to EmitSTCAuto before its
 * own typed handler runs; code that wants to watch packets without a handler in Engine subscribes to
 * STCReceived.
 */
using System;
using UnityEngine;

public class EventManager
{
    private static EventManager _instance;

    public static EventManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new EventManager();
            return _instance;
        }
    }

    /// <summary>Raised with each server packet object, in the order they arrive.</summary>
    public event Action<object> STCReceived;

    /// <summary>
    /// Hands <paramref name="stc"/> to every listener. A listener that throws is logged and skipped,
    /// so the others and Engine's typed handler still run.
    /// </summary>
    public void EmitSTCAuto(object stc)
    {
        if (stc == null)
            return;

        Action<object> listeners = STCReceived;
        if (listeners == null)
            return;

        foreach (Action<object> listener in listeners.GetInvocationList())
        {
            try
            {
                listener(stc);
            }
            catch (Exception e)
            {
                Debug.LogError("EventManager: listener for " + stc.GetType().Name + " failed: " + e.Message);
            }
        }
    }
}

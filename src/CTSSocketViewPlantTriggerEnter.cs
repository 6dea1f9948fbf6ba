/*
 * Serializable data class with target, data string, view id and SPosition.
 */
using System;

[Serializable]
public class CTSSocketViewPlantTriggerEnter
{
    public string To;
    public string Data;
    public int ViewId;
    public SPosition Position;
}

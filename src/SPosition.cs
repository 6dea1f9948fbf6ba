using System;

/// <summary>A world position in packets.</summary>
[Serializable]
public class SPosition
{
    public float X;
    public float Y;
}

using System;

[Serializable]
public class STCChangeAtmosphere
{
    /// <summary>Empty when the server changed the weather itself.</summary>
    public string From;
    public EnumAtmosphereMode AtmosphereMode;
}

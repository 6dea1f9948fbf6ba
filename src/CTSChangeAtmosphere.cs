/*
 * Serializable data class carrying a single EnumAtmosphereMode value.
 */
using System;

[Serializable]
public class CTSChangeAtmosphere
{
    public EnumAtmosphereMode AtmosphereMode;
}

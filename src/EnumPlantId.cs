/*
 * Plant identifiers with explicit values; only one plant is defined, at 0.
 */
using System;

[Serializable]
public enum EnumPlantId
{
    ECALYPTOS = 0,
}

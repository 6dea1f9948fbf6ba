/*
 * Serializable packet that names, by server DB id, a wild pet to remove.
 */
using System;

[Serializable]
public class STCWildPetForceDisappears
{
    public int ServerDBPetId;
}

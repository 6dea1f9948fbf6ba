/*
 * Serializable packet that pairs a wild pet's server DB id with its current player target.
 */
using System;

[Serializable]
public class STCWildPetAggroTarget
{
    public int ServerDBPetId;
    public string CurrentPlayernamePetTarget;
}

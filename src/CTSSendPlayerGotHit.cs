/*
 * Serializable data class naming a player and the pet database id.
 */
using System;

[Serializable]
public class CTSSendPlayerGotHit
{
    public string Playername;
    public int FromPetDbId;
}

/*
 * Wild pet rarities by declaration order: Common 0, Uncommon 1, Rare 2.
 */
using UnityEngine;

public enum EnumWildPetRarity
{
    Common,
    Uncommon,
    Rare
}

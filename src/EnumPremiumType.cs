/*
 * Premium tiers by declaration order: NONE 0, BRONZE 1, SILVER 2, GOLD 3.
 */
using UnityEngine;

public enum EnumPremiumType
{
    NONE, BRONZE, SILVER, GOLD
}

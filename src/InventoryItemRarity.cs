/*
 * Rarities 1 to 5 with explicit values; a field left at 0 names no member.
 */
using UnityEngine;

public enum InventoryItemRarity
{
	COMMON = 1,
	UNCOMMON = 2,
	RARE = 3,
	EPIC = 4,
	LEGENDARY = 5
}

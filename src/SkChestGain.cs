using System;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class SkChestGain
{

	/// <summary>
	/// Copies an inventory item into a chest reward entry; the sprite id is stored as text in
	/// Value.
	/// </summary>
	public static SkChestGain CreateFrom(GdbCharacterInventoryItem gdbCharacterInventoryItem)
	{
		return new SkChestGain{Type = gdbCharacterInventoryItem.type, Value = gdbCharacterInventoryItem.sprite_id.ToString(), Quantity = gdbCharacterInventoryItem.quantity, Metadata = gdbCharacterInventoryItem.metadata};
	}
	/// <summary>
	/// Expected to hold one of the TYPE_ constants below.
	/// </summary>
	public string Type;
	public string Value;
	public int Quantity;
	public string Metadata;

	/// <summary>
	/// Techtron currency chest drop type.
	/// </summary>
	public const string TYPE_TECHTRON = "techtron";
	/// <summary>
	/// Resource item chest drop type.
	/// </summary>
	public const string TYPE_RESOURCE = "resource";
	/// <summary>
	/// Money currency chest drop type.
	/// </summary>
	public const string TYPE_MONEY = "money";
}

/*
 * Works out which wardrobe items a skin config is wearing and what bonus they give. Each skin slot
 * holds a uuid and a cloth id. GetEquippedItems resolves those uuids through FindByUuid, which
 * walks every wardrobe list via EnumerateAll. GetBonusPercent then sums and caps one affix across
 * the result. SanitizeSkinConfigAgainstWardrobe clears or repairs slots that no longer match the
 * wardrobe, and SetEquippedUuid writes a slot's uuid and id together.
 */
using System;
using System.Collections.Generic;

public static class ClothAffixRuntime
{
	public const int MaxWardrobeItems = 250;

	/// <summary>
	/// Counts entries in all nine lists, null entries included, whereas EnumerateAll skips nulls.
	/// </summary>
	public static int CountItems(SkWardrobe wardrobe)
	{
		if (wardrobe == null)
			return 0;
		wardrobe.EnsureLists();
		return CountList(wardrobe.hats) + CountList(wardrobe.haircups) + CountList(wardrobe.glasses)
			+ CountList(wardrobe.capes) + CountList(wardrobe.tshirts) + CountList(wardrobe.gloves)
			+ CountList(wardrobe.pants) + CountList(wardrobe.shoes) + CountList(wardrobe.tattoos);
	}

	private static int CountList(List<SkWardrobeItem> list)
	{
		return list == null ? 0 : list.Count;
	}

	/// <summary>
	/// Because this is an iterator, the null check and EnsureLists only run once enumeration
	/// starts. Items come out in slot order from hats to tattoos, which decides the item FindByUuid
	/// returns if two items share a uuid.
	/// </summary>
	public static IEnumerable<SkWardrobeItem> EnumerateAll(SkWardrobe wardrobe)
	{
		if (wardrobe == null)
			yield break;

		wardrobe.EnsureLists();
		var lists = new[]
		{
			wardrobe.hats, wardrobe.haircups, wardrobe.glasses, wardrobe.capes, wardrobe.tshirts,
			wardrobe.gloves, wardrobe.pants, wardrobe.shoes, wardrobe.tattoos,
		};
		for (int i = 0; i < lists.Length; i++)
		{
			var list = lists[i];
			if (list == null)
				continue;
			for (int j = 0; j < list.Count; j++)
			{
				if (list[j] != null)
					yield return list[j];
			}
		}
	}

	public static SkWardrobeItem FindByUuid(SkWardrobe wardrobe, string uuid)
	{
		if (wardrobe == null || string.IsNullOrEmpty(uuid))
			return null;
		foreach (var item in EnumerateAll(wardrobe))
		{
			if (item.Uuid == uuid)
				return item;
		}
		return null;
	}

	/// <summary>
	/// Reads ten slots; tattoo slots are not read. A right glove or shoe is looked up only when its
	/// uuid differs from the left one, because SetEquippedUuid writes the same uuid to both sides.
	/// The duplicate check in TryAddEquipped also stops one item from counting twice.
	/// </summary>
	public static List<SkWardrobeItem> GetEquippedItems(SkSkinConfig skin, SkWardrobe wardrobe)
	{
		var result = new List<SkWardrobeItem>();
		if (skin == null)
			return result;

		TryAddEquipped(result, wardrobe, skin.hatUuid, skin.hatId);
		TryAddEquipped(result, wardrobe, skin.haircupUuid, skin.haircupId);
		TryAddEquipped(result, wardrobe, skin.glassesUuid, skin.glassesId);
		TryAddEquipped(result, wardrobe, skin.capeUuid, skin.capeId);
		TryAddEquipped(result, wardrobe, skin.tshirtUuid, skin.tshirtId);
		TryAddEquipped(result, wardrobe, skin.leftGloveUuid, skin.leftGloveId);
		if (!string.IsNullOrEmpty(skin.rightGloveUuid) && skin.rightGloveUuid != skin.leftGloveUuid)
			TryAddEquipped(result, wardrobe, skin.rightGloveUuid, skin.rightGloveId);
		TryAddEquipped(result, wardrobe, skin.pantUuid, skin.pantId);
		TryAddEquipped(result, wardrobe, skin.leftShoeUuid, skin.leftShoeId);
		if (!string.IsNullOrEmpty(skin.rightShoeUuid) && skin.rightShoeUuid != skin.leftShoeUuid)
			TryAddEquipped(result, wardrobe, skin.rightShoeUuid, skin.rightShoeId);

		return result;
	}

	private static void TryAddEquipped(List<SkWardrobeItem> result, SkWardrobe wardrobe, string uuid, int clothId)
	{
		if (string.IsNullOrEmpty(uuid))
			return;
		// Uuids with these prefixes are never resolved against the wardrobe, so they add nothing
		// to the bonuses.
		if (uuid.StartsWith("king_") || uuid.StartsWith("temp_") || uuid.StartsWith("unlockall_"))
			return;

		var item = FindByUuid(wardrobe, uuid);
		if (item == null)
			return;
		// A positive slot id must match the stored item's ClothId; an id of zero or below skips
		// the check.
		if (clothId > 0 && item.ClothId != clothId)
			return;

		// Linear check by uuid so the same item is never added twice.
		for (int i = 0; i < result.Count; i++)
		{
			if (result[i].Uuid == item.Uuid)
				return;
		}
		result.Add(item);
	}

	/// <summary>
	/// Rebuilds the equipped list on every call and sums the positive values of the matching affix.
	/// Example: a worn hat, cape and shoes with MaxHp 4, 5 and 3 total 12, which is clamped to the
	/// catalog cap of 10. An unknown id or a cap of zero or below uses 20 instead.
	/// </summary>
	public static float GetBonusPercent(SkSkinConfig skin, SkWardrobe wardrobe, string affixId)
	{
		if (string.IsNullOrEmpty(affixId))
			return 0f;

		float total = 0f;
		var equipped = GetEquippedItems(skin, wardrobe);
		for (int i = 0; i < equipped.Count; i++)
		{
			var item = equipped[i];
			if (item?.Affixes == null)
				continue;
			for (int k = 0; k < item.Affixes.Count; k++)
			{
				var roll = item.Affixes[k];
				if (roll != null && roll.AffixId == affixId && roll.ValuePercent > 0)
					total += roll.ValuePercent;
			}
		}

		var def = ClothAffixCatalog.Get(affixId);
		int cap = def != null && def.globalCapPercent > 0 ? def.globalCapPercent : 20;
		if (total > cap)
			total = cap;
		return total;
	}

	/// <summary>
	/// Every slot is checked, because `|=` on bool evaluates its right side even after an earlier
	/// change. The result is true if any slot was altered.
	/// </summary>
	public static bool SanitizeSkinConfigAgainstWardrobe(SkSkinConfig skin, SkWardrobe wardrobe)
	{
		bool changed = false;
		if (skin == null)
			return false;

		changed |= SanitizeSlot(ref skin.hatUuid, ref skin.hatId, wardrobe);
		changed |= SanitizeSlot(ref skin.haircupUuid, ref skin.haircupId, wardrobe);
		changed |= SanitizeSlot(ref skin.glassesUuid, ref skin.glassesId, wardrobe);
		changed |= SanitizeSlot(ref skin.capeUuid, ref skin.capeId, wardrobe);
		changed |= SanitizeSlot(ref skin.tshirtUuid, ref skin.tshirtId, wardrobe);
		changed |= SanitizeSlot(ref skin.leftGloveUuid, ref skin.leftGloveId, wardrobe);
		changed |= SanitizeSlot(ref skin.rightGloveUuid, ref skin.rightGloveId, wardrobe);
		changed |= SanitizeSlot(ref skin.pantUuid, ref skin.pantId, wardrobe);
		changed |= SanitizeSlot(ref skin.leftShoeUuid, ref skin.leftShoeId, wardrobe);
		changed |= SanitizeSlot(ref skin.rightShoeUuid, ref skin.rightShoeId, wardrobe);
		return changed;
	}

	/// <summary>
	/// Clears a uuid that has one of the reserved prefixes or names no wardrobe item. When the item
	/// exists but the slot id differs, the id is copied from the item and the uuid is kept.
	/// </summary>
	private static bool SanitizeSlot(ref string uuid, ref int clothId, SkWardrobe wardrobe)
	{
		if (string.IsNullOrEmpty(uuid))
			return false;
		if (uuid.StartsWith("king_") || uuid.StartsWith("temp_") || uuid.StartsWith("unlockall_"))
		{
			uuid = null;
			return true;
		}

		var item = FindByUuid(wardrobe, uuid);
		if (item == null)
		{
			uuid = null;
			return true;
		}
		if (clothId != item.ClothId)
		{
			clothId = item.ClothId;
			return true;
		}
		return false;
	}

	/// <summary>
	/// A negative clothId unequips, writing the id and clearing the uuid. Either glove or either
	/// shoe sets both sides to the same id and uuid, which GetEquippedItems relies on to count the
	/// pair once. Face tattoos store only the id, and unlisted types change nothing.
	/// </summary>
	public static void SetEquippedUuid(SkSkinConfig skin, EnumClothType clothType, string uuid, int clothId)
	{
		if (skin == null)
			return;
		switch (clothType)
		{
			case EnumClothType.HAT:
				skin.hatId = clothId;
				skin.hatUuid = clothId < 0 ? null : uuid;
				break;
			case EnumClothType.HAIRCUP:
				skin.haircupId = clothId;
				skin.haircupUuid = clothId < 0 ? null : uuid;
				break;
			case EnumClothType.GLASSES:
				skin.glassesId = clothId;
				skin.glassesUuid = clothId < 0 ? null : uuid;
				break;
			case EnumClothType.CAPE:
				skin.capeId = clothId;
				skin.capeUuid = clothId < 0 ? null : uuid;
				break;
			case EnumClothType.TSHIRT:
				skin.tshirtId = clothId;
				skin.tshirtUuid = clothId < 0 ? null : uuid;
				break;
			case EnumClothType.LEFT_GLOVE:
			case EnumClothType.RIGHT_GLOVE:
				skin.leftGloveId = clothId;
				skin.rightGloveId = clothId;
				skin.leftGloveUuid = clothId < 0 ? null : uuid;
				skin.rightGloveUuid = clothId < 0 ? null : uuid;
				break;
			case EnumClothType.PANTS:
				skin.pantId = clothId;
				skin.pantUuid = clothId < 0 ? null : uuid;
				break;
			case EnumClothType.LEFT_SHOE:
			case EnumClothType.RIGHT_SHOE:
				skin.leftShoeId = clothId;
				skin.rightShoeId = clothId;
				skin.leftShoeUuid = clothId < 0 ? null : uuid;
				skin.rightShoeUuid = clothId < 0 ? null : uuid;
				break;
			case EnumClothType.TATTOO_FACE:
				skin.tattooId = clothId;
				break;
		}
	}
}

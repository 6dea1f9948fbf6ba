/*
 * Defines the fixed table of clothing affixes and rolls one affix onto each new wardrobe item.
 * CreateRolledItem derives a seed, builds a private generator from it and passes that generator to
 * RollAffixes. RollAffixes picks an affix id by weight with PickWeightedAffix and its strength by
 * weight with PickWeightedValue. The seed and catalog version are stored on the item. Get and
 * FormatPlainLine read the shared read-only table to label a roll for display, and
 * ClothAffixRuntime reads the same table for caps.
 */
using System;
using System.Collections.Generic;

//1
//订立全局属性目录
//规定可以出现的属性 id
//规定种类 训练·训练营 宠物·宠物营 职业·采矿
//每一项属性的程度上限
//规定刷出概率的权重
//每件衣服最多出一词条
//每一项最低只有 1% 最高只有 5%

//2
//按权重去随机送出属性ID
//按权重决定属性数值区块
//进入这个区块之后再给出具体的数字

public static class ClothAffixCatalog
{
	/// <summary>
	/// Stamped onto every item built by CreateRolledItem, so a stored item records which catalog
	/// table rolled it.
	/// </summary>
	public const int CatalogVersion = 4;

	public const float ChanceToRollAffix = 1f;
	public const int MaxAffixesPerItem = 1;
	public const int MinValuePercent = 1;
	public const int MaxValuePercent = 5;

	public const string MaxHp = "max_hp";
	public const string MoveSpeed = "move_speed";
	public const string ThrowEnergyCost = "throw_energy_cost";
	public const string JumpEnergyCost = "jump_energy_cost";
	public const string SitRegen = "sit_regen";
	public const string IncomingDamageReduce = "incoming_damage_reduce";

	public const string PetDamage = "pet_damage";
	public const string PetAttackSpeed = "pet_attack_speed";
	public const string PetMaxHp = "pet_max_hp";
	public const string PetCombatXp = "pet_combat_xp";
	public const string PetFeedXp = "pet_feed_xp";
	public const string PetFirstHit = "pet_first_hit";

	public const string MiningSpeed = "mining_speed";
	public const string HarvestLuck = "harvest_luck";
	public const string GatherXp = "gather_xp";
	public const string CraftXp = "craft_xp";
	public const string BushForageLuck = "bush_forage_luck";

	public enum AffixFamily
	{
		Trainer,
		Pets,
		Profession,
	}

	// values are whole percent (e.g. 4 = 4% +increase or −reduction where noted)
	[Serializable]
	public class AffixDef
	{
		public string id;
		public string displayName;
		public string description;
		public AffixFamily family;
		/// <summary>
		/// Upper bound that GetBonusPercent applies to the sum of this affix across all worn items,
		/// in the same units as the rolled values.
		/// </summary>
		public int globalCapPercent;
		/// <summary>
		/// Relative odds against the other entries. The table totals 155, so MaxHp at 22 is picked
		/// about 14% of the time. An entry at 0 or below still counts as 1 when picking.
		/// </summary>
		public int weight;
	}

	private static readonly AffixDef[] s_defs = new[]
	{
		new AffixDef { id = MaxHp, displayName = "Max HP", description = "A little more max health.", family = AffixFamily.Trainer, globalCapPercent = 10, weight = 22 },
		new AffixDef { id = MoveSpeed, displayName = "Movement speed", description = "Move a little faster in the world.", family = AffixFamily.Trainer, globalCapPercent = 8, weight = 10 },
		new AffixDef { id = ThrowEnergyCost, displayName = "Throw energy cost", description = "Magic ball throws cost slightly less energy.", family = AffixFamily.Trainer, globalCapPercent = 10, weight = 8 },
		new AffixDef { id = JumpEnergyCost, displayName = "Jump energy cost", description = "Jumps cost slightly less energy.", family = AffixFamily.Trainer, globalCapPercent = 10, weight = 8 },
		new AffixDef { id = SitRegen, displayName = "Sit regen", description = "Recover more HP while sitting.", family = AffixFamily.Trainer, globalCapPercent = 12, weight = 9 },
		new AffixDef { id = IncomingDamageReduce, displayName = "Damage taken", description = "Take a bit less damage from wilds.", family = AffixFamily.Trainer, globalCapPercent = 8, weight = 6 },

		new AffixDef { id = PetDamage, displayName = "Pet damage", description = "Your team pets hit harder.", family = AffixFamily.Pets, globalCapPercent = 10, weight = 12 },
		new AffixDef { id = PetAttackSpeed, displayName = "Pet attack speed", description = "Team pets attack a little faster.", family = AffixFamily.Pets, globalCapPercent = 8, weight = 10 },
		new AffixDef { id = PetMaxHp, displayName = "Pet max HP", description = "Team pets have more HP.", family = AffixFamily.Pets, globalCapPercent = 10, weight = 9 },
		new AffixDef { id = PetCombatXp, displayName = "Pet combat XP", description = "Pets gain more combat XP.", family = AffixFamily.Pets, globalCapPercent = 12, weight = 8 },
		new AffixDef { id = PetFeedXp, displayName = "Pet feed XP", description = "Feeding gives more pet XP.", family = AffixFamily.Pets, globalCapPercent = 12, weight = 7 },
		new AffixDef { id = PetFirstHit, displayName = "Pet first strike", description = "First hit from pets deals more damage.", family = AffixFamily.Pets, globalCapPercent = 10, weight = 5 },

		new AffixDef { id = MiningSpeed, displayName = "Mining speed", description = "Mine ores a little faster.", family = AffixFamily.Profession, globalCapPercent = 10, weight = 10 },
		new AffixDef { id = HarvestLuck, displayName = "Harvest luck", description = "Slight chance of extra harvest yield.", family = AffixFamily.Profession, globalCapPercent = 10, weight = 9 },
		new AffixDef { id = GatherXp, displayName = "Gather XP", description = "More profession XP from gathering.", family = AffixFamily.Profession, globalCapPercent = 12, weight = 8 },
		new AffixDef { id = CraftXp, displayName = "Craft XP", description = "More profession XP from crafting.", family = AffixFamily.Profession, globalCapPercent = 12, weight = 8 },
		new AffixDef { id = BushForageLuck, displayName = "Bush forage luck", description = "Better chance of forage from bushes.", family = AffixFamily.Profession, globalCapPercent = 10, weight = 6 },
	};

	/// <summary>
	/// The value weights total 100, so each weight reads directly as a percent: a roll gives 1 at
	/// 55% and 5 at 3%.
	/// </summary>
	private static readonly (int value, int weight)[] s_valueWeights = new[]
	{
		(1, 55), (2, 22), (3, 13), (4, 7), (5, 3),
	};

	public static IReadOnlyList<AffixDef> All() => s_defs;

	/// <summary>
	/// Linear scan over the table that returns null for a null, empty or unknown id.
	/// FormatPlainLine then falls back to the raw id, and GetBonusPercent falls back to a cap of
	/// 20.
	/// </summary>
	public static AffixDef Get(string affixId)
	{
		if (string.IsNullOrEmpty(affixId))
			return null;
		for (int i = 0; i < s_defs.Length; i++)
		{
			if (s_defs[i].id == affixId)
				return s_defs[i];
		}
		return null;
	}

	/// <summary>
	/// Returns null for a missing roll or a value of zero or less. Cost and damage-taken affixes
	/// print with a minus sign. The two max HP affixes print a flat number with no percent sign, so
	/// a value of 3 gives "+3 Max HP". Every other id prints as a percent. An id not in the catalog
	/// uses the raw id as its label.
	/// </summary>
	public static string FormatPlainLine(SkClothAffixRoll roll)
	{
		if (roll == null || roll.ValuePercent <= 0)
			return null;
		var def = Get(roll.AffixId);
		string label = def != null ? def.displayName : roll.AffixId;
		if (roll.AffixId == ThrowEnergyCost || roll.AffixId == JumpEnergyCost || roll.AffixId == IncomingDamageReduce)
			return $"-{roll.ValuePercent}% {label}";
		if (roll.AffixId == MaxHp || roll.AffixId == PetMaxHp)
			return $"+{roll.ValuePercent} {label}";
		return $"+{roll.ValuePercent}% {label}";
	}

	/// <summary>
	/// Tiers follow the 1 to 5 rolled range; anything below 2, including zero or negative values,
	/// is Common.
	/// </summary>
	public static string GetValueTierLabel(int valuePercent)
	{
		if (valuePercent >= 5) return "Perfect";
		if (valuePercent >= 4) return "Excellent";
		if (valuePercent >= 3) return "Good";
		if (valuePercent >= 2) return "Fair";
		return "Common";
	}

	/// <summary>
	/// With no generator, one is seeded from rollSeed truncated to 32 bits, or from the tick count
	/// when rollSeed keeps its default.
	/// </summary>
	public static List<SkClothAffixRoll> RollAffixes(System.Random rng, long rollSeed = 0)
	{
		if (rng == null)
			rng = new System.Random(rollSeed == 0 ? Environment.TickCount : (int)rollSeed);

		var rolls = new List<SkClothAffixRoll>();
		int want = Math.Min(MaxAffixesPerItem, MaxAffixesPerItem);
		// Ids already chosen for this item are excluded from later picks, so one item never
		// carries the same affix twice.
		var used = new HashSet<string>();

		for (int n = 0; n < want; n++)
		{
			var def = PickWeightedAffix(rng, used);
			if (def == null)
				break;
			used.Add(def.id);
			rolls.Add(new SkClothAffixRoll
			{
				AffixId = def.id,
				ValuePercent = PickWeightedValue(rng),
			});
		}

		// Only reached when every affix was excluded; the item still gets a minimal MaxHp roll so
		// it never ends up with no affix.
		if (rolls.Count == 0)
		{
			rolls.Add(new SkClothAffixRoll { AffixId = MaxHp, ValuePercent = 1 });
		}

		return rolls;
	}

	/// <summary>
	/// Draws a 64-bit seed, with the high half from one draw and the low half from the next.
	/// Without a generator, the seed comes from a fresh Guid hash and the tick count instead. The
	/// seed is folded to 32 bits by XOR-ing its halves to build a private generator, and the full
	/// value is stored as RollSeed. A passed-in generator advances by exactly two draws, whatever
	/// gets rolled.
	/// </summary>
	public static SkWardrobeItem CreateRolledItem(string clothType, int clothId, System.Random rng = null)
	{
		long seed = rng != null ? ((long)rng.Next() << 32) ^ (uint)rng.Next() : (long)Guid.NewGuid().GetHashCode() << 32 ^ (uint)Environment.TickCount;
		var roll_rng = new System.Random((int)(seed ^ (seed >> 32)));
		var affixes = RollAffixes(roll_rng, seed);
		return new SkWardrobeItem
		{
			Uuid = Guid.NewGuid().ToString("D"),
			ClothId = clothId,
			ClothType = clothType,
			Affixes = affixes,
			CatalogVersion = CatalogVersion,
			RollSeed = seed,
		};
	}

	/// <summary>
	/// Makes two passes with the same filter and weights. The first pass totals the weights; the
	/// second subtracts each weight from a pick in [0, total) until the pick drops below zero.
	/// Example: a pick of 25 minus MaxHp's 22 leaves 3, and minus MoveSpeed's 10 gives −7, so
	/// MoveSpeed is chosen.
	/// </summary>
	private static AffixDef PickWeightedAffix(System.Random rng, HashSet<string> exclude)
	{
		int total = 0;
		for (int i = 0; i < s_defs.Length; i++)
		{
			if (exclude != null && exclude.Contains(s_defs[i].id))
				continue;
			total += Math.Max(1, s_defs[i].weight);
		}
		// Zero only when every entry is excluded, since each remaining entry adds at least 1.
		if (total <= 0)
			return null;

		int pick = rng.Next(total);
		for (int i = 0; i < s_defs.Length; i++)
		{
			if (exclude != null && exclude.Contains(s_defs[i].id))
				continue;
			pick -= Math.Max(1, s_defs[i].weight);
			if (pick < 0)
				return s_defs[i];
		}
		// Never reached while both loops use the same filter and weights, because pick is always
		// below total.
		return s_defs[s_defs.Length - 1];
	}

	/// <summary>
	/// Uses the same subtract-until-negative walk as PickWeightedAffix, over the value table. The
	/// trailing 1 is never reached, since pick stays below the total.
	/// </summary>
	private static int PickWeightedValue(System.Random rng)
	{
		int total = 0;
		for (int i = 0; i < s_valueWeights.Length; i++)
			total += s_valueWeights[i].weight;

		int pick = rng.Next(total);
		for (int i = 0; i < s_valueWeights.Length; i++)
		{
			pick -= s_valueWeights[i].weight;
			if (pick < 0)
				return s_valueWeights[i].value;
		}
		return 1;
	}
}

/*
 * Checks the shared rule catalogues directly through their static methods, without any running
 * game or server: cloth affix rolls, combat favour, pet and player skills, spells and cooldowns,
 * item prices and weights, seed stock, fertilizer and padlock choice, recipe order, professions,
 * guild roles, chat commands and guest wall texts. Each fact feeds small hand-made inputs and pins
 * the exact results, so the numbers asserted here are the catalogue rules as they stand. Only the
 * skills fact touches shared state: it creates a PlayerProgressionManager component and puts the
 * static instance back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>Rules of the shared catalogues the jobs rest on, through the game's own classes.</summary>
public class CatalogRulesTests
{
    [Fact]
    public void ClothAffixRollsAreDistinctBoundedAndReproducible()
    {
        // Two Random objects with the same seed must produce the same rolls, so rolling depends
        // only on the generator passed in.
        var a = ClothAffixCatalog.RollAffixes(new Random(7));
        var b = ClothAffixCatalog.RollAffixes(new Random(7));
        Assert.NotEmpty(a);
        // Each roll is flattened to its id joined with its value, so the two lists are compared in
        // order by content rather than by reference.
        Assert.Equal(a.Select(r => r.AffixId + r.ValuePercent), b.Select(r => r.AffixId + r.ValuePercent));
        // Count equal to the distinct id count means no affix is rolled twice in one set.
        Assert.Equal(a.Count, a.Select(r => r.AffixId).Distinct().Count());
        Assert.All(a, r => Assert.InRange(r.ValuePercent, 1, 5));
        Assert.All(a, r => Assert.NotNull(ClothAffixCatalog.Get(r.AffixId)));
        // The tier label runs from "Common" at 0 to "Perfect" at 5, and a value of 0 gives no
        // plain line at all (null).
        Assert.Equal("Perfect", ClothAffixCatalog.GetValueTierLabel(5));
        Assert.Equal("Common", ClothAffixCatalog.GetValueTierLabel(0));
        Assert.Null(ClothAffixCatalog.FormatPlainLine(new SkClothAffixRoll { AffixId = "max_hp", ValuePercent = 0 }));
    }

    [Fact]
    public void CombatFavorHelpsALosingAttackerAndSoftensIncomingHits()
    {
        // The neutral context, with 1 passed as the second argument, must leave damage unchanged:
        // a multiplier of 1 to three places.
        var neutral = CombatFavor.Compute(CombatFavor.Context.Neutral(), 1);
        Assert.Equal(1f, neutral.DamageMult, 3);

        var losing = CombatFavor.Context.Neutral();
        // Zero heat and the player side at 20% HP makes a losing attacker, whose damage must be
        // raised above 1.
        losing.Heat = 0;
        losing.PlayerSideHpRatio = 0.2f;
        Assert.True(CombatFavor.Compute(losing, 1).DamageMult > 1f);

        // The same losing context as the defending side must soften incoming hits to between 0.75
        // and just under 1, never to zero.
        losing.PlayerSideIsAttacking = false;
        var incoming = CombatFavor.Compute(losing, 1);
        Assert.InRange(incoming.DamageMult, 0.75f, 0.999f);

        // Heat is clamped to HeatMax when too high (500 here), and a player death sets it to
        // HeatMin whatever its value was (5 here).
        Assert.Equal(CombatFavor.HeatMax, CombatFavor.ClampHeat(500));
        Assert.Equal(CombatFavor.HeatMin, CombatFavor.HeatAfterPlayerDeath(5));
    }

    [Fact]
    public void PetSkillsRoundTripThroughJsonAndCountSpentPoints()
    {
        var skills = new Dictionary<string, int> { { PetSkillCatalog.All().First().id, 2 } };
        // Writing to JSON and parsing it back must keep the points, and GetSpent sums them (2
        // points in one skill gives 2).
        var back = PetSkillCatalog.ParseSkillsJson(PetSkillCatalog.ToSkillsJson(skills));
        Assert.Equal(2, back[PetSkillCatalog.All().First().id]);
        Assert.Equal(2, PetSkillCatalog.GetSpent(back));
        var def = PetSkillCatalog.All().First();
        // Points over the skill's maximum are capped: maxPoints + 5 still yields only maxPoints ×
        // percentPerPoint.
        var over = new Dictionary<string, int> { { def.id, def.maxPoints + 5 } };
        Assert.Equal(def.maxPoints * def.percentPerPoint, PetSkillCatalog.GetBonusPercent(over, def.id), 3);
        // Text that is not JSON parses to an empty map rather than throwing.
        Assert.Empty(PetSkillCatalog.ParseSkillsJson("not json"));
    }

    [Fact]
    public void ItemCatalogueLooksUpBySpriteAndPricesWeighsAndCaps()
    {
        List<InventoryItemSetting> items = CommonSettings.GetServerInventoryItemSettings();
        Assert.Equal(245, items.Count);
        // Each item's SpriteId equals its index in the list, which lets a sprite id serve as a
        // direct position.
        Assert.All(items.Select((item, index) => (item, index)), x => Assert.Equal(x.index, x.item.SpriteId));
        InventoryItemSetting Item(int id) => CommonSettings.GetInventoryItemBySpriteId("resource", id);
        Assert.Equal("Wooden Pickaxe", Item(45).Name);
        Assert.Equal("Simple Fertilizer", Item((int)EnumRessourcesSpriteId.SIMPLE_FERTILIZER).Name);
        Assert.Equal("Eternal Padlock", Item((int)EnumRessourcesSpriteId.ETERNAL_PADLOCK).Name);
        // An unknown sprite id, or a known id asked under another type ("hat"), yields null.
        Assert.Null(Item(9999));
        Assert.Null(CommonSettings.GetInventoryItemBySpriteId("hat", 45));

        // Buy price is MoneyValue (seeds: by grow time); selling gives a tenth, rounded, at least 1.
        Assert.Equal((10, 1), (CommonSettings.GetInventoryItemPrice("resource", 45, "BUY"), CommonSettings.GetInventoryItemPrice("resource", 45, "SELL")));
        // Sell prices are a tenth of the buy price, rounded: 15 → 1.5 → 2, 48 → 4.8 → 5, while 3 →
        // 0.3 is raised to the floor of 1.
        Assert.Equal((15, 2), (CommonSettings.GetInventoryItemPrice("resource", 241), CommonSettings.GetInventoryItemPrice("resource", 241, "SELL")));
        Assert.Equal((48, 5), (CommonSettings.GetInventoryItemPrice("resource", 244), CommonSettings.GetInventoryItemPrice("resource", 244, "SELL")));
        Assert.Equal((3, 1), (CommonSettings.GetInventoryItemPrice("resource", 14), CommonSettings.GetInventoryItemPrice("resource", 14, "SELL")));
        Assert.Equal(35, Item((int)EnumRessourcesSpriteId.SEED_TREE_OLIVE).MoneyValue);
        // Seed NPC prices for grow values 0, 50, 51 and 1001 are 2, 2, 3 and 70.
        Assert.Equal(new[] { 2, 2, 3, 70 }, new[] { 0, 50, 51, 1001 }.Select(MapPlantingCatalog.GetSeedNpcBuyPrice));

        GdbCharacterInventoryItem Row(int id, int qty) => new GdbCharacterInventoryItem { type = "resource", sprite_id = id, quantity = qty };
        // The total counts only rows it can resolve: the unknown sprite 9999 and the null row add
        // nothing to the 26.
        Assert.Equal(26, CommonSettings.GetInventoryTotalWeight(new List<GdbCharacterInventoryItem> { Row(15, 10), Row(3, 2), Row(9999, 5), null }));
        // Max weight rises with level: 1160 at level 0, 1480 at level 3, 1800 at level 9.
        Assert.Equal(new[] { 1160, 1480, 1800 }, new[] { 0, 3, 9 }.Select(lv => CommonSettings.GetMaxWeight(lv)));
        // A positive bonus adds to the level's limit (1480 + 50 = 1530), while a negative one
        // leaves it at 1480.
        Assert.Equal((1530, 1480), (CommonSettings.GetMaxWeight(3, 50), CommonSettings.GetMaxWeight(3, -50)));
        // 580 of item 15 at level 1 is exactly at the limit, which counts as full; 579 is just
        // under it.
        Assert.True(CommonSettings.IsInventoryAtOrOverMaxWeight(new List<GdbCharacterInventoryItem> { Row(15, 580) }, 1));
        Assert.False(CommonSettings.IsInventoryAtOrOverMaxWeight(new List<GdbCharacterInventoryItem> { Row(15, 579) }, 1));
    }

    [Fact]
    public void LuminSeedStockOpensWithTheOnboardingQuests()
    {
        List<GdbCharacterInventoryItem> shop = CommonSettings.GetNPCMerchantItemsForSale("Lumin");
        // Three quest checks: nothing done, only "first_strike" done, and everything done.
        Func<string, bool> none = k => false, strikeDone = k => k == "first_strike", all = k => true;
        Assert.Equal(4, shop.Count(i => MapPlantingCatalog.IsLuminSeedInStock(i.sprite_id, none)));
        // A null quest check gives the same 4 seeds as one that reports nothing done.
        Assert.Equal(4, shop.Count(i => MapPlantingCatalog.IsLuminSeedInStock(i.sprite_id, null)));
        Assert.Equal(12, shop.Count(i => MapPlantingCatalog.IsLuminSeedInStock(i.sprite_id, strikeDone)));
        Assert.All(shop, i => Assert.True(MapPlantingCatalog.IsLuminSeedInStock(i.sprite_id, all)));
        // Olive seeds stay out of stock even after first_strike, and the 12 in stock then is less
        // than the whole shop.
        Assert.False(MapPlantingCatalog.IsLuminSeedInStock((int)EnumRessourcesSpriteId.SEED_TREE_OLIVE, strikeDone));
        Assert.True(MapPlantingCatalog.IsLuminSeedInStock((int)EnumRessourcesSpriteId.STONE, none));
        // Stone, which is not a seed, and an unknown id 9999 are always reported in stock.
        Assert.True(MapPlantingCatalog.IsLuminSeedInStock(9999, none));
    }

    [Fact]
    public void BestOwnedFertilizerAndPadlockGoByTierNotInventoryOrder()
    {
        GdbCharacterInventoryItem Row(int id, int qty) => new GdbCharacterInventoryItem { type = "resource", sprite_id = id, quantity = qty };
        // Best means highest tier held in a non-zero quantity: 236 beats 235 though listed after
        // it, and 238 is skipped with quantity 0.
        Assert.Equal(236, PlantFertilizerCatalog.GetBestOwnedFertilizerSpriteId(new[] { Row(235, 3), Row(238, 0), Row(236, 1) }));
        Assert.Equal(-1, PlantFertilizerCatalog.GetBestOwnedFertilizerSpriteId(new[] { Row(3, 9) }));
        Assert.Equal(242, PlantPadlockCatalog.GetBestOwnedPadlockSpriteId(new[] { Row(240, 1), Row(244, 0), Row(242, 1) }));
        // No padlock, or a null list, gives -1.
        Assert.Equal(-1, PlantPadlockCatalog.GetBestOwnedPadlockSpriteId(null));
        Assert.Equal(new[] { "×2", "×15", "×80" }, new[] { 2f, 15f, 80f }.Select(PlantFertilizerCatalog.FormatMultiplierLabel));
        // A sprite that is not a padlock (3) gives an empty label rather than null.
        Assert.Equal(new[] { "5m protect", "20m protect", "2h protect", "48h protect", "" }, new[] { 240, 241, 242, 244, 3 }.Select(PlantPadlockCatalog.FormatProtectionDurationLabel));
    }

    [Fact]
    public void RecipesSortByStationThenTierOrProfessionAndCraftingIsGatedByProfession()
    {
        // The anvil recipes are reversed before sorting so the sort has to reorder them; an input
        // that is already in order would pass without sorting.
        List<CraftingRecipe> anvil = RecipeCatalog.BuildAll().Where(r => r.craftingTableTypes[0] == CraftingTableType.AnvilTable).Reverse().ToList();
        CraftingRecipeSort.SortInPlace(anvil, CraftingTableType.AnvilTable);
        // Within the anvil, sprites 240, 241, 242, 243 and 244 fall between the pickaxes 44 to 49,
        // following the sort's tier order rather than sprite id order.
        Assert.Equal(new[] { 44, 240, 45, 46, 47, 241, 48, 49, 242, 243, 244 }, anvil.Select(r => r.resultItem.sprite_id));

        List<CraftingRecipe> all = RecipeCatalog.BuildAll();
        all.Reverse();
        CraftingRecipeSort.SortInPlace(all);
        // Sorting every recipe with no station given groups them by the numeric value of their
        // first crafting table type, ascending.
        Assert.Equal(all.Select(r => (int)r.craftingTableTypes[0]).OrderBy(t => t), all.Select(r => (int)r.craftingTableTypes[0]));
        Assert.Equal(new[] { 235, 236, 237, 238, 239 }, all.Where(r => r.craftingTableTypes[0] == CraftingTableType.LiquidMixingTable).Select(r => r.resultItem.sprite_id));

        CraftingRecipe doubleFertilizer = RecipeCatalog.BuildAll().Single(r => r.resultItem.sprite_id == 236);
        Assert.Equal(("farmer", 3), (doubleFertilizer.requiredProfessionId, doubleFertilizer.requiredProfessionLevel));
        var xp = new Dictionary<string, int> { { "farmer", 149 } };
        // 149 farmer XP is level 2, one short of the recipe's level 3, so crafting is refused with
        // "Requires Farmer 3 (you: 2)"; 150 XP reaches level 3 and the locked text becomes null.
        Assert.False(ProfessionCatalog.CanCraft(xp, doubleFertilizer));
        Assert.Equal("Requires Farmer 3 (you: 2)", ProfessionCatalog.GetCraftLockedText(xp, doubleFertilizer));
        xp["farmer"] = 150;
        Assert.True(ProfessionCatalog.CanCraft(xp, doubleFertilizer));
        Assert.Null(ProfessionCatalog.GetCraftLockedText(xp, doubleFertilizer));
        // A null XP map passes the gate even for a recipe needing hunter 10.
        Assert.True(ProfessionCatalog.CanCraft(null, new CraftingRecipe { requiredProfessionId = "hunter", requiredProfessionLevel = 10 }));
    }

    [Fact]
    public void SkillsSpellsAndCooldownsFollowPointsAndLevel()
    {
        // TotalPointsForLevel gives 0 at level 0 and 18 at level 10.
        Assert.Equal((0, 18), (SkillCatalog.TotalPointsForLevel(0), SkillCatalog.TotalPointsForLevel(10)));
        // 60 points in cooldown reduction give 50%, so the bonus is capped at 50; an unknown skill
        // gives 0.
        Assert.Equal(50f, SkillCatalog.GetBonusPercent(new Dictionary<string, int> { { SkillCatalog.SpellCooldownReduce, 60 } }, SkillCatalog.SpellCooldownReduce));
        Assert.Equal(0f, SkillCatalog.GetBonusPercent(new Dictionary<string, int> { { "no_skill", 5 } }, "no_skill"));

        Assert.Equal(new[] { SpellCatalog.IdMagicBall }, SpellCatalog.GetUnlocked(1).Select(s => s.id));
        List<SpellCatalog.SpellDef> unlocked = SpellCatalog.GetUnlocked(5);
        Assert.Equal(SpellCatalog.All().Count(), unlocked.Count);
        Assert.Equal(unlocked.Select(s => s.unlockLevel).OrderBy(l => l), unlocked.Select(s => s.unlockLevel));
        // Pet fury unlocks at exactly level 5, and an unknown spell id is never unlocked, even at
        // level 50.
        Assert.Equal((false, true, false), (SpellCatalog.IsUnlocked(SpellCatalog.IdPetFury, 4), SpellCatalog.IsUnlocked(SpellCatalog.IdPetFury, 5), SpellCatalog.IsUnlocked("nope", 50)));
        Assert.Equal((false, true), (SpellCatalog.AllowsHoldRepeat("SIT"), SpellCatalog.AllowsHoldRepeat(SpellCatalog.IdMagicBall)));
        SpellCatalog.ActionBarSlotDto[] bar = SpellCatalog.DefaultActionBar();
        Assert.Equal(20, bar.Length);
        // The default bar has 20 slots; slot 0 holds magic_ball and slots 10 to 12 hold
        // next_target, sit and sleep.
        Assert.Equal(new[] { "magic_ball", "next_target", "sit", "sleep" }, new[] { 0, 10, 11, 12 }.Select(i => bar[i].spellId));

        // The static instance is saved because adding a PlayerProgressionManager component can
        // replace it, and the finally block puts the old one back for later code.
        PlayerProgressionManager previous = PlayerProgressionManager.Instance;
        try
        {
            var progression = new UnityEngine.GameObject("progression").AddComponent<PlayerProgressionManager>();
            progression.SkillPoints[SkillCatalog.SpellCooldownReduce] = 40;
            progression.SkillPoints[SkillCatalog.SpellEnergyCostReduce] = 30;
            progression.StartCooldown(SpellCatalog.IdFreeze, 10f);
            // 40 points of cooldown reduction cut a 10 s freeze cooldown by 40% to 6 s; the fill
            // value of 0.6 is those 6 s over the base 10 s.
            Assert.Equal(6f, progression.GetCooldownRemaining("FREEZE"), 3);
            Assert.Equal(0.6f, progression.GetCooldownFill01(SpellCatalog.IdFreeze, 10f), 3);
            // A spell whose cooldown was never started has 0 s remaining.
            Assert.Equal(0f, progression.GetCooldownRemaining(SpellCatalog.IdDash));
            // 30 points of energy cost reduction turn a cost of 10 into 7.
            Assert.Equal(7f, progression.AdjustedEnergyCost(10f), 3);
        }
        finally
        {
            PlayerProgressionManager.Instance = previous;
        }
    }

    [Fact]
    public void RolesGateGuildActionsChatCommandsAndGuestWalls()
    {
        Assert.Equal((false, true, false, true), (GuildCatalog.HasPermission(GuildCatalog.RoleMember, GuildCatalog.PermKick),
            GuildCatalog.HasPermission(GuildCatalog.RoleOfficer, GuildCatalog.PermKick),
            GuildCatalog.HasPermission(GuildCatalog.RoleOfficer, GuildCatalog.PermDisband),
            GuildCatalog.HasPermission(GuildCatalog.RoleLeader, GuildCatalog.PermTransferLeader)));
        Assert.False(GuildCatalog.HasPermission(GuildCatalog.RoleLeader, "fly"));
        // Kicking needs a strictly higher role: an officer cannot kick an officer and a leader
        // cannot kick a leader, but a leader can kick an officer.
        Assert.Equal((false, true, false), (GuildCatalog.CanKick(GuildCatalog.RoleOfficer, GuildCatalog.RoleOfficer),
            GuildCatalog.CanKick(GuildCatalog.RoleLeader, GuildCatalog.RoleOfficer), GuildCatalog.CanKick(GuildCatalog.RoleLeader, GuildCatalog.RoleLeader)));

        // Joins the command bases of what a role may use, given whether the command targets a
        // player and whether that player is oneself.
        string Commands(EnumUserRole role, bool onlyOnPlayer, bool self) =>
            string.Join(" ", ChatCommandSettings.GetCommandsListFor(role, onlyOnPlayer, self).Select(c => c.GetCommandBase()));
        Assert.Equal("/p", Commands(EnumUserRole.GUEST, true, false));
        Assert.Equal("/p /exchange", Commands(EnumUserRole.USER, false, false));
        // A plain user has no command aimed at their own character.
        Assert.Equal("", Commands(EnumUserRole.USER, true, true));
        Assert.Equal("/team /tpmap /setblue /setred /setgreen /setyellow /setmagicinsect /big /small /setflip /setcolor /setsize /setopacity",
            Commands(EnumUserRole.MODO, true, true));
        Assert.Equal("/p /exchange /kick /team /raingift", Commands(EnumUserRole.ANIMATOR, false, false));
        Assert.Equal(23, ChatCommandSettings.GetCommandsListFor(EnumUserRole.ADMIN, false, false).Count);
        Assert.Equal("/setsize Bob 0.5", ChatCommandSettings.GetCommandsListFor(EnumUserRole.MODO, true, true).Single(c => c.GetCommandBase() == "/setsize").GetDefaultTemplateWithValues("Bob"));
        // TryExecuteAnyMatchingCommand yields null both when the role may not use a command
        // (/setsize for a user) and when no command matches.
        Assert.Null(ChatCommandSettings.TryExecuteAnyMatchingCommand("/setsize", EnumUserRole.USER));
        Assert.Null(ChatCommandSettings.TryExecuteAnyMatchingCommand("/nothing", EnumUserRole.ADMIN));

        Assert.Equal("Create an account to craft.", GuestGate.WallCopyForReason("craft_pay"));
        Assert.Equal("Create an account to use the marketplace.", GuestGate.WallCopyForReason("marketplace_reclaim"));
        Assert.Equal("Create an account to cast spells.", GuestGate.WallCopyForReason("spell_freeze"));
        Assert.Equal("Create an account to unlock this panel.", GuestGate.WallCopyForReason("panel_guild"));
        // Reasons are grouped by prefix (craft_, marketplace_, spell_, panel_), and a null reason
        // gets the general wall text.
        Assert.Equal("Create an account to play - Login or Create account.", GuestGate.WallCopyForReason(null));
    }
}

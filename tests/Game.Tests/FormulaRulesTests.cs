/*
 * Pins the shared game formulas to hand-worked numbers: player and profession XP curves, player HP
 * limits, room-name parsing, plant growth with fertilizers and padlocks, seeded magic-ball hits,
 * the server clock, marketplace fees and crafting batches. Each fact calls the static formula and
 * catalog methods directly and compares their results with exact values, so any change to a curve,
 * a cap or a rounding rule fails here. The only shared state touched is TimeServer's offset, which
 * the clock fact sets and then restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>Shared formulas (levels, HP, rooms, growth, ball hits, clocks, fees) the jobs G1, P1, W1, F1, I5, I7 rest on.</summary>
public class FormulaRulesTests
{
    [Fact]
    public void PlayerAndProfessionLevelCurvesChangeLevelExactlyAtEachFloor()
    {
        // Levels 0 and 1 both need 0 XP. After that, each floor is 100 more than the step before
        // it: 100, 200, 300, 400.
        Assert.Equal(new[] { 0, 0, 100, 300, 600, 1000 }, new[] { 0, 1, 2, 3, 4, 5 }.Select(GameFormula.GetXPForLevel));
        for (int lv = 2; lv <= GameFormula.MaxLevel; lv++)
        {
            // One XP short of a floor must still read as the level below. This is checked for
            // every level up to MaxLevel, so an off-by-one error in either inverse shows here.
            Assert.Equal(lv - 1, GameFormula.GetLevelFromXP(GameFormula.GetXPForLevel(lv) - 1));
            Assert.Equal(lv, GameFormula.GetLevelFromXP(GameFormula.GetXPForLevel(lv)));
            // Profession floors are 25·(lv−1)·lv, so level 3 needs 25·2·3 = 150.
            Assert.Equal(25 * (lv - 1) * lv, ProfessionCatalog.TotalXpForLevel(lv));
            Assert.Equal(lv - 1, ProfessionCatalog.GetLevelFromXp(ProfessionCatalog.TotalXpForLevel(lv) - 1));
            Assert.Equal(lv, ProfessionCatalog.GetLevelFromXp(ProfessionCatalog.TotalXpForLevel(lv)));
        }
        // The player curve stops at level 50, so level 60 costs the same as level 50.
        Assert.Equal(GameFormula.GetXPForLevel(50), GameFormula.GetXPForLevel(60));
        // Any XP maps into levels 1..50. A negative value gives 1, and int.MaxValue gives 50
        // without overflowing.
        Assert.Equal((1, 50), (GameFormula.GetLevelFromXP(-5), GameFormula.GetLevelFromXP(int.MaxValue)));
        // GetXPForNextLevel(n) returns the floor of level n+1: 0 gives 100 (level 1's next) and 2
        // gives 300.
        Assert.Equal((100, 300), (GameFormula.GetXPForNextLevel(0), GameFormula.GetXPForNextLevel(2)));
        // At the cap there is no higher floor, so the "next" floor is level 50's own.
        Assert.Equal(GameFormula.GetXPForLevel(50), GameFormula.GetXPForNextLevel(50));
        // Pet life is 40 at 0 XP and 88 at 1000 XP.
        Assert.Equal((40, 88), (GameFormula.GetPetLifeFromXP(0), GameFormula.GetPetLifeFromXP(1000)));
        // Profession totals also stop at 50. Level 60 returns 61250, which is 25·49·50, the
        // level-50 floor, not 25·59·60.
        Assert.Equal(61250, ProfessionCatalog.TotalXpForLevel(60));
        Assert.Equal((1, 50), (ProfessionCatalog.GetLevelFromXp(-1), ProfessionCatalog.GetLevelFromXp(int.MaxValue)));
        // 150 XP is exactly the level-3 floor, so the stored value reads as level 3.
        Assert.Equal(3, ProfessionCatalog.GetLevel(new Dictionary<string, int> { { "farmer", 150 } }, "farmer"));
        // A negative stored XP still reads as level 1.
        Assert.Equal(1, ProfessionCatalog.GetLevel(new Dictionary<string, int> { { "farmer", -400 } }, "farmer"));
        // Content far below the profession level gives less XP, far above gives more, never 0.
        Assert.Equal(new[] { 1, 3, 10, 11 }, new[] { (5, 21), (10, 10), (10, 0), (10, -6) }.Select(g => ProfessionCatalog.ApplyLevelGap(g.Item1, g.Item2, 0)));
    }

    [Fact]
    public void PlayerHpFollowsTheBonusAndStaysWithinBounds()
    {
        // Max HP is 100 plus the bonus, with a floor of 1, so bonuses of −100 and −500 both give
        // 1.
        Assert.Equal(new[] { 100f, 115f, 1f, 1f }, new[] { 0f, 15f, -100f, -500f }.Select(GameFormula.GetPlayerMaxHP));
        // Without a max, HP is only floored at 0: 10−25 gives 0, while 10+500 may rise to 510.
        Assert.Equal(0f, GameFormula.ApplyPlayerHPDelta(10f, -25f));
        Assert.Equal(510f, GameFormula.ApplyPlayerHPDelta(10f, 500f));
        // With a max of 100, 90+20 stops at 100 and 90−100 stops at 0.
        Assert.Equal(100f, GameFormula.ApplyPlayerHPDelta(90f, 20f, 100f));
        Assert.Equal(0f, GameFormula.ApplyPlayerHPDelta(90f, -100f, 100f));
        Assert.Equal(70f, GameFormula.ApplyPlayerHPDelta(90f, -20f, 100f));
        // A second argument of −5 yields 0 even from 50 HP.
        Assert.Equal(0f, GameFormula.ClampPlayerHP(50f, -5f));
    }

    [Fact]
    public void RoomTilesParseOnlyFromExactMapNames()
    {
        // The name must be "Map_<x>_<y>" with signed integers; "Map_-3_12" gives (−3, 12).
        Assert.True(GameFormula.TryParseRoomTile("Map_-3_12", out int x, out int y));
        Assert.Equal((-3, 12), (x, y));
        // These are rejected: null, empty, too few or too many parts, a lower-case prefix, a
        // non-numeric part and another prefix.
        foreach (string bad in new[] { null, "", "Map_1", "Map_1_0_2", "map_1_0", "Map_a_0", "Castle_1_0" })
        {
            Assert.False(GameFormula.TryParseRoomTile(bad, out x, out y), bad);
            // Each failure resets both outputs to 0, even though the earlier success left (−3, 12)
            // in them.
            Assert.Equal((0, 0), (x, y));
        }
    }

    [Fact]
    public void PlantGrowthUsesTilePreferenceSpeedBonusAndFertilizer()
    {
        // A tomato takes 90 s. Preference 1 brings it to 68 s and a speed bonus of 25 to 72 s
        // (90/1.25). A −100 bonus has no effect and leaves 90 s.
        Assert.Equal(68, GameFormula.GetPlantGrowthSeconds(EnumRessourcesSpriteId.SEED_TOMATO, 1, 0, 0f));
        Assert.Equal(90, GameFormula.GetPlantGrowthSeconds(EnumRessourcesSpriteId.SEED_TOMATO, 0, 0, 0f));
        Assert.Equal(72, GameFormula.GetPlantGrowthSeconds(EnumRessourcesSpriteId.SEED_TOMATO, 0, 0, 25f));
        Assert.Equal(90, GameFormula.GetPlantGrowthSeconds(EnumRessourcesSpriteId.SEED_TOMATO, 0, 0, -100f));
        Assert.Equal(675, GameFormula.GetPlantGrowthSeconds(EnumRessourcesSpriteId.SEED_TREE_OLIVE, -1, 1, 0f));

        // Fertilizer ids 235–239 give multipliers 2, 3.5, 6, 15 and 80. Any other id, such as 3,
        // gives 0.
        Assert.Equal(new[] { 2f, 3.5f, 6f, 15f, 80f, 0f }, new[] { 235, 236, 237, 238, 239, 3 }.Select(PlantFertilizerCatalog.GetGrowthSpeedMultiplier));
        var t0 = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        DateTime now = t0.AddSeconds(100);
        // 60 s at 1×, then 40 s under Magic Fertilizer (×15).
        Assert.Equal(660, PlantFertilizerCatalog.GetEffectiveElapsedSeconds(t0, now, 238, t0.AddSeconds(60)), 6);
        // With a non-fertilizer id, elapsed time is plain wall time (100 s). A fertilizer applied
        // at t0+500, after now, adds no boost either.
        Assert.Equal(100, PlantFertilizerCatalog.GetEffectiveElapsedSeconds(t0, now, 3, t0.AddSeconds(60)), 6);
        Assert.Equal(100, PlantFertilizerCatalog.GetEffectiveElapsedSeconds(t0, now, 238, t0.AddSeconds(500)), 6);
        // 900 effective seconds are needed and 660 are done; the remaining 240 at ×15 take 16 wall
        // seconds.
        Assert.Equal(16, PlantFertilizerCatalog.GetRemainingWallSeconds(t0, now, 900, 238, t0.AddSeconds(60)));
        // 660 of 1320 effective seconds gives a progress of 0.5.
        Assert.Equal(0.5f, PlantFertilizerCatalog.GetGrowthProgress01(t0, now, 1320, 238, t0.AddSeconds(60)), 4);
        // A plant is ripe once effective elapsed time reaches the needed seconds: 660 needed is
        // ripe, 661 is not.
        Assert.True(PlantFertilizerCatalog.IsRipe(t0, now, 660, 238, t0.AddSeconds(60)));
        Assert.False(PlantFertilizerCatalog.IsRipe(t0, now, 661, 238, t0.AddSeconds(60)));

        // Padlock ids 240–244 protect for 5 min, 20 min, 2 h, 8 h and 48 h. Other ids give 0.
        Assert.Equal(new[] { 300, 1200, 7200, 28800, 172800, 0 }, new[] { 240, 241, 242, 243, 244, 3 }.Select(PlantPadlockCatalog.GetProtectionDurationSeconds));
        // Remaining time is rounded up, so 0.2 s left reads as 1 and protection is still active.
        // At exactly 300 s it has ended.
        Assert.True(PlantPadlockCatalog.IsProtectionActive(240, t0, t0.AddSeconds(299.8)));
        Assert.Equal(1, PlantPadlockCatalog.GetRemainingProtectionSeconds(240, t0, t0.AddSeconds(299.8)));
        Assert.False(PlantPadlockCatalog.IsProtectionActive(240, t0, t0.AddSeconds(300)));
        Assert.Equal(0, PlantPadlockCatalog.GetRemainingProtectionSeconds(240, t0, t0.AddSeconds(300)));
        Assert.False(PlantPadlockCatalog.IsProtectionActive(3, t0, t0));
        // Without a placement time there is no protection.
        Assert.False(PlantPadlockCatalog.IsProtectionActive(244, null, t0));
    }

    [Fact]
    public void MagicBallRollsAreReproducibleAndBounded()
    {
        // Identical arguments, including the seed, give identical damage, crit tier and popup
        // scale.
        CombatFavor.Context favor = CombatFavor.Context.Neutral();
        MagicBallHitResult a = GameFormula.RollPlayerMagicBallHit(1, 1, 42, 7, 100, "Bob", favor);
        MagicBallHitResult b = GameFormula.RollPlayerMagicBallHit(1, 1, 42, 7, 100, "Bob", favor);
        Assert.Equal((a.Damage, a.CritTier, a.PopupScale), (b.Damage, b.CritTier, b.PopupScale));

        // 1000 seeds sample the roll. Plain hits land in 8–12, tier 1 in 12–18 and tier 2 in
        // 17–23, and 30 to 150 of the hits are crits.
        List<MagicBallHitResult> hits = Enumerable.Range(0, 1000)
            .Select(seed => GameFormula.RollPlayerMagicBallHit(1, 1, 42, seed, 1000, "Bob", favor)).ToList();
        Assert.All(hits.Where(h => h.CritTier == 0), h => Assert.InRange(h.Damage, 8, 12));
        Assert.All(hits.Where(h => h.CritTier == 1), h => Assert.InRange(h.Damage, 12, 18));
        Assert.All(hits.Where(h => h.CritTier == 2), h => Assert.InRange(h.Damage, 17, 23));
        Assert.InRange(hits.Count(h => h.CritTier > 0), 30, 150);
        Assert.Contains(hits, h => h.CritTier == 2);
        // When the fifth argument is 1000, every popup scale is 0. When it is 1, the scale is
        // positive.
        Assert.All(hits, h => Assert.Equal(0f, h.PopupScale));
        Assert.True(GameFormula.RollPlayerMagicBallHit(1, 1, 42, 7, 1, "Bob", favor).PopupScale > 0f);

        // The level gap counts up to 5 levels (×1.3); a pet's ball starts at 5.
        Assert.All(Enumerable.Range(0, 200).Select(s => GameFormula.RollPlayerMagicBallHit(10, 1, 42, s, 1000, "Bob", favor)).Where(h => h.CritTier == 0),
            h => Assert.InRange(h.Damage, 31, 42));
        Assert.All(Enumerable.Range(0, 200).Select(s => GameFormula.RollPetMagicBallHit(1, 1, 42, s, 1000, "Bob", favor)).Where(h => h.CritTier == 0),
            h => Assert.InRange(h.Damage, 4, 6));
    }

    [Fact]
    public void ServerClockKeepsItsOffsetAndReadsUnixSeconds()
    {
        // Fractional unix seconds keep their milliseconds (.5 gives 500 ms), and the result is
        // UTC.
        Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, 500, DateTimeKind.Utc), TimeServer.FromUnixTimeSeconds(1_700_000_000.5));
        Assert.Equal(DateTimeKind.Utc, TimeServer.FromUnixTimeSeconds(0).Kind);
        // After SetTimeServer, GetTimeServerNow counts on from the given unix time. The finally
        // block resets the offset to real UTC so later facts read the true clock.
        TimeServer.SetTimeServer(1_700_000_000);
        try
        {
            Assert.InRange((TimeServer.GetTimeServerNow() - TimeServer.FromUnixTimeSeconds(1_700_000_000)).TotalSeconds, 0, 2);
        }
        finally
        {
            TimeServer.SetTimeServer((DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds);
        }
        Assert.InRange((TimeServer.GetTimeServerNow() - DateTime.UtcNow).TotalSeconds, -1, 1);
    }

    [Fact]
    public void MarketplaceFeeAndCutRoundTowardsTheSeller()
    {
        // Listing fees for 33 × 10: 7 days cost 7 and 30 days cost 14. A fourth argument of 100
        // cuts the fee to 2, and a zero price still costs 1.
        Assert.Equal(7, MarketplaceCatalog.ComputeListingFee(33, 10, 7));
        Assert.Equal(14, MarketplaceCatalog.ComputeListingFee(33, 10, 30));
        Assert.Equal(2, MarketplaceCatalog.ComputeListingFee(33, 10, 7, 100f));
        Assert.Equal(1, MarketplaceCatalog.ComputeListingFee(0, 0, 7));
        // For 33 × 10 the seller gets 314, and a 1 × 1 sale still pays 1.
        Assert.Equal(314, MarketplaceCatalog.ComputeSellerPayout(33, 10));
        Assert.Equal(1, MarketplaceCatalog.ComputeSellerPayout(1, 1));
        // Only 7 and 30 survive as durations: 0 and 29 become 7, and 45 becomes 30.
        Assert.Equal((7, 30, 7), (MarketplaceCatalog.NormalizeDurationDays(0), MarketplaceCatalog.NormalizeDurationDays(45), MarketplaceCatalog.NormalizeDurationDays(29)));
        // The slot count is 25 at 4 and 50 at 5; a third argument of 3 adds to give 53.
        Assert.Equal((25, 50, 53), (MarketplaceCatalog.GetMaxSlotsPerPlayer(4), MarketplaceCatalog.GetMaxSlotsPerPlayer(5), MarketplaceCatalog.GetMaxSlotsPerPlayer(5, 3)));
    }

    [Fact]
    public void CraftingBatchScalesStepsPriceAndIngredients()
    {
        // Quantities 0 and 1 give 3 steps, 2 gives 5 and 10 gives 10. From 1000 on, the count
        // stays at 23.
        Assert.Equal(new[] { 3, 3, 5, 10, 23, 23 }, new[] { 0, 1, 2, 10, 1000, 5000 }.Select(CraftingBatch.GetMiniGameSteps));
        // The pickaxe (sprite 45) is taken from the built catalog: it uses the anvil, has an
        // instant price of 10 and one ingredient, sprite 15 × 10.
        CraftingRecipe pickaxe = RecipeCatalog.BuildAll().Single(r => r.resultItem.sprite_id == 45);
        Assert.Equal(new[] { CraftingTableType.AnvilTable }, pickaxe.craftingTableTypes);
        Assert.Equal(10, pickaxe.priceForInstantCraft);
        // The instant price is multiplied by quantity, with 0 counted as 1. 5000 gives 10000
        // rather than 50000.
        Assert.Equal(new[] { 30, 10, 10000 }, new[] { 3, 0, 5000 }.Select(q => CraftingBatch.GetInstantCraftPrice(pickaxe, q)));
        // Scaling returns new entries with 30; the recipe's own ingredient stays at 10.
        List<GdbCharacterInventoryItem> scaled = CraftingBatch.ScaleIngredients(pickaxe.ingredients, 3);
        Assert.Equal((15, 30), (scaled.Single().sprite_id, scaled.Single().quantity));
        Assert.Equal(10, pickaxe.ingredients.Single().quantity);
        Assert.Equal(3, CraftingBatch.GetResultQuantity(pickaxe, 3));
        // int.MaxValue × 2 saturates at int.MaxValue instead of wrapping.
        Assert.Equal(int.MaxValue, CraftingBatch.GetInstantCraftPrice(new CraftingRecipe().SetPriceForCraft(int.MaxValue), 2));
    }
}

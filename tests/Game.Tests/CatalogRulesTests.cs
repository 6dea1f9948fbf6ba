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
        var a = ClothAffixCatalog.RollAffixes(new Random(7));
        var b = ClothAffixCatalog.RollAffixes(new Random(7));
        Assert.NotEmpty(a);
        Assert.Equal(a.Select(r => r.AffixId + r.ValuePercent), b.Select(r => r.AffixId + r.ValuePercent));
        Assert.Equal(a.Count, a.Select(r => r.AffixId).Distinct().Count());
        Assert.All(a, r => Assert.InRange(r.ValuePercent, 1, 5));
        Assert.All(a, r => Assert.NotNull(ClothAffixCatalog.Get(r.AffixId)));
        Assert.Equal("Perfect", ClothAffixCatalog.GetValueTierLabel(5));
        Assert.Equal("Common", ClothAffixCatalog.GetValueTierLabel(0));
        Assert.Null(ClothAffixCatalog.FormatPlainLine(new SkClothAffixRoll { AffixId = "max_hp", ValuePercent = 0 }));
    }

    [Fact]
    public void CombatFavorHelpsALosingAttackerAndSoftensIncomingHits()
    {
        var neutral = CombatFavor.Compute(CombatFavor.Context.Neutral(), 1);
        Assert.Equal(1f, neutral.DamageMult, 3);

        var losing = CombatFavor.Context.Neutral();
        losing.Heat = 0;
        losing.PlayerSideHpRatio = 0.2f;
        Assert.True(CombatFavor.Compute(losing, 1).DamageMult > 1f);

        losing.PlayerSideIsAttacking = false;
        var incoming = CombatFavor.Compute(losing, 1);
        Assert.InRange(incoming.DamageMult, 0.75f, 0.999f);

        Assert.Equal(CombatFavor.HeatMax, CombatFavor.ClampHeat(500));
        Assert.Equal(CombatFavor.HeatMin, CombatFavor.HeatAfterPlayerDeath(5));
    }

    [Fact]
    public void PetSkillsRoundTripThroughJsonAndCountSpentPoints()
    {
        var skills = new Dictionary<string, int> { { PetSkillCatalog.All().First().id, 2 } };
        var back = PetSkillCatalog.ParseSkillsJson(PetSkillCatalog.ToSkillsJson(skills));
        Assert.Equal(2, back[PetSkillCatalog.All().First().id]);
        Assert.Equal(2, PetSkillCatalog.GetSpent(back));
        var def = PetSkillCatalog.All().First();
        var over = new Dictionary<string, int> { { def.id, def.maxPoints + 5 } };
        Assert.Equal(def.maxPoints * def.percentPerPoint, PetSkillCatalog.GetBonusPercent(over, def.id), 3);
        Assert.Empty(PetSkillCatalog.ParseSkillsJson("not json"));
    }
}

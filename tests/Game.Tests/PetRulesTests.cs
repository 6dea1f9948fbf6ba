/*
 * Drives the server's pet and combat handlers over wire clients, with a fresh host for each test
 * that holds two accounts sharing one password. Each test logs in, sends request packets and reads
 * the paired replies. Where the outcome depends on server state, the test shapes or reads that
 * state with host.Run and host.Query. Expected values are recomputed from GameFormula,
 * WildPetSpawnCatalog, PetProgressionCatalog and CombatFavor rather than hard-coded, so the
 * expectations follow those rules when they change.
 */
using System;
using System.Linq;
using GameServer;
using Xunit;

/// <summary>
/// The server stand-in's rules for the pets and combat jobs (P1–P6), spoken to over its socket the
/// way the game speaks: wild pets from the spawn tables, the spell gate, the rolled hits and their
/// rewards, and the refusals of feeding, capture, skill points and storage.
/// </summary>
public class PetRulesTests
{
    /// <summary>
    /// The spawn checks below read the tables for tile Map 0,0, so they hold only while this room
    /// is that tile.
    /// </summary>
    private const string Room = GameServerState.StartRoom;

    /// <summary>
    /// Every test gets its own host, so wild pets, energy and cooldowns never carry over between
    /// tests. The password given here must match the one Login sends.
    /// </summary>
    private static GameServerHost StartServer() => GameServerHost.Start(0, new GameServerOptions { Log = null }.WithAccount("bob", "secret").WithAccount("ann", "secret"));

    /// <summary>
    /// Each Ask waits for its reply, so the session is logged in, and in the room, before the
    /// caller's next request. Passing a null room lets a test send the join itself and keep the
    /// snapshot it returns.
    /// </summary>
    private static ServerWireClient Login(GameServerHost host, string name, string room = Room)
    {
        var c = ServerWireClient.ConnectAsGuest(host);
        c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = name, Password = "secret" });
        if (room != null) c.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = room });
        return c;
    }

    /// <summary>
    /// Builds an owned pet at full health for its XP. The tests use team_slot -1 for storage and
    /// other values for team places. The uuid is fresh on every call, so lookups by uuid never
    /// collide.
    /// </summary>
    private static GdbCharacterPet Pet(int teamSlot, int xp = 0)
        => new GdbCharacterPet { uuid = Guid.NewGuid().ToString(), race = "Poko", xp = xp, current_hp = GameFormula.GetPetLifeFromXP(xp), team_slot = teamSlot, skills_json = "{}" };

    [Fact]
    public void WildPetsComeFromTheTileSpawnTablesAndAreSharedByTheRoom()
    {
        using var host = StartServer();
        using var bob = Login(host, "bob", null);
        STCSendInfoRoom spawn = bob.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = Room });
        var rules = WildPetSpawnCatalog.GetForTile("Map", 0, 0);
        var foods = GameServerState.EdibleFoods().Select(f => f.SpriteId).ToList();
        // The snapshot must hold exactly the tile's maximum number of wild pets, not merely stay
        // under it.
        Assert.Equal(WildPetSpawnCatalog.GetMaxWildForTile("Map", 0, 0), spawn.Pets.Length);
        Assert.All(spawn.Pets, p =>
        {
            // The snapshot carries XP, not level, so the level is derived from XP. It must fall
            // inside the min/max range of a rule for the same race.
            Assert.Contains(rules, r => r.race == p.Race && GameFormula.GetLevelFromXP(p.XP) >= r.min_level && GameFormula.GetLevelFromXP(p.XP) <= r.max_level);
            // A wild pet arrives at full health: its max HP follows from XP alone, and its current
            // HP equals that max.
            Assert.Equal(GameFormula.GetPetLifeFromXP(p.XP), p.HP);
            Assert.Equal(p.HP, p.CurrentHP);
            // Single throws unless there is exactly one favourite food, and that food must be
            // among the edible foods.
            Assert.Contains(p.FavFoodItems.Single().sprite_id, foods);
            Assert.False(string.IsNullOrEmpty(p.SkinSettings));
        });

        // Who comes in while bob is there meets the same pets; a tile without spawn rules has none.
        using var ann = Login(host, "ann", null);
        // This compares the sequences, so ann must see the same pets in the same order, not a
        // second spawn.
        Assert.Equal(spawn.Pets.Select(p => p.IdDb), ann.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = Room }).Pets.Select(p => p.IdDb));
        // Assert.Empty fails on null, so the reply must carry an empty array here.
        Assert.Empty(ann.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = "Map_0_1" }).Pets);
        // Assert.All also passes on an empty array, so this checks only the race of whatever
        // spawns there, not that anything spawns.
        Assert.All(ann.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = "Map_-1_0" }).Pets, p => Assert.Equal("Ratonon", p.Race));
    }

    [Fact]
    public void CastsPassTheSpellGateAndTheMagicBallIsThrownForTheRoom()
    {
        using var host = StartServer();
        using var guest = ServerWireClient.ConnectAsGuest(host);
        // The expected texts come from ServerLoc in English, so these asserts follow the
        // translation tables rather than literal strings.
        Assert.Equal(ServerLoc.T("en", "spell.guest"), guest.Ask<STCCastSpell>(new CTSCastSpell { spellId = "magic_ball" }).error);

        using var bob = Login(host, "bob");
        using var ann = Login(host, "ann");
        // Mark records ann's current packet position, so the WaitFor calls below accept only
        // broadcasts that arrive after it.
        int mark = ann.Mark();
        STCCastSpell cast = bob.Ask<STCCastSpell>(new CTSCastSpell { spellId = "magic_ball", dirX = 1f, aimRight = true });
        Assert.True(cast.success);
        // A tolerance of 0.5 is allowed because energy also regenerates over time (see the
        // regeneration test).
        Assert.Equal(CommonSettings.DEFAULT_MAX_ENERGY - CommonSettings.AMOUNT_ENERGY_THROW_BALL, cast.energyLeft, 0.5f);
        Assert.Equal("bob", ann.WaitFor<STCThrowBall>(mark).Username);
        // Its cooldown (0.2 s) is not over yet; freeze unlocks at level 3; a low energy refuses.
        Assert.Equal(ServerLoc.T("en", "spell.energy"), bob.Ask<STCCastSpell>(new CTSCastSpell { spellId = "magic_ball" }).error);
        Assert.Equal(ServerLoc.T("en", "spell.locked"), bob.Ask<STCCastSpell>(new CTSCastSpell { spellId = "freeze" }).error);
        // Leaves bob 1 energy and restamps VitalsAt to now, so regeneration has almost no elapsed
        // time to add. It also lifts bob to level 4 so the later spells are unlocked.
        host.Run(s => { ServerAccount a = s.FindAccount("bob"); a.Energy = 1f; a.PetsCombat.VitalsAt = DateTime.UtcNow; a.XP = GameFormula.GetXPForLevel(4); });
        // Sleeps past the 0.2 s cooldown, so the next refusal can only come from the energy of 1.
        System.Threading.Thread.Sleep(250);
        Assert.Equal(ServerLoc.T("en", "spell.energy"), bob.Ask<STCCastSpell>(new CTSCastSpell { spellId = "magic_ball" }).error);
        host.Run(s => s.FindAccount("bob").Energy = 100f);
        // With energy restored, mark is refused for lack of a target, which shows that targetPetId
        // 0 counts as no target.
        Assert.Equal(ServerLoc.T("en", "spell.need_target"), bob.Ask<STCCastSpell>(new CTSCastSpell { spellId = "mark", targetPetId = 0 }).error);

        // Protection: a wild pet's ball then does no damage.
        Assert.True(bob.Ask<STCCastSpell>(new CTSCastSpell { spellId = "protection" }).success);
        Assert.Equal("bob", ann.WaitFor<STCPlayerProtected>(mark).playername);
        int wild = host.Query(s => s.WildPetsIn(Room)[0].DbId);
        // Bob reports a hit on himself from that wild pet; while protected, the damage in the
        // reply must be exactly 0.
        Assert.Equal(0f, bob.Ask<STCSendPlayerGotHit>(new CTSSendPlayerGotHit { Playername = "bob", FromPetDbId = wild }).HPDamage);
    }

    [Fact]
    public void HitsAreTheGameRollsAndAKillGivesTheWinPoolAndLoot()
    {
        using var host = StartServer();
        using var bob = Login(host, "bob");
        using var ann = Login(host, "ann");
        ServerWildPet w = host.Query(s => s.WildPetsIn(Room)[0]);
        // Rebuilds the favour context for bob's first hit: default heat, full HP on both sides,
        // bob attacking at level 1. That is why the level gap is the wild pet's level minus 1.
        var favor = new CombatFavor.Context { Heat = CombatFavor.HeatDefault, DramaAvailable = true, PlayerSideHpRatio = 1f, WildHpRatio = 1f, WildMinusPlayerLevel = w.Level - 1, PlayerSideIsAttacking = true };
        // The roll takes the pet's DbId and Seed as inputs, and the assert below requires the
        // server to report this same damage for the same inputs.
        MagicBallHitResult roll = GameFormula.RollPlayerMagicBallHit(1, w.Level, w.DbId, w.Seed, (int)w.MaxHP, "bob", favor);

        STCSendPetGotHit hit = bob.Ask<STCSendPetGotHit>(new CTSSendPetGotHit { DbID = w.DbId, From = "bob" });
        Assert.Equal(roll.Damage, hit.HPDamage);
        // HPLeft equals MaxHP minus the roll only because the pet starts at full health.
        Assert.Equal(w.MaxHP - roll.Damage, hit.HPLeft);
        Assert.Equal("bob", hit.CurrentPlayernamePetTarget);
        // A mark of 0 scans all of ann's packets, filtered to this pet's id.
        Assert.Equal("bob", ann.WaitFor<STCWildPetAggroTarget>(0, a => a.ServerDBPetId == w.DbId).CurrentPlayernamePetTarget);
        Assert.Equal("bob", ann.WaitFor<STCPetAttackAction>(0, a => a.PetDbId == w.DbId).TargetPlayername);
        // A team pet's hit counts only from its owner.
        int before = ann.All<STCSendPetGotHit>().Count;
        // Sent without waiting: a hit from bob carrying an owned-pet uuid he does not own. The
        // count check after the kill shows it produced no broadcast.
        ann.Send(new CTSSendPetGotHit { DbID = w.DbId, From = "bob", FromOwnedPetUuid = Guid.NewGuid().ToString() });

        // Dropping the pet to 1 HP makes the next reported hit the killing one.
        host.Run(s => s.FindWildPet(Room, w.DbId).HP = 1f);
        int bag = host.Query(s => s.FindAccount("bob").ItemsInventory.Sum(i => i.quantity));
        int mark = bob.Mark();
        Assert.Equal(0f, bob.Ask<STCSendPetGotHit>(new CTSSendPetGotHit { DbID = w.DbId, From = "bob" }).HPLeft);
        // The XP granted equals ComputeCombatWinPool for the pet's level and 1.
        Assert.Equal(PetProgressionCatalog.ComputeCombatWinPool(w.Level, 1), bob.WaitFor<STCAddXP>(mark).XPAdded);
        ann.WaitFor<STCSendPetGotHit>(0, h => h.HPLeft <= 0f);
        Assert.Equal(before + 1, ann.All<STCSendPetGotHit>().Count);
        // A killed pet is removed from the room state, so the lookup returns null.
        Assert.Null(host.Query(s => s.FindWildPet(Room, w.DbId)));
        // Sums every STCWinGain after the mark. The server bag must have grown by exactly that
        // much, so a kill with no loot also passes.
        var gains = bob.Since(mark).OfType<STCWinGain>().SelectMany(g => g.Gains).Sum(g => g.Quantity);
        Assert.Equal(bag + gains, host.Query(s => s.FindAccount("bob").ItemsInventory.Sum(i => i.quantity)));
    }

    [Fact]
    public void FeedingCaptureSkillPointsAndStorageRefuseWhatTheRulesForbid()
    {
        using var host = StartServer();
        using var bob = Login(host, "bob");
        int wild = host.Query(s => s.WildPetsIn(Room)[0].DbId);
        var food = new GdbCharacterInventoryItem { type = "resource", sprite_id = (int)EnumRessourcesSpriteId.TOMATO, quantity = 1 };
        // Bob has no tomato yet, so feeding is refused for missing ingredients, and the refusal
        // comes as a system message.
        Assert.Equal(ServerLoc.T("en", "craft.missing_ingredients"), bob.Ask<STCSendSystemMessage>(new CTSFeedPet { petId = wild.ToString(), foodGiven = food }).Message);
        STCCapturePetResult capture = bob.Ask<STCCapturePetResult>(new CTSCapturePet { petId = wild.ToString() });
        Assert.False(capture.Success);
        Assert.Equal(ServerLoc.T("en", "pet.not_friendly"), capture.Error);

        // Level 1: one team slot and five storage places.
        GdbCharacterPet young = Pet(0), stored = Pet(-1, GameFormula.GetXPForLevel(21));
        // Gives bob one team pet and five stored pets, and makes the wild pet fully friendly.
        // Capture then gets past the friendship check and fails on space.
        host.Run(s =>
        {
            ServerAccount a = s.FindAccount("bob");
            a.OwnedPets.Add(young);
            a.OwnedPets.Add(stored);
            for (int i = 0; i < 4; i++) a.OwnedPets.Add(Pet(-1));
            s.FindWildPet(Room, wild).Friendly = 100f;
        });
        Assert.Equal(ServerLoc.T("en", "pet.team_storage_full"), bob.Ask<STCCapturePetResult>(new CTSCapturePet { petId = wild.ToString() }).Error);
        // Moving the stored pet to the team with no slot named fails because young holds the only
        // team slot.
        Assert.Equal(ServerLoc.T("en", "pet.no_team_slot"), bob.Ask<STCSwapPetWithStorageResult>(new CTSSwapPetWithStorage { StoragePetUuid = stored.uuid, TargetTeamSlot = -1 }).Error);
        Assert.Equal(ServerLoc.T("en", "pet.first_team"), bob.Ask<STCSwapPetWithStorageResult>(new CTSSwapPetWithStorage { TeamPetUuid = stored.uuid, StoragePetUuid = young.uuid }).Error);
        // Depositing young is refused because storage already holds five pets.
        Assert.Equal(ServerLoc.T("en", "pet.storage_full"), bob.Ask<STCSwapPetWithStorageResult>(new CTSSwapPetWithStorage { TeamPetUuid = young.uuid }).Error);
        Assert.Equal(ServerLoc.T("en", "pet.not_found"), bob.Ask<STCReleaseOwnedPetResult>(new CTSReleaseOwnedPet { PetUuid = "nope" }).Error);

        // Skill points: none at level 1; level 21 gives 40, which fills one skill.
        Assert.Equal(ServerLoc.T("en", "skill.no_points"), bob.Ask<STCAllocatePetSkillPoint>(new CTSAllocatePetSkillPoint { OwnedPetUuid = young.uuid, SkillId = PetSkillCatalog.Damage, PointsToAdd = 1 }).Error);
        Assert.Equal(ServerLoc.T("en", "skill.unknown"), bob.Ask<STCAllocatePetSkillPoint>(new CTSAllocatePetSkillPoint { OwnedPetUuid = stored.uuid, SkillId = "nope", PointsToAdd = 1 }).Error);
        // All 40 points go onto one skill in a single request, and the reply reports that skill's
        // total.
        Assert.Equal(40, bob.Ask<STCAllocatePetSkillPoint>(new CTSAllocatePetSkillPoint { OwnedPetUuid = stored.uuid, SkillId = PetSkillCatalog.Damage, PointsToAdd = 40 }).PointsOnSkill);
        // The 40 points are now spent, so even one point on another skill is refused.
        Assert.Equal(ServerLoc.T("en", "skill.no_points"), bob.Ask<STCAllocatePetSkillPoint>(new CTSAllocatePetSkillPoint { OwnedPetUuid = stored.uuid, SkillId = PetSkillCatalog.Armor, PointsToAdd = 1 }).Error);

        // A full wild pet eats no more.
        host.Run(s => { s.FindWildPet(Room, wild).Full = 100f; CommonUtilityInventory.AddInventoryResourceItemMemoryOnly(s.FindAccount("bob").ItemsInventory, "bob", new[] { new SkChestGain { Type = "resource", Value = food.sprite_id.ToString(), Quantity = 1 } }); });
        Assert.Equal(ServerLoc.T("en", "pet.invalid"), bob.Ask<STCSendSystemMessage>(new CTSFeedPet { petId = wild.ToString(), foodGiven = food }).Message);
    }

    [Fact]
    public void EnergyAndHpRegenerateAtTheGameRatesButNotUnderAttack()
    {
        using var host = StartServer();
        using var bob = Login(host, "bob");
        DateTime now = DateTime.UtcNow;
        var (energy, hp) = host.Query(s =>
        {
            ServerSession session = s.FindOpenSession("bob");
            ServerAccount a = session.Account;
            a.Energy = 0f;
            a.HP = 50f;
            // Both stamps lie 10 s back, so RefreshVitals has 10 s of regeneration to apply and
            // the 8 s damage lockout has passed.
            a.PetsCombat.VitalsAt = now.AddSeconds(-10);
            a.PetsCombat.LastDamagedAt = now.AddSeconds(-10);
            s.RefreshVitals(session);
            // The values are read inside the same Query as the refresh, so nothing else changes
            // them in between.
            return (a.Energy, a.HP);
        });
        // 10 s of energy (2 every 0.25 s) and 2 s of HP after the 8 s lockout (1 a second).
        Assert.InRange(energy, 80f, 81f);
        Assert.InRange(hp, 52f, 53f);

        float targeted = host.Query(s =>
        {
            ServerSession session = s.FindOpenSession("bob");
            // Bob in a wild pet's aggro list counts as being under attack, even though
            // LastDamagedAt is long past.
            s.WildPetsIn(Room)[0].Aggro.Add("bob");
            // VitalsAt is moved 10 s back again, so only the aggro can explain why HP does not
            // rise.
            session.Account.PetsCombat.VitalsAt = DateTime.UtcNow.AddSeconds(-10);
            s.RefreshVitals(session);
            return session.Account.HP;
        });
        Assert.Equal(hp, targeted);
    }
}

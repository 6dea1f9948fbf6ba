/*
 * Plays levelling, skills, spells, professions, wardrobe and achievements through a running game
 * client logged in against the server, then checks the server's refusals directly over a wire
 * client. The client tests shape the account with game.Server.Run before LoginAs, so the login
 * carries that state. They then drive the UI with GameRun commands and poll with WaitFor until
 * screen text or the packets the server received show the result. Screen checks compare rendered
 * English text, so wording changes in the UI or chat break them.
 */
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Progression jobs (G1–G6) played against the server stand-in, and the server's rules they rest on.</summary>
public class ProgressionJobTests
{
    /// <summary>
    /// The chat's text component; every announcement below is checked against what Screen returns
    /// for it.
    /// </summary>
    private const string Chat = "CanvasInterface/goScrollView/m_TextComponent";

    /// <summary>
    /// Needs bob's open session, so it is only used after bob has logged in.
    /// </summary>
    private static ServerSession Bob(GameServerState s) => s.FindOpenSession("bob");

    [Fact]
    public void G1_G2_G3_G4_LevelUpThenSkillsSpellsAndProfessions()
    {
        using var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret"));
        // For G4: Farmer 10 XP short of level 2, a seed and a fertilizer in the bag.
        game.Server.Run(s =>
        {
            ServerAccount a = s.FindAccount("bob");
            // 40 Farmer XP renders as "40 / 50" in the professions panel below, so level 2 starts
            // at 50.
            a.ProfessionXp[ProfessionCatalog.Farmer] = 40;
            GameServerState.AddItems(a, new SkChestGain { Type = "resource", Value = ((int)EnumRessourcesSpriteId.SEED_ECALYPTUS).ToString(), Quantity = 1 },
                new SkChestGain { Type = "resource", Value = ((int)EnumRessourcesSpriteId.DIVINE_FERTILIZER).ToString(), Quantity = 1 });
        });
        // Logging in after the setup means the login already holds the profession XP and the
        // items.
        game.LoginAs("bob", "secret");

        // G1: XP the server grants (a kill, from the pets' handlers) crosses levels 2 and 3.
        game.Server.Run(s => { s.FindAccount("bob").HP = 40f; s.GrantXP(Bob(s), 300, "wild pet"); });
        Assert.True(game.WaitFor(() => game.Screen("CanvasInterface/goTextExperienceLevel").Contains("Level 3")));
        Assert.Contains("300 Exp.", game.Screen("CanvasInterface/goTextExperience"));
        Assert.Contains("Player bob just reached the level 3!", game.Screen(Chat));
        // The client syncing its action bar to the server shows it reacted to the new level. Only
        // then is the bar read for the newly unlocked spells.
        Assert.True(game.WaitFor(() => game.Server.ReceivedTypeNames("bob").Contains("CTSSyncActionBar")));
        string bar = game.Screen("CanvasInterface/PanelActionBar");
        Assert.Contains("Protection", bar);
        Assert.Contains("Energy Surge", bar);

        // G2: level 3 gives four points; one goes into the first skill.
        game.Do("click CanvasInterface/goKnowledgesButton");
        Assert.True(game.WaitFor(() => game.Screen("CanvasInterface/PanelSkills/headerLabel").Contains("4 available")));
        game.Do("click CanvasInterface/PanelSkills/contentRoot/rowPrefab(Clone)/plusButton");
        // The header shows both counts: one point spent out of the four granted.
        Assert.True(game.WaitFor(() => game.Screen("CanvasInterface/PanelSkills/headerLabel").Contains("3 available · 1/4 spent")));

        // G3: P opens the book; Heal (row 2) and Energy Surge (row 4) take effect, Protection shields.
        game.Do("key P");
        Assert.Contains("Heal  [Spell]", game.Screen("CanvasInterface/PanelSpellBook"));
        // Row indices start at 0, so [1] is Heal, [2] is Protection and [3] is Energy Surge.
        game.Do("click CanvasInterface/PanelSpellBook/contentRoot/rowPrefab(Clone)[1]/castButton");
        // Exact comparison: Heal takes HP from 40 to exactly 65.
        Assert.True(game.WaitFor(() => Engine.GetAccount().HP == 65f));
        game.Do("click CanvasInterface/PanelSpellBook/contentRoot/rowPrefab(Clone)[2]/castButton");
        Assert.True(game.WaitForLog("RECV: STCPlayerProtected|||{\"playername\":\"bob\""));
        float energy = Engine.GetAccount().Energy;
        game.Do("click CanvasInterface/PanelSpellBook/contentRoot/rowPrefab(Clone)[3]/castButton");
        Assert.True(game.WaitFor(() => Engine.GetAccount().Energy > energy));
        // Dragging the Energy Surge row's icon onto slot 19 puts the spell on the action bar.
        game.Do("drag CanvasInterface/PanelSpellBook/contentRoot/rowPrefab(Clone)[3]/iconSpell CanvasInterface/PanelActionBar/ActionBarSlot19");
        Assert.Contains("Energy Surge", game.Screen("CanvasInterface/PanelActionBar/ActionBarSlot19"));

        // G4: J shows the professions; planting and harvesting a plot (fertilized, it ripens at once) raise Farmer to level 2.
        game.Do("key J");
        Assert.Contains("40 / 50 xp", game.Screen("CanvasInterface/PanelProfessions"));
        game.GoNear("Map_0_0", "2");
        PlayerPlant plot = InteractiveDecorSID.Find("Map_0_0_Plot1").GetComponent<PlayerPlant>();
        game.Do("key E");
        game.Do("wait 0.2");
        // Choosing the seed plants it; the panel then shows 45 / 50, so planting is worth 5 Farmer
        // XP.
        game.Do("click CanvasInterface/PanelSeedSelection/goItemsCellsContainer/UIInventoryItem(Clone)");
        Assert.True(game.WaitFor(() => game.Screen("CanvasInterface/PanelProfessions").Contains("45 / 50 xp")));
        game.Do("key E");
        // Polled for up to 5 s; the fertilizer should make the plot ripe well within that time.
        Assert.True(game.WaitFor(() => plot.IsRipeForHarvest(), 5f), "not ripe");
        game.Do("wait 0.2");
        game.Do("key E");
        // The harvest pushes Farmer from 45 to at least 50, which is level 2.
        Assert.True(game.WaitFor(() => game.Screen(Chat).Contains("★ Farmer level 2!")));
        Assert.Contains("Lv 2", game.Screen("CanvasInterface/PanelProfessions/contentRoot"));
    }

    [Fact]
    public void G5_G6_ClothesOthersSeeAndAnAchievementClaimed()
    {
        using var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret").WithAccount("ann", "secret"));
        game.LoginAs("bob", "secret");
        // Ann joins over the wire into the same room, so she receives bob's broadcasts.
        using var ann = ServerWireClient.ConnectAsGuest(game.Server);
        ann.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = "ann", Password = "secret" });
        ann.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = "Map_0_0" });

        // G5: the starting wardrobe's hat, worn; the room sees it.
        game.Do("click CanvasInterface/goButtonOpenWardrobe");
        game.Do("click CanvasInterface/goPanelWardrobe/goButtonHatsCategory");
        // Index [1] is the grid's second button; wearing it must broadcast hatId 1.
        game.Do("click CanvasInterface/goPanelWardrobe/goGridLayout/UIButtonClothItemInventory(Clone)[1]");
        var seen = ann.WaitFor<STCSendSkinConfigUpdate>();
        Assert.Equal("bob", seen.Playername);
        Assert.Equal(1, seen.SkinConfig.hatId);
        // The tattoo category lists the whole catalogue, from its first cloth (id 0), after the "-1" button.
        ClothesManager.Main.clothesTypes.Find(t => t.ClothType == EnumClothType.TATTOO_FACE).clothes.AddRange(new Sprite[2]);
        game.Do("click CanvasInterface/goPanelWardrobe/goButtonTattoosCategory");
        Assert.Equal(3, Player.Commands.Find("CanvasInterface/goPanelWardrobe/goGridLayout").transform.childCount);

        // G6: a Wooden Pickaxe crafted at the anvil (paid) reaches First Pickaxe; the player claims it.
        game.CraftAtAnvilByPaying(1);
        Assert.True(game.WaitFor(() => game.Screen(Chat).Contains("The achievement «First Pickaxe» is now ready")));
        game.Do("click CanvasInterface/goButtonOpenAchievements");
        // The row's name is built from the achievement uuid that ann's claim broadcast carries.
        string row = "CanvasInterface/PanelAchievements/contentRoot/Achievement_items_added_to_inventory_45_TARGET_1";
        Assert.True(game.WaitFor(() => game.Screen(row).Contains("(1/1)")));
        int money = Engine.GetAccount().money;
        game.Do("click " + row + "/ButtonClaim");
        Assert.True(game.WaitFor(() => game.Screen(row).Contains("Claimed")));
        Assert.Contains("bob has unlocked an achievement «First Pickaxe»!", game.Screen(Chat));
        // Claiming pays 10 money on top of what bob had just before the click.
        Assert.Equal(money + 10, Engine.GetAccount().money);
        Assert.Equal("items_added_to_inventory_45_TARGET_1", ann.WaitFor<STCAchievementsClaimAchievement>().achievement_uuid);
    }

    [Fact]
    public void ServerRefusesPointsNotEarnedLockedSpellsCooldownsAndUnreachedClaims()
    {
        using var host = GameServerHost.Start(0, new GameServerOptions { Log = null }.WithAccount("bob", "secret"));
        using var c = ServerWireClient.ConnectAsGuest(host);
        c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = "bob", Password = "secret" });
        c.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = "Map_0_0" });

        // A level-1 account has no points, so the allocation fails with this plain error text.
        var refused = c.Ask<STCAllocateSkillPoint>(new CTSAllocateSkillPoint { skillId = SkillCatalog.MaxHp, pointsToAdd = 1 });
        Assert.False(refused.success);
        Assert.Equal("No skill points left", refused.error);
        Assert.Equal("Locked", c.Ask<STCCastSpell>(new CTSCastSpell { spellId = SpellCatalog.IdProtection }).error);

        // 300 XP reaches level 3, as in the G1 test, which unlocks Protection.
        host.Run(s => s.GrantXP(Bob(s), 300, "test"));
        Assert.True(c.Ask<STCCastSpell>(new CTSCastSpell { spellId = SpellCatalog.IdProtection }).success);
        // Protection lasts 1 s, and the server records bob as protected.
        Assert.Equal(1f, c.WaitFor<STCPlayerProtected>().durationSeconds);
        Assert.True(host.Query(s => s.IsProtected(Bob(s))));
        // A second cast straight away hits the cooldown.
        Assert.Equal("Cooldown", c.Ask<STCCastSpell>(new CTSCastSpell { spellId = SpellCatalog.IdProtection }).error);
        Assert.Equal("Need target", c.Ask<STCCastSpell>(new CTSCastSpell { spellId = SpellCatalog.IdFreeze }).error);
        // The reply is ignored; the frozen broadcast and IsWildPetFrozen confirm that pet 7 was
        // frozen.
        c.Ask<STCCastSpell>(new CTSCastSpell { spellId = SpellCatalog.IdFreeze, targetPetId = 7 });
        Assert.Equal(7, c.WaitFor<STCWildPetFrozen>().petId);
        Assert.True(host.Query(s => s.IsWildPetFrozen(7)));

        // A claim of an achievement not reached is not paid nor announced.
        int mark = c.Mark();
        // Send does not wait for a reply. The Ask that follows waits for the load-all answer, and
        // only then are the packets since the mark checked for a claim broadcast.
        c.Send(new CTSAchievementsClaimAchievement { playername = "bob", achievement_uuid = "items_added_to_inventory_TARGET_10" });
        c.Ask<STCAchievementsLoadAll>(new CTSAchievementsRequestLoadAll { playername = "bob" });
        Assert.DoesNotContain(c.Since(mark), p => p is STCAchievementsClaimAchievement);
    }
}

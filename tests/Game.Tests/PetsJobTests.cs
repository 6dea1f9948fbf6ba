using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Pets and combat jobs (P1–P6) played against the server stand-in through the start's commands.
/// The spawn tile Map_0_0 is filled with its wild pets when the guest session joins it; a test then
/// shapes them on the server before logging in, so the login's room snapshot carries them.
/// </summary>
public class PetsJobTests
{
    private const string Manager = "CanvasInterface/PanelPetManager/";
    private const string Storage = "CanvasInterface/PanelPetStorage/";
    private static readonly int Tomato = (int)EnumRessourcesSpriteId.TOMATO;

    private static string ChatLog(GameRun game) => game.Screen("CanvasInterface/goScrollView");

    /// <summary>
    /// Boots and logs bob in with the spawn room's first wild pet shaped by <paramref name="shape"/>
    /// (its snapshot carries it); the room's other wild pets then leave it, so bob meets only that one.
    /// </summary>
    private static GameRun BootWithOneWildPet(Action<ServerWildPet> shape = null, Action<ServerAccount> bob = null)
    {
        // A boot in this test process is a new start of the game, but static fields outlive it: the
        // action bar's last send times would hold casts back until the new clock passes the old one.
        ((System.Collections.IDictionary)typeof(PanelActionBar).GetField("s_lastSentAt", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret"));
        game.AsGuest();
        // The guest died before logging in: the login starts CombatFavor's heat again on both sides,
        // else the client predicts other hits than the server rolls.
        CombatFavorClient.OnPlayerDeath();
        game.Server.Run(s =>
        {
            ServerWildPet pet = s.WildPetsIn(GameServerState.StartRoom)[0];
            pet.InitialX = -1.5f;
            shape?.Invoke(pet);
            bob?.Invoke(s.FindAccount("bob"));
        });
        game.LoginAs("bob", "secret");
        Assert.True(game.WaitFor(() => PetContainer.GetAllActive().Count(p => p.IsWild()) > 1));
        game.Server.Run(s =>
        {
            var pets = s.WildPetsIn(GameServerState.StartRoom);
            foreach (ServerWildPet gone in pets.Skip(1).ToList())
            {
                pets.Remove(gone);
                s.SendToRoom(GameServerState.StartRoom, new STCWildPetForceDisappears { ServerDBPetId = gone.DbId });
            }
        });
        Assert.True(game.WaitFor(() => PetContainer.GetAllActive().Count(p => p.IsWild()) == 1));
        return game;
    }

    /// <summary>The player presses Space (a throw every <paramref name="gap"/> seconds) until the condition holds.</summary>
    private static bool PressSpaceUntil(GameRun game, Func<bool> condition, float seconds = 20f, float gap = 0.3f)
    {
        return game.WaitFor(() =>
        {
            if (condition()) return true;
            game.Do("key Space");
            game.Do("wait " + gap.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return condition();
        }, seconds);
    }

    private static PetContainer Wild() => PetContainer.GetAllActive().First(p => p.IsWild());

    private static GdbCharacterPet OwnedPet(string race, int teamSlot, int xp = 300)
        => new GdbCharacterPet { uuid = Guid.NewGuid().ToString(), playername = "bob", race = race, xp = xp, current_hp = GameFormula.GetPetLifeFromXP(xp), team_slot = teamSlot, skills_json = "{}" };

    [Fact]
    public void P1_P2_P3_TabTargetsTheWildPetSpaceThrowsBallsItFightsBackAndDiesForLootAndXp()
    {
        using var game = BootWithOneWildPet(w => { w.XP = 0; w.HP = w.MaxHP = GameFormula.GetPetLifeFromXP(0); });
        PetContainer wild = Wild();
        Assert.Contains("40 / 40", game.Screen(wild.name));

        // P2: Tab picks the wild pet, Tab again clears (it was the last), a click selects it again.
        game.Do("key Tab");
        Assert.Equal(wild.DBId, CombatTargetManager.Instance.GetTargetPetDbId());
        game.Do("key Tab");
        Assert.Equal(0, CombatTargetManager.Instance.GetTargetPetDbId());
        game.Do("click " + wild.name);
        Assert.Equal(wild.DBId, CombatTargetManager.Instance.GetTargetPetDbId());

        // P1: Space throws at the target; the hit aggroes the pet, which throws back at bob (P3). One ball
        // at a time: more in flight could kill the pet before its own ball lands.
        Assert.True(PressSpaceUntil(game, () => game.Log.Any(l => l.Contains("RECV: STCSendPetGotHit")), gap: 1.5f));
        Assert.Contains(game.Log, l => l.Contains("RECV: STCWildPetAggroTarget") && l.Contains("\"bob\""));
        Assert.True(game.WaitForLog("RECV: STCSendPlayerGotHit"));
        Assert.True(Engine.GetAccount().HP < Engine.GetAccount().GetPlayerMaxHP());
        Assert.Contains("STCPetAttackAction", string.Join("\n", game.Log));

        Assert.True(PressSpaceUntil(game, () => game.Log.Any(l => l.Contains("RECV: STCAddXP"))));
        // The loot (0 to 2 rolls) is in the bag on both sides.
        game.Do("wait 0.3");
        Assert.Equal(game.Server.Query(s => s.FindAccount("bob").ItemsInventory.Sum(i => i.quantity)), Engine.GetAccount().ItemsInventory.Sum(i => i.quantity));
        Assert.True(game.WaitFor(() => wild == null));
        Assert.True(CombatFavorClient.GetHeat() > CombatFavor.HeatDefault, "a kill raises the heat");
        Assert.Equal(game.Server.Query(s => s.FindAccount("bob").PetsCombat.CurrentHeat(DateTime.UtcNow)), CombatFavorClient.GetHeat());
        Assert.Contains("You just received", ChatLog(game));
        Assert.True(Engine.GetAccount().XP > 0);
        Assert.Contains("CTSCastSpell", game.Server.ReceivedTypeNames("bob"));
        Assert.True(game.WaitFor(() => Engine.GetAccount().Energy >= CommonSettings.DEFAULT_MAX_ENERGY, 3), "energy regenerates");
    }

    [Fact]
    public void P3_AFrozenWildPetShowsTheFreezeAndACapturedOneDisappearsForTheOthers()
    {
        using var game = BootWithOneWildPet(w => w.Friendly = 100f, a => a.XP = GameFormula.GetXPForLevel(3));
        using var ann = LoginOnTheWire(game.Server, "ann");
        ann.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = GameServerState.StartRoom });
        PetContainer wild = Wild();
        int id = wild.DBId;

        game.Do("click " + wild.name);
        game.Do("call PanelActionBar.CastSpell freeze");
        Assert.True(game.WaitForLog("RECV: STCWildPetFrozen"));
        Assert.True(wild.transform.Find("FrozenVfx").gameObject.activeSelf);

        game.Do("key F");
        game.Do("click " + Manager + "goCaptureButton");
        Assert.Equal(id, ann.WaitFor<STCWildPetForceDisappears>().ServerDBPetId);
        Assert.Equal("bob", ann.WaitFor<STCPlayerTeamPets>().Username);
    }

    [Fact]
    public void P4_FeedTheWildPetItsFavouriteToFullFriendshipCaptureItAndSpendASkillPoint()
    {
        using var game = BootWithOneWildPet(
            w => { w.XP = GameFormula.GetXPForLevel(3); w.FavFood = new[] { new GdbCharacterInventoryItem { type = "resource", sprite_id = Tomato, quantity = 1 } }; },
            a => CommonUtilityInventory.AddInventoryResourceItemMemoryOnly(a.ItemsInventory, "bob", new[] { new SkChestGain { Type = "resource", Value = Tomato.ToString(), Quantity = 5 } }));

        // The pointer over the pet shows its world buttons; F is [Manage].
        game.Do("click " + Wild().name);
        game.Do("key F");
        Assert.Contains("goFriendlyProgressBarLabel: 0%", game.Screen(Manager.TrimEnd('/')));
        for (int i = 1; i <= 4; i++)
        {
            game.Do("click " + Manager + "goContainerFoodItems/UIInventoryItem(Clone)/goButtonAction");
            Assert.True(game.WaitFor(() => game.Screen(Manager.TrimEnd('/')).Contains("goFriendlyProgressBarLabel: " + (25 * i) + "%")));
        }
        Assert.Equal(1, CommonUtilityInventory.GetTotalItemQuantity(Engine.GetAccount().ItemsInventory, "resource", Tomato));

        game.Do("click " + Manager + "goCaptureButton");
        Assert.True(game.WaitFor(() => ChatLog(game).Contains("Pet captured! It now follows you.")));
        Assert.True(game.WaitFor(() => PetContainer.GetAllActive().Any(p => p.IsOwnedTeamPet() && p.owner == CharacterContainer.Mine)));
        Assert.DoesNotContain(PetContainer.GetAllActive(), p => p.IsWild() && p.DBId > 0 && p.petData.FriendlyPercentage >= 100f && !p.IsDisappearing);

        // The owned pet's [Manage] is its first button (E): level 3 gives 4 skill points.
        game.Do("click " + PetContainer.GetAllActive().First(p => p.IsOwnedTeamPet()).name);
        game.Do("key E");
        Assert.Contains("4 pts left", game.Screen(Manager + "skillsHeaderLabel"));
        game.Do("click " + Manager + "skillsContent/skillRowPrefab(Clone)/plusButton");
        Assert.True(game.WaitFor(() => game.Screen(Manager + "skillsHeaderLabel").Contains("3 pts left")));
        Assert.Equal(1, game.Server.Query(s => PetSkillCatalog.GetSpent(PetSkillCatalog.ParseSkillsJson(s.FindAccount("bob").OwnedPets[0].skills_json))));
    }

    [Fact]
    public void P5_PetStorageSwapsDepositsWithdrawsAndReleases()
    {
        var first = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret"));
        first.Server.Run(s =>
        {
            ServerAccount a = s.FindAccount("bob");
            a.LastRoom = "Map_-2_0";
            a.OwnedPets.Add(OwnedPet("Poko", 0));
            a.OwnedPets.Add(OwnedPet("Blop", -1));
        });
        first.LoginAs("bob", "secret");
        // The tile's pet storage (MapSpecialObjectCatalog); bob logs out standing at it and comes back.
        Vector3 box = GameObject.Find(MapSpecialObjectCatalog.KeyPetStorage).transform.position;
        first.Do("quit");
        first.Server.Run(s => { s.FindAccount("bob").LastX = box.x; s.FindAccount("bob").LastY = box.y; });
        using var game = first.Restart();
        Assert.True(game.WaitFor(() => CharacterContainer.Mine != null && Engine.GetMyPlayername() == "bob"));
        game.Do("wait 0.2");
        game.Do("key E");
        Assert.Contains("Team 1/1 · Storage 1/5", game.Screen(Storage + "statusLabel"));

        string Team() => game.Screen(Storage + "teamContent");
        string Stored() => game.Screen(Storage + "storageContent");
        game.Do("click " + Storage + "teamContent/rowPrefab(Clone)");
        game.Do("click " + Storage + "storageContent/rowPrefab(Clone)");
        game.Do("click " + Storage + "swapButton");
        Assert.True(game.WaitFor(() => Team().Contains("Blop") && Stored().Contains("Poko")));

        game.Do("click " + Storage + "teamContent/rowPrefab(Clone)");
        game.Do("click " + Storage + "depositButton");
        Assert.True(game.WaitFor(() => Team() == "" && game.Screen(Storage + "goStorageSlotsCounter").Contains("2/5")));

        game.Do("click " + Storage + "storageContent/rowPrefab(Clone)");
        game.Do("click " + Storage + "withdrawButton");
        Assert.True(game.WaitFor(() => Team() != ""));

        game.Do("click " + Storage + "storageContent/rowPrefab(Clone)");
        game.Do("click " + Storage + "releaseButton");
        Assert.Contains("Click Release again", game.Screen(Storage + "statusLabel"));
        game.Do("click " + Storage + "releaseButton");
        Assert.True(game.WaitFor(() => ChatLog(game).Contains("Pet released.")));
        Assert.Equal(1, game.Server.Query(s => s.FindAccount("bob").OwnedPets.Count));
    }

    [Fact]
    public void P6_TeamPetsFollowShowToOthersFightAndFaint()
    {
        string uuid = null;
        using var game = BootWithOneWildPet(w => w.HP = w.MaxHP, a =>
        {
            GdbCharacterPet pet = OwnedPet("Ratonon", 0);
            pet.current_hp = 1f;
            uuid = pet.uuid;
            a.OwnedPets.Add(pet);
        });
        PetContainer mine = null;
        Assert.True(game.WaitFor(() => (mine = OwnedPetsManager.Instance?.FindVisual(uuid)) != null && mine.owner == CharacterContainer.Mine));
        using var ann = LoginOnTheWire(game.Server, "ann");
        ann.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = GameServerState.StartRoom });
        Assert.Equal(uuid, ann.WaitFor<STCPlayerTeamPets>(0, t => t.Username == "bob").TeamPets.Single().uuid);

        game.Do("key Tab");
        Assert.Equal(Wild().DBId, CombatTargetManager.Instance.GetTargetPetDbId());
        Assert.True(PressSpaceUntil(game, () => game.Log.Any(l => l.Contains("RECV: STCOwnedPetAttackAction"))));
        Assert.True(game.WaitFor(() => game.Server.ReceivedPackets.Any(p => p.Packet is CTSSendPetGotHit hit && hit.FromOwnedPetUuid == uuid)));
        // The wild pet throws at the team pet first; at 1 HP one hit makes it faint.
        Assert.True(game.WaitFor(() => OwnedPetsManager.Instance.Find(uuid).current_hp <= 0f, 15));
        Assert.True(game.WaitFor(() => ChatLog(game).Contains("(fought hard)")));
        Assert.Equal(0f, game.Server.Query(s => s.FindAccount("bob").OwnedPets[0].current_hp));
    }

    private static ServerWireClient LoginOnTheWire(GameServerHost host, string name)
    {
        host.Run(s => s.CreateAccount(name, "secret", "", 0));
        var c = ServerWireClient.ConnectAsGuest(host);
        c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = name, Password = "secret" });
        return c;
    }
}

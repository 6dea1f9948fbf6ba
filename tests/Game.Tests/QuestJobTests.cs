/*
 * Plays the onboarding quests end to end through UI commands against an in-process game server:
 * accepting from the log, the tracker and its follow link, the self-claiming movement quest,
 * Lumin's dialogue, and a plant, harvest and craft chain. A second test speaks the wire format
 * directly and reads the server's quest error texts. Both tests edit server state between client
 * actions through Run, so each assertion depends on the order of the steps before it. LoginBob and
 * Refusal are helpers for the wire test only.
 */
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Quest jobs (Q1–Q4) played against the server stand-in, and the server's quest rules.</summary>
public class QuestJobTests
{
    /// <summary>
    /// Hierarchy paths into the game's canvas, used by Screen and click commands; TrackerLine is
    /// built from Tracker, so renaming the tracker panel moves both.
    /// </summary>
    private const string Chat = "CanvasInterface/goScrollView/m_TextComponent";
    private const string Tracker = "CanvasInterface/PanelQuestTracker";
    private const string TrackerLine = Tracker + "/goLinesParent/prefabLine(Clone)/goObjectiveText";
    private const string Dialogue = "CanvasInterface/PanelRPCMessage/goTextRPC";

    [Fact]
    public void Q1_Q4_Q3_Q2_FirstStepsThenMeetLuminThroughHerDialogue()
    {
        // The account exists only in these server options, so the login below must use the same
        // pair; using disposes the run even when an assertion throws.
        using var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret"));
        game.LoginAs("bob", "secret");

        // Q1: the log offers First Steps; the server refuses it while three quests run elsewhere, then starts it.
        game.Do("click CanvasInterface/goButtonOpenQuests");
        Assert.Contains("First Steps", game.Screen("CanvasInterface/PanelQuests"));
        string[] elsewhere = { "pest_control", "stone_gatherer", "neighbor_map" };
        // Three in-progress records are pushed straight into bob's account on the server, with no
        // client packet, so the following accept is refused with the slot-limit message.
        game.Server.Run(s => s.FindAccount("bob").QuestsProgress.AddRange(elsewhere.Select(k => new GdbCharacterQuest { quest_global_key = k, status = GdbCharacterQuest.STATUS_IN_PROGRESS })));
        game.Do("click CanvasInterface/PanelQuests/goGridLayout/UIItemPanelQuests(Clone)/goButtonQuestAction");
        Assert.True(game.WaitFor(() => game.Screen(Chat).Contains("Maximum 3 active quests.")));
        // Clearing the records frees the slots, and the same button then succeeds.
        game.Server.Run(s => s.FindAccount("bob").QuestsProgress.Clear());
        game.Do("click CanvasInterface/PanelQuests/goGridLayout/UIItemPanelQuests(Clone)/goButtonQuestAction");
        Assert.True(game.WaitFor(() => game.Screen(Chat).Contains("Quest accepted: First Steps")));

        // With the quest now running, the action button opens its detail in the dialogue panel,
        // showing the first objective and the reward preview.
        game.Do("click CanvasInterface/PanelQuests/goGridLayout/UIItemPanelQuests(Clone)/goButtonQuestAction");
        Assert.Contains("Current: Move left (0/1)", game.Screen(Dialogue));
        Assert.Contains("Rewards: ~25 XP, 7 gold", game.Screen(Dialogue));

        // Q3: the tracker line with its counter; its follow link toggles the GPS.
        Assert.Contains("Quests (1/3)", game.Screen(Tracker));
        // The link reads Unfollow while the quest is followed; clicking it posts a chat note and
        // flips the text to Follow.
        Assert.Contains("Move left · Unfollow", game.Screen(TrackerLine));
        Assert.Contains("0/1", game.Screen(Tracker));
        // Click commands take a link id after the path; the id is an action name and a quest key
        // joined by two underscores.
        game.Do("click " + TrackerLine + " QuestFollow__learn_to_move");
        Assert.Contains("GPS unfollowed.", game.Screen(Chat));
        Assert.Contains("Move left · Follow", game.Screen(TrackerLine));

        // Q4: the hint shows the keys; each move is reported and the quest claims itself.
        Assert.True(game.WaitFor(() => !game.Do("show CanvasInterface/MovementTutorialKeys/Key_0").StartsWith("?")));
        // Money is read before the moves so that the 7-gold reward is checked as a difference,
        // whatever the starting balance.
        int money = Engine.GetAccount().money;
        game.Do("key LeftArrow");
        // Each wait confirms that the tracker moved on before the next key is sent, so a key is
        // never pressed for an objective that is not yet current.
        Assert.True(game.WaitFor(() => game.Screen(TrackerLine).Contains("Move right")));
        game.Do("key RightArrow");
        Assert.True(game.WaitFor(() => game.Screen(TrackerLine).Contains("Jump")));
        game.Do("key UpArrow");
        Assert.True(game.WaitFor(() => game.Screen(Chat).Contains("Quest complete: First Steps (+25 XP)")));
        // The sequence comparison checks that the server received exactly three combat HUD
        // actions, one for each key and in press order, with no repeats.
        Assert.Equal(new[] { "move_left", "move_right", "jump" }, game.Server.ReceivedPackets
            .Select(p => p.Packet).OfType<CTSModuleQuests_CombatHudAction>().Select(p => p.actionId));
        Assert.Contains("25 Exp.", game.Screen("CanvasInterface/goTextExperience"));
        Assert.Equal(money + 7, Engine.GetAccount().money);

        // Q2: next to Lumin, Talk opens her dialogue: offer, accept, talk, claim.
        game.Do("call Engine.GoToRoom Map_0_0 -4.2 -3");
        Assert.True(game.WaitFor(() => !game.Do("show CanvasInterface/PanelUIGame/UIMapElementActionButton(Clone)").StartsWith("?")));
        game.Do("click CanvasInterface/PanelUIGame/UIMapElementActionButton(Clone)/gameObjectButtonAction");
        Assert.Contains("Meet Lumin [New]", game.Screen(Dialogue));
        // The Open, Accept, Talk and Finish links must be clicked in this order, because each
        // answer comes from the dialogue step the previous one reached.
        game.Do("click " + Dialogue + " OpenQuest__meet_lumin");
        Assert.Contains("Welcome to Dranono", game.Screen(Dialogue));
        game.Do("click " + Dialogue + " AcceptQuest__meet_lumin");
        Assert.True(game.WaitFor(() => game.Screen(Dialogue).Contains("Good to see you, bob.")));
        // Q3: the UI GPS arrow points the player at that link.
        Assert.True(game.WaitFor(() => Player.Commands.Find("CanvasInterface/UIQuestUiGpsArrow/ArrowUiQuest").GetComponent<CanvasGroup>().alpha > 0.2f));
        // Q3 again: the NPC in the objective is a location link.
        game.Do("click " + TrackerLine + " NpcLoc__Lumin");
        Assert.Contains("Lumin is in Map [0, 0].", game.Screen(Chat));
        game.Do("click " + Dialogue + " TalkObjective__meet_lumin");
        Assert.True(game.WaitFor(() => game.Screen(Dialogue).Contains("Next I'll give you a wood seed")));
        game.Do("click " + Dialogue + " FinishQuest__meet_lumin");
        Assert.True(game.WaitFor(() => game.Screen(Chat).Contains("Quest complete: Meet Lumin (+25 XP)")));
        // The dialogue goes on with her next quest; its Trade link opens her shop.
        Assert.Contains("Here's a tree seed", game.Screen(Dialogue));
        // OpenTrade__ carries an empty key; the check reads the merchant panel's state directly
        // instead of its screen text.
        game.Do("click " + Dialogue + " OpenTrade__");
        Assert.False(PanelMerchant.Main.IsHidden());

        // Q1: that quest moves objective by objective as bob plays it: plant, fertilize, harvest, craft at the anvil, reward.
        game.Do("click " + Dialogue + " AcceptQuest__lumber_pickaxe");
        Assert.True(game.WaitFor(() => game.Screen(TrackerLine).Contains("Plant 1 Tree Wood Seed")));
        game.GoNear("Map_0_0", "2");
        PlayerPlant plot = InteractiveDecorSID.Find("Map_0_0_Plot1").GetComponent<PlayerPlant>();
        // E opens the seed picker; the short wait lets the panel appear before its first item cell
        // is clicked.
        game.Do("key E");
        game.Do("wait 0.2");
        game.Do("click CanvasInterface/PanelSeedSelection/goItemsCellsContainer/UIInventoryItem(Clone)");
        Assert.True(game.WaitFor(() => game.Screen(TrackerLine).Contains("Fertilize your growing tree")));
        game.Do("key E");
        // This wait also covers growth time: it passes only once the plot reports ripe and the
        // tracker has moved to the harvest objective.
        Assert.True(game.WaitFor(() => plot.IsRipeForHarvest() && game.Screen(TrackerLine).Contains("Harvest your wood tree")));
        // Only harvested wood counts: the server's rolls come up for this harvest (wood drops 80% of the time).
        var rolls = typeof(GameServerState).GetField("m_Random", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        object usual = null;
        game.Server.Run(st => { usual = rolls.GetValue(st); rolls.SetValue(st, new LuckyRolls()); });
        game.Do("key E");
        Assert.True(game.WaitFor(() => game.Screen(TrackerLine).Contains("Craft 1 Wooden Pickaxe")));
        game.Server.Run(st => rolls.SetValue(st, usual));
        game.CraftAtAnvilByPaying(1);
        Assert.True(game.WaitFor(() => game.Screen(TrackerLine).Contains("Return to Lumin")));
        // Back at x -4.2 beside Lumin to turn the quest in.
        game.GoNear("Map_0_0", "-4.2");
        game.Do("click CanvasInterface/PanelUIGame/UIMapElementActionButton(Clone)/gameObjectButtonAction");
        game.Do("click " + Dialogue + " OpenQuest__lumber_pickaxe");
        game.Do("click " + Dialogue + " FinishQuest__lumber_pickaxe");
        Assert.True(game.WaitFor(() => game.Screen(Chat).Contains("Quest complete: Tools from Trees")));
    }

    /// <summary>
    /// Random whose Sample always returns 0; it is installed only around the harvest.
    /// </summary>
    private sealed class LuckyRolls : System.Random { protected override double Sample() => 0; }

    /// <summary>
    /// Each Ask waits for the server's answer, so bob is logged in and inside Map_0_0 before the
    /// caller sends quest packets; the caller owns and disposes the client.
    /// </summary>
    private static ServerWireClient LoginBob(GameServerHost host)
    {
        var c = ServerWireClient.ConnectAsGuest(host);
        c.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = "bob", Password = "secret" });
        c.Ask<STCSendInfoRoom>(new CTSJoinRoom { Room = "Map_0_0" });
        return c;
    }

    /// <summary>
    /// Sends the request and returns the message of the first quest error after it; if no such
    /// error arrives, WaitFor times out and the test fails.
    /// </summary>
    private static string Refusal(ServerWireClient c, object ask) => c.Ask<STCModuleQuests_QuestError>(ask).message;

    [Fact]
    public void ServerChecksAcceptsSlotsDailiesAndTurnIns()
    {
        using var host = GameServerHost.Start(0, new GameServerOptions { Log = null }.WithAccount("bob", "secret"));
        // The guest connection is closed right after its refusal, before bob connects.
        using (var guest = ServerWireClient.ConnectAsGuest(host))
            Assert.Equal("Guests must create an account to accept quests.", Refusal(guest, new CTSModuleQuests_AcceptQuest { questGlobalKey = "learn_to_move" }));
        using var c = LoginBob(host);
        // Bob has no finished quests yet, so the prerequisite check refuses meet_lumin.
        Assert.Equal("Required quest not finished.", Refusal(c, new CTSModuleQuests_AcceptQuest { questGlobalKey = "meet_lumin" }));

        // After the tutorial: three quests at most, and a daily only once per cooldown.
        host.Run(s => s.FindAccount("bob").QuestsProgress.AddRange(QuestCatalog.OnboardingOrder.Select(k => new GdbCharacterQuest
        {
            quest_global_key = k, quest_uuid = "quest_" + k, status = GdbCharacterQuest.STATUS_FINISHED,
            finished_at = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
        })));
        // An empty bag makes the item counts below exact.
        host.Run(s => s.FindAccount("bob").ItemsInventory.Clear());
        // first_strike is among the records just marked finished, so it is refused as finished.
        Assert.Equal("Quest already finished.", Refusal(c, new CTSModuleQuests_AcceptQuest { questGlobalKey = "first_strike" }));
        // Each Ask waits for the progress update, so all three quests are accepted and every slot
        // is taken before the fourth request.
        foreach (string key in new[] { "stone_gatherer", "pest_control", "daily_stone_run" })
            c.Ask<STCModuleQuests_UpdatePlayerQuestsProgress>(new CTSModuleQuests_AcceptQuest { questGlobalKey = key });
        Assert.Equal("Maximum 3 active quests.", Refusal(c, new CTSModuleQuests_AcceptQuest { questGlobalKey = "daily_pest_sweep" }));

        // stone_gatherer: collect 5 Stone, deliver them to Kiro. Stones in the bag move the collect on.
        Assert.Equal("Objectives not complete.", Refusal(c, new CTSModuleQuests_DialogueChoice { questGlobalKey = "stone_gatherer", npcName = "Kiro", finishQuest = true }));
        // Mark records the frame count, so the wait below ignores progress updates received
        // earlier.
        int mark = c.Mark();
        // Five of item 3 satisfy the collect objective, so objective_index becomes 1 and delivery
        // is current.
        host.Run(s => s.GrantItems(s.FindOpenSession("bob"), new[] { new SkChestGain { Type = "resource", Value = "3", Quantity = 5 } }));
        c.WaitFor<STCModuleQuests_UpdatePlayerQuestsProgress>(mark, p => p.QuestsProgress.Any(q => q.quest_global_key == "stone_gatherer" && q.objective_index == 1));
        // Taking 2 leaves 3 of the 5 required, so the index stays on delivery and the refusal now
        // comes from the item check.
        host.Run(s => s.TakeItems(s.FindOpenSession("bob"), 3, 2));
        Assert.Equal("Missing items.", Refusal(c, new CTSModuleQuests_DialogueChoice { questGlobalKey = "stone_gatherer", npcName = "Kiro", finishQuest = true }));
        // Granting 2 more brings the count back to 5.
        host.Run(s => s.GrantItems(s.FindOpenSession("bob"), new[] { new SkChestGain { Type = "resource", Value = "3", Quantity = 2 } }));
        // Lumin is not the turn-in NPC, and the server answers with the same objectives text.
        Assert.Equal("Objectives not complete.", Refusal(c, new CTSModuleQuests_DialogueChoice { questGlobalKey = "stone_gatherer", npcName = "Lumin", finishQuest = true }));
        var done = c.Ask<STCModuleQuests_UpdatePlayerQuestFinished>(new CTSModuleQuests_DialogueChoice { questGlobalKey = "stone_gatherer", npcName = "Kiro", finishQuest = true });
        // The XP added must match the level-1 preview that ComputeRewards gives for the same
        // quest.
        Assert.Equal(QuestRuntime.ComputeRewards(QuestCatalog.BuildAll().First(q => q.quest_global_key == "stone_gatherer"), 1).xp, done.xpAdded);
        // The turn-in consumed all 5; the bag was emptied earlier, so nothing else remains.
        Assert.Equal(0, host.Query(s => GameServerState.CountItems(s.FindAccount("bob"), 3)));

        host.Run(s =>
        {
            // Marking the daily finished at the current time starts its cooldown, so the re-accept
            // below is refused.
            GdbCharacterQuest daily = s.FindAccount("bob").QuestsProgress.First(q => q.quest_global_key == "daily_stone_run");
            daily.status = GdbCharacterQuest.STATUS_FINISHED;
            daily.finished_at = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        });
        Assert.Equal("Daily quest available again in a few hours.", Refusal(c, new CTSModuleQuests_AcceptQuest { questGlobalKey = "daily_stone_run" }));
    }
}

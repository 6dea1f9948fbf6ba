/*
 * Checks the quest catalogue, QuestBuilder and the QuestRuntime functions without a server or a
 * scene: key and prerequisite integrity, onboarding order, daily detection and cooldowns,
 * localized texts, settings parsing, objective indexing, dialogue steps, packed plant targets and
 * reward scaling. Quest builds the whole catalogue and picks one entry by key. Only the cooldown
 * test changes shared state, the TimeServer clock, and it resets that clock in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

/// <summary>Rules of the quest catalogue, builder and runtime that the quest jobs (Q1–Q3, F1, I5) rest on.</summary>
public class QuestRulesTests
{
    /// <summary>
    /// Single throws if the key is missing or repeated, so a lookup also checks that the key exists
    /// once.
    /// </summary>
    private static RaQuests Quest(string key) => QuestCatalog.BuildAll().Single(q => q.quest_global_key == key);

    [Fact]
    public void CatalogHasUniqueKeysAnOnboardingChainAndLockedDailies()
    {
        RaQuests[] all = QuestCatalog.BuildAll();
        // Pins the catalogue size; adding or removing a quest requires updating this count.
        Assert.Equal(52, all.Length);
        Assert.Equal(all.Length, all.Select(q => q.quest_global_key).Distinct().Count());
        // ToDictionary throws on a duplicate uuid, so this line also checks that uuids are unique.
        Dictionary<string, RaQuests> byUuid = all.ToDictionary(q => q.uuid);
        // Every non-empty prerequisite must name an existing uuid; the quest key is passed as the
        // failure message.
        Assert.All(all.Where(q => q.quest_uuid_required != ""), q => Assert.True(byUuid.ContainsKey(q.quest_uuid_required), q.quest_global_key));
        // learn_to_move is the only quest with no prerequisite.
        Assert.Equal(new[] { "learn_to_move" }, all.Where(q => q.quest_uuid_required == "").Select(q => q.quest_global_key));

        string[] order = QuestCatalog.OnboardingOrder;
        // Starting at 1, each onboarding quest requires the one before it, so the chain is linear
        // with uuids of the form "quest_" + key.
        for (int i = 1; i < order.Length; i++)
            Assert.Equal("quest_" + order[i - 1], byUuid["quest_" + order[i]].quest_uuid_required);
        // Although lumber_pickaxe is finished, the earliest unfinished quest in the order,
        // meet_lumin, is offered first.
        var finished = new HashSet<string> { "learn_to_move", "lumber_pickaxe" };
        Assert.Equal("meet_lumin", QuestCatalog.GetNextOnboardingKeyToOffer(finished.Contains, null));
        Assert.False(QuestCatalog.IsOnboardingComplete(finished.Contains));
        // With every quest finished there is nothing left to offer, and onboarding reports
        // complete.
        Assert.Null(QuestCatalog.GetNextOnboardingKeyToOffer(k => true, null));
        Assert.True(QuestCatalog.IsOnboardingComplete(k => true));
        // The lookup is case-sensitive: a key with different casing gives -1.
        Assert.Equal(-1, QuestCatalog.OnboardingIndex("Learn_To_Move"));

        // Every daily is locked behind the last onboarding quest and has a 21600-second cooldown.
        List<RaQuests> dailies = all.Where(QuestRuntime.IsDaily).ToList();
        Assert.Equal(10, dailies.Count);
        Assert.All(dailies, q =>
        {
            Assert.StartsWith("daily_", q.quest_global_key);
            Assert.Equal("quest_" + QuestCatalog.LastOnboardingKey, q.quest_uuid_required);
            Assert.Equal("daily_21600s", q.repeatable_setting);
            Assert.Equal(21600, QuestRuntime.GetCooldownSeconds(q));
        });

        // The first eight onboarding quests carry French titles; others fall back to English.
        Assert.All(order.Take(8), k => Assert.NotEqual(QuestRuntime.GetTitle(byUuid["quest_" + k], "en"), QuestRuntime.GetTitle(byUuid["quest_" + k], "fr")));
        // "FR" selects French, so the language code is matched case-insensitively; an unknown code
        // such as "de" falls back to English.
        Assert.Equal("Premiers pas", QuestRuntime.GetTitle(byUuid["quest_learn_to_move"], "FR"));
        Assert.Equal("First Steps", QuestRuntime.GetTitle(byUuid["quest_learn_to_move"], "de"));
        // This daily has no French title, so the English one is returned.
        Assert.Equal("Daily: Stone Run", QuestRuntime.GetTitle(byUuid["quest_daily_stone_run"], "fr"));
        Assert.Equal("Apprends a te deplacer et a sauter.", QuestRuntime.GetObjectiveText(byUuid["quest_learn_to_move"], "fr"));
        // With no title at all, the quest key is returned.
        Assert.Equal("no_title", QuestRuntime.GetTitle(new RaQuests { quest_global_key = "no_title" }, "en"));
    }

    [Fact]
    public void SettingsRoundTripThroughJsonAndCraftObjectivesAreSizedFromRecipes()
    {
        RaQuests lumber = Quest("lumber_pickaxe");
        QuestRuntimeSettings s = QuestRuntime.ParseSettings(lumber);
        Assert.Equal(new[] { QuestObjectiveType.PlantSeed, QuestObjectiveType.FertilizePlant, QuestObjectiveType.Harvest, QuestObjectiveType.CraftItem },
            s.objectives.Select(o => o.type));
        // A tuple comparison checks the turn-in NPC, the difficulty and the estimated minutes in
        // one assert.
        Assert.Equal(("Lumin", 2, 8), (s.turn_in_npc, s.difficulty, s.estimated_minutes));
        Assert.Equal("Craft 1 Wooden Pickaxe at the Anvil", s.objectives[3].description.en);
        Assert.Equal("Craft 1 pioche en bois a l enclume", s.objectives[3].description.fr);
        // Seed and fertilizer granted by hand, plus the 10 wood of the pickaxe minus the 1 harvested.
        Assert.Equal(new[] { "16x1", "239x1", "15x9" }, s.start_grant_items.Select(g => g.spriteId + "x" + g.quantity));
        // Clearing the parsed list leaves the quest unchanged: a new parse again yields four
        // objectives, so each call returns a fresh settings object.
        s.objectives.Clear();
        Assert.Equal(4, QuestRuntime.ParseSettings(lumber).objectives.Count);

        // Chained crafts: the iron padlock consumes 2 ingots, so the ingot step asks for 2; the
        // wood and the one iron rock not mined by the Harvest step are granted.
        QuestRuntimeSettings padlocks = QuestRuntime.ParseSettings(Quest("craft_padlocks"));
        Assert.Equal(new[] { 1, 1, 2, 1 }, padlocks.objectives.Select(o => o.requiredCount));
        Assert.Equal("Craft 2 Iron Ingots at the Furnace", padlocks.objectives[2].description.en);
        // The grant order is not pinned for this quest, so the entries are sorted before
        // comparing.
        Assert.Equal(new[] { "15x1", "56x1" }, padlocks.start_grant_items.Select(g => g.spriteId + "x" + g.quantity).OrderBy(x => x));
        Assert.Equal(new[] { "10x4", "11x3", "2x1" },
            QuestRuntime.ParseSettings(Quest("craft_first_fertilizer")).start_grant_items.Select(g => g.spriteId + "x" + g.quantity));

        // Recipe 45 has one ingredient: 10 of item 15.
        Assert.True(RecipeIngredientUtil.TryGetRecipeIngredients(45, out IList<KeyValuePair<int, int>> pickaxe));
        Assert.Equal(new[] { new KeyValuePair<int, int>(15, 10) }, pickaxe);
        // 3 crafts × 10 = 30; zero crafts, or an item outside the recipe, needs 0.
        Assert.Equal(30, RecipeIngredientUtil.GetIngredientQtyNeeded(45, 3, 15));
        Assert.Equal(0, RecipeIngredientUtil.GetIngredientQtyNeeded(45, 0, 15));
        Assert.Equal(0, RecipeIngredientUtil.GetIngredientQtyNeeded(45, 3, 3));
        // Item 3 has no recipe: the call returns false with an empty list, not null, and the
        // quantity needed is 0.
        Assert.False(RecipeIngredientUtil.TryGetRecipeIngredients(3, out IList<KeyValuePair<int, int>> none));
        Assert.Empty(none);
        Assert.Equal(0, RecipeIngredientUtil.GetIngredientQtyNeeded(3, 5, 15));

        // Malformed JSON and a null quest both parse to empty, non-null collections, so callers
        // can iterate without null checks.
        QuestRuntimeSettings broken = QuestRuntime.ParseSettings(new RaQuests { settings = "{not json" });
        Assert.Empty(broken.objectives);
        Assert.NotNull(broken.discussion);
        Assert.NotNull(QuestRuntime.ParseSettings(null).start_grant_items);
    }

    [Fact]
    public void CurrentObjectiveAndCompletionFollowTheProgressRecord()
    {
        RaQuests q = Quest("first_strike");
        // With no progress record, the first objective is current and the quest is not complete.
        Assert.Equal(QuestObjectiveType.SelectCombatTarget, QuestRuntime.GetCurrentObjective(q, null).type);
        Assert.False(QuestRuntime.AreAllObjectivesComplete(q, null));

        var p = new GdbCharacterQuest { status = QuestConstants.STATUS_IN_PROGRESS, objective_index = 2 };
        Assert.Equal(QuestObjectiveType.KillPet, QuestRuntime.GetCurrentObjective(q, p).type);
        Assert.False(QuestRuntime.AreAllObjectivesComplete(q, p));
        // A negative index is clamped to the first objective.
        p.objective_index = -3;
        Assert.Equal(QuestObjectiveType.SelectCombatTarget, QuestRuntime.GetCurrentObjective(q, p).type);
        // Index 4 lies past the last objective: there is no current objective, and all count as
        // complete.
        p.objective_index = 4;
        Assert.Null(QuestRuntime.GetCurrentObjective(q, p));
        Assert.True(QuestRuntime.AreAllObjectivesComplete(q, p));
        // A null status still counts as complete, while a finished status reports not complete and
        // the current objective falls back to the first.
        p.status = null;
        Assert.True(QuestRuntime.AreAllObjectivesComplete(q, p));
        p.status = QuestConstants.STATUS_FINISHED;
        Assert.False(QuestRuntime.AreAllObjectivesComplete(q, p));
        Assert.Equal(QuestObjectiveType.SelectCombatTarget, QuestRuntime.GetCurrentObjective(q, p).type);
    }

    [Fact]
    public void DailyCooldownGatesReacceptAtTheServerClock()
    {
        RaQuests daily = Quest("daily_stone_run");
        // The clock is fixed to a known instant; At formats times in the invariant culture with
        // the same pattern as the server's finished_at.
        const double now = 1_700_000_000;
        string At(double unix) => TimeServer.FromUnixTimeSeconds(unix).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        GdbCharacterQuest Done(string at) => new GdbCharacterQuest { status = QuestConstants.STATUS_FINISHED, finished_at = at };
        TimeServer.SetTimeServer(now);
        try
        {
            // No record allows accepting the daily, while a quest still in progress blocks it.
            Assert.True(QuestRuntime.CanReacceptDaily(daily, null));
            Assert.False(QuestRuntime.CanReacceptDaily(daily, new GdbCharacterQuest { status = QuestConstants.STATUS_IN_PROGRESS }));
            // Exactly 21600 seconds after finishing is allowed and one second less is refused, so
            // the boundary is inclusive.
            Assert.True(QuestRuntime.CanReacceptDaily(daily, Done(At(now - 21600))));
            Assert.False(QuestRuntime.CanReacceptDaily(daily, Done(At(now - 21600 + 1))));
            // A finished_at that does not parse does not block re-accepting.
            Assert.True(QuestRuntime.CanReacceptDaily(daily, Done("not a date")));
            // A quest that is not daily is never re-acceptable, even with no record.
            Assert.False(QuestRuntime.CanReacceptDaily(Quest("welcome_kiro"), null));
        }
        finally
        {
            // Restores the real clock so that other tests read the current time.
            TimeServer.SetTimeServer((DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds);
        }

        // The JSON settings alone can mark a quest daily and set its cooldown.
        var fromSettings = new RaQuests { settings = "{\"is_daily\":true,\"cooldown_seconds\":60}" };
        Assert.True(QuestRuntime.IsDaily(fromSettings));
        Assert.Equal(60, QuestRuntime.GetCooldownSeconds(fromSettings));
        Assert.True(QuestRuntime.IsDaily(new RaQuests { quest_chapter = "DAILY" }));
        // The repeatable prefix matches case-insensitively; the number before "s" is the cooldown,
        // and a suffix that does not parse falls back to the default constant.
        Assert.True(QuestRuntime.IsDaily(new RaQuests { repeatable_setting = "Daily_3600s" }));
        Assert.Equal(3600, QuestRuntime.GetCooldownSeconds(new RaQuests { repeatable_setting = "daily_3600s" }));
        Assert.Equal(QuestConstants.DAILY_COOLDOWN_SECONDS, QuestRuntime.GetCooldownSeconds(new RaQuests { repeatable_setting = "daily_soon" }));
        // A non-daily chapter with an empty setting is not daily, and a null quest is not daily
        // either.
        Assert.False(QuestRuntime.IsDaily(new RaQuests { quest_chapter = "main", repeatable_setting = "" }));
        Assert.False(QuestRuntime.IsDaily(null));

        // Daily(0) yields the 21600-second default, and the chapter stays "farm" rather than being
        // replaced.
        RaQuests farmDaily = QuestBuilder.Create("farm_daily").Chapter("farm").Daily(0).Build();
        Assert.Equal("farm", farmDaily.quest_chapter);
        Assert.True(QuestRuntime.IsDaily(farmDaily));
        Assert.Equal(21600, QuestRuntime.GetCooldownSeconds(farmDaily));
    }

    [Fact]
    public void DialogueStepsAndNpcInvolvement()
    {
        RaQuests chain = Quest("chain_messenger");
        // Kiro opens the quest at step 1 and Pastel closes it at step 2; Lumin is involved without
        // owning either step.
        Assert.Equal((1, "Kiro"), (QuestRuntime.GetIntroStep(chain).stepId, QuestRuntime.GetIntroStep(chain).npcName));
        Assert.Equal((2, "Pastel"), (QuestRuntime.GetOutroStep(chain).stepId, QuestRuntime.GetOutroStep(chain).npcName));
        Assert.Null(QuestRuntime.GetDialogueStep(chain, 99));
        Assert.All(new[] { "Kiro", "Lumin", "Pastel" }, npc => Assert.True(QuestRuntime.HasNpcInQuest(chain, npc), npc));
        // NPC names match case-sensitively, so "kiro" is not found.
        Assert.False(QuestRuntime.HasNpcInQuest(chain, "kiro"));
        Assert.False(QuestRuntime.HasNpcInQuest(chain, "Bob"));

        RaQuests silent = Quest("learn_to_move");
        // A silent auto-claim quest has neither an intro nor an outro step.
        Assert.True(QuestRuntime.IsSilentAutoClaim(silent));
        Assert.Null(QuestRuntime.GetIntroStep(silent));
        Assert.Null(QuestRuntime.GetOutroStep(silent));

        // A quest with no dialogue gets an accepting intro and a finishing outro by its NPC.
        RaQuests bare = QuestBuilder.Create("bare").StartNpc("Lumin").Talk("Lumin", "Talk").Build();
        Assert.Equal((1, "Lumin"), (QuestRuntime.GetIntroStep(bare).stepId, QuestRuntime.GetIntroStep(bare).npcName));
        Assert.Equal(2, QuestRuntime.GetOutroStep(bare).stepId);

        // A Dialogue line continues to the step added after it; ids follow the call order.
        RaQuests talk = QuestBuilder.Create("talk").Dialogue("Kiro", "Hi").Intro("Kiro", "Go?").Build();
        // The Dialogue line takes id 1 and the Intro takes id 2, and the line's option points to
        // 2; no outro is generated for this quest.
        Assert.Equal(2, QuestRuntime.GetDialogueStep(talk, 1).options[0].nextStepId);
        Assert.Equal(2, QuestRuntime.GetIntroStep(talk).stepId);
        Assert.Null(QuestRuntime.GetOutroStep(talk));
    }

    [Fact]
    public void PackedPlantTargetsParseWithAnyForMissingParts()
    {
        // The format is "padlock|seed:N"; a missing part becomes -1, which means any.
        Assert.True(QuestRuntime.TryParseLockPlantTarget("241|seed:16", out int padlock, out int seed));
        Assert.Equal((241, 16), (padlock, seed));
        Assert.True(QuestRuntime.TryParseLockPlantTarget("|seed:16", out padlock, out seed));
        Assert.Equal((-1, 16), (padlock, seed));
        Assert.True(QuestRuntime.TryParseLockPlantTarget("241", out padlock, out seed));
        Assert.Equal((241, -1), (padlock, seed));
        // An empty string fails, and a non-numeric part fails with that part left at -1.
        Assert.False(QuestRuntime.TryParseLockPlantTarget("", out padlock, out seed));
        Assert.False(QuestRuntime.TryParseLockPlantTarget("abc|seed:1", out padlock, out seed));
        Assert.Equal(-1, padlock);
        Assert.False(QuestRuntime.TryParseLockPlantTarget("241|seed:x", out padlock, out seed));
        Assert.Equal(-1, seed);

        // "locked" is a flag matched case-insensitively, and the fertilizer id and the seed follow
        // the same missing-part rule.
        Assert.True(QuestRuntime.TryParseFertilizePlantTarget("|locked|seed:12", out int fert, out seed, out bool locked));
        Assert.Equal((-1, 12, true), (fert, seed, locked));
        Assert.True(QuestRuntime.TryParseFertilizePlantTarget("239|LOCKED", out fert, out seed, out locked));
        Assert.Equal((239, -1, true), (fert, seed, locked));
        // What the builder writes is what the runtime reads.
        string lumberTarget = QuestRuntime.ParseSettings(Quest("lumber_pickaxe")).objectives[1].targetId;
        Assert.True(QuestRuntime.TryParseFertilizePlantTarget(lumberTarget, out fert, out seed, out locked));
        Assert.Equal(((int)EnumRessourcesSpriteId.DIVINE_FERTILIZER, (int)EnumRessourcesSpriteId.SEED_TREE_WOOD, false), (fert, seed, locked));
    }

    [Fact]
    public void RewardsGrowWithDifficultyAndLevelUpToTheLevelCap()
    {
        // A minimal quest whose only parameters are the difficulty and an 8-minute estimate.
        RaQuests Q(int difficulty) => QuestBuilder.Create("r").Difficulty(difficulty).Minutes(8).Build();
        QuestRewardPreview r = QuestRuntime.ComputeRewards(Q(2), 1);
        // Difficulty 2 at level 1 gives 80 XP and 26 gold; level 5 doubles the XP to 160, level 99
        // gives the same 160, and level 0 gives the level-1 value.
        Assert.Equal((80, 26), (r.xp, r.money));
        Assert.Equal(160, QuestRuntime.ComputeRewards(Q(2), 5).xp);
        Assert.Equal(160, QuestRuntime.ComputeRewards(Q(2), 99).xp);
        Assert.Equal(80, QuestRuntime.ComputeRewards(Q(2), 0).xp);
        // Difficulty 9 gives the same rewards as 5, so difficulty above 5 is capped.
        Assert.Equal(QuestRuntime.ComputeRewards(Q(5), 3).xp, QuestRuntime.ComputeRewards(Q(9), 3).xp);
        // Across every level up to the cap, XP and money rise strictly with difficulty, and XP
        // rises strictly with level; money is not checked across levels.
        for (int d = 1; d <= 5; d++)
            for (int lv = 1; lv <= CommonSettings.MAX_LEVEL_PLAYER; lv++)
            {
                QuestRewardPreview at = QuestRuntime.ComputeRewards(Q(d), lv);
                if (d > 1) Assert.True(at.xp > QuestRuntime.ComputeRewards(Q(d - 1), lv).xp && at.money > QuestRuntime.ComputeRewards(Q(d - 1), lv).money);
                if (lv > 1) Assert.True(at.xp > QuestRuntime.ComputeRewards(Q(d), lv - 1).xp);
            }
    }
}

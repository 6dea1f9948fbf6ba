using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Fluent builder for new-format quests using DialogueStepDef.
/// 
/// Usage:
///   var quest = QuestBuilder.Create("my_quest_key")
///       .Chapter("forest")
///       .Requires("prev_quest_key")
///       .Intro("NPC Name", "Hello adventurer!")
///       .Collect(EnumRessourcesSpriteId.Piment, 10, "Bring me peppers!")
///       .Outro("NPC Name", "Great job!")
///       .Build();
///   quests.Add(quest);
///
/// Auto-generates UUIDs from the key. Call .Uuid() to override.
/// </summary>
public class QuestBuilder
{
    private readonly string _key;
    private string _uuid;
    private string _chapter = "main";
    private string _requiredQuestKey;
    private string _startNpc = "";
    private string _turnInNpc = "";
    private int _minLevel = 1;
    private int _difficulty = 1;
    private int _estimatedMinutes = 2;
    private bool _isDaily;
    private int _cooldownSeconds;
    private QuestLocalizedText _title = new QuestLocalizedText("Quest");
    private QuestLocalizedText _objectiveSummary = new QuestLocalizedText("Complete the quest");
    private readonly List<QuestObjectiveDef> _objectives = new List<QuestObjectiveDef>();
    private readonly List<QuestDialogueStepDef> _discussion = new List<QuestDialogueStepDef>();
    private readonly List<QuestRewardItemDef> _bonusRewardItems = new List<QuestRewardItemDef>();
    private readonly List<QuestRewardItemDef> _startGrantItems = new List<QuestRewardItemDef>();
    private int _nextStepId = 1;
    private bool _silentAutoClaim;
    private bool _grantCraftMatsFromRecipes;

    private QuestBuilder(string key)
    {
        _key = key;
        // The default UUID is derived from the key. Requires() assumes this same quest_{key} form
        // when it links quests.
        _uuid = "quest_" + key;
    }

    /// <summary>Start building a quest. Key is used for namespacing, UUID is auto-generated as quest_{key}.</summary>
    public static QuestBuilder Create(string key)
    {
        return new QuestBuilder(key);
    }

    public QuestBuilder Uuid(string uuid) { _uuid = uuid; return this; }

    public QuestBuilder Title(string en, string fr = null) { _title = new QuestLocalizedText(en, fr); return this; }
    public QuestBuilder Summary(string en, string fr = null) { _objectiveSummary = new QuestLocalizedText(en, fr); return this; }
    /// <summary>Set the French title or summary of what Title/Summary set.</summary>
    public QuestBuilder TitleTr(string fr) { _title.fr = fr; return this; }
    public QuestBuilder SummaryTr(string fr) { _objectiveSummary.fr = fr; return this; }
    public QuestBuilder Chapter(string chapter) { _chapter = chapter; return this; }
    public QuestBuilder Requires(string questKey) { _requiredQuestKey = questKey; return this; }
    public QuestBuilder MinLevel(int level) { _minLevel = level; return this; }
    /// <summary>
    /// Difficulty is clamped to 1..5, for example 9 becomes 5 and 0 becomes 1.
    /// </summary>
    public QuestBuilder Difficulty(int difficulty1to5) { _difficulty = Math.Max(1, Math.Min(5, difficulty1to5)); return this; }
    /// <summary>
    /// Estimated minutes never go below 1.
    /// </summary>
    public QuestBuilder Minutes(int estimatedMinutes) { _estimatedMinutes = Math.Max(1, estimatedMinutes); return this; }

    /// <summary>Set the NPC who gives intro dialogue and turn-in outro.</summary>
    public QuestBuilder StartNpc(string npcName) { _startNpc = npcName; if (string.IsNullOrEmpty(_turnInNpc)) _turnInNpc = npcName; return this; }

    /// <summary>Set a separate turn-in NPC (for quests where you start at one NPC, turn in at another).</summary>
    public QuestBuilder TurnInNpc(string npcName) { _turnInNpc = npcName; return this; }

    /// <summary>Mark quest as daily/repeatable with cooldown in seconds.</summary>
    public QuestBuilder Daily(int cooldownSeconds = QuestConstants.DAILY_COOLDOWN_SECONDS) { _isDaily = true; _cooldownSeconds = cooldownSeconds > 0 ? cooldownSeconds : QuestConstants.DAILY_COOLDOWN_SECONDS; if (_chapter == "main" || string.IsNullOrEmpty(_chapter)) _chapter = "daily"; return this; }

    /// <summary>Add a bonus reward item given at turn-in in addition to selectable rewards.</summary>
    public QuestBuilder BonusRewardItem(int spriteId, int quantity = 1, string itemKey = null)
    {
        _bonusRewardItems.Add(new QuestRewardItemDef { spriteId = spriteId, quantity = quantity, itemKey = itemKey });
        return this;
    }

    /// <summary>Override: give this item directly to inventory when the player accepts (never put in objectives).</summary>
    public QuestBuilder GrantOnAccept(EnumRessourcesSpriteId item, int quantity = 1)
    {
        return GrantOnAccept((int)item, quantity);
    }

    /// <summary>Give an item when accepting (e.g. a pig to harvest, not to set as a delivery objective).</summary>
    public QuestBuilder GrantOnAccept(int spriteId, int quantity = 1)
    {
        // Negative sprite ids and non-positive quantities are dropped silently and the builder is
        // still returned.
        if (spriteId >= 0 && quantity > 0)
            _startGrantItems.Add(new QuestRewardItemDef { spriteId = spriteId, quantity = quantity });
        return this;
    }

    /// <summary>
    /// Gives the min amount of every non-craftable recipe input needed to craft each CraftItem objective
    /// (nested craft layers are expanded down to loot-only materials).
    /// Deduplicated by sprite.
    /// </summary>
    public QuestBuilder GrantCraftMatsFromRecipes()
    {
        _grantCraftMatsFromRecipes = true;
        return this;
    }

    /// <summary>Add an objective to talk to an NPC.</summary>
    public QuestBuilder Talk(string npcName, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef { type = QuestObjectiveType.TalkNpc, targetId = npcName, npcName = npcName, requiredCount = 1, description = new QuestLocalizedText(descriptionEn, descriptionFr) });
        return this;
    }

    /// <summary>Add an objective to collect items from inventory.</summary>
    public QuestBuilder Collect(EnumRessourcesSpriteId item, int count, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.CollectItem,
            targetId = ((int)item).ToString(),
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to deliver items to a specific NPC.</summary>
    public QuestBuilder Deliver(EnumRessourcesSpriteId item, int count, string npcName, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.DeliverItem,
            targetId = ((int)item).ToString(),
            npcName = npcName,
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to craft an item.</summary>
    public QuestBuilder Craft(int resultSpriteId, int count, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.CraftItem,
            targetId = resultSpriteId.ToString(),
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to kill pets (optionally filter by race). Counts kills while quest is active.</summary>
    public QuestBuilder KillPets(int count, string descriptionEn, string race = null, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.KillPet,
            targetId = race ?? "",
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to visit a map room by name.</summary>
    public QuestBuilder VisitMap(string mapRoomName, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.VisitMap,
            targetId = mapRoomName,
            requiredCount = 1,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to harvest resources. Optionally target a specific resource by name (e.g. "PigMeat").</summary>
    public QuestBuilder Harvest(int count, string descriptionEn, string resourceKey = null, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.Harvest,
            targetId = resourceKey ?? "",
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to plant seeds. Optionally target a specific seed type.</summary>
    public QuestBuilder PlantSeeds(int count, string descriptionEn, EnumRessourcesSpriteId? seed = null, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.PlantSeed,
            targetId = seed.HasValue ? ((int)seed.Value).ToString() : "",
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to fertilize a plant, optionally by fertilizer, own locked plant only, and seed type.</summary>
    public QuestBuilder FertilizePlant(int count, string descriptionEn, EnumRessourcesSpriteId? fertilizer = null, bool requireOwnLockedPlant = false, EnumRessourcesSpriteId? requireSeed = null, string descriptionFr = null)
    {
        // The target is a packed string: an optional fertilizer sprite id, then "|locked", then
        // "|seed:<id>". With no fertilizer it starts with the separator, for example
        // "|locked|seed:12".
        string t = fertilizer.HasValue ? ((int)fertilizer.Value).ToString() : "";
        if (requireOwnLockedPlant)
            t += "|locked";
        if (requireSeed.HasValue)
            t += "|seed:" + ((int)requireSeed.Value).ToString();
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.FertilizePlant,
            targetId = t,
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to place a plant lock (padlock) on a plant, optionally by padlock and seed type.</summary>
    public QuestBuilder LockPlant(int count, string descriptionEn, EnumRessourcesSpriteId? padlock = null, EnumRessourcesSpriteId? requireSeed = null, string descriptionFr = null)
    {
        // Same packing as FertilizePlant without the locked flag: "<padlock>|seed:<id>", or
        // "|seed:<id>" when no padlock is given.
        string t = padlock.HasValue ? ((int)padlock.Value).ToString() : "";
        if (requireSeed.HasValue)
            t += "|seed:" + ((int)requireSeed.Value).ToString();
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.LockPlant,
            targetId = t,
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to spend gold (fertilizers etc.).</summary>
    public QuestBuilder SpendGold(int amount, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.SpendMoney,
            targetId = "",
            requiredCount = amount,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to list items on the marketplace. Optionally filter by item type.</summary>
    public QuestBuilder ListOnMarketplace(int count, string descriptionEn, EnumRessourcesSpriteId? item = null, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.ListMarketplaceItem,
            targetId = item.HasValue ? ((int)item.Value).ToString() : "",
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to select a combat target by clicking.</summary>
    public QuestBuilder SelectCombatTarget(int count, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.SelectCombatTarget,
            targetId = "",
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to use action bar attack.</summary>
    public QuestBuilder ActionBarAttack(int count, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.ActionBarAttack,
            targetId = "",
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Add an objective to use action bar sit.</summary>
    public QuestBuilder ActionBarSit(int count, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.ActionBarSit,
            targetId = "",
            requiredCount = count,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Move left input.</summary>
    public QuestBuilder MoveLeft(int count, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef { type = QuestObjectiveType.MoveLeft, targetId = "", requiredCount = count, description = new QuestLocalizedText(descriptionEn, descriptionFr) });
        return this;
    }

    /// <summary>Move right input.</summary>
    public QuestBuilder MoveRight(int count, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef { type = QuestObjectiveType.MoveRight, targetId = "", requiredCount = count, description = new QuestLocalizedText(descriptionEn, descriptionFr) });
        return this;
    }

    /// <summary>Jump input.</summary>
    public QuestBuilder MoveJump(int count, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef { type = QuestObjectiveType.MoveJump, targetId = "", requiredCount = count, description = new QuestLocalizedText(descriptionEn, descriptionFr) });
        return this;
    }

    /// <summary>Quest without start or turn-in NPC and without default dialogue; claimed automatically.</summary>
    public QuestBuilder SilentAutoClaim()
    {
        _silentAutoClaim = true;
        // Clears both NPCs, so the record's npc_name and turn_in_npc end up empty. A later
        // StartNpc call would set them again.
        _startNpc = "";
        _turnInNpc = "";
        return this;
    }

    /// <summary>Track character level reaching a threshold (<paramref name="level"/>).</summary>
    public QuestBuilder ReachLevel(int level, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.ReachLevel,
            targetId = level.ToString(),
            requiredCount = 1,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Visit a specific map / interactive object by its key. Unlike <see cref="VisitMap"/>,
    /// this matches an individual object in a room — e.g. <c>"BossAuraAlive"</c>,
    /// <c>"BossCasting_Ufolet"</c>, <c>"BossBlueprintFinalized"</c>, <c>"PetSpawner_3_Flying"</c>. Required once (1/1).</summary>
    public QuestBuilder VisitMapObject(string objectKey, string descriptionEn, string descriptionFr = null)
    {
        _objectives.Add(new QuestObjectiveDef
        {
            type = QuestObjectiveType.VisitMapObject,
            targetId = objectKey ?? "",
            requiredCount = 1,
            description = new QuestLocalizedText(descriptionEn, descriptionFr)
        });
        return this;
    }

    /// <summary>Mid-dialogue line with a single "continue" option that jumps to the next step.
    /// Pass -1 to end dialogue.</summary>
    public QuestBuilder Dialogue(string npcName, string message, string continueLabel = "Continue",
        int? nextStepId = null, string messageFr = null, string continueLabelFr = null)
    {
        // Step ids come from one counter shared by Intro, Dialogue and Outro. They follow the
        // order of the calls, starting at 1.
        int id = _nextStepId++;
        // By default the option points at the id the next added step will get. If this is the last
        // step, nothing carries that id unless another step follows. -1 ends the dialogue.
        int target = nextStepId ?? _nextStepId; // default: next step added after this one
        _discussion.Add(new QuestDialogueStepDef
        {
            stepId = id,
            npcName = npcName,
            message = message,
            message_fr = messageFr,
            options = new List<QuestDialogueOptionDef>
            {
                new QuestDialogueOptionDef { message = continueLabel, message_fr = continueLabelFr, nextStepId = target }
            }
        });
        return this;
    }

    /// <summary>Terminal turn-in line that grants the quest reward and ends dialogue.</summary>
    public QuestBuilder Outro(string npcName, string message, string finishLabel = "Claim reward",
        string messageFr = null, string finishLabelFr = null)
    {
        int id = _nextStepId++;
        _discussion.Add(new QuestDialogueStepDef
        {
            stepId = id,
            npcName = npcName,
            message = message,
            message_fr = messageFr,
            options = new List<QuestDialogueOptionDef>
            {
                new QuestDialogueOptionDef { message = finishLabel, message_fr = finishLabelFr, finishQuest = true }
            }
        });
        return this;
    }

    /// <summary>Convenience: adds a block with the canonical three-option intro
    /// (Let's go! / Not now / Trade) — the same pattern every quest starter NPC uses.</summary>
    public QuestBuilder Intro(string npcName, string message, string acceptLabel = "Let's go!",
        string messageFr = null,
        string acceptLabelFr = null)
    {
        // Intro takes the next step id like any other step. Calling it after Dialogue steps does
        // not make it step 1.
        int id = _nextStepId++;
        _discussion.Add(new QuestDialogueStepDef
        {
            stepId = id,
            npcName = npcName,
            message = message,
            message_fr = messageFr,
            options = new List<QuestDialogueOptionDef>
            {
                new QuestDialogueOptionDef { message = acceptLabel, message_fr = acceptLabelFr, acceptQuest = true },
                new QuestDialogueOptionDef { message = "Not now", message_fr = "Pas maintenant", nextStepId = -1 },
                new QuestDialogueOptionDef { message = "Trade", message_fr = "Echanger", openTrade = true }
            }
        });
        return this;
    }

    public RaQuests Build()
    {
        // A quest with no dialogue gets a default intro and outro, so it can still be accepted and
        // turned in. Silent auto-claim quests are left without dialogue on purpose.
        if (!_silentAutoClaim && _discussion.Count == 0)
        {
            // When StartNpc was never called, the default steps use an empty NPC name.
            Intro(_startNpc, "Can you help me with something?", "Accept");
            Outro(string.IsNullOrEmpty(_turnInNpc) ? _startNpc : _turnInNpc, "You did it - claim your reward.", "Claim reward");
        }
        if (_grantCraftMatsFromRecipes)
        {
            // Counts must be synced before materials are computed, because the grant is sized from
            // each craft objective's requiredCount.
            SyncCraftObjectiveCountsFromSiblingRecipes();
            ApplyGrantCraftMatsFromRecipes();
        }
        // Runs after the sync, so {count} shows the final synced count. Counts below 1 are shown
        // as 1.
        ApplyCraftCountPlaceholders();
        var settings = new QuestRuntimeSettings
        {
            title_en = _title.en,
            title_fr = _title.fr,
            difficulty = _difficulty,
            estimated_minutes = _estimatedMinutes,
            turn_in_npc = string.IsNullOrEmpty(_turnInNpc) ? _startNpc : _turnInNpc,
            objectives = _objectives,
            discussion = _discussion,
            is_daily = _isDaily,
            cooldown_seconds = _isDaily ? (_cooldownSeconds > 0 ? _cooldownSeconds : QuestConstants.DAILY_COOLDOWN_SECONDS) : _cooldownSeconds,
            bonus_reward_items = _bonusRewardItems.Count > 0 ? _bonusRewardItems : new List<QuestRewardItemDef>(),
            start_grant_items = _startGrantItems.Count > 0 ? _startGrantItems : new List<QuestRewardItemDef>(),
            silent_auto_claim = _silentAutoClaim
        };

        // The record's top-level objective fields mirror only the first objective. With no
        // objectives they fall back to talking to the start NPC.
        string objType = _objectives.Count > 0 ? _objectives[0].type.ToString() : "TalkNpc";
        string objUuid = _objectives.Count > 0 ? _objectives[0].targetId : _startNpc;

        return new RaQuests
        {
            uuid = _uuid,
            npc_name = _startNpc,
            quest_global_key = _key,
            quest_chapter = _chapter,
            quest_uuid_required = string.IsNullOrEmpty(_requiredQuestKey) ? "" : "quest_" + _requiredQuestKey,
            min_player_level_required = _minLevel,
            settings = JsonConvert.SerializeObject(settings),
            objective_en = _objectiveSummary.en,
            objective_fr = _objectiveSummary.fr,
            objective_type = objType,
            objective_uuid = objUuid,
            repeatable_setting = _isDaily ? ("daily_" + settings.cooldown_seconds + "s") : "",
            yearly_start_date_setting = "",
            yearly_end_date_setting = ""
        };
    }

    /// <summary>Sets each CraftItem objective's count to the quantity the other CraftItem objectives consume of it
    /// as an ingredient. Repeats a few rounds so chained crafts propagate.</summary>
    private void SyncCraftObjectiveCountsFromSiblingRecipes()
    {
        // Up to 8 rounds let a count change ripple through chained crafts (A feeds B feeds C). The
        // loop stops early once a round changes nothing, so cyclic recipes still terminate after 8
        // rounds.
        for (int round = 0; round < 8; round++)
        {
            bool anyChange = false;
            for (int i = 0; i < _objectives.Count; i++)
            {
                var o = _objectives[i];
                if (o == null || o.type != QuestObjectiveType.CraftItem || !int.TryParse(o.targetId, out var resultId)) continue;
                int sumQtyFromSiblingCrafts = 0;
                for (int j = 0; j < _objectives.Count; j++)
                {
                    if (i == j) continue;
                    var o2 = _objectives[j];
                    if (o2 == null || o2.type != QuestObjectiveType.CraftItem || !int.TryParse(o2.targetId, out var otherResult)) continue;
                    // Each sibling's current requiredCount is read, including values updated
                    // earlier in this same round. Order of objectives can therefore affect how
                    // many rounds are needed, but not the settled result.
                    sumQtyFromSiblingCrafts += RecipeIngredientUtil.GetIngredientQtyNeeded(otherResult, o2.requiredCount, resultId);
                }
                // A craft objective that no sibling consumes keeps the count the author gave it.
                // Only consumed intermediates are overwritten.
                if (sumQtyFromSiblingCrafts <= 0) continue;
                if (o.requiredCount != sumQtyFromSiblingCrafts)
                {
                    o.requiredCount = sumQtyFromSiblingCrafts;
                    anyChange = true;
                }
            }
            if (!anyChange)
                break;
        }
    }

    private void ApplyGrantCraftMatsFromRecipes()
    {
        var craftSpritesInQuest = new HashSet<int>();
        for (int i = 0; i < _objectives.Count; i++)
        {
            var obj = _objectives[i];
            if (obj == null || obj.type != QuestObjectiveType.CraftItem) continue;
            if (int.TryParse(obj.targetId, out var rid)) craftSpritesInQuest.Add(rid);
        }
        // With no craft objectives there is nothing to expand, and the start grants stay as set by
        // GrantOnAccept.
        if (craftSpritesInQuest.Count == 0)
            return;

        var needed = new Dictionary<int, int>();
        for (int i = 0; i < _objectives.Count; i++)
        {
            var obj = _objectives[i];
            if (obj == null || obj.type != QuestObjectiveType.CraftItem) continue;
            if (!int.TryParse(obj.targetId, out var rid)) continue;
            // Counts below 1 are raised to 1, so every craft objective grants materials for at
            // least one craft.
            AddLeafIngredients(rid, Math.Max(1, obj.requiredCount), craftSpritesInQuest, needed, 0);
        }
        // Harvest objectives already supply part of the materials.
        for (int i = 0; i < _objectives.Count; i++)
        {
            var obj = _objectives[i];
            if (obj == null || obj.type != QuestObjectiveType.Harvest) continue;
            // Harvest objectives without a numeric target have nothing to match against sprite ids
            // and are skipped.
            if (!int.TryParse(obj.targetId, out var sid)) continue;
            if (!needed.TryGetValue(sid, out var nNeed) || nNeed <= 0) continue;
            // Each harvest objective subtracts its count, at least 1, from the grant, and the
            // grant never goes below zero. Example: 10 needed and a harvest of 4 leaves 6 to
            // grant. Only harvests whose targetId parses as a sprite number apply. Named resources
            // such as "PigMeat" are ignored.
            needed[sid] = Math.Max(0, nNeed - Math.Max(1, obj.requiredCount));
        }
        // Grant the remaining raw inputs on accept.
        foreach (var kv in needed)
        {
            if (kv.Value <= 0) continue;
            MergeStartGrant(kv.Key, kv.Value);
        }
    }

    /// <summary>Leaf = non-craftable recipe ingredient. Descends through craftable ingredients not crafted in the quest.</summary>
    private void AddLeafIngredients(
        int resultSpriteId,
        int craftCount,
        HashSet<int> craftSpritesInQuest,
        Dictionary<int, int> needed,
        int depth)
    {
        // The depth cap of 8 bounds recursion when recipes reference each other in a loop. A zero
        // or negative count contributes nothing.
        if (craftCount <= 0 || depth > 8) return;
        if (!RecipeIngredientUtil.TryGetRecipeIngredients(resultSpriteId, out var ingList)) return;
        for (int idx = 0; idx < ingList.Count; idx++)
        {
            int ingId = ingList[idx].Key;
            int qPerCraft = ingList[idx].Value;
            int delivered = qPerCraft * craftCount;
            if (delivered <= 0) continue;
            // Ingredients crafted by another objective in this quest are skipped. That objective
            // expands its own inputs, so descending here would count them twice.
            if (craftSpritesInQuest.Contains(ingId)) continue;
            // A craftable ingredient that the quest does not craft is expanded into its own
            // inputs. Only non-craftable leaves land in needed. Example: 3 crafts needing 2 planks
            // each pass 6 planks down; if a plank needs 4 wood, 24 wood is recorded.
            if (RecipeIngredientUtil.TryGetRecipeIngredients(ingId, out _))
            {
                AddLeafIngredients(ingId, delivered, craftSpritesInQuest, needed, depth + 1);
            }
            else
            {
                if (needed.TryGetValue(ingId, out var e)) needed[ingId] = e + delivered;
                else needed[ingId] = delivered;
            }
        }
    }

    /// <summary>
    /// Adds to an existing start grant for the same sprite instead of adding a duplicate entry.
    /// Items already given through GrantOnAccept are topped up by the recipe amount.
    /// </summary>
    private void MergeStartGrant(int spriteId, int quantity)
    {
        for (int i = 0; i < _startGrantItems.Count; i++)
        {
            var g = _startGrantItems[i];
            if (g == null || g.spriteId != spriteId) continue;
            g.quantity += quantity;
            return;
        }
        _startGrantItems.Add(new QuestRewardItemDef { spriteId = spriteId, quantity = quantity });
    }

    /// <summary>Fill <c>{count}</c> in Craft objective lines after any count sync (see <c>GrantCraftMatsFromRecipes</c>).</summary>
    private void ApplyCraftCountPlaceholders()
    {
        for (int i = 0; i < _objectives.Count; i++)
        {
            var o = _objectives[i];
            if (o?.description == null || o.type != QuestObjectiveType.CraftItem) continue;
            var c = Math.Max(1, o.requiredCount).ToString();
            if (!string.IsNullOrEmpty(o.description.en))
                o.description.en = o.description.en.Replace("{count}", c);
            if (!string.IsNullOrEmpty(o.description.fr))
                o.description.fr = o.description.fr.Replace("{count}", c);
        }
    }

}

/*
 * Picks the on-screen RectTransform that the quest GPS should point at for the player's current
 * quest step. TryResolve sits in front of the real lookup and reuses its answer for a short
 * window. The uncached path chooses a quest key, reads the current objective and hands off to a
 * resolver for that objective type. Each resolver checks the matching open panel first, then the
 * nearest fitting world object to the local character, then a fallback. Assign accepts only rects
 * that are active in the hierarchy. The cache fields and the crafting-scroll timestamp are static
 * state shared by every caller.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Resolves on-screen UI elements for quest GPS.
/// </summary>
public static class QuestUiGpsTargetResolver
{
    /// <summary>
    /// Unscaled time until which TryResolve returns the cached pair; 0 makes the next call
    /// recompute.
    /// </summary>
    private static float _cacheUntil;
    /// <summary>
    /// The success flag and the target are always written together in TryResolve, so a cache hit
    /// returns a consistent pair.
    /// </summary>
    private static bool _cacheOk;
    private static UiTarget _cache;
    /// <summary>
    /// Unscaled time of the last crafting-list scroll, used to space scrolls at least 0.6 s apart.
    /// </summary>
    private static float _lastScrollNudgeAt;

    /// <summary>
    /// Time.unscaledTime is never negative, so an expiry of 0 always fails the cache check on the
    /// next TryResolve.
    /// </summary>
    public static void InvalidateCache() => _cacheUntil = 0f;

    /// <summary>
    /// Example: a call at 5.00 s computes a result and sets the expiry to 5.12 s, a call at 5.05 s
    /// returns that same result, and a call at 5.13 s computes again.
    /// </summary>
    public static bool TryResolve(out UiTarget target)
    {
        var pnl = PanelRPCMessage.Instance;
        // While the dialogue panel is shown, the expiry is reset on every call, so the quest link
        // inside it is looked up fresh each time instead of being served from the cache.
        if (pnl != null && !pnl.IsHidden())
            _cacheUntil = 0f;

        if (Time.unscaledTime < _cacheUntil)
        {
            target = _cache;
            return _cacheOk;
        }

        // The expiry is set whether or not the lookup succeeds, so a failed resolve is also reused
        // for 0.12 s.
        _cacheUntil = Time.unscaledTime + 0.12f;
        _cacheOk = TryResolveUncached(out _cache);
        target = _cache;
        return _cacheOk;
    }

    /// <summary>
    /// Works out which objective applies and routes to one resolver, so each call yields at most
    /// one target.
    /// </summary>
    private static bool TryResolveUncached(out UiTarget target)
    {
        target = default;

        // The explicitly followed quest wins; the next onboarding quest is used only when nothing
        // is followed.
        string questKey = QuestGpsFollow.GetEffectiveFollowedQuestKey();
        bool focusedNextOnboardingQuest = false;
        if (string.IsNullOrEmpty(questKey))
        {
            questKey = QuestsManager.TryGetNextAvailableOnboardingQuestKey();
            // The flag is true only when the fallback actually produced a key, and it later forces
            // the NPC route.
            focusedNextOnboardingQuest = !string.IsNullOrEmpty(questKey);
        }
        if (string.IsNullOrEmpty(questKey))
            return false;

        var quest = QuestsManager.GetQuestByKey(questKey);
        // Progress may be null for a quest that has not been started, which is handled below
        // rather than treated as a failure.
        var progress = QuestsManager.GetProgress(questKey);
        if (quest == null)
            return false;

        // There is no objective to inspect in this case, so null progress and objective are passed
        // on, and TryResolveNpcAction then falls back to the quest's own npc_name.
        if (focusedNextOnboardingQuest || progress == null)
            return TryResolveNpcDialogueOrWorldTalk(questKey, quest, null, null, out target);

        var objective = QuestRuntime.GetCurrentObjective(quest, progress);
        // When there is no current objective, or every objective is done, the target is the
        // related NPC or its dialogue link rather than an objective action.
        if (objective == null || QuestRuntime.AreAllObjectivesComplete(quest, progress))
            return TryResolveNpcDialogueOrWorldTalk(questKey, quest, progress, objective, out target);

        // Any objective type without a case here resolves to no target.
        switch (objective.type)
        {
            case QuestObjectiveType.CraftItem:
                return TryResolveCraft(objective, out target);
            case QuestObjectiveType.PlantSeed:
                return TryResolvePlantSeed(objective, out target);
            case QuestObjectiveType.FertilizePlant:
                return TryResolveFertilizePlant(objective, out target);
            case QuestObjectiveType.LockPlant:
                return TryResolveLockPlant(objective, out target);
            case QuestObjectiveType.Harvest:
                return TryResolveHarvest(objective, out target);
            case QuestObjectiveType.VisitMapObject:
                return TryResolveVisitMapObject(objective, out target);
            case QuestObjectiveType.SpendMoney:
                return TryResolveSpendMoney(objective, quest, progress, out target);
            case QuestObjectiveType.ListMarketplaceItem:
                return TryResolveListMarketplace(objective, out target);
            case QuestObjectiveType.CollectItem:
                return TryResolveCollect(objective, out target);
            case QuestObjectiveType.SelectCombatTarget:
                // The first argument is the action-bar spell id to look up; the second is only the
                // label stored on the target.
                return TryResolveActionBarSpell("next_target", "hud_next_target", out target);
            case QuestObjectiveType.ActionBarAttack:
                return TryResolveActionBarSpell("magic_ball", "hud_magic_ball", out target);
            case QuestObjectiveType.ActionBarSit:
                return TryResolveActionBarSpell("sit", "hud_sit", out target);
            case QuestObjectiveType.MoveLeft:
            case QuestObjectiveType.MoveRight:
            case QuestObjectiveType.MoveJump:
                return TryResolveMoveTutorial(objective.type, out target);
            case QuestObjectiveType.TalkNpc:
            case QuestObjectiveType.DeliverItem:
                return TryResolveNpcDialogueOrWorldTalk(questKey, quest, progress, objective, out target);
            default:
                return false;
        }
    }

    /// <summary>
    /// Prefers the quest's link inside the open dialogue panel, and only looks for the NPC in the
    /// world when the panel is hidden or has no link for this key.
    /// </summary>
    private static bool TryResolveNpcDialogueOrWorldTalk(
        string questKey,
        RaQuests quest,
        GdbCharacterQuest progress,
        QuestObjectiveDef objective,
        out UiTarget target)
    {
        target = default;
        var pnl = PanelRPCMessage.Instance;
        if (pnl != null && !pnl.IsHidden() &&
            pnl.TryGetUiGpsQuestLinkRect(questKey, out var linkRect, out string linkLabel) &&
            linkRect != null)
        {
            return Assign(ref target, linkRect, linkLabel);
        }
        return TryResolveNpcAction(quest, progress, objective, out target);
    }

    private static bool TryResolveActionBarSpell(string spellId, string label, out UiTarget target)
    {
        target = default;
        // This resolver has side effects: it creates the action bar if needed and shows it when it
        // is inactive.
        PanelActionBar.EnsureExists();
        var bar = PanelActionBar.Instance;
        if (bar == null)
            return false;
        if (!bar.gameObject.activeInHierarchy)
            bar.ShowBar();
        // A slot that exists but is inactive counts as no target, so the method does not fall back
        // to anything else.
        if (!bar.TryGetSpellSlotRect(spellId, out var rect) || rect == null || !rect.gameObject.activeInHierarchy)
            return false;
        return Assign(ref target, rect, label);
    }

    /// <summary>
    /// Returns false on non-mobile platforms. All three move types share one button rect, and only
    /// the label differs.
    /// </summary>
    private static bool TryResolveMoveTutorial(QuestObjectiveType type, out UiTarget target)
    {
        target = default;
        if (!Application.isMobilePlatform)
            return false;
        if (!MovementTutorialHints.TryGetMobileMoveButtonRect(out var rect) || rect == null)
            return false;
        // Any type that is not MoveLeft or MoveRight gets the jump label, including types that are
        // never routed here.
        string label = type switch
        {
            QuestObjectiveType.MoveLeft => "move_left",
            QuestObjectiveType.MoveRight => "move_right",
            _ => "move_jump"
        };
        return Assign(ref target, rect, label);
    }

    private static bool TryResolveCraft(QuestObjectiveDef objective, out UiTarget target)
    {
        target = default;
        // Both a targetId that does not parse and a negative recipe id end the search before any
        // panel is checked.
        if (!int.TryParse(objective.targetId, out int recipeId) || recipeId < 0)
            return false;

        var craft = PanelCraftingTable.Instance;
        if (craft != null && !craft.IsHidden() && craft.TryGetUiGpsTarget(recipeId, out RectTransform rowRect))
        {
            // The matching row may be scrolled out of view, so a throttled scroll is requested
            // before the target is returned.
            MaybeScrollCraftRowIntoView(craft, rowRect);
            return Assign(ref target, rowRect, "craft_" + recipeId);
        }

        // With the crafting panel closed, the target becomes the world button of the related
        // crafting station, and the open_craft label records that intent.
        string mapKey = QuestsManager.ResolveRelatedMapObjectKey(objective);
        return TryResolveWorldActionForMapObjectKey(mapKey, "open_craft_" + recipeId, out target);
    }

    private static bool TryResolvePlantSeed(QuestObjectiveDef objective, out UiTarget target)
    {
        target = default;
        var seedPicker = PanelSeedSelection.Instance;
        if (seedPicker != null && !seedPicker.IsHidden())
        {
            // The parse result is ignored, so a targetId that does not parse leaves wantSeed at 0
            // and the label becomes seed_any.
            int.TryParse(objective.targetId, out int wantSeed);
            if (seedPicker.TryGetSeedCellRect(wantSeed, out RectTransform seedCell))
                return Assign(ref target, seedCell, wantSeed > 0 ? "seed_" + wantSeed : "seed_any");
            // While the seed picker is open, a missing cell returns false instead of falling
            // through to pointing at a plot.
            return false;
        }

        // Looks for the nearest empty plot only when the picker is closed.
        var plant = FindNearestEmptyPlant();
        if (plant != null && UIMapElementActionButton.TryGetVisibleClickableRect(plant.gameObject, out RectTransform plantRect))
            return Assign(ref target, plantRect, "plant_action");
        return false;
    }

    private static bool TryResolveFertilizePlant(QuestObjectiveDef objective, out UiTarget target)
    {
        target = default;
        int seedFilter = -1;
        // The filter is taken only when parsing succeeds and yields a value of 0 or more. Because
        // the finders filter only on values above 0, a parsed 0 behaves like no filter.
        if (QuestRuntime.TryParseFertilizePlantTarget(
                objective != null ? objective.targetId : null,
                out _,
                out int parsedFilter,
                out _)
            && parsedFilter >= 0)
            seedFilter = parsedFilter;

        // A plant that already shows a fertilize button comes first. Its secondary button is
        // preferred over the plot's own clickable rect.
        var fertilizable = FindNearestFertilizablePlant(seedFilter);
        if (fertilizable != null)
        {
            if (UIMapElementActionButton.TryGetVisibleSecondaryClickableRect(fertilizable.gameObject, out RectTransform fertBtn))
                return Assign(ref target, fertBtn, "fertilize_action");
            if (UIMapElementActionButton.TryGetVisibleClickableRect(fertilizable.gameObject, out RectTransform hostRect))
                return Assign(ref target, hostRect, "fertilize_action");
        }

        // Fallback: the nearest growing plant that has not been fertilized, labelled separately so
        // the two cases can be told apart.
        var unfertilized = FindNearestUnfertilizedGrowingPlant(seedFilter);
        if (unfertilized != null)
        {
            if (UIMapElementActionButton.TryGetVisibleSecondaryClickableRect(unfertilized.gameObject, out RectTransform btn))
                return Assign(ref target, btn, "fertilize_grow");
            if (UIMapElementActionButton.TryGetVisibleClickableRect(unfertilized.gameObject, out RectTransform rect))
                return Assign(ref target, rect, "fertilize_grow");
        }

        return false;
    }

    private static bool TryResolveLockPlant(QuestObjectiveDef objective, out UiTarget target)
    {
        target = default;
        // -1 means no seed filter; see ParseLockPlantSeedFilter.
        int seedFilter = ParseLockPlantSeedFilter(objective != null ? objective.targetId : null);

        var lockable = FindNearestLockablePlant(seedFilter);
        if (lockable != null)
        {
            // Unlike the fertilize path, the primary rect is tried before the secondary button
            // here.
            if (UIMapElementActionButton.TryGetVisibleClickableRect(lockable.gameObject, out var primaryRect))
                return Assign(ref target, primaryRect, "lock_primary");
            if (UIMapElementActionButton.TryGetVisibleSecondaryClickableRect(lockable.gameObject, out var btn))
                return Assign(ref target, btn, "lock_action");
        }

        // A filter of 0 is passed on as -1; both mean any seed, because the finder filters only on
        // values above 0.
        var growing = FindNearestGrowingPlant(seedFilter > 0 ? seedFilter : -1);
        if (growing != null &&
            UIMapElementActionButton.TryGetVisibleClickableRect(growing.gameObject, out RectTransform growRect))
            return Assign(ref target, growRect, "lock_grow");

        return false;
    }

    /// <summary>
    /// Returns -1 when parsing fails or yields a negative filter, and otherwise returns the parsed
    /// value, which may be 0.
    /// </summary>
    private static int ParseLockPlantSeedFilter(string targetId)
    {
        if (!QuestRuntime.TryParseLockPlantTarget(targetId, out _, out int seedFilter))
            return -1;
        return seedFilter >= 0 ? seedFilter : -1;
    }

    private static bool TryResolveHarvest(QuestObjectiveDef objective, out UiTarget target)
    {
        target = default;
        // A targetId that does not parse leaves wantSpriteId at 0, which means any ripe plant and
        // any ore.
        int.TryParse(objective.targetId, out int wantSpriteId);
        bool wantPlant = wantSpriteId > 0 && CommonPlantsSeedsSettings.IsPlantableSeed(wantSpriteId);
        // Plants are searched only for plantable seed ids or for no id. A positive non-seed id
        // skips plants and goes straight to ore.
        if (wantPlant || wantSpriteId <= 0)
        {
            var ripe = FindNearestRipePlant(wantPlant ? wantSpriteId : -1);
            if (ripe != null && UIMapElementActionButton.TryGetVisibleClickableRect(ripe.gameObject, out RectTransform plantRect))
                return Assign(ref target, plantRect, "harvest_plant");
        }

        // Example: targetId "0" searches any ripe plant, then any ore. For a plantable id with no
        // ripe plant, the ore search is unfiltered (-1), because the id names a seed, not an ore.
        var ore = FindNearestAvailableOre(wantPlant ? -1 : wantSpriteId);
        if (ore != null && UIMapElementActionButton.TryGetVisibleClickableRect(ore.gameObject, out RectTransform oreRect))
            return Assign(ref target, oreRect, "harvest_ore");

        return false;
    }

    private static bool TryResolveVisitMapObject(QuestObjectiveDef objective, out UiTarget target)
    {
        // The targetId serves both as the map-object key and as the label suffix.
        return TryResolveWorldActionForMapObjectKey(objective.targetId, "visit_" + objective.targetId, out target);
    }

    private static bool TryResolveListMarketplace(QuestObjectiveDef objective, out UiTarget target)
    {
        target = default;
        int.TryParse(objective != null ? objective.targetId : null, out int itemSpriteId);
        var market = PanelMarketplace.Instance;
        bool marketOpen = market != null && !market.IsHidden();
        // HasSelectedSprite is consulted only while the marketplace is open. This skips the
        // inventory cell once the item is already selected for listing.
        bool itemSelectedInMarket = marketOpen && market.HasSelectedSprite(itemSpriteId);

        var inv = PanelInventory.Instance;
        // The inventory path needs a positive item id. The market panel below is queried with
        // whatever id was parsed, including 0.
        if (!itemSelectedInMarket && inv != null && !inv.IsHidden() && itemSpriteId > 0
            && inv.TryGetItemCellRect(itemSpriteId, out RectTransform cell))
            return Assign(ref target, cell, "inv_list_" + itemSpriteId);

        if (marketOpen && market.TryGetUiGpsTarget(itemSpriteId, out RectTransform listBtn))
            return Assign(ref target, listBtn, "market_list_" + itemSpriteId);

        // Fallback is the world marketplace object, found through the special "Marketplace" key in
        // FindMapObjectSource.
        return TryResolveWorldActionForMapObjectKey("Marketplace", "open_market_list", out target);
    }

    private static bool TryResolveCollect(QuestObjectiveDef objective, out UiTarget target)
    {
        target = default;
        // Collect requires a numeric targetId; anything else gives no target.
        if (!int.TryParse(objective.targetId, out int spriteId))
            return false;

        var craft = PanelCraftingTable.Instance;
        // Resolution order is an open crafting row, a ripe plant (for seed ids only), a gatherable
        // ore, then the related map object.
        if (craft != null && !craft.IsHidden() && craft.TryGetUiGpsTarget(spriteId, out RectTransform rowRect))
        {
            MaybeScrollCraftRowIntoView(craft, rowRect);
            return Assign(ref target, rowRect, "craft_collect_" + spriteId);
        }

        if (CommonPlantsSeedsSettings.IsPlantableSeed(spriteId))
        {
            var ripe = FindNearestRipePlant(spriteId);
            if (ripe != null && UIMapElementActionButton.TryGetVisibleClickableRect(ripe.gameObject, out RectTransform plantRect))
                return Assign(ref target, plantRect, "collect_plant");
        }

        // Ore is filtered by the same sprite id, and an id of 0 or below matches any available
        // ore.
        var ore = FindNearestAvailableOre(spriteId);
        if (ore != null && UIMapElementActionButton.TryGetVisibleClickableRect(ore.gameObject, out RectTransform oreRect))
            return Assign(ref target, oreRect, "collect_ore");

        string mapKey = QuestsManager.ResolveRelatedMapObjectKey(objective);
        if (!string.IsNullOrEmpty(mapKey) && TryResolveWorldActionForMapObjectKey(mapKey, "collect_open_" + spriteId, out target))
            return true;

        return false;
    }

    /// <summary>
    /// Points at the world action button of the NPC involved in the quest, returning false if no
    /// name is known or no NPC with that name is present.
    /// </summary>
    private static bool TryResolveNpcAction(RaQuests quest, GdbCharacterQuest progress, QuestObjectiveDef objective, out UiTarget target)
    {
        target = default;
        string npcName = null;
        // The related-NPC lookup runs only when there is an objective or progress to resolve
        // against. Otherwise the quest's default npc_name is used.
        if (objective != null || progress != null)
            npcName = QuestsManager.ResolveRelatedNpcName(quest, progress, objective);
        if (string.IsNullOrEmpty(npcName) && quest != null)
            npcName = quest.npc_name;
        if (string.IsNullOrEmpty(npcName))
            return false;

        var npc = FindNpcByName(npcName);
        if (npc == null)
            return false;

        if (UIMapElementActionButton.TryGetVisibleClickableRect(npc.gameObject, out RectTransform rect))
            return Assign(ref target, rect, "talk_" + npcName);
        return false;
    }

    /// <summary>
    /// Order is the merchant panel's buy cell, then the dialogue trade button, then the NPC in the
    /// world.
    /// </summary>
    private static bool TryResolveSpendMoney(QuestObjectiveDef objective, RaQuests quest, GdbCharacterQuest progress, out UiTarget target)
    {
        target = default;
        var selling = PanelMerchant.Main;
        if (selling != null && !selling.IsHidden())
        {
            // A targetId that does not parse looks up sprite 0 in the merchant panel.
            int.TryParse(objective.targetId, out int spriteId);
            if (selling.TryGetBuyCellRect(spriteId, out RectTransform buyCell))
                return Assign(ref target, buyCell, "buy_" + spriteId);
        }

        var rpc = PanelRPCMessage.Instance;
        // The trade button is used only while it is active and the dialogue is with the quest's
        // NPC, compared case-insensitively. Otherwise the world NPC is targeted.
        if (rpc != null && !rpc.IsHidden() && rpc.goBtnTrade != null && rpc.goBtnTrade.activeInHierarchy)
        {
            string npcName = QuestsManager.ResolveRelatedNpcName(quest, progress, objective);
            if (!string.IsNullOrEmpty(npcName) && string.Equals(rpc.currentNpcName, npcName, System.StringComparison.OrdinalIgnoreCase))
            {
                var rect = rpc.goBtnTrade.GetComponent<RectTransform>();
                if (rect != null)
                    return Assign(ref target, rect, "trade_" + npcName);
            }
        }

        return TryResolveNpcAction(quest, progress, objective, out target);
    }

    /// <summary>
    /// Shared by the craft, visit, marketplace and collect fallbacks: it maps a key to a scene
    /// object and takes that object's visible clickable rect.
    /// </summary>
    private static bool TryResolveWorldActionForMapObjectKey(string mapKey, string label, out UiTarget target)
    {
        target = default;
        if (string.IsNullOrEmpty(mapKey))
            return false;

        var source = FindMapObjectSource(mapKey);
        if (source == null)
            return false;

        if (UIMapElementActionButton.TryGetVisibleClickableRect(source, out RectTransform rect))
            return Assign(ref target, rect, label);
        return false;
    }

    /// <summary>
    /// "Marketplace" and "PublicChest" map to the first scene object of their type. Any other key
    /// is compared case-insensitively to the catalog key of each crafting table's type.
    /// </summary>
    private static GameObject FindMapObjectSource(string mapKey)
    {
        if (string.Equals(mapKey, "Marketplace", System.StringComparison.OrdinalIgnoreCase))
        {
            var found = Object.FindFirstObjectByType<InteractiveMarketplace>();
            return found != null ? found.gameObject : null;
        }
        if (string.Equals(mapKey, "PublicChest", System.StringComparison.OrdinalIgnoreCase))
        {
            var found = Object.FindFirstObjectByType<InteractivePublicChest>();
            return found != null ? found.gameObject : null;
        }

        // The array is unsorted, so if several tables share a key, which one is returned is not
        // fixed by this code.
        var tables = Object.FindObjectsByType<InteractiveCraftTable>(FindObjectsSortMode.None);
        for (int i = 0; i < tables.Length; i++)
        {
            var ict = tables[i];
            if (ict == null)
                continue;
            if (string.Equals(MapSpecialObjectCatalog.KeyFor(ict.craftingTableType), mapKey, System.StringComparison.OrdinalIgnoreCase))
                return ict.gameObject;
        }
        return null;
    }

    /// <summary>
    /// All the nearest-object finders follow the same pattern. They return null without a local
    /// character, skip null or non-matching objects, and keep the strictly closest, so on a tie the
    /// earlier one in the array wins.
    /// </summary>
    private static PlayerPlant FindNearestEmptyPlant()
    {
        var mine = CharacterContainer.Mine;
        if (mine == null)
            return null;

        Vector3 origin = mine.transform.position;
        var plants = Object.FindObjectsByType<PlayerPlant>(FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            var p = plants[i];
            if (p == null || !p.IsEmptyPlot())
                continue;
            // The Vector3 positions convert to Vector2, so distance ignores z. Example: (0,0,5) to
            // (3,4,0) gives 5.
            float d = Vector2.Distance(origin, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        return best;
    }

    /// <summary>
    /// Matches plants that can show a fertilize button. A seedFilter of 0 or less means any seed.
    /// </summary>
    private static PlayerPlant FindNearestFertilizablePlant(int seedFilter = -1)
    {
        var mine = CharacterContainer.Mine;
        if (mine == null)
            return null;

        Vector3 origin = mine.transform.position;
        var plants = Object.FindObjectsByType<PlayerPlant>(FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            var p = plants[i];
            if (p == null || !p.CanShowFertilizeButton())
                continue;
            if (seedFilter > 0 && (int)p.GetSeedId() != seedFilter)
                continue;
            float d = Vector2.Distance(origin, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        return best;
    }

    /// <summary>
    /// Matches plants that are growing and not yet fertilized.
    /// </summary>
    private static PlayerPlant FindNearestUnfertilizedGrowingPlant(int seedFilter = -1)
    {
        var mine = CharacterContainer.Mine;
        if (mine == null)
            return null;

        Vector3 origin = mine.transform.position;
        var plants = Object.FindObjectsByType<PlayerPlant>(FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            var p = plants[i];
            if (p == null || !p.IsGrowing() || p.HasBeenFertilized())
                continue;
            if (seedFilter > 0 && (int)p.GetSeedId() != seedFilter)
                continue;
            float d = Vector2.Distance(origin, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        return best;
    }

    /// <summary>
    /// Matches plants that can show a lock button.
    /// </summary>
    private static PlayerPlant FindNearestLockablePlant(int seedFilter = -1)
    {
        var mine = CharacterContainer.Mine;
        if (mine == null)
            return null;

        Vector3 origin = mine.transform.position;
        var plants = Object.FindObjectsByType<PlayerPlant>(FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            var p = plants[i];
            if (p == null || !p.CanShowLockButton())
                continue;
            if (seedFilter > 0 && (int)p.GetSeedId() != seedFilter)
                continue;
            float d = Vector2.Distance(origin, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        return best;
    }

    /// <summary>
    /// Matches any growing plant, without the default argument the other plant finders have.
    /// </summary>
    private static PlayerPlant FindNearestGrowingPlant(int seedFilter)
    {
        var mine = CharacterContainer.Mine;
        if (mine == null)
            return null;

        Vector3 origin = mine.transform.position;
        var plants = Object.FindObjectsByType<PlayerPlant>(FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            var p = plants[i];
            if (p == null || !p.IsGrowing())
                continue;
            if (seedFilter > 0 && (int)p.GetSeedId() != seedFilter)
                continue;
            float d = Vector2.Distance(origin, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        return best;
    }

    /// <summary>
    /// Matches plants ready to harvest, optionally of one seed id when the argument is above 0.
    /// </summary>
    private static PlayerPlant FindNearestRipePlant(int seedSpriteId)
    {
        var mine = CharacterContainer.Mine;
        if (mine == null)
            return null;

        Vector3 origin = mine.transform.position;
        var plants = Object.FindObjectsByType<PlayerPlant>(FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            var p = plants[i];
            if (p == null || !p.IsRipeForHarvest())
                continue;
            if (seedSpriteId > 0 && (int)p.GetSeedId() != seedSpriteId)
                continue;
            float d = Vector2.Distance(origin, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        return best;
    }

    /// <summary>
    /// Matches natural resources available to gather. A positive spriteId must equal the resource's
    /// gain sprite id.
    /// </summary>
    private static InteractiveNaturalResource FindNearestAvailableOre(int spriteId)
    {
        var mine = CharacterContainer.Mine;
        if (mine == null)
            return null;

        Vector3 origin = mine.transform.position;
        var resources = Object.FindObjectsByType<InteractiveNaturalResource>(FindObjectsSortMode.None);
        InteractiveNaturalResource best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < resources.Length; i++)
        {
            var r = resources[i];
            if (r == null || !r.IsAvailableForGather())
                continue;
            if (spriteId > 0 && (int)r.resourceGainSpriteId != spriteId)
                continue;
            float d = Vector2.Distance(origin, r.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = r;
            }
        }
        return best;
    }

    /// <summary>
    /// Returns the first NPC whose username matches case-insensitively. Player characters are
    /// skipped even when their names match.
    /// </summary>
    private static CharacterContainer FindNpcByName(string npcName)
    {
        var chars = Object.FindObjectsByType<CharacterContainer>(FindObjectsSortMode.None);
        for (int i = 0; i < chars.Length; i++)
        {
            var c = chars[i];
            if (c == null || !c.IsNPC)
                continue;
            if (string.Equals(c.GetUsername(), npcName, System.StringComparison.OrdinalIgnoreCase))
                return c;
        }
        return null;
    }

    /// <summary>
    /// Every resolver returns this method's result directly, so an inactive rect ends that resolver
    /// with false instead of trying its next fallback, and target keeps whatever it held before.
    /// </summary>
    private static bool Assign(ref UiTarget target, RectTransform rect, string label)
    {
        if (rect == null || !rect.gameObject.activeInHierarchy)
            return false;
        target.rect = rect;
        target.debugLabel = label;
        return true;
    }

    /// <summary>
    /// Scrolls at most once per 0.6 s. Example: a scroll at 10.0 s blocks the one at 10.4 s, and a
    /// call at 10.7 s scrolls again.
    /// </summary>
    private static void MaybeScrollCraftRowIntoView(PanelCraftingTable craft, RectTransform row)
    {
        if (craft == null || row == null)
            return;
        if (Time.unscaledTime - _lastScrollNudgeAt < 0.6f)
            return;
        _lastScrollNudgeAt = Time.unscaledTime;
        craft.ScrollChildIntoRecipesView(row);
    }

    /// <summary>
    /// The rect is what the GPS points at; debugLabel is a readable tag naming which resolver
    /// branch produced it.
    /// </summary>
    public struct UiTarget
    {
        public RectTransform rect;
        public string debugLabel;
    }
}

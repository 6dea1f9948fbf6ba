/*
 * Picks one world point for a guidance arrow. The point comes from the quest the player follows
 * or, when none is followed, from the next available onboarding quest. TryResolve serves a static
 * cached result for 0.35 seconds of unscaled time. TryResolveUncached maps the current objective
 * type to a chain of resolvers, which try objects loaded in the current scene first, then catalog
 * data, then a route toward another room. Most scene searches keep the candidate nearest in 2D,
 * and arrival means being within ArrivedDistance of it. Room routing runs through TryGuideToRoom
 * and TryResolvePortalTowardRoom, which score ExitMapPrefab instances by tile distance and by
 * named-interior host tiles parsed from room names.
 */
using System;

/// <summary>
/// Resolves the scene-local world position for the tracked quest objective.
/// </summary>
public static class QuestGpsTargetResolver
{
    /// <summary>
    /// Result handed to callers. Each resolver starts from default(Target) and sets only what
    /// applies, so arrived and isDoorOrExit stay false unless set.
    /// </summary>
    public struct Target
    {
        /// <summary>
        /// Point to steer toward. Arrival checks measure only x and y through Vector2.Distance, so
        /// z never affects arrival.
        /// </summary>
        public UnityEngine.Vector3 worldPos;
        /// <summary>
        /// Short tag for what was picked, such as an NPC name, "wild", "plot", or an "exit:" or
        /// "edge:" route.
        /// </summary>
        public string debugLabel;
        /// <summary>
        /// True when the player is within ArrivedDistance of the point, or for HUD-only objectives
        /// where the player's own position is returned.
        /// </summary>
        public bool arrived;
        /// <summary>
        /// Set true only by the two exit-prefab resolvers; map-edge targets set it false
        /// explicitly.
        /// </summary>
        public bool isDoorOrExit;
    }

    /// <summary>
    /// Arrival radius in world units, compared against 2D distance; e.g. a player 0.3 units from an
    /// NPC counts as arrived, one 0.5 units away does not.
    /// </summary>
    public const float ArrivedDistance = 0.4f;

    /// <summary>
    /// Unscaled time before which TryResolve returns the cached result.
    /// </summary>
    private static float _cacheUntil;
    /// <summary>
    /// Cached return value; a failed resolution is cached as well, so a false result also holds for
    /// the whole cache window.
    /// </summary>
    private static bool _cacheOk;
    /// <summary>
    /// Cached output, copied out to the caller on every cache hit.
    /// </summary>
    private static Target _cache;

    /// <summary>
    /// Zeroing the expiry makes the next TryResolve recompute, because unscaled time is never below
    /// zero.
    /// </summary>
    public static void InvalidateCache()
    {
        _cacheUntil = 0f;
    }

    /// <summary>
    /// Throttled entry point: at most one full resolution per 0.35 seconds of unscaled time, so
    /// changing timeScale does not stretch the window. Example: a miss at t=10.0 sets the expiry to
    /// 10.35; calls at 10.2 reuse the result, and a call at 10.35 recomputes.
    /// </summary>
    public static bool TryResolve(out Target target)
    {
        if (UnityEngine.Time.unscaledTime < _cacheUntil)
        {
            target = _cache;
            return _cacheOk;
        }

        _cacheUntil = UnityEngine.Time.unscaledTime + 0.35f;
        _cacheOk = TryResolveUncached(out _cache);
        target = _cache;
        return _cacheOk;
    }

    /// <summary>
    /// Chooses the quest, then dispatches on its current objective; each branch returns the first
    /// resolver in its chain that succeeds. Returns false with a default target when there is no
    /// quest key, no quest definition or no local player character.
    /// </summary>
    private static bool TryResolveUncached(out Target target)
    {
        target = default;

        // An explicitly followed quest takes priority. Only when none exists is the next
        // onboarding quest used, and the flag set below then sends it straight to its NPC whatever
        // its progress.
        string questKey = QuestGpsFollow.GetEffectiveFollowedQuestKey();
        bool usingLockedOnboardingProgress = false;

        if (string.IsNullOrEmpty(questKey))
        {
            questKey = QuestsManager.TryGetNextAvailableOnboardingQuestKey();
            usingLockedOnboardingProgress = !string.IsNullOrEmpty(questKey);
        }

        if (string.IsNullOrEmpty(questKey))
            return false;

        // Progress may be null for a quest that has not started; that case is routed to the quest
        // NPC below.
        RaQuests quest = QuestsManager.GetQuestByKey(questKey);
        GdbCharacterQuest progress = QuestsManager.GetProgress(questKey);
        if (quest == null)
            return false;

        CharacterContainer player = CharacterContainer.Mine;
        if (player == null)
            return false;

        // A missing account yields an empty room name, which RoomsEqual never matches, so
        // same-room shortcuts are skipped.
        string playerRoom = Engine.GetAccount()?.roomName ?? "";

        if (usingLockedOnboardingProgress || progress == null)
        {
            return TryResolveNpc(quest.npc_name, playerRoom, player.transform.position, out target);
        }

        QuestObjectiveDef obj = QuestRuntime.GetCurrentObjective(quest, progress);
        // Finished quests, missing objectives, and talk or deliver objectives all point at the
        // related NPC, so TalkNpc and DeliverItem never reach the switch.
        if (QuestRuntime.AreAllObjectivesComplete(quest, progress)
            || obj == null
            || obj.type == QuestObjectiveType.TalkNpc
            || obj.type == QuestObjectiveType.DeliverItem)
        {
            return TryResolveNpc(QuestsManager.ResolveRelatedNpcName(quest, progress, obj), playerRoom, player.transform.position, out target);
        }

        switch (obj.type)
        {
            case QuestObjectiveType.VisitMap:
                return TryResolveVisitMap(obj.targetId, playerRoom, player.transform.position, out target);

            case QuestObjectiveType.VisitMapObject:
                return TryResolveMapObject(obj.targetId, playerRoom, player.transform.position, out target);

            case QuestObjectiveType.CraftItem:
                return TryResolveMapObject(QuestsManager.ResolveRelatedMapObjectKey(obj), playerRoom, player.transform.position, out target);

            case QuestObjectiveType.SpendMoney:
                if (TryResolveNpc(QuestsManager.ResolveRelatedNpcName(quest, progress, obj), playerRoom, player.transform.position, out target))
                    return true;
                return TryResolveMapObject("Marketplace", playerRoom, player.transform.position, out target);

            case QuestObjectiveType.ListMarketplaceItem:
                return TryResolveMapObject("Marketplace", playerRoom, player.transform.position, out target);

            case QuestObjectiveType.KillPet:
                return TryResolveKillPet(obj.targetId, playerRoom, player.transform.position, out target);

            // Objectives completed through HUD input need no destination: the player's own
            // position is returned already marked arrived.
            case QuestObjectiveType.SelectCombatTarget:
            case QuestObjectiveType.ActionBarAttack:
            case QuestObjectiveType.ActionBarSit:
            case QuestObjectiveType.MoveLeft:
            case QuestObjectiveType.MoveRight:
            case QuestObjectiveType.MoveJump:
                target.worldPos = player.transform.position;
                target.debugLabel = "move_or_action_hud";
                target.arrived = true;
                return true;

            case QuestObjectiveType.Harvest:
                return TryResolveHarvest(obj.targetId, playerRoom, player.transform.position, out target);

            case QuestObjectiveType.PlantSeed:
                // An empty plot already loaded in the scene wins over travel. Only otherwise is a
                // planting map searched, filtered by seed when targetId parses to a positive id;
                // "0" or a non-numeric id means any seed.
                if (TryResolveEmptyPlantPlot(player.transform.position, out target))
                    return true;
                int plantFilter = -1;
                if (int.TryParse(obj.targetId, out int plantSeed) && plantSeed > 0)
                    plantFilter = plantSeed;
                return TryResolveNearestPlantingMap(plantFilter > 0 ? (EnumRessourcesSpriteId?)plantFilter : null,
                    playerRoom, player.transform.position, out target);

            case QuestObjectiveType.FertilizePlant:
                // A parsed seed of 0 passes the >= 0 check here, but the filters below apply only
                // values above 0. So 0 behaves like no filter, as does a failed parse.
                int fertilizeSeedFilter = -1;
                if (QuestRuntime.TryParseFertilizePlantTarget(obj.targetId, out _, out int parsedFertilizeSeed, out _) && parsedFertilizeSeed >= 0)
                    fertilizeSeedFilter = parsedFertilizeSeed;

                if (TryResolveGrowingPlantForFertilize(player.transform.position, out target, fertilizeSeedFilter))
                    return true;
                // Next fallback is the room PlantsManager reports as this session's last local
                // plant room. The label is replaced so that this route can be told apart from
                // other room guidance.
                if (PlantsManager.TryGetSessionLastLocalPlantRoom(out string fertilizeMapRoom)
                    && TryGuideToRoom(fertilizeMapRoom, playerRoom, player.transform.position, out target))
                {
                    target.debugLabel = "fertilize_last_plant_map";
                    return true;
                }

                return TryResolveNearestPlantingMap(
                    fertilizeSeedFilter > 0
                        ? (EnumRessourcesSpriteId?)fertilizeSeedFilter
                        : (EnumRessourcesSpriteId?)null,
                    playerRoom, player.transform.position, out target);

            case QuestObjectiveType.LockPlant:
                // Lock targets prefer growing plants without active padlock protection, then empty
                // plots, then any planting map; the seed filter applies only to the first step.
                int lockSeedFilter = ParseLockPlantSeedFilter(obj.targetId);
                if (TryResolveGrowingPlantForLock(player.transform.position, out target, lockSeedFilter))
                    return true;
                if (TryResolveEmptyPlantPlot(player.transform.position, out target))
                    return true;
                return TryResolveNearestPlantingMap(null, playerRoom, player.transform.position, out target);

            case QuestObjectiveType.CollectItem:
                // A non-numeric targetId cannot be matched to inventory and gives no target. With
                // enough items held (a requiredCount below 1 is treated as 1) the arrow goes to
                // the NPC; otherwise it goes to a source, falling back to the NPC.
                if (int.TryParse(obj.targetId, out int collectSprite))
                {
                    if (CountInventory(collectSprite) >= Math.Max(1, obj.requiredCount))
                        return TryResolveNpc(QuestsManager.ResolveRelatedNpcName(quest, progress, obj), playerRoom, player.transform.position, out target);

                    if (TryResolveCollectSource(collectSprite, player.transform.position, playerRoom, out target))
                        return true;
                    return TryResolveNpc(QuestsManager.ResolveRelatedNpcName(quest, progress, obj), playerRoom, player.transform.position, out target);
                }
                return false;

            case QuestObjectiveType.ReachLevel:
                // An empty race id disables the race filter, so any wild pet in the scene or the
                // nearest spawn map qualifies before the marketplace fallback.
                if (TryResolveKillPet("", playerRoom, player.transform.position, out target))
                    return true;
                return TryResolveMapObject("Marketplace", playerRoom, player.transform.position, out target);

            default:
                // Other objective types prefer a related NPC and otherwise use the related map
                // object key.
                string npcName = QuestsManager.ResolveRelatedNpcName(quest, progress, obj);
                if (!string.IsNullOrEmpty(npcName))
                    return TryResolveNpc(npcName, playerRoom, player.transform.position, out target);
                return TryResolveMapObject(QuestsManager.ResolveRelatedMapObjectKey(obj), playerRoom, player.transform.position, out target);
        }
    }

    /// <summary>
    /// Sums quantity over every stack with the sprite id, so split stacks add up; a missing account
    /// or inventory counts as 0.
    /// </summary>
    private static int CountInventory(int spriteId)
    {
        int count = 0;
        var account = Engine.GetAccount();
        var inventory = account?.ItemsInventory;
        if (inventory == null)
            return 0;
        for (int i = 0; i < inventory.Count; i++)
        {
            var item = inventory[i];
            if (item != null && item.sprite_id == spriteId)
                count += item.quantity;
        }
        return count;
    }

    /// <summary>
    /// Three tiers: a live NPC character found by name in the scene, then the NPC's catalog
    /// position if its catalog room is the player's room, then a route toward that room. A missing
    /// world_name is treated as "Map".
    /// </summary>
    private static bool TryResolveNpc(string npcName, string playerRoom, UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;
        if (string.IsNullOrEmpty(npcName))
            return false;

        CharacterContainer npc = CharacterContainer.Find(npcName);
        // A found character counts only when IsNPC is set; otherwise the catalog path is used.
        if (npc != null && npc.IsNPC)
        {
            target.worldPos = npc.transform.position;
            target.debugLabel = npcName;
            target.arrived = UnityEngine.Vector2.Distance(playerPos, target.worldPos) < ArrivedDistance;
            return true;
        }

        RaNPCS info = GameManager.FindNpcByName(npcName);
        if (info == null)
            return false;

        string npcRoom = CommonUtility.ConvertToRoomSceneName(
            string.IsNullOrEmpty(info.world_name) ? "Map" : info.world_name,
            info.tile_x, info.tile_y);

        if (RoomsEqual(playerRoom, npcRoom))
        {
            // Catalog coordinates are used directly as world coordinates, with z fixed at 0.
            target.worldPos = new UnityEngine.Vector3(info.pos_x, info.pos_y, 0f);
            target.debugLabel = npcName;
            target.arrived = UnityEngine.Vector2.Distance(playerPos, target.worldPos) < ArrivedDistance;
            return true;
        }

        return TryResolvePortalTowardRoom(npcRoom, playerPos, out target);
    }

    /// <summary>
    /// Returns true only while a route exists. Inside the target room it fills an arrived target at
    /// the player's position but still returns false.
    /// </summary>
    private static bool TryResolveVisitMap(string targetRoom, string playerRoom, UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;
        if (string.IsNullOrEmpty(targetRoom))
            return false;

        if (RoomsEqual(playerRoom, targetRoom))
        {
            target.arrived = true;
            target.worldPos = playerPos;
            target.debugLabel = targetRoom;
            return false;
        }

        return TryResolvePortalTowardRoom(targetRoom, playerPos, out target);
    }

    /// <summary>
    /// Marketplace, PublicChest and PetStorage take the first instance found in the scene; any
    /// other key is matched against crafting tables. When nothing suitable is loaded, the catalog
    /// location nearest the player tile decides which room to guide toward, using (0,0) when the
    /// tile is unknown.
    /// </summary>
    private static bool TryResolveMapObject(string objectKey, string playerRoom, UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;
        if (string.IsNullOrEmpty(objectKey))
            return false;

        if (objectKey == "Marketplace")
        {
            InteractiveMarketplace market = UnityEngine.Object.FindFirstObjectByType<InteractiveMarketplace>();
            if (market != null)
            {
                target.worldPos = market.transform.position;
                target.debugLabel = objectKey;
                target.arrived = UnityEngine.Vector2.Distance(playerPos, target.worldPos) < ArrivedDistance;
                return true;
            }
        }
        else if (objectKey == "PublicChest")
        {
            InteractivePublicChest chest = UnityEngine.Object.FindFirstObjectByType<InteractivePublicChest>();
            if (chest != null)
            {
                target.worldPos = chest.transform.position;
                target.debugLabel = objectKey;
                target.arrived = UnityEngine.Vector2.Distance(playerPos, target.worldPos) < ArrivedDistance;
                return true;
            }
        }
        else if (objectKey == "PetStorage")
        {
            InteractivePetStorage storage = UnityEngine.Object.FindFirstObjectByType<InteractivePetStorage>();
            if (storage != null)
            {
                target.worldPos = storage.transform.position;
                target.debugLabel = objectKey;
                target.arrived = UnityEngine.Vector2.Distance(playerPos, target.worldPos) < ArrivedDistance;
                return true;
            }
        }
        else
        {
            // A key that names no crafting table type leaves craftType null, and then every table
            // in the scene is a candidate.
            CraftingTableType? craftType = TryCraftingTableTypeFromKey(objectKey);
            InteractiveCraftTable[] tables = UnityEngine.Object.FindObjectsByType<InteractiveCraftTable>(UnityEngine.FindObjectsSortMode.None);
            InteractiveCraftTable best = null;
            float bestDist = float.MaxValue;
            for (int i = 0; i < tables.Length; i++)
            {
                InteractiveCraftTable t = tables[i];
                if (t == null || (craftType.HasValue && t.craftingTableType != craftType.Value))
                    continue;
                float d = UnityEngine.Vector2.Distance(playerPos, t.transform.position);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = t;
                }
            }
            if (best != null)
            {
                target.worldPos = best.transform.position;
                target.debugLabel = objectKey;
                target.arrived = bestDist < ArrivedDistance;
                return true;
            }
        }

        // Special keys that are not present in the scene also fall through to this catalog lookup.
        if (!QuestsManager.TryParsePlayerTile(out int ptx, out int pty))
        {
            ptx = 0;
            pty = 0;
        }
        if (!MapSpecialObjectCatalog.TryGetNearest(objectKey, ptx, pty, out var loc, out _))
            return false;

        string targetRoom = CommonUtility.ConvertToRoomSceneName(loc.worldName, loc.tileX, loc.tileY);
        return TryGuideToRoom(targetRoom, playerRoom, playerPos, out target);
    }

    /// <summary>
    /// Targets the nearest living wild pet in the scene; if none qualifies, it uses the nearest
    /// catalog spawn tile under the same race filter.
    /// </summary>
    private static bool TryResolveKillPet(string raceTargetId, string playerRoom, UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;
        var all = PetContainer.GetAllActive();
        PetContainer best = null;
        float bestDist = float.MaxValue;
        // The filter applies only to a non-empty, non-numeric id other than "any"
        // (case-insensitive). E.g. "12" and "ANY" match every race, while a race name must equal
        // GetRaceName ignoring case.
        bool raceFilter = !string.IsNullOrEmpty(raceTargetId)
            && !int.TryParse(raceTargetId, out _)
            && !string.Equals(raceTargetId, "any", StringComparison.OrdinalIgnoreCase);

        for (int i = 0; i < all.Count; i++)
        {
            PetContainer pc = all[i];
            if (pc == null || !pc.IsWild() || pc.IsDead())
                continue;
            if (raceFilter && !string.Equals(pc.GetRaceName(), raceTargetId, StringComparison.OrdinalIgnoreCase))
                continue;
            float d = UnityEngine.Vector2.Distance(playerPos, pc.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = pc;
            }
        }

        if (best != null)
        {
            target.worldPos = best.transform.position;
            target.debugLabel = "wild";
            target.arrived = bestDist < ArrivedDistance;
            return true;
        }

        return TryResolveNearestWildSpawnMap(raceFilter ? raceTargetId : null, playerRoom, playerPos, out target);
    }

    /// <summary>
    /// Plantable seed ids are served by plants: ripe, then growing, then a planting map. Other ids
    /// look for gatherable resources that drop that sprite, then widen step by step to unfiltered
    /// plants, ore maps and planting maps.
    /// </summary>
    private static bool TryResolveHarvest(string targetId, string playerRoom, UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;
        // Starts at -1; a non-numeric id makes TryParse write 0. Both values disable the sprite
        // filter below, because the filter requires spriteId > 0.
        int spriteId = -1;
        if (!string.IsNullOrEmpty(targetId))
            int.TryParse(targetId, out spriteId);

        if (spriteId > 0 && CommonPlantsSeedsSettings.IsPlantableSeed(spriteId))
        {
            if (TryResolveRipePlant(spriteId, playerPos, out target))
                return true;
            if (TryResolveGrowingPlant(spriteId, playerPos, out target))
                return true;
            return TryResolveNearestPlantingMap((EnumRessourcesSpriteId)spriteId, playerRoom, playerPos, out target);
        }

        InteractiveNaturalResource[] resources = UnityEngine.Object.FindObjectsByType<InteractiveNaturalResource>(UnityEngine.FindObjectsSortMode.None);
        InteractiveNaturalResource best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < resources.Length; i++)
        {
            InteractiveNaturalResource r = resources[i];
            if (r == null || !r.IsAvailableForGather())
                continue;
            if (spriteId > 0 && (int)r.resourceGainSpriteId != spriteId)
                continue;
            float d = UnityEngine.Vector2.Distance(playerPos, r.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = r;
            }
        }

        if (best != null)
        {
            target.worldPos = best.transform.position;
            target.debugLabel = "ore";
            target.arrived = bestDist < ArrivedDistance;
            return true;
        }

        // Once no matching resource is loaded, the later fallbacks drop the sprite filter: any
        // ripe plant, the nearest ore map, then any planting map.
        if (spriteId > 0 && TryResolveNearestOreMap(spriteId, playerRoom, playerPos, out target))
            return true;

        if (TryResolveRipePlant(-1, playerPos, out target))
            return true;

        if (TryResolveNearestOreMap(-1, playerRoom, playerPos, out target))
            return true;

        return TryResolveNearestPlantingMap(null, playerRoom, playerPos, out target);
    }

    /// <summary>
    /// Tries these in order: a loaded gatherable resource for the sprite, wood planting, seed or
    /// mapped-seed plants, ore maps for items whose setting is Ore, then bush forage rules.
    /// Unmatched sprites return false, which sends CollectItem back to its NPC.
    /// </summary>
    private static bool TryResolveCollectSource(
        int spriteId,
        UnityEngine.Vector3 playerPos,
        string playerRoom,
        out Target target)
    {
        target = default;

        InteractiveNaturalResource[] resources = UnityEngine.Object.FindObjectsByType<InteractiveNaturalResource>(UnityEngine.FindObjectsSortMode.None);
        InteractiveNaturalResource best = null;
        float bestDist = float.MaxValue;

        for (int i = 0; i < resources.Length; i++)
        {
            InteractiveNaturalResource r = resources[i];
            if (r == null || !r.IsAvailableForGather() || (int)r.resourceGainSpriteId != spriteId)
                continue;

            float d = UnityEngine.Vector2.Distance(playerPos, r.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = r;
            }
        }

        if (best != null)
        {
            target.worldPos = best.transform.position;
            target.debugLabel = "ore:" + spriteId;
            target.arrived = bestDist < ArrivedDistance;
            return true;
        }

        // Wood goes to a ripe plant with a fixed seed id, then any empty plot, then a planting map
        // for SEED_TREE_WOOD.
        if (spriteId == (int)EnumRessourcesSpriteId.WOOD
            || spriteId == (int)EnumRessourcesSpriteId.SEED_TREE_WOOD)
        {
            if (TryResolveRipePlant(16, playerPos, out target))
                return true;
            if (TryResolveEmptyPlantPlot(playerPos, out target))
                return true;
            return TryResolveNearestPlantingMap(
                EnumRessourcesSpriteId.SEED_TREE_WOOD,
                playerRoom,
                playerPos,
                out target);
        }

        // A plantable sprite is its own seed; otherwise TryGetSeedForHarvestItem maps a harvest
        // item to its seed when it has a mapping.
        int seedSpriteId = -1;
        if (CommonPlantsSeedsSettings.IsPlantableSeed(spriteId))
            seedSpriteId = spriteId;
        else if (TryGetSeedForHarvestItem(spriteId, out int mappedSeed))
            seedSpriteId = mappedSeed;

        if (seedSpriteId >= 0)
        {
            if (TryResolveRipePlant(seedSpriteId, playerPos, out target))
                return true;
            if (TryResolveEmptyPlantPlot(playerPos, out target))
                return true;
            return TryResolveNearestPlantingMap(
                (EnumRessourcesSpriteId)seedSpriteId,
                playerRoom,
                playerPos,
                out target);
        }

        // Ore items skip the bush checks and return whatever the nearest-ore-map search gives.
        InventoryItemSetting oreSetting = CommonSettings.GetInventoryItemBySpriteId("resource", spriteId);
        if (oreSetting != null && oreSetting.itemType == InventoryItemTypeEnum.Ore)
        {
            return TryResolveNearestOreMap(spriteId, playerRoom, playerPos, out target);
        }

        // For forage sprites, QuestGpsArrowRules chooses between the nearest loaded bush and the
        // starter room. It is given whether a bush is loaded and playerInSandjima, which is true
        // when the room name contains "Map_0_0" ignoring case.
        if (IsBushForageSprite(spriteId))
        {
            bool hasLoadedBush = TryResolveNearestBush(playerPos, out Target bushTarget);
            bool playerInSandjima = !string.IsNullOrEmpty(playerRoom)
                && playerRoom.IndexOf("Map_0_0", StringComparison.OrdinalIgnoreCase) >= 0;

            if (QuestGpsArrowRules.ShouldShowBushForageSoftHint(
                    spriteId, hasLoadedBush, playerInSandjima))
            {
                target = bushTarget;
                return true;
            }

            if (QuestGpsArrowRules.ShouldGuideTowardStarterForBushForage(
                    spriteId, hasLoadedBush, playerInSandjima))
            {
                return TryGuideToRoom(
                    CommonUtility.ConvertToRoomSceneName("Map", 0, 0),
                    playerRoom,
                    playerPos,
                    out target);
            }
        }

        return false;
    }

    /// <summary>
    /// Considers only active, enabled bushes and returns the nearest; a null or empty search result
    /// returns false.
    /// </summary>
    private static bool TryResolveNearestBush(UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;

        var bushes = UnityEngine.Object.FindObjectsByType<SocketViewPlantGeneratingPet>(
            UnityEngine.FindObjectsSortMode.None);
        if (bushes == null || bushes.Length == 0)
            return false;

        SocketViewPlantGeneratingPet best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < bushes.Length; i++)
        {
            var bush = bushes[i];
            if (bush == null || !bush.isActiveAndEnabled)
                continue;

            float d = UnityEngine.Vector2.Distance(playerPos, bush.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = bush;
            }
        }

        if (best == null)
            return false;

        target.worldPos = best.transform.position;
        target.debugLabel = "bush";
        target.arrived = bestDist < ArrivedDistance;
        return true;
    }

    /// <summary>
    /// Checks the configured forage list and also accepts TOMATO. If the list itself is null, every
    /// sprite returns false, TOMATO included.
    /// </summary>
    public static bool IsBushForageSprite(int spriteId)
    {
        EnumRessourcesSpriteId[] forageIds = CommonSettings.BUSH_FORAGE_SPRITE_IDS;
        if (forageIds == null)
            return false;

        for (int i = 0; i < forageIds.Length; i++)
        {
            if ((int)forageIds[i] == spriteId)
                return true;
        }

        return spriteId == (int)EnumRessourcesSpriteId.TOMATO;
    }

    /// <summary>
    /// Only WOOD has a mapping, to SEED_TREE_WOOD; every other id returns false with -1.
    /// </summary>
    private static bool TryGetSeedForHarvestItem(int harvestSpriteId, out int seedSpriteId)
    {
        seedSpriteId = -1;
        if (harvestSpriteId == (int)EnumRessourcesSpriteId.WOOD)
        {
            seedSpriteId = (int)EnumRessourcesSpriteId.SEED_TREE_WOOD;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the spawn tile nearest the player tile through WildPetSpawnCatalog and guides to its
    /// room in the reported world; a null race filter means any race.
    /// </summary>
    private static bool TryResolveNearestWildSpawnMap(
        string raceFilter,
        string playerRoom,
        UnityEngine.Vector3 playerPos,
        out Target target)
    {
        target = default;
        GetPlayerTileOrZero(out int ptx, out int pty);
        if (!WildPetSpawnCatalog.TryGetNearestSpawnTile(ptx, pty, raceFilter, out string world, out int tx, out int ty, out _))
            return false;
        return TryGuideToRoom(CommonUtility.ConvertToRoomSceneName(world, tx, ty), playerRoom, playerPos, out target);
    }

    /// <summary>
    /// Same pattern against MapPlantingCatalog, but the resulting room is always built on the "Map"
    /// world.
    /// </summary>
    private static bool TryResolveNearestPlantingMap(
        EnumRessourcesSpriteId? seedFilter,
        string playerRoom,
        UnityEngine.Vector3 playerPos,
        out Target target)
    {
        target = default;
        GetPlayerTileOrZero(out int ptx, out int pty);
        if (!MapPlantingCatalog.TryGetNearestPlantingTile(ptx, pty, seedFilter, out int tx, out int ty, out _))
            return false;
        return TryGuideToRoom(CommonUtility.ConvertToRoomSceneName("Map", tx, ty), playerRoom, playerPos, out target);
    }

    /// <summary>
    /// Picks the fixed ore tile with the smallest Manhattan distance from the player tile; ties
    /// keep the earlier entry because the comparison is strict. Example: from tile (0,0), (-1,0)
    /// and (1,0) both score 1 and (-1,0) wins, while (-1,1) scores 2.
    /// </summary>
    private static bool TryResolveNearestOreMap(
        int spriteIdOrNeg1,
        string playerRoom,
        UnityEngine.Vector3 playerPos,
        out Target target)
    {
        target = default;
        GetPlayerTileOrZero(out int ptx, out int pty);
        int bestX = 0;
        int bestY = 0;
        int bestScore = int.MaxValue;
        // The first entry is always accepted; found stays false only when the table is empty.
        bool found = false;
        for (int i = 0; i < OreMapTiles.Length; i++)
        {
            int s = Math.Abs(OreMapTiles[i].Item1 - ptx) + Math.Abs(OreMapTiles[i].Item2 - pty);
            if (!found || s < bestScore)
            {
                found = true;
                bestScore = s;
                bestX = OreMapTiles[i].Item1;
                bestY = OreMapTiles[i].Item2;
            }
        }
        if (!found)
            return false;
        return TryGuideToRoom(CommonUtility.ConvertToRoomSceneName("Map", bestX, bestY), playerRoom, playerPos, out target);
    }

    /// <summary>
    /// Turns a destination room into a concrete point. In an overworld target room, the only
    /// pointer offered is a door into an interior on this tile. Elsewhere, an overworld target
    /// first looks for a way into an interior hosted on the target tile, then falls back to general
    /// routing.
    /// </summary>
    private static bool TryGuideToRoom(string room, string playerRoom, UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;
        if (string.IsNullOrEmpty(room))
            return false;

        var targetInfo = new RoomNameInfoData(room);

        if (RoomsEqual(playerRoom, room) && !targetInfo.IsNamedInterior)
        {
            // Passing the target tile as the player tile makes PortalScore reject every overworld
            // exit, since none can be closer than distance 0. Only an exit named after this room
            // or one into an interior hosted on this tile can score, both at 0.
            if (TryBestExitPrefab(room, targetInfo, playerPos, targetInfo.tileX, targetInfo.tileY, true, out target))
                return true;
            return false;
        }

        // If the target is a named interior the player is already inside, there is no target.
        if (RoomsEqual(playerRoom, room))
            return false;

        if (!targetInfo.IsNamedInterior)
        {
            // The interior is used only if an exit here leads straight into it or onto its host
            // tile; otherwise routing continues toward the overworld room itself.
            string interior = FindNamedInteriorOnTile(targetInfo.tileX, targetInfo.tileY);
            if (!string.IsNullOrEmpty(interior))
            {
                var interiorInfo = new RoomNameInfoData(interior);
                if (TryBestExitPrefab(interior, interiorInfo, playerPos, targetInfo.tileX, targetInfo.tileY, true, out target))
                    return true;
            }
        }

        return TryResolvePortalTowardRoom(room, playerPos, out target);
    }

    /// <summary>
    /// Scans enabled named maps whose parsed host tile matches. The first name containing
    /// "CraftingHouse" wins at once; otherwise the first match in list order is returned, or null
    /// when nothing matches or the list is null.
    /// </summary>
    private static string FindNamedInteriorOnTile(int tileX, int tileY)
    {
        var names = CommonSettings.ENABLED_NAMED_MAP_NAMES_LIST;
        if (names == null)
            return null;

        string fallback = null;
        for (int i = 0; i < names.Count; i++)
        {
            string name = names[i];
            if (!TryParseNamedInteriorHostTile(name, out int tx, out int ty))
                continue;
            if (tx != tileX || ty != tileY)
                continue;

            if (name.IndexOf("CraftingHouse", StringComparison.OrdinalIgnoreCase) >= 0)
                return name;

            if (fallback == null)
                fallback = name;
        }

        return fallback;
    }

    /// <summary>
    /// Always yields some origin for catalog searches: the tile from TryGetPlayerTile when it
    /// reports the grid, else QuestsManager's parsed tile, else (0,0).
    /// </summary>
    private static void GetPlayerTileOrZero(out int tileX, out int tileY)
    {
        if (!TryGetPlayerTile(out tileX, out tileY, out bool onTileGrid) || !onTileGrid)
        {
            if (!QuestsManager.TryParsePlayerTile(out tileX, out tileY))
            {
                tileX = 0;
                tileY = 0;
            }
        }
    }

    /// <summary>
    /// Returns the nearest ripe plant in the scene. A negative seedFilter accepts every seed; 0 or
    /// more must equal GetSeedId.
    /// </summary>
    private static bool TryResolveRipePlant(int seedFilter, UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;
        PlayerPlant[] plants = UnityEngine.Object.FindObjectsByType<PlayerPlant>(UnityEngine.FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            PlayerPlant p = plants[i];
            if (p == null || !p.IsRipeForHarvest())
                continue;
            if (seedFilter >= 0 && (int)p.GetSeedId() != seedFilter)
                continue;
            float d = UnityEngine.Vector2.Distance(playerPos, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        if (best == null)
            return false;
        target.worldPos = best.transform.position;
        target.debugLabel = "plant";
        target.arrived = bestDist < ArrivedDistance;
        return true;
    }

    private static bool TryResolveGrowingPlant(int seedFilter, UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;
        PlayerPlant[] plants = UnityEngine.Object.FindObjectsByType<PlayerPlant>(UnityEngine.FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            PlayerPlant p = plants[i];
            // A plant counts as growing only if it is not an empty plot and not ripe, whatever
            // IsGrowing reports for those.
            if (p == null || p.IsEmptyPlot() || p.IsRipeForHarvest() || !p.IsGrowing())
                continue;
            if (seedFilter >= 0 && (int)p.GetSeedId() != seedFilter)
                continue;
            float d = UnityEngine.Vector2.Distance(playerPos, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        if (best == null)
            return false;
        target.worldPos = best.transform.position;
        target.debugLabel = "growing";
        target.arrived = bestDist < ArrivedDistance;
        return true;
    }

    /// <summary>
    /// Skips plants that were already fertilized. Unlike the ripe and growing searches, this filter
    /// applies only above 0, so 0 means any seed.
    /// </summary>
    private static bool TryResolveGrowingPlantForFertilize(
        UnityEngine.Vector3 playerPos,
        out Target target,
        int seedFilter = -1)
    {
        target = default;
        PlayerPlant[] plants = UnityEngine.Object.FindObjectsByType<PlayerPlant>(UnityEngine.FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            PlayerPlant p = plants[i];
            if (p == null || !p.IsGrowing() || p.HasBeenFertilized())
                continue;
            if (seedFilter > 0 && (int)p.GetSeedId() != seedFilter)
                continue;
            float d = UnityEngine.Vector2.Distance(playerPos, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        if (best == null)
            return false;
        target.worldPos = best.transform.position;
        target.debugLabel = "fertilize";
        target.arrived = bestDist < ArrivedDistance;
        return true;
    }

    /// <summary>
    /// Same shape as the fertilize search, but it skips plants that have active padlock protection.
    /// </summary>
    private static bool TryResolveGrowingPlantForLock(
        UnityEngine.Vector3 playerPos,
        out Target target,
        int seedFilter = -1)
    {
        target = default;
        PlayerPlant[] plants = UnityEngine.Object.FindObjectsByType<PlayerPlant>(UnityEngine.FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            PlayerPlant p = plants[i];
            if (p == null || !p.IsGrowing() || p.HasActivePadlockProtection())
                continue;
            if (seedFilter > 0 && (int)p.GetSeedId() != seedFilter)
                continue;
            float d = UnityEngine.Vector2.Distance(playerPos, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        if (best == null)
            return false;
        target.worldPos = best.transform.position;
        target.debugLabel = "lock";
        target.arrived = bestDist < ArrivedDistance;
        return true;
    }

    /// <summary>
    /// Returns the seed from a lock-plant target, or -1 when parsing fails or the seed is negative.
    /// </summary>
    private static int ParseLockPlantSeedFilter(string targetId)
    {
        if (!QuestRuntime.TryParseLockPlantTarget(targetId, out int slot, out int seedId))
            return -1;
        return seedId >= 0 ? seedId : -1;
    }

    /// <summary>
    /// Returns the nearest empty plot, with no seed filter.
    /// </summary>
    private static bool TryResolveEmptyPlantPlot(UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;
        PlayerPlant[] plants = UnityEngine.Object.FindObjectsByType<PlayerPlant>(UnityEngine.FindObjectsSortMode.None);
        PlayerPlant best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < plants.Length; i++)
        {
            PlayerPlant p = plants[i];
            if (p == null || !p.IsEmptyPlot())
                continue;
            float d = UnityEngine.Vector2.Distance(playerPos, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        if (best == null)
            return false;
        target.worldPos = best.transform.position;
        target.debugLabel = "plot";
        target.arrived = bestDist < ArrivedDistance;
        return true;
    }

    /// <summary>
    /// Fixed tile coordinates searched by TryResolveNearestOreMap.
    /// </summary>
    private static readonly (int, int)[] OreMapTiles = new (int, int)[]
    {
        (-1, 0), (-1, 1), (1, 0)
    };

    /// <summary>
    /// General routing from the current room: leave a named interior, else take the best-scored
    /// exit, else walk to the map edge facing the target tile. Edge routing needs a grid tile, an
    /// overworld target, a different tile and Engine.Main for the map limits.
    /// </summary>
    private static bool TryResolvePortalTowardRoom(string targetRoom, UnityEngine.Vector3 playerPos, out Target target)
    {
        target = default;
        if (string.IsNullOrEmpty(targetRoom))
            return false;

        var targetInfo = new RoomNameInfoData(targetRoom);
        // The room is read from the account again rather than passed in, so a missing account
        // counts as an empty room.
        string playerRoom = Engine.GetAccount()?.roomName ?? "";
        var playerInfo = new RoomNameInfoData(playerRoom);
        // The return value is ignored: onTileGrid carries the outcome, and the tiles stay (0,0)
        // when unknown.
        TryGetPlayerTile(out int playerTileX, out int playerTileY, out bool onTileGrid);

        // Inside an interior the leave-interior scoring runs first. It can pick an exit with no
        // nextMapName, which TryBestExitPrefab would skip.
        if (playerInfo.IsNamedInterior
            && TryResolveLeaveNamedInterior(targetRoom, targetInfo, playerRoom, playerPos, out target))
            return true;

        if (TryBestExitPrefab(targetRoom, targetInfo, playerPos, playerTileX, playerTileY, onTileGrid, out target))
            return true;

        if (!onTileGrid || targetInfo.IsNamedInterior)
            return false;

        int dx = targetInfo.tileX - playerTileX;
        int dy = targetInfo.tileY - playerTileY;
        if (dx == 0 && dy == 0)
            return false;
        if (Engine.Main == null)
            return false;

        UnityEngine.Vector3 edgePos;
        string edgeLabel;
        // The larger axis wins and ties go horizontal; the point sits 0.25 units inside the map
        // limit, at the player's current coordinate on the other axis. Example: player tile (0,0)
        // and target (2,1) give dx=2, dy=1 and the east edge; target (0,-3) gives the south edge.
        if (Math.Abs(dx) >= Math.Abs(dy) && dx != 0)
        {
            if (dx > 0)
            {
                edgePos = new UnityEngine.Vector3(Engine.Main.GetMaxMapLimitX() - 0.25f, playerPos.y, 0f);
                // The label names only the adjacent tile, not the final room.
                edgeLabel = "edge:E→Map_" + (playerTileX + 1) + "_" + playerTileY;
            }
            else
            {
                edgePos = new UnityEngine.Vector3(Engine.Main.GetMinMapLimitX() + 0.25f, playerPos.y, 0f);
                edgeLabel = "edge:W→Map_" + (playerTileX - 1) + "_" + playerTileY;
            }
        }
        else if (dy > 0)
        {
            edgePos = new UnityEngine.Vector3(playerPos.x, Engine.Main.GetMaxMapLimitY() - 0.25f, 0f);
            edgeLabel = "edge:N→Map_" + playerTileX + "_" + (playerTileY + 1);
        }
        else
        {
            edgePos = new UnityEngine.Vector3(playerPos.x, Engine.Main.GetMinMapLimitY() + 0.25f, 0f);
            edgeLabel = "edge:S→Map_" + playerTileX + "_" + (playerTileY - 1);
        }

        target.worldPos = edgePos;
        target.debugLabel = edgeLabel;
        target.arrived = false;
        target.isDoorOrExit = false;
        return true;
    }

    /// <summary>
    /// When in a named interior, target the exit into its host tile (or back toward the overworld).
    /// </summary>
    private static bool TryResolveLeaveNamedInterior(
        string targetRoom,
        RoomNameInfoData targetInfo,
        string playerRoom,
        UnityEngine.Vector3 playerPos,
        out Target target)
    {
        target = default;
        // An interior with no exits in the scene gives no target.
        ExitMapPrefab[] exits = UnityEngine.Object.FindObjectsByType<ExitMapPrefab>(UnityEngine.FindObjectsSortMode.None);
        if (exits == null || exits.Length == 0)
            return false;

        string fallbackRoom = null;
        // Exits with no nextMapName are treated as leading to the host tile parsed from the
        // interior's own name, when that name parses.
        if (TryParseNamedInteriorHostTile(playerRoom, out int hostX, out int hostY))
            fallbackRoom = CommonUtility.ConvertToRoomSceneName("Map", hostX, hostY);

        ExitMapPrefab best = null;
        int bestScore = int.MaxValue;
        float bestDist = float.MaxValue;

        for (int i = 0; i < exits.Length; i++)
        {
            ExitMapPrefab exit = exits[i];
            if (exit == null)
                continue;

            string leadsTo = exit.nextMapName;
            if (string.IsNullOrEmpty(leadsTo))
                leadsTo = fallbackRoom ?? "";

            // Exits leading back into the current room are never chosen.
            if (!string.IsNullOrEmpty(leadsTo) && RoomsEqual(leadsTo, playerRoom))
                continue;

            // Lower is better: 0 for the target itself, 10 plus tile distance toward an overworld
            // target, 40 for an overworld exit when the target is an interior, 50 for another
            // interior, and 100 when the destination is unknown. Example: target tile (3,0) and an
            // exit to tile (1,0) score 12.
            int score;
            if (string.IsNullOrEmpty(leadsTo))
                score = 100;
            else if (RoomsEqual(leadsTo, targetRoom))
                score = 0;
            else
            {
                var nextInfo = new RoomNameInfoData(leadsTo);
                if (nextInfo.IsNamedInterior)
                    score = 50;
                else if (!targetInfo.IsNamedInterior)
                    score = 10 + Math.Abs(nextInfo.tileX - targetInfo.tileX)
                              + Math.Abs(nextInfo.tileY - targetInfo.tileY);
                else
                    score = 40;
            }

            float dist = UnityEngine.Vector2.Distance(playerPos, exit.transform.position);
            // Equal scores are broken by the exit nearest the player.
            if (score < bestScore || (score == bestScore && dist < bestDist))
            {
                bestScore = score;
                bestDist = dist;
                best = exit;
            }
        }

        if (best == null)
            return false;

        target.worldPos = best.transform.position;
        target.debugLabel = "exit:" + (!string.IsNullOrEmpty(best.nextMapName)
            ? best.nextMapName
            : (fallbackRoom ?? "leave"));
        target.arrived = false;
        target.isDoorOrExit = true;
        return true;
    }

    /// <summary>
    /// Scores every exit that has a named destination through PortalScore and drops negative
    /// scores. It keeps the lowest score, breaking ties by the exit nearest the player.
    /// </summary>
    private static bool TryBestExitPrefab(
        string targetRoom,
        RoomNameInfoData targetInfo,
        UnityEngine.Vector3 playerPos,
        int playerTileX,
        int playerTileY,
        bool playerOnTileGrid,
        out Target target)
    {
        target = default;
        ExitMapPrefab[] exits = UnityEngine.Object.FindObjectsByType<ExitMapPrefab>(UnityEngine.FindObjectsSortMode.None);
        ExitMapPrefab best = null;
        int bestScore = int.MaxValue;
        float bestDist = float.MaxValue;

        for (int i = 0; i < exits.Length; i++)
        {
            ExitMapPrefab exit = exits[i];
            if (exit == null || string.IsNullOrEmpty(exit.nextMapName))
                continue;

            int score = PortalScore(
                new RoomNameInfoData(exit.nextMapName),
                targetInfo,
                targetRoom,
                exit.nextMapName,
                playerTileX,
                playerTileY,
                playerOnTileGrid);

            if (score < 0)
                continue;

            float dist = UnityEngine.Vector2.Distance(playerPos, exit.transform.position);
            if (score < bestScore || (score == bestScore && dist < bestDist))
            {
                bestScore = score;
                bestDist = dist;
                best = exit;
            }
        }

        if (best == null)
            return false;

        target.worldPos = best.transform.position;
        target.debugLabel = "exit:" + best.nextMapName;
        target.arrived = false;
        target.isDoorOrExit = true;
        return true;
    }

    /// <summary>
    /// Returns -1 to reject an exit, otherwise a cost where lower is better. An exact match, or an
    /// interior hosted on the overworld target tile, costs 0; the host tile of an interior target
    /// costs 5. Off the grid, overworld exits cost 10 plus tile distance; on the grid, an overworld
    /// exit is kept only if it is strictly closer to the target than the player.
    /// </summary>
    private static int PortalScore(
        RoomNameInfoData next,
        RoomNameInfoData target,
        string targetRoom,
        string nextRoom,
        int playerTileX,
        int playerTileY,
        bool playerOnTileGrid)
    {
        if (RoomsEqual(nextRoom, targetRoom))
            return 0;

        if (next.IsNamedInterior && !target.IsNamedInterior)
        {
            if (TryParseNamedInteriorHostTile(nextRoom, out int hx, out int hy)
                && hx == target.tileX && hy == target.tileY)
            {
                return 0;
            }
        }

        if (target.IsNamedInterior && !next.IsNamedInterior)
        {
            if (TryParseNamedInteriorHostTile(targetRoom, out int targetHx, out int targetHy)
                && next.tileX == targetHx && next.tileY == targetHy)
            {
                return 5;
            }
        }

        // Off the grid there is no player tile to compare with, so any overworld exit is ranked
        // only by how far its tile is from the target.
        if (!playerOnTileGrid && !next.IsNamedInterior && !target.IsNamedInterior)
        {
            int toTarget = Math.Abs(next.tileX - target.tileX) + Math.Abs(next.tileY - target.tileY);
            return 10 + toTarget;
        }

        // Rejects interior exits that did not match above, and every exit toward an interior
        // target other than its host tile.
        if (next.IsNamedInterior || target.IsNamedInterior)
            return -1;

        if (!playerOnTileGrid)
            return -1;

        // Example: player tile (0,0), target (3,0). An exit to (1,0) has distance 2 < 3 and scores
        // 3; exits to (-1,0) or (0,1) have distance 4 and are rejected.
        int playerDist = Math.Abs(playerTileX - target.tileX) + Math.Abs(playerTileY - target.tileY);
        int exitToTarget = Math.Abs(next.tileX - target.tileX) + Math.Abs(next.tileY - target.tileY);

        if (exitToTarget >= playerDist)
            return -1;

        return 1 + exitToTarget;
    }

    /// <summary>
    /// Accepts names shaped Map_x_y_suffix: digits and minus signs up to the first underscore, then
    /// a non-empty y segment ended by another underscore. Example: "Map_2_-1_House" gives (2,-1),
    /// while a plain "Map_2_3" fails for lack of a third part. The callers rely on this to tell
    /// named interiors from plain tiles.
    /// </summary>
    private static bool TryParseNamedInteriorHostTile(string roomName, out int tileX, out int tileY)
    {
        tileX = 0;
        tileY = 0;
        if (string.IsNullOrEmpty(roomName) || !roomName.StartsWith("Map_", StringComparison.Ordinal))
            return false;

        string body = roomName.Substring(4);
        int firstUnderscore = -1;
        for (int i = 0; i < body.Length; i++)
        {
            char ch = body[i];
            // A leading underscore is not taken as the separator; it falls to the character check
            // below and fails.
            if (ch == '_' && i > 0)
            {
                firstUnderscore = i;
                break;
            }
            if (ch != '-' && (ch < '0' || ch > '9'))
                return false;
        }

        if (firstUnderscore <= 0)
            return false;

        int secondUnderscore = body.IndexOf('_', firstUnderscore + 1);
        if (secondUnderscore <= firstUnderscore + 1)
            return false;

        return int.TryParse(body.Substring(0, firstUnderscore), out tileX)
            && int.TryParse(body.Substring(firstUnderscore + 1, secondUnderscore - firstUnderscore - 1), out tileY);
    }

    /// <summary>
    /// Uses MapManager's tile when a MapManager exists and the room is not a named interior,
    /// otherwise QuestsManager's parsed tile; onTileGrid always equals the return value.
    /// </summary>
    private static bool TryGetPlayerTile(out int tileX, out int tileY, out bool onTileGrid)
    {
        tileX = 0;
        tileY = 0;
        onTileGrid = false;

        MapManager mapManager = UnityEngine.Object.FindFirstObjectByType<MapManager>();
        if (mapManager != null)
        {
            var playerInfo = new RoomNameInfoData(Engine.GetAccount()?.roomName);
            if (!playerInfo.IsNamedInterior)
            {
                tileX = mapManager.TileX;
                tileY = mapManager.TileY;
                onTileGrid = true;
                return true;
            }
        }

        if (QuestsManager.TryParsePlayerTile(out tileX, out tileY))
        {
            onTileGrid = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Trimmed, case-insensitive comparison; null or empty never matches anything, not even another
    /// empty value.
    /// </summary>
    private static bool RoomsEqual(string a, string b)
    {
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
            return false;
        return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Compares the key with each enum value's catalog key and with its enum name, ignoring case.
    /// Returns the first match in enum order, or null.
    /// </summary>
    private static CraftingTableType? TryCraftingTableTypeFromKey(string objectKey)
    {
        if (string.IsNullOrEmpty(objectKey))
            return null;

        foreach (CraftingTableType t in Enum.GetValues(typeof(CraftingTableType)))
        {
            if (string.Equals(MapSpecialObjectCatalog.KeyFor(t), objectKey, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t.ToString(), objectKey, StringComparison.OrdinalIgnoreCase))
                return t;
        }
        return null;
    }
}

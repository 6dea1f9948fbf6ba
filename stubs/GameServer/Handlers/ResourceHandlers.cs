// Stand-in for the game's server: natural resources, the ore nodes of the maps (job F2).
// A node is named by its predictable prefab id (its rounded position) within its room and yields
// the item of its resource sprite when that item is a natural resource in the catalogue
// (InventoryItemSetting.naturalResourceRewardSetting). CTSCharacterStartHarvestingResource claims
// a free node for the player (STCCharacterStartHarvestingResource to the whole room, the harvester
// too: the client only cancels a walk-away harvest after that echo); CTSCharacterPickUpResource by
// the same player rolls the reward into its inventory and empties the node until
// naturalResourceRespawnSeconds have passed on the server clock (STCCharacterPickUpResource to the
// room; the clients bring the node back themselves at that time), gives gathering XP and counts as
// a harvest of the resource's sprite for quests. A cancel, or the harvester
// leaving the room, frees the node (STCCharacterCancelHarvestingResource). STCSendInfoRoom.
// ResourceRespawns lists the room's nodes that are respawning or being harvested. A request the
// rules refuse gets no answer (logged).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    /// <summary>One natural resource node of a room, as the server knows it.</summary>
    public sealed class ResourceNode
    {
        public string PredictablePrefabId;
        public int ResourceSpriteId;
        public string HarvestingBy;
        /// <summary>Unix seconds (server clock) when it is back; 0 when it is there.</summary>
        public double NextRespawnUnix;
    }

    public partial class GameServerState
    {
        /// <summary>Nodes touched so far, by room, then by predictable prefab id.</summary>
        public readonly Dictionary<string, Dictionary<string, ResourceNode>> ResourceNodes = new Dictionary<string, Dictionary<string, ResourceNode>>(StringComparer.Ordinal);

        public ResourceNode FindResourceNode(string room, string id)
        {
            if (room == null || id == null || !ResourceNodes.TryGetValue(room, out var nodes)) return null;
            return nodes.TryGetValue(id, out ResourceNode node) ? node : null;
        }

        private void RefuseResource(ServerSession s, string what, string id, string why) => Log(s + ": " + what + " " + id + " refused: " + why);

        void On(ServerSession s, CTSCharacterStartHarvestingResource p)
        {
            if (s.IsGuest || s.Room == null || string.IsNullOrEmpty(p.predictablePrefabId)) return;
            InventoryItemSetting setting = CommonSettings.GetInventoryItemBySpriteId("resource", p.resourceSpriteId);
            if (setting?.naturalResourceRewardSetting == null) { RefuseResource(s, "harvest", p.predictablePrefabId, "not a natural resource: " + p.resourceSpriteId); return; }
            if (!ResourceNodes.TryGetValue(s.Room, out var nodes)) ResourceNodes[s.Room] = nodes = new Dictionary<string, ResourceNode>(StringComparer.Ordinal);
            if (!nodes.TryGetValue(p.predictablePrefabId, out ResourceNode node))
                nodes[p.predictablePrefabId] = node = new ResourceNode { PredictablePrefabId = p.predictablePrefabId, ResourceSpriteId = p.resourceSpriteId };

            double now = UnixNow();
            if (node.NextRespawnUnix > now) { RefuseResource(s, "harvest", node.PredictablePrefabId, "respawning"); return; }
            if (node.HarvestingBy != null && node.HarvestingBy != s.Username) { RefuseResource(s, "harvest", node.PredictablePrefabId, "being harvested by " + node.HarvestingBy); return; }
            if (node.ResourceSpriteId != p.resourceSpriteId) { RefuseResource(s, "harvest", node.PredictablePrefabId, "it yields " + node.ResourceSpriteId); return; }
            bool ownsTool = p.toolSpriteId >= 0 && CommonSettings.NATURAL_RESOURCE_PICKAXE_SPRITE_IDS_BEST_FIRST.Contains(p.toolSpriteId)
                && CommonUtilityInventory.GetTotalItemQuantity(s.Account.ItemsInventory, "resource", p.toolSpriteId) >= 1;
            if (p.toolSpriteId >= 0 && !ownsTool) { RefuseResource(s, "harvest", node.PredictablePrefabId, "no pickaxe " + p.toolSpriteId); return; }

            if (ownsTool) GdbCharacterInventoryItemLocalManager.UpdateToolDurabilityOnHarvestStart(s.Account.ItemsInventory, p.toolSpriteId);
            node.HarvestingBy = s.Username;
            node.NextRespawnUnix = 0;
            SendToRoom(s.Room, new STCCharacterStartHarvestingResource
            {
                username = s.Username,
                roomName = s.Room,
                predictablePrefabId = node.PredictablePrefabId,
                toolSpriteId = p.toolSpriteId,
            });
        }

        void On(ServerSession s, CTSCharacterCancelHarvestingResource p)
        {
            ResourceNode node = FindResourceNode(s.Room, p.predictablePrefabId);
            if (node == null || node.HarvestingBy != s.Username) return;
            StopHarvesting(s, s.Room, node, null);
        }

        private void StopHarvesting(ServerSession s, string room, ResourceNode node, ServerSession except)
        {
            node.HarvestingBy = null;
            SendToRoom(room, new STCCharacterCancelHarvestingResource { username = s.Username, roomName = room, predictablePrefabId = node.PredictablePrefabId }, except);
        }

        void On(ServerSession s, CTSCharacterPickUpResource p)
        {
            ResourceNode node = FindResourceNode(s.Room, p.predictablePrefabId);
            if (node == null || node.HarvestingBy != s.Username) { RefuseResource(s, "pick up", p.predictablePrefabId, "no harvest started"); return; }

            InventoryItemSetting setting = CommonSettings.GetInventoryItemBySpriteId("resource", node.ResourceSpriteId);
            SkChestGain gain = RollRewards(new[] { setting.naturalResourceRewardSetting }).FirstOrDefault();
            node.HarvestingBy = null;
            node.NextRespawnUnix = UnixNow() + Math.Max(0, setting.naturalResourceRespawnSeconds);
            STCCharacterWonItem won = null;
            if (gain != null)
            {
                GrantItems(s, new[] { gain });
                won = new STCCharacterWonItem
                {
                    playername = s.Username,
                    roomName = s.Room,
                    inventoryItemWon = new GdbCharacterInventoryItem { playername = s.Username, type = gain.Type, sprite_id = int.Parse(gain.Value), quantity = gain.Quantity, metadata = "" },
                    isFrontendAnimationDisplayed = true,
                };
            }
            Log(s.Username + " picked up " + (EnumRessourcesSpriteId)node.ResourceSpriteId + " at " + node.PredictablePrefabId + " in " + s.Room);
            SendToRoom(s.Room, new STCCharacterPickUpResource
            {
                username = s.Username,
                roomName = s.Room,
                predictablePrefabId = node.PredictablePrefabId,
                nextRespawnServerTimestamp = node.NextRespawnUnix,
                characterWonItem = won,
            });
            GrantGatherXp(s, node.ResourceSpriteId);
            ReportQuestEvent(s, QuestObjectiveType.Harvest, node.ResourceSpriteId.ToString());
        }

        [ServerHook(ServerHook.FillRoomInfo)]
        private void FillRoomResources(ServerSession s, STCSendInfoRoom info)
        {
            if (s.Room == null || !ResourceNodes.TryGetValue(s.Room, out var nodes)) return;
            double now = UnixNow();
            info.ResourceRespawns = nodes.Values.Where(n => n.HarvestingBy != null || n.NextRespawnUnix > now).Select(n => new STCSendInfoRoom_ResourceRespawn
            {
                predictablePrefabId = n.PredictablePrefabId,
                nextRespawnServerTimestamp = n.NextRespawnUnix,
                isHarvesting = n.HarvestingBy != null,
                harvestedByUsername = n.HarvestingBy ?? "",
            }).ToArray();
        }

        /// <summary>A harvest ends when its player leaves the room.</summary>
        [ServerHook(ServerHook.BeforeLeaveRoom)]
        private void CancelHarvestsOnLeave(ServerSession s, string room)
        {
            if (room == null || !ResourceNodes.TryGetValue(room, out var nodes)) return;
            foreach (ResourceNode node in nodes.Values.Where(n => n.HarvestingBy == s.Username))
                StopHarvesting(s, room, node, s);
        }
    }
}

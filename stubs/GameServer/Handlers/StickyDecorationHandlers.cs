// Stand-in for the game's server: sticky decorations (job F3).
// Using a decoration item spends it (CTSManualUseInventoryItem) and opens the client's placement
// editor; its confirm sends CTSCharacterPlaceStickyDecoration, kept here for the sender's room when
// the sprite is a decoration item of the catalogue (usable for ChristmasDecoration), and shown to the
// whole room (STCCharacterPlaceStickyDecoration). STCSendInfoRoom.StickyDecorations lists the room's
// decorations. A decoration goes away when its item's expiry (InventoryItemSetting
// .expiryDurationInSeconds, CommonSettings.ORNAMENT_EXPIRY_AFTER_SECONDS for the ornaments) has
// passed: STCCharacterRemoveStickyDecoration to the room, with the id the client derives
// (CTSCharacterPlaceStickyDecoration.GeneratePredictableUuidFromData).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        /// <summary>Decorations by room, in the order they were placed.</summary>
        public readonly Dictionary<string, List<STCSendInfoRoom_StickyDecoration>> StickyDecorations = new Dictionary<string, List<STCSendInfoRoom_StickyDecoration>>(StringComparer.Ordinal);

        void On(ServerSession s, CTSCharacterPlaceStickyDecoration p)
        {
            if (s.IsGuest || s.Room == null) return;
            InventoryItemSetting setting = CommonSettings.GetInventoryItemBySpriteId("resource", p.spriteId);
            if (setting == null || setting.usableFor != EnumInventoryItemUsableFor.ChristmasDecoration)
            {
                Log(s + ": decoration refused: sprite " + p.spriteId + " is no decoration");
                return;
            }

            DateTime now = DbNow();
            var placed = new STCSendInfoRoom_StickyDecoration
            {
                idsid = CTSCharacterPlaceStickyDecoration.GeneratePredictableUuidFromData(new CTSCharacterPlaceStickyDecoration
                {
                    username = s.Username, spriteId = p.spriteId, x = p.x, y = p.y, rotation = p.rotation,
                }),
                spriteId = p.spriteId,
                x = p.x,
                y = p.y,
                rotation = p.rotation,
                createdAt = DbTime(now),
                createdBy = s.Username,
            };
            if (!StickyDecorations.TryGetValue(s.Room, out var list)) StickyDecorations[s.Room] = list = new List<STCSendInfoRoom_StickyDecoration>();
            list.RemoveAll(d => d.idsid == placed.idsid);
            list.Add(placed);
            SendToRoom(s.Room, new STCCharacterPlaceStickyDecoration
            {
                username = s.Username,
                roomName = s.Room,
                spriteId = p.spriteId,
                x = p.x,
                y = p.y,
                rotation = p.rotation,
                createdAt = placed.createdAt,
            });

            int? expiry = setting.expiryDurationInSeconds;
            if (expiry.HasValue && expiry.Value > 0)
            {
                DateTime at = now.AddSeconds(expiry.Value);
                Host.Schedule(at - DateTime.UtcNow, state => state.RemoveExpiredStickyDecorations(DateTime.UtcNow));
            }
        }

        /// <summary>When the decoration's item expires, or null when it never does.</summary>
        public static DateTime? StickyDecorationExpiresAt(STCSendInfoRoom_StickyDecoration d)
        {
            int? expiry = CommonSettings.GetInventoryItemBySpriteId("resource", d.spriteId)?.expiryDurationInSeconds;
            if (!expiry.HasValue || expiry.Value <= 0) return null;
            return CommonUtility.ConvertStringDateTimeDBToDateTime(d.createdAt).AddSeconds(expiry.Value);
        }

        /// <summary>Takes every decoration whose item has expired by <paramref name="nowUtc"/> out of its room, telling the room.</summary>
        public void RemoveExpiredStickyDecorations(DateTime nowUtc)
        {
            foreach (KeyValuePair<string, List<STCSendInfoRoom_StickyDecoration>> room in StickyDecorations)
            {
                List<STCSendInfoRoom_StickyDecoration> expired = room.Value.Where(d => StickyDecorationExpiresAt(d) <= nowUtc).ToList();
                foreach (STCSendInfoRoom_StickyDecoration d in expired)
                {
                    room.Value.Remove(d);
                    Log("decoration " + d.idsid + " in " + room.Key + " expired");
                    SendToRoom(room.Key, new STCCharacterRemoveStickyDecoration { roomName = room.Key, idsid = d.idsid });
                }
            }
        }

        [ServerHook(ServerHook.FillRoomInfo)]
        private void FillRoomStickyDecorations(ServerSession s, STCSendInfoRoom info)
        {
            if (s.Room == null || !StickyDecorations.TryGetValue(s.Room, out var list)) return;
            RemoveExpiredStickyDecorations(DateTime.UtcNow);
            info.StickyDecorations = list.ToArray();
        }
    }
}

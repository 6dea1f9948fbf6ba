// Stand-in for the game's server: the world around the rooms (jobs W2, W3, W5, W10).
// Every join and leave sends everyone STCSendWorldPlayersCounter (players per map, for the world
// map). A teleport (CTSTeleportMapCommand) moves the named player: itself (the world map's teleport,
// sent at 0,0 of a tile, uses a teleport potion; the jail's release does not) or, for a moderator
// (the client's /tpmap and /tp tier: MODO, SUPERMODO, ADMIN), anyone. The room sees its players'
// typing indicator, smileys and postures; an admin (/testmeteo) sets everyone's weather.
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        public const EnumUserRole MinimumTeleportOthersRole = EnumUserRole.MODO;
        public const EnumUserRole MinimumAtmosphereRole = EnumUserRole.ADMIN;

        // ---------------- world map counters ----------------

        public STCSendWorldPlayersCounter BuildWorldPlayersCounter()
        {
            var inRooms = OnlineSessions.Where(x => x.Account != null && x.Room != null).ToList();
            return new STCSendWorldPlayersCounter
            {
                MapPlayersCounter = inRooms.GroupBy(x => x.Room)
                    .Select(g => new SkMapPlayersCounter { MapName = g.Key, counter = g.Count() }).ToArray(),
                GameTotalPlayers = OnlineSessions.Count(x => x.Account != null),
            };
        }

        [ServerHook(ServerHook.AfterJoinRoom)]
        void SendWorldPlayersCounterAfterJoin(ServerSession s, string previousRoom) => SendToAll(BuildWorldPlayersCounter());

        /// <summary>Counted once the player is out (after the leave, or the session's end, is done).</summary>
        [ServerHook(ServerHook.BeforeLeaveRoom)]
        void SendWorldPlayersCounterAfterLeave(ServerSession s, string room) => Host.Post(st => st.SendToAll(st.BuildWorldPlayersCounter()));

        // ---------------- teleports ----------------

        void On(ServerSession s, CTSTeleportMapCommand p)
        {
            if (s.Account == null || !CommonSettings.IsEnabledMapName(p.Map))
            {
                Log(s + " may not teleport to " + p.Map + ": no such map");
                return;
            }
            bool self = string.Equals(p.Username, s.Username, System.StringComparison.OrdinalIgnoreCase);
            if (!self && Refuse(s, MinimumTeleportOthersRole, "teleport " + p.Username)) return;
            ServerSession target = FindOpenSession(p.Username);
            if (target == null)
            {
                s.Send(new STCSendSystemMessage { Message = Loc(s, "chat.not_online", p.Username) });
                return;
            }
            if (!self)
            {
                // /jail names the staff member's own room and place; /tpmap a map's origin.
                bool jail = p.Map == s.Room && System.Math.Abs(p.X - s.X) < 1f && System.Math.Abs(p.Y - s.Y) < 1f;
                target.JailedAt = jail ? System.DateTime.UtcNow : (System.DateTime?)null;
            }
            else if (s.JailedAt.HasValue)
            {
                // The jail's release button, once its time is served.
                double left = JailSeconds - (System.DateTime.UtcNow - s.JailedAt.Value).TotalSeconds;
                if (left > 0)
                {
                    Log(s + ": release refused: " + System.Math.Ceiling(left) + " s of jail left");
                    return;
                }
                s.JailedAt = null;
            }
            else if (s.Role < MinimumTeleportOthersRole)
            {
                // A player's own move is the world map's, with a teleport potion.
                const string potion = "resource";
                if (p.X != 0 || p.Y != 0 || CommonUtilityInventory.GetTotalItemQuantity(s.Account.ItemsInventory, potion, (int)EnumRessourcesSpriteId.TELEPORT_POTION) < 1)
                {
                    Log(s + " may not teleport to " + p.Map + ": no teleport potion");
                    return;
                }
                TakeItems(s, (int)EnumRessourcesSpriteId.TELEPORT_POTION, 1);
            }
            // The client joins the map itself (CTSJoinRoom) when it has loaded it.
            target.Send(new STCTeleportMapCommand { Map = p.Map, X = p.X, Y = p.Y });
            Log(s.Username + (target.JailedAt.HasValue && !self ? " jailed " : " teleported ") + target.Username + " to " + p.Map);
        }

        void On(ServerSession s, CTSTeleportP2PCommand p)
        {
            if (Refuse(s, MinimumTeleportOthersRole, "teleport players")) return;
            ServerSession from = FindOpenSession(p.UsernameFrom), to = FindOpenSession(p.UsernameTo);
            if (from == null || to == null || to.Room == null)
            {
                s.Send(new STCSendSystemMessage { Message = Loc(s, "chat.not_online", from == null ? p.UsernameFrom : p.UsernameTo) });
                return;
            }
            from.Send(new STCTeleportP2PCommand { Map = to.Room, X = to.X, Y = to.Y, UsernameTo = to.Username, UsernameStaff = s.Username });
            Log(s.Username + " teleported " + from.Username + " to " + to.Username);
        }

        // ---------------- the room's social life ----------------

        void On(ServerSession s, CTSWritingRoomMessage p)
        {
            if (s.Room == null || s.Account == null) return;
            SendToRoom(s.Room, new STCWritingRoomMessage { From = s.Username, IsWriting = p.IsWriting }, s);
        }

        void On(ServerSession s, CTSSendPlayerSmiley p)
        {
            if (s.Room == null || s.Account == null) return;
            SendToRoom(s.Room, new STCSendPlayerSmiley { From = s.Username, IndexSmiley = p.IndexSmiley });
        }

        /// <summary>"sleep", "sit", or empty (awake); kept for those who join the room later.</summary>
        void On(ServerSession s, CTSSetPosture p)
        {
            if (s.Room == null || s.Account == null) return;
            s.PostureId = p.PostureId ?? "";
            s.IsSleeping = s.PostureId == "sleep";
            s.IsSitting = s.PostureId == "sit";
            SendToRoom(s.Room, new STCSetPosture { Playername = s.Username, PostureId = s.PostureId });
        }

        // ---------------- weather ----------------

        void On(ServerSession s, CTSChangeAtmosphere p)
        {
            if (Refuse(s, MinimumAtmosphereRole, "set the weather") || p.AtmosphereMode < 0 || p.AtmosphereMode >= EnumAtmosphereMode._MAX) return;
            Atmosphere = p.AtmosphereMode;
            SendToAll(new STCChangeAtmosphere { From = s.Username, AtmosphereMode = Atmosphere });
            Log(s.Username + " set the weather to " + Atmosphere);
        }
    }
}

// Stand-in for the game's server: messages beyond the room (job W4) and the mute (W8).
// CTSSendGlobalMessage goes to everyone: from staff (the client's /global tier: ANIMATOR and up),
// or from anyone while fewer than GlobalChatForAllBelowPlayers are online (the client's own rule).
// CTSSendPrivateMessage goes to the one player named; CTSSendStaffMessage to the staff online.
// CTSMuteCommand (a moderator's /mute) keeps the player from chatting for its seconds.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class GameServerState
    {
        public const EnumUserRole MinimumStaffRole = EnumUserRole.ANIMATOR;
        public const EnumUserRole MinimumMuteRole = EnumUserRole.MODO;
        /// <summary>CanvasInterface lets everyone send /global below this many players online.</summary>
        public const int GlobalChatForAllBelowPlayers = 10;

        /// <summary>Muted accounts (name, case-insensitive) and when their mute ends.</summary>
        public readonly Dictionary<string, DateTime> MutedUntil = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>True (and the player is told) while the player is muted.</summary>
        public bool RefuseIfMuted(ServerSession s)
        {
            if (!MutedUntil.TryGetValue(s.Username ?? "", out DateTime until) || until <= DateTime.UtcNow) return false;
            s.Send(new STCSendSystemMessage { Message = Loc(s, "chat.muted") });
            return true;
        }

        void On(ServerSession s, CTSSendGlobalMessage p)
        {
            if (s.Account == null || string.IsNullOrEmpty(p.Message) || RefuseIfMuted(s)) return;
            int online = BuildWorldPlayersCounter().GameTotalPlayers;
            if (s.Role < MinimumStaffRole && online >= GlobalChatForAllBelowPlayers)
            {
                Log(s + " may not send a global message with " + online + " players online (role " + s.Role + "): refused");
                return;
            }
            SendToAll(new STCSendGlobalMessage { From = s.Username, Message = p.Message });
        }

        void On(ServerSession s, CTSSendPrivateMessage p)
        {
            if (s.Account == null || string.IsNullOrEmpty(p.Message) || RefuseIfMuted(s)) return;
            ServerSession to = FindOpenSession(p.To);
            if (to == null)
            {
                s.Send(new STCSendSystemMessage { Message = Loc(s, "chat.not_online", p.To) });
                return;
            }
            to.Send(new STCSendPrivateMessage { From = s.Username, Message = p.Message });
        }

        void On(ServerSession s, CTSSendStaffMessage p)
        {
            if (Refuse(s, MinimumStaffRole, "send a staff message")) return;
            foreach (ServerSession x in OnlineSessions)
                if (x.Role >= MinimumStaffRole) x.Send(new STCSendStaffMessage { From = s.Username, Message = p.Message });
        }

        void On(ServerSession s, CTSMuteCommand p)
        {
            if (Refuse(s, MinimumMuteRole, "mute")) return;
            ServerSession target = FindOpenSession(p.Username);
            if (target == null)
            {
                s.Send(new STCSendSystemMessage { Message = Loc(s, "chat.not_online", p.Username) });
                return;
            }
            MutedUntil[target.Username] = DateTime.UtcNow.AddSeconds(p.TimeSeconds);
            target.Send(new STCMuteCommand { From = s.Username, To = target.Username, TimeSeconds = p.TimeSeconds });
            Log(s.Username + " muted " + target.Username + " for " + p.TimeSeconds + " s");
        }
    }
}

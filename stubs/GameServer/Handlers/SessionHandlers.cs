// Stand-in for the game's server: a session's life (jobs A1, A2, A7, A8).
// Connect → STCSendSecurityKey; CTSSendClientInfo → a guest STCSendLoginInfo; CTSEndSession →
// the player leaves its room and the socket closes; a socket that drops under a logged-in player
// keeps that player in its room for the soft-reconnect window (see AccountHandlers for the resume).
using System;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        internal void OnConnected(ServerSession s)
        {
            s.SID = NewSid();
            s.InitialKey = NextRandom(1, 100000);
            Sessions.Add(s);
            Log(s + " connected");
            // A short pause before the first frame: websocket-sharp's client (the game's socket
            // wrapper) loses a frame that lands while it is still raising its own OnOpen.
            Host.Schedule(TimeSpan.FromMilliseconds(FirstFrameDelayMs), st =>
            {
                if (!s.Removed && !s.SocketClosed) s.Send(st.BuildSecurityKey(s));
            });
        }

        /// <summary>Pause between the socket's opening and STCSendSecurityKey.</summary>
        public const int FirstFrameDelayMs = 150;

        public STCSendSecurityKey BuildSecurityKey(ServerSession s)
        {
            return new STCSendSecurityKey
            {
                MinimumRequiredClientVersion = Options.MinimumClientVersion,
                InitialKey = s.InitialKey,
                SID = s.SID,
                TimestampServer = UnixNow(),
                Atmosphere = Atmosphere,
                Quests = Catalogues.Quests,
                Npcs = Catalogues.Npcs,
                Recipes = Catalogues.Recipes,
                InventoryItemSettings = Catalogues.InventoryItemSettings,
                AchievementsSettings = Catalogues.Achievements,
            };
        }

        void On(ServerSession s, CTSSendClientInfo p)
        {
            s.ClientVersion = p.ClientVersion;
            if (!string.IsNullOrEmpty(p.ClientLanguage)) s.ClientLanguage = p.ClientLanguage;
            s.SpokenLanguage = string.IsNullOrEmpty(p.SpokenLanguage) ? s.ClientLanguage : p.SpokenLanguage;
            s.OperatingSystem = p.OperatingSystem ?? "";
            if (s.Account != null) return;

            s.Account = NewGuest(s);
            s.Send(BuildLoginInfo(s, s.Account, ""));
            Log(s + " is a guest (client " + p.ClientVersion.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture)
                + ", " + s.ClientLanguage + ", " + s.OperatingSystem + ")");
        }

        void On(ServerSession s, CTSEndSession p)
        {
            RemoveSession(s, "ended the session");
            Host.CloseSocket(s);
        }

        /// <summary>
        /// The socket closed. Closed by the client (it quits, reloads or logs out; its CTSEndSession
        /// may be lost with the close): the player leaves. Lost, or cut by DropSocket: a logged-in
        /// player in a room stays there for the soft-reconnect window.
        /// </summary>
        internal void OnSocketClosed(ServerSession s, bool closedByClient)
        {
            s.SocketClosed = true;
            if (s.Removed) return;
            if (!closedByClient && !s.IsGuest && s.Room != null && Options.SoftReconnectSeconds > 0)
            {
                s.IsWaitingForResume = true;
                s.DroppedAt = DateTime.UtcNow;
                Log(s + " dropped; stays in " + s.Room + " for " + Options.SoftReconnectSeconds + " s, waiting for a resume");
                Host.Schedule(TimeSpan.FromSeconds(Options.SoftReconnectSeconds), st => st.ExpireResume(s));
                return;
            }
            RemoveSession(s, closedByClient ? "closed its socket" : "disconnected");
        }

        private void ExpireResume(ServerSession s)
        {
            if (s.Removed || !s.IsWaitingForResume) return;
            RemoveSession(s, "did not come back within " + Options.SoftReconnectSeconds + " s");
        }

        /// <summary>The player leaves its room (others get STCLeaveRoom) and the session is forgotten.</summary>
        public void RemoveSession(ServerSession s, string why)
        {
            if (s.Removed) return;
            LeaveRoom(s);
            s.Removed = true;
            s.IsWaitingForResume = false;
            Sessions.Remove(s);
            Log(s + " " + why);
        }

        /// <summary>Takes the player out of its room: BeforeLeaveRoom hooks, then STCLeaveRoom to the others there.</summary>
        public void LeaveRoom(ServerSession s)
        {
            string room = s.Room;
            if (room == null) return;
            RunHooks(ServerHook.BeforeLeaveRoom, s, room);
            s.Room = null;
            if (!string.IsNullOrEmpty(s.Username))
                SendToRoom(room, new STCLeaveRoom { Username = s.Username }, s);
        }

        /// <summary>STCKickCommand to the player, then it leaves its room and its socket closes.</summary>
        public void Kick(ServerSession target, string from, string message)
        {
            target.Send(new STCKickCommand { From = from, Message = message ?? "" });
            RemoveSession(target, "kicked by " + from + (string.IsNullOrEmpty(message) ? "" : ": " + message));
            Host.CloseSocket(target);
        }

        /// <summary>The console's kick: any player by name, from "Server".</summary>
        public bool KickByServer(string username, string reason)
        {
            ServerSession target = FindOpenSession(username);
            if (target == null) return false;
            Kick(target, "Server", reason);
            return true;
        }

        /// <summary>The session of that account waiting for a soft reconnect, if any.</summary>
        public ServerSession FindSessionWaitingForResume(ServerAccount account)
        {
            return Sessions.FirstOrDefault(x => !x.Removed && x.IsWaitingForResume && x.Account == account);
        }
    }
}

// Stand-in for the game's server: its state (sessions, accounts, rooms) and the dispatch table.
//
// How a job group adds its packets, without touching the other files:
//   1. add a file Handlers/<Domain>Handlers.cs with `public partial class GameServerState { ... }`;
//   2. write one method per CTS class, named On, taking the session and the packet:
//          void On(ServerSession s, CTSGuild_Create p) { ... s.Send(new STCGuild_Sync { ... }); }
//      The table below finds every On(ServerSession, T) by reflection at start; two handlers for
//      the same CTS class do not compile (same signature).
//   3. to take part in the shared flows, mark a method with [ServerHook(...)] (see ServerHook).
// Everything runs on the one server thread: no locks. Send helpers: s.Send(stc) (the sender),
// SendToRoom(room, stc[, except]), SendToAll(stc[, except]); lookups: FindOpenSession(name),
// FindAccount(name), SessionsInRoom(room). Messages for the player: Loc(s, "key", args) (ServerLoc).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GameServer
{
    /// <summary>Points of the shared flows a job group can join with [ServerHook].</summary>
    public enum ServerHook
    {
        /// <summary>void M(ServerSession s, bool resumed): after STCSendLoginInfo (or STCSessionResumed) went out for an account (not a guest).</summary>
        AfterLogin,
        /// <summary>void M(ServerSession s, STCSendInfoRoom info): fill the room snapshot sent to a joiner (arrays start empty).</summary>
        FillRoomInfo,
        /// <summary>void M(ServerSession s, string previousRoom): after a join was answered and announced.</summary>
        AfterJoinRoom,
        /// <summary>void M(ServerSession s, string room): before the player leaves the room (room change, end, kick, timeout).</summary>
        BeforeLeaveRoom,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerHookAttribute : Attribute
    {
        public ServerHookAttribute(ServerHook point) { Point = point; }
        public ServerHook Point { get; }
    }

    public partial class GameServerState
    {
        public GameServerState(GameServerHost host, GameServerOptions options)
        {
            Host = host;
            Options = options;
            Catalogues = new ServerCatalogues();
            BuildDispatchTable();
            foreach (KeyValuePair<string, string> preset in options.Accounts)
            {
                ServerAccount account = CreateAccount(preset.Key, preset.Value, "", 0);
                if (account != null) Log("account " + account.Username + " ready (role " + account.Role + ")");
            }
        }

        public readonly GameServerHost Host;
        public readonly GameServerOptions Options;
        public readonly ServerCatalogues Catalogues;

        /// <summary>Every session not yet removed: open ones and those waiting for a soft reconnect.</summary>
        public readonly List<ServerSession> Sessions = new List<ServerSession>();

        /// <summary>Accounts by name (case-insensitive).</summary>
        public readonly Dictionary<string, ServerAccount> Accounts = new Dictionary<string, ServerAccount>(StringComparer.OrdinalIgnoreCase);

        public EnumAtmosphereMode Atmosphere = EnumAtmosphereMode.SUNNY;

        private readonly Random m_Random = new Random();
        private int m_NextSid = 1000 + new Random().Next(0, 8000);
        private readonly HashSet<string> m_UnhandledSeen = new HashSet<string>();

        public void Log(string line) => Host.Log(line);

        public int NewSid() => ++m_NextSid;
        public int NextRandom(int minInclusive, int maxExclusive) => m_Random.Next(minInclusive, maxExclusive);

        /// <summary>Server clock as unix seconds (STCSendSecurityKey.TimestampServer).</summary>
        public static double UnixNow() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;

        /// <summary>A server message in the session's language (ServerLoc, falls back to English).</summary>
        public static string Loc(ServerSession s, string key, params object[] args) => ServerLoc.T(s?.ClientLanguage, key, args);

        // ---------------- dispatch ----------------

        private readonly Dictionary<Type, MethodInfo> m_Handlers = new Dictionary<Type, MethodInfo>();
        private readonly Dictionary<ServerHook, List<MethodInfo>> m_Hooks = new Dictionary<ServerHook, List<MethodInfo>>();

        private void BuildDispatchTable()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (MethodInfo m in typeof(GameServerState).GetMethods(flags))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name == "On" && ps.Length == 2 && ps[0].ParameterType == typeof(ServerSession) && ps[1].ParameterType.Assembly == Wire.GameAssembly)
                    m_Handlers.Add(ps[1].ParameterType, m);

                foreach (ServerHookAttribute hook in m.GetCustomAttributes<ServerHookAttribute>())
                {
                    if (!m_Hooks.TryGetValue(hook.Point, out List<MethodInfo> list)) m_Hooks[hook.Point] = list = new List<MethodInfo>();
                    list.Add(m);
                }
            }
        }

        /// <summary>Runs the methods marked [ServerHook(point)]; one failing does not stop the others.</summary>
        protected void RunHooks(ServerHook point, params object[] args)
        {
            if (!m_Hooks.TryGetValue(point, out List<MethodInfo> list)) return;
            foreach (MethodInfo m in list)
            {
                try { m.Invoke(this, args); }
                catch (TargetInvocationException e) { Log("hook " + m.Name + " (" + point + ") failed: " + e.InnerException); }
            }
        }

        internal void OnFrame(ServerSession s, ClientFrame frame)
        {
            if (s.Removed) return;
            Host.RecordReceived(s, frame);
            if (frame == null)
            {
                Log(s + ": unreadable frame");
                return;
            }
            s.LastCounter = frame.Counter;
            s.ReceivedTypeNames.Add(frame.TypeName);
            if (frame.Type == null || frame.Packet == null)
            {
                Log(s + ": unknown packet " + frame.TypeName);
                return;
            }
            if (!m_Handlers.TryGetValue(frame.Type, out MethodInfo handler))
            {
                if (m_UnhandledSeen.Add(frame.TypeName)) Log("no handler yet for " + frame.TypeName + " (from " + s + ")");
                return;
            }
            try
            {
                handler.Invoke(this, new[] { s, frame.Packet });
            }
            catch (TargetInvocationException e)
            {
                Log(frame.TypeName + " from " + s + " failed: " + e.InnerException);
            }
        }

        // ---------------- lookups ----------------

        /// <summary>Sessions whose player is in the room (those waiting for a soft reconnect included: others still see them).</summary>
        public IEnumerable<ServerSession> SessionsInRoom(string room)
        {
            if (string.IsNullOrEmpty(room)) return Enumerable.Empty<ServerSession>();
            return Sessions.Where(x => !x.Removed && string.Equals(x.Room, room, StringComparison.Ordinal)).ToList();
        }

        /// <summary>The open (not dropped) session of that player name, case-insensitive.</summary>
        public ServerSession FindOpenSession(string username)
        {
            if (string.IsNullOrEmpty(username)) return null;
            return Sessions.FirstOrDefault(x => !x.Removed && !x.IsWaitingForResume && !x.SocketClosed
                && string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        public ServerAccount FindAccount(string username)
        {
            if (string.IsNullOrEmpty(username)) return null;
            return Accounts.TryGetValue(username.Trim(), out ServerAccount a) ? a : null;
        }

        public IEnumerable<ServerSession> OnlineSessions => Sessions.Where(x => !x.Removed && !x.SocketClosed).ToList();

        // ---------------- sending ----------------

        public void SendToRoom(string room, object stc, ServerSession except = null)
        {
            foreach (ServerSession x in SessionsInRoom(room))
                if (x != except) x.Send(stc);
        }

        public void SendToAll(object stc, ServerSession except = null)
        {
            foreach (ServerSession x in OnlineSessions)
                if (x != except && x.Account != null) x.Send(stc);
        }

        // ---------------- for the console ----------------

        public IEnumerable<string> DescribeSessions()
        {
            if (Sessions.Count == 0) return new[] { "no sessions" };
            return Sessions.Select(x => x + " role " + x.Role + " room " + (x.Room ?? "-")
                + string.Format(System.Globalization.CultureInfo.InvariantCulture, " at {0:0.##},{1:0.##}", x.X, x.Y)
                + (x.IsWaitingForResume ? " (dropped, waiting for resume)" : ""));
        }
    }
}

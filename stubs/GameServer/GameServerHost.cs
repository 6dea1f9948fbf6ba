// Stand-in for the game's server: the host that listens on wss://127.0.0.1:PORT/DranonoSocketService
// (websocket-sharp, TLS 1.2, a self-signed certificate made at start) and runs every packet, socket
// event and timer on one server thread, so the handlers need no locks. Tests start it in-process:
//   using var server = GameServerHost.Start(0, new GameServerOptions { Log = null });
//   ... server.Port, server.ReceivedTypeNames("Bob"), server.Query(s => s.FindAccount("Bob").Money)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using WebSocketSharp.Server;

namespace GameServer
{
    /// <summary>A frame the server received, as tests see it.</summary>
    public sealed class ReceivedPacket
    {
        public int SID;
        /// <summary>The session's player name when the frame arrived (null before CTSSendClientInfo).</summary>
        public string Username;
        public string TypeName;
        public object Packet;
        public DateTime At;
        public override string ToString() => SID + " " + Username + " " + TypeName;
    }

    public sealed class GameServerHost : IDisposable
    {
        /// <summary>The path the client's URL names (Engine.GetServerUrl).</summary>
        public const string ServicePath = "/DranonoSocketService";

        private readonly GameServerOptions m_Options;
        private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private readonly ConcurrentQueue<ReceivedPacket> m_Received = new ConcurrentQueue<ReceivedPacket>();
        private readonly List<Timer> m_Timers = new List<Timer>();
        private Thread m_Thread;
        private WebSocketServer m_Server;
        private volatile bool m_Stopped;

        public int Port { get; private set; }
        public string Url => "wss://127.0.0.1:" + Port + ServicePath;

        /// <summary>The server's state. Touch it only on the server thread: use Query or Run from elsewhere.</summary>
        public GameServerState State { get; }

        /// <summary>Raised on the server thread for every frame received, before its handler runs.</summary>
        public event Action<ReceivedPacket> Received;

        private GameServerHost(GameServerOptions options)
        {
            m_Options = options ?? new GameServerOptions();
            State = new GameServerState(this, m_Options);
        }

        /// <summary>Starts a server on 127.0.0.1:port (0 = a free port) and returns once it listens.</summary>
        public static GameServerHost Start(int port = 0, GameServerOptions options = null)
        {
            var host = new GameServerHost(options);
            host.StartListening(port);
            return host;
        }

        private void StartListening(int port)
        {
            // The shared catalogues build lazily into static caches; build them here, before a client
            // in the same process can touch them from another thread.
            State.Catalogues.Warm();

            m_Thread = new Thread(RunLoop) { IsBackground = true, Name = "GameServer" };
            m_Thread.Start();

            Port = port > 0 ? port : FindFreePort();
            m_Server = new WebSocketServer(IPAddress.Loopback, Port, true);
            m_Server.Log.Output = (data, path) => { };
            m_Server.SslConfiguration.ServerCertificate = SelfSignedCertificate.Create();
            m_Server.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            m_Server.SslConfiguration.ClientCertificateRequired = false;
            m_Server.SslConfiguration.CheckCertificateRevocation = false;
            m_Server.AddWebSocketService<SessionSocket>(ServicePath, socket => socket.Host = this);
            m_Server.Start();
            if (!m_Server.IsListening) throw new InvalidOperationException("not listening");
            Log("GameServer listening on " + Url);
        }

        private static int FindFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Stop()
        {
            if (m_Stopped) return;
            m_Stopped = true;
            lock (m_Timers)
            {
                foreach (Timer t in m_Timers) t.Dispose();
                m_Timers.Clear();
            }
            try { m_Server?.Stop(); } catch (Exception) { }
            m_Queue.CompleteAdding();
            if (m_Thread != null && Thread.CurrentThread != m_Thread) m_Thread.Join(2000);
            Log("GameServer stopped");
        }

        public void Dispose() => Stop();

        // ---------------- the server thread ----------------

        private void RunLoop()
        {
            foreach (Action action in m_Queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Log("server error: " + e); }
            }
        }

        internal void Post(Action<GameServerState> action)
        {
            if (m_Queue.IsAddingCompleted) return;
            try { m_Queue.Add(() => action(State)); }
            catch (InvalidOperationException) { }
        }

        /// <summary>Runs <paramref name="action"/> on the server thread after <paramref name="delay"/>.</summary>
        internal void Schedule(TimeSpan delay, Action<GameServerState> action)
        {
            if (m_Stopped) return;
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (m_Timers) m_Timers.Remove(timer);
                timer?.Dispose();
                Post(action);
            });
            lock (m_Timers) m_Timers.Add(timer);
            timer.Change(delay < TimeSpan.Zero ? TimeSpan.Zero : delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs a query on the server thread and waits for its answer (tests, console).</summary>
        public T Query<T>(Func<GameServerState, T> query, int timeoutMs = 10000)
        {
            if (Thread.CurrentThread == m_Thread) return query(State);
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try { result = query(s); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(timeoutMs)) throw new TimeoutException("the server thread did not answer");
            }
            if (error != null) throw new InvalidOperationException("query failed", error);
            return result;
        }

        /// <summary>Runs an action on the server thread and waits for it.</summary>
        public void Run(Action<GameServerState> action) => Query(s => { action(s); return true; });

        // ---------------- what tests see ----------------

        /// <summary>Every frame received since the start, in order.</summary>
        public IReadOnlyList<ReceivedPacket> ReceivedPackets => m_Received.ToArray();

        /// <summary>Type names received, in order; from one player (name, case-insensitive) or from all.</summary>
        public IReadOnlyList<string> ReceivedTypeNames(string username = null)
        {
            return m_Received
                .Where(p => username == null || string.Equals(p.Username, username, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.TypeName).ToList();
        }

        /// <summary>Waits until <paramref name="condition"/> holds on the server thread, or the timeout.</summary>
        public bool WaitUntil(Func<GameServerState, bool> condition, int timeoutMs = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                if (Query(condition)) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Cuts the socket of the named player as a network loss would (no CTSEndSession, no kick):
        /// a logged-in player then waits in its room for a soft reconnect.
        /// </summary>
        public bool DropSocket(string username)
        {
            return Query(s =>
            {
                ServerSession session = s.FindOpenSession(username);
                if (session == null) return false;
                session.DropRequested = true;
                session.Socket.CloseSoon();
                return true;
            });
        }

        internal void RecordReceived(ServerSession session, ClientFrame frame)
        {
            var packet = new ReceivedPacket
            {
                SID = session.SID,
                Username = session.Username,
                TypeName = frame?.TypeName ?? "?",
                Packet = frame?.Packet,
                At = DateTime.UtcNow,
            };
            m_Received.Enqueue(packet);
            if (m_Options.Verbose) Log("RECV " + session + ": " + packet.TypeName);
            try { Received?.Invoke(packet); }
            catch (Exception e) { Log("a Received listener failed: " + e.Message); }
        }

        // ---------------- sending ----------------

        internal void SendFrame(ServerSession session, object stc)
        {
            string text = Wire.Encode(stc);
            try
            {
                session.Socket.SendText(text);
                if (m_Options.Verbose) Log("SENT " + session + ": " + stc.GetType().Name);
            }
            catch (Exception e)
            {
                Log("send to " + session + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// No more frames go to the session; its socket closes a moment later, so the last frames
        /// sent (a kick) reach the client first: websocket-sharp's client drops the frames it has
        /// not yet handed on once the close arrives. The game closes its side itself meanwhile.
        /// </summary>
        internal void CloseSocket(ServerSession session)
        {
            session.SocketClosed = true;
            Schedule(TimeSpan.FromMilliseconds(CloseDelayMs), _ => session.Socket.CloseSoon());
        }

        public const int CloseDelayMs = 1000;

        public void Log(string line)
        {
            Action<string> log = m_Options.Log;
            if (log == null) return;
            try { log(DateTime.Now.ToString("HH:mm:ss") + " " + line); }
            catch (Exception) { }
        }
    }
}

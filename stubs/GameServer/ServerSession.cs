// Stand-in for the game's server: one client connection (a session) and its socket.
// ServerSession is partial: a job group may add the per-session fields it needs in its own file.
using System;
using System.Collections.Generic;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GameServer
{
    public partial class ServerSession
    {
        internal ServerSession(GameServerHost host, SessionSocket socket)
        {
            Host = host;
            Socket = socket;
        }

        internal readonly GameServerHost Host;
        internal readonly SessionSocket Socket;

        /// <summary>Session id sent in STCSendSecurityKey (the client appends it to names it registers).</summary>
        public int SID;
        /// <summary>Seed of the client's frame counter (STCSendSecurityKey.InitialKey).</summary>
        public int InitialKey;
        /// <summary>Counter of the last frame received.</summary>
        public long LastCounter;

        // From CTSSendClientInfo.
        public float ClientVersion;
        public string ClientLanguage = "en";
        public string SpokenLanguage = "en";
        public string OperatingSystem = "";

        /// <summary>The player of this session: a guest (not kept) until a login or a register, then the account.</summary>
        public ServerAccount Account;
        public string Username => Account?.Username;
        public EnumUserRole Role => Account?.Role ?? EnumUserRole.GUEST;
        public bool IsGuest => Account == null || Account.IsGuest;

        /// <summary>Room the client last joined (CTSJoinRoom); null before the first join.</summary>
        public string Room;
        public float X, Y;
        public bool IsRight = true;
        public string PostureId = "";
        public bool IsSleeping, IsSitting;

        /// <summary>The socket is closed (or closing) and no more frames go out.</summary>
        public bool SocketClosed;
        /// <summary>Left for good: CTSEndSession, kicked, replaced by another login, or the resume window ran out.</summary>
        public bool Removed;
        /// <summary>The server cut this socket to stand for a network loss (GameServerHost.DropSocket).</summary>
        public volatile bool DropRequested;
        /// <summary>The socket dropped under a logged-in player that stays in its room for a while (soft reconnect).</summary>
        public bool IsWaitingForResume;
        public DateTime DroppedAt;

        /// <summary>Type names of every frame received, in order (for tests and the "who" command).</summary>
        public readonly List<string> ReceivedTypeNames = new List<string>();

        /// <summary>Sends one of the game's STC objects to this client (if its socket is open).</summary>
        public void Send(object stc)
        {
            if (stc == null || SocketClosed) return;
            Host.SendFrame(this, stc);
        }

        public override string ToString()
        {
            return "session " + SID + (Username != null ? " (" + Username + ")" : "");
        }
    }

    /// <summary>The websocket-sharp side of a session: hands frames and events to the server thread.</summary>
    internal sealed class SessionSocket : WebSocketBehavior
    {
        private GameServerHost m_Host;
        private ServerSession m_Session;

        internal GameServerHost Host { set => m_Host = value; }

        internal void SendText(string text)
        {
            if (State != WebSocketState.Open) return;
            Context.WebSocket.Send(text);
        }

        /// <summary>
        /// Closes the socket without waiting for the close handshake. (websocket-sharp's CloseAsync
        /// uses Delegate.BeginInvoke, which .NET does not support, so the plain Close runs on the pool.)
        /// </summary>
        internal void CloseSoon()
        {
            WebSocketSharp.WebSocket ws = Context?.WebSocket;
            if (ws == null) return;
            System.Threading.Tasks.Task.Run(() =>
            {
                try { ws.Close(CloseStatusCode.Normal); }
                catch (Exception) { }
            });
        }

        protected override void OnOpen()
        {
            m_Session = new ServerSession(m_Host, this);
            ServerSession s = m_Session;
            m_Host.Post(state => state.OnConnected(s));
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            ServerSession s = m_Session;
            if (s == null) return;
            ClientFrame frame;
            try { frame = Wire.Decode(e.RawData); }
            catch (Exception) { frame = null; }
            m_Host.Post(state => state.OnFrame(s, frame));
        }

        protected override void OnClose(CloseEventArgs e)
        {
            ServerSession s = m_Session;
            if (s == null) return;
            // A close frame from the client means it closed on purpose (the game only closes a live
            // socket when it quits, reloads, logs out or is kicked); a lost connection (1006) or a
            // drop the server made itself leaves the player waiting for a soft reconnect.
            bool closedByClient = e.WasClean && e.Code != (ushort)CloseStatusCode.Abnormal && !s.DropRequested;
            m_Host.Post(state => state.OnSocketClosed(s, closedByClient));
        }

        protected override void OnError(ErrorEventArgs e)
        {
            // websocket-sharp closes the connection after an error; OnClose follows.
        }
    }
}

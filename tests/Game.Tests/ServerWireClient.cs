using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using GameServer;

/// <summary>
/// A bare socket client speaking the game's wire format to the server stand-in (Base64 frames of
/// "counter|||TypeName|||json" up, "TypeName|||json" down), for tests of the server's rules
/// without the game's scenes. Every frame received is kept in order.
/// </summary>
public sealed class ServerWireClient : IDisposable
{
    private readonly WebSocketSharp.WebSocket m_Socket;
    private readonly List<object> m_Received = new List<object>();
    private readonly object m_Lock = new object();
    private long m_Counter;
    private volatile bool m_Closed;

    public ServerWireClient(string url)
    {
        m_Socket = new WebSocketSharp.WebSocket(url);
        m_Socket.Log.Output = (d, p) => { };
        m_Socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
        m_Socket.SslConfiguration.ServerCertificateValidationCallback = (s, c, ch, e) => true;
        m_Socket.OnMessage += (s, e) =>
        {
            object packet = Wire.DecodeServerFrame(Encoding.UTF8.GetString(e.RawData));
            lock (m_Lock) { m_Received.Add(packet); Monitor.PulseAll(m_Lock); }
        };
        m_Socket.OnClose += (s, e) => { m_Closed = true; lock (m_Lock) Monitor.PulseAll(m_Lock); };
        m_Socket.Connect();
        if (m_Socket.ReadyState != WebSocketSharp.WebSocketState.Open) throw new InvalidOperationException("not connected to " + url);
    }

    /// <summary>Connects and answers the security key with CTSSendClientInfo, as the game does; returns at the guest login.</summary>
    public static ServerWireClient ConnectAsGuest(GameServerHost host, string language = "en")
    {
        var c = new ServerWireClient(host.Url);
        var key = c.WaitFor<STCSendSecurityKey>();
        c.m_Counter = key.InitialKey;
        c.Send(new CTSSendClientInfo { ClientVersion = CommonSettings.VERSION, MacAddressList = "", ClientLanguage = language, SpokenLanguage = language, OperatingSystem = "test" });
        c.WaitFor<STCSendLoginInfo>();
        return c;
    }

    public bool IsClosed => m_Closed;
    public int SID => WaitFor<STCSendSecurityKey>(0).SID;

    public void Send(object packet)
    {
        m_Socket.Send(Wire.EncodeClientFrame(++m_Counter, packet));
    }

    public List<object> Received
    {
        get { lock (m_Lock) return m_Received.ToList(); }
    }

    public List<T> All<T>() => Received.OfType<T>().ToList();

    /// <summary>The first frame of type T matching the predicate, at or after index <paramref name="from"/>; waits for it.</summary>
    public T WaitFor<T>(int from = 0, Func<T, bool> match = null, int timeoutMs = 10000) where T : class
    {
        DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        lock (m_Lock)
        {
            while (true)
            {
                for (int i = from; i < m_Received.Count; i++)
                    if (m_Received[i] is T t && (match == null || match(t))) return t;
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) throw new TimeoutException("no " + typeof(T).Name + " received; got " + string.Join(", ", m_Received.Select(r => r?.GetType().Name ?? "null")));
                Monitor.Wait(m_Lock, left);
            }
        }
    }

    /// <summary>Sends and waits for the first answer of type T after it.</summary>
    public T Ask<T>(object packet, Func<T, bool> match = null) where T : class
    {
        int from = Received.Count;
        Send(packet);
        return WaitFor(from, match);
    }

    public int Mark() => Received.Count;

    public List<object> Since(int mark) => Received.Skip(mark).ToList();

    public bool WaitClosed(int timeoutMs = 5000)
    {
        DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        lock (m_Lock)
        {
            while (!m_Closed)
            {
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) return false;
                Monitor.Wait(m_Lock, left);
            }
            return true;
        }
    }

    public void Dispose()
    {
        try { m_Socket.Close(); } catch (Exception) { }
    }
}

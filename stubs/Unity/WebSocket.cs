// Stand-in for the engine's WebSocket client wrapper (the coroutine-friendly class the game polls),
// over WebSocketSharp-netstandard: frames are queued as they arrive and read with RecvString; a
// failed open, a lost connection and a send on a closed socket leave the error strings the game
// compares; TLS follows the protocol the game sets on ServicePointManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public class WebSocket
{
    public const string ErrorConnect = "An exception has occurred while connecting.";
    public const string ErrorNotEstablished = "A WebSocket connection isn't established.";
    public const string ErrorClosed = "The WebSocket connection has already been closed.";

    private readonly Uri m_Url;
    private readonly Queue<byte[]> m_Messages = new Queue<byte[]>();
    private WebSocketSharp.WebSocket m_Socket;
    private volatile bool m_IsConnected;
    private volatile string m_Error;

    public WebSocket(Uri url)
    {
        m_Url = url;
        if (url.Scheme != "ws" && url.Scheme != "wss") throw new ArgumentException("Unsupported protocol: " + url.Scheme);
    }

    public string error => m_Error;

    public IEnumerator Connect() => Connect(float.PositiveInfinity);

    /// <summary>Opens the socket; ends when open, failed, or after the timeout (as a failed open).</summary>
    public IEnumerator Connect(float timeout)
    {
        m_Error = null;
        m_IsConnected = false;
        m_Socket = new WebSocketSharp.WebSocket(m_Url.ToString());
        m_Socket.Log.Output = (data, path) => { };
        if (m_Url.Scheme == "wss")
            m_Socket.SslConfiguration.EnabledSslProtocols = (ServicePointManager.SecurityProtocol & SecurityProtocolType.Tls13) != 0 && (ServicePointManager.SecurityProtocol & SecurityProtocolType.Tls12) == 0
                ? SslProtocols.Tls13 : SslProtocols.Tls12;
        m_Socket.OnMessage += (s, e) => { lock (m_Messages) m_Messages.Enqueue(e.RawData); };
        m_Socket.OnOpen += (s, e) => m_IsConnected = true;
        m_Socket.OnError += (s, e) => { if (m_Error == null) m_Error = m_IsConnected ? e.Message : ErrorConnect; };
        m_Socket.OnClose += (s, e) =>
        {
            if (m_Error != null) return;
            m_Error = m_IsConnected ? ErrorClosed : ErrorConnect;
            m_IsConnected = false;
        };
        var socket = m_Socket;
        Task.Run(() =>
        {
            try { socket.Connect(); }
            catch (Exception) { if (m_Error == null) m_Error = ErrorConnect; }
            if (!m_IsConnected && m_Error == null) m_Error = ErrorConnect;
        });
        float start = Time.realtimeSinceStartup;
        while (!m_IsConnected && m_Error == null)
        {
            if (Time.realtimeSinceStartup - start > timeout) { m_Error = ErrorConnect; Close(); break; }
            yield return 0;
        }
    }

    public void SendString(string str) => Send(Encoding.UTF8.GetBytes(str));

    public void Send(byte[] buffer)
    {
        if (m_Socket == null || !m_IsConnected) { if (m_Error == null) m_Error = ErrorNotEstablished; return; }
        try { m_Socket.Send(buffer); }
        catch (Exception) { if (m_Error == null) m_Error = ErrorClosed; }
    }

    public byte[] Recv()
    {
        lock (m_Messages) return m_Messages.Count == 0 ? null : m_Messages.Dequeue();
    }

    public string RecvString()
    {
        var bytes = Recv();
        return bytes == null ? null : Encoding.UTF8.GetString(bytes);
    }

    public void Close()
    {
        var s = m_Socket;
        m_IsConnected = false;
        if (s == null) return;
        // The close frame waits a moment so the frames just sent are read before it.
        Task.Run(async () => { await Task.Delay(200); try { s.Close(); } catch (Exception) { } });
    }
}

/*
 * Opens a WebSocket in a coroutine when the component starts and sends one test string, first as
 * text and then as raw bytes. It then polls once per frame for replies and logs each one until the
 * socket reports an error, after which it closes the socket and clears the field.
 */
using System;
using System.Collections;
using UnityEngine;

public class SocketTest : MonoBehaviour
{
    /// <summary>
    /// Kept in a field so OnDestroy can close the connection while the coroutine is still running;
    /// the coroutine sets it to null once it has closed the socket itself.
    /// </summary>
    WebSocket socket;

    // Use this for initialization
    void Start()
    {
        StartCoroutine(ISocketClient());
    }

    IEnumerator ISocketClient()
    {
        WebSocket w = socket = new WebSocket(new Uri("ws://127.0.0.1/DranonoSocketService"));
        // Nothing is sent until the Connect coroutine has finished.
        yield return StartCoroutine(w.Connect());
            var target = "test";
            var sendMsg = System.Text.Encoding.Default.GetBytes(target);
            target = System.Text.Encoding.UTF8.GetString(sendMsg);
            w.SendString(target);
            w.Send(sendMsg);
            yield return null;
        int i = 0;
        while (true)
        {
            string reply = w.RecvString();

            // A null reply counts as nothing received this frame, and the loop goes straight on to
            // the error check.
            if (reply != null)
            {
                Debug.Log("Received: " + reply);
                target = "Hi there" + (i++);
                sendMsg = System.Text.Encoding.Default.GetBytes(target);
                target = System.Text.Encoding.UTF8.GetString(sendMsg);
            }
            if (w.error != null)
            {
                Debug.LogError("Error: " + w.error);
                break;
            }
            yield return 0;
        }
        w.Close();
        socket = null;
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnDestroy()
    {
        if (socket != null)
        {
            socket.Close();
            socket = null;
        }
    }
}

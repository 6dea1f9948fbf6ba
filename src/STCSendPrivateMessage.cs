/*
 * Serializable private chat packet with the sender's name and the message text.
 */
using System;

[Serializable]
public class STCSendPrivateMessage
{
    public string From;
    public string Message;
}

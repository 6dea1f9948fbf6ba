/*
 * Serializable room chat packet with the writer's username and the message text.
 */
using System;

[Serializable]
public class STCSendRoomMessage
{
    public string Username;
    public string Message;
}

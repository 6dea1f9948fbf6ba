/*
 * Serializable packet carrying a single system message text for the client.
 */
using System;

[Serializable]
public class STCSendSystemMessage
{
    public string Message;
}

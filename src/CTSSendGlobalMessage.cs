/*
 * Serializable data class holding one message text in Message.
 */
using System;

[Serializable]
public class CTSSendGlobalMessage
{
    public string Message;
}

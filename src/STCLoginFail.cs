/*
 * Serializable packet carrying one text, the message of a failed login.
 */
using System;

[Serializable]
public class STCLoginFail
{
    public string Message;
}

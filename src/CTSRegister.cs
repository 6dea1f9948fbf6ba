/*
 * Serializable data class with registration fields; Gender uses 0 and 1.
 */
using System;

[Serializable]
public class CTSRegister
{
    public string Username;
    public string Password;
    public string Mail;
    public string BornDate;
    public int Gender; // 0 - male 1 - female
}

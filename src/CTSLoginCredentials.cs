/*
 * Serializable data class holding a login name and a password.
 */
using System;

[Serializable]
public class CTSLoginCredentials
{
    public string Login;
    public string Password;
}

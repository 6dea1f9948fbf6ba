/*
 * Serializable data class holding a single JWT string in Jwt.
 */
using System;

[Serializable]
public class CTSLoginFromJWT
{
    public string Jwt;
}

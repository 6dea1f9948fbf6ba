/*
 * Maps rows of the users table via SQLite attributes, holding login name, password field, last
 * login, position, room, currencies, role, appearance, XP and combat values.
 */
using System;
using SQLite;

[Table("users")]
public class DbUser2
{
    [PrimaryKey, AutoIncrement, Indexed]
    public int Id { get; set; }

    /// <summary>
    /// Indexed so lookups by name can use an index; no uniqueness is declared.
    /// </summary>
    [Indexed]
    public string Username { get; set; }

    public string Password { get; set; }

    public DateTime LastLogin { get; set; }

    public float CurrentX { get; set; }

    public float CurrentY { get; set; }

    public string Room { get; set; }

    public int Money { get; set; }

    public int Techtron { get; set; }

    public int Role { get; set; }

    public string SkinConfig { get; set; }

    public int Gender { get; set; }

    public int XP { get; set; }

    /// <summary>
    /// HP, Energy and IsPVPMode have internal setters, so only code in the same assembly can change
    /// them.
    /// </summary>
    public float HP { get; internal set; }
    public float Energy { get; internal set; }
    public bool IsPVPMode { get; internal set; }
}

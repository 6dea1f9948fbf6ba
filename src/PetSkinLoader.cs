/*
 * Turns a pet race name into a skin address and a touched-state name, with a null or empty race
 * falling back to Ratonon for both.
 */
using System;
using UnityEngine;

/// <summary>
/// Maps pet races to skin addresses and touched-state names.
/// </summary>
public static class PetSkinLoader
{
    public const string AddressRatonon = "PetRatononSkin";
    public const string AddressPoko = "PetPokoSkin";
    public const string AddressBlop = "PetBlopSkin";

    public static string GetAddressForRace(string race)
    {
        // The three known races match case-insensitively, but other races are built from the raw
        // string with its casing: "Dragon" gives "PetDragonSkin", while "poko" gives
        // "PetPokoSkin".
        if (string.IsNullOrEmpty(race)) return AddressRatonon;
        if (race.Equals("Ratonon", StringComparison.OrdinalIgnoreCase)) return AddressRatonon;
        if (race.Equals("Poko", StringComparison.OrdinalIgnoreCase)) return AddressPoko;
        if (race.Equals("Blop", StringComparison.OrdinalIgnoreCase)) return AddressBlop;
        return $"Pet{race}Skin";
    }

    public static string GetTouchedStateName(string race)
    {
        // No case normalization here, unlike GetAddressForRace: "poko" gives "pokoSkin_Touched".
        var n = string.IsNullOrEmpty(race) ? "Ratonon" : race;
        return n + "Skin_Touched";
    }
}

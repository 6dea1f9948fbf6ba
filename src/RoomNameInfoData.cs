/*
 * Parses a room name, treating Map_x_y with integer tiles as a standard map room and anything
 * else, including null or empty, as a named interior at tiles 0,0.
 */
using System;
using UnityEngine;

public class RoomNameInfoData
{   
    private readonly string _originalRoomName;
    public string worldName = "Map";
    public int tileX = 0;
    public int tileY = 0;

    public bool IsNamedInterior { get; private set; }

    /// <summary>Server / DB row key (original name if set, otherwise Map_x_y).</summary>
    public string GetRoomKeyName()
    {
        if (!string.IsNullOrEmpty(_originalRoomName))
            return _originalRoomName;
        // For an empty name this rebuilds Map_0_0 from the defaults.
        return worldName + "_" + tileX + "_" + tileY;
    }

    public RoomNameInfoData(string roomName)
    {
        _originalRoomName = roomName;
        worldName = "Map";
        tileX = 0;
        tileY = 0;
        IsNamedInterior = true;

        if (string.IsNullOrEmpty(roomName))
            return;

        // Rooms named Map_x_y are standard rooms, not named interiors
        if (roomName.StartsWith("Map_", StringComparison.Ordinal) && roomName.Length > 4)
        {
            string rest = roomName.Substring(4);
            int lastUnderscore = rest.LastIndexOf('_');
            // Splits at the last underscore so negative tiles parse: "Map_3_-2" gives rest "3_-2",
            // tileX 3 and tileY -2, while "Map_a_1" fails and stays an interior.
            if (lastUnderscore > 0 && lastUnderscore < rest.Length - 1
                && int.TryParse(rest.Substring(0, lastUnderscore), out int tx)
                && int.TryParse(rest.Substring(lastUnderscore + 1), out int ty))
            {
                worldName = "Map";
                tileX = tx;
                tileY = ty;
                IsNamedInterior = false;
            }
        }
    }
}

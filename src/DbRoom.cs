/*
 * SQLite row for a room, keyed by an auto-increment Id with an indexed Name, storing tile
 * coordinates and the last public chest opening.
 */
using System;
using UnityEngine;
using SQLite;

[Table("rooms")]
public class DbRoom
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public string Name { get; set; }

    public int TileX { get; set; }
    public int TileY { get; set; }
    public string WorldName { get; set; }
    public DateTime LastPublicChestOpened { get; set; }
}

/*
 * Maps rows of room_interactive_server_prefabs via SQLite attributes: a prefab type placed in a
 * room known by both RoomId and RoomName.
 */
using SQLite;

[Table("room_interactive_server_prefabs")]
public class DbRoomServerPrefab
{
    [PrimaryKey, AutoIncrement, Indexed]
    public int Id { get; set; }

    public int RoomId { get; set; }

    public string RoomName { get; set; }

    public string GOSID { get; set; }

    public int PrefabTypeId { get; set; }

    /// <summary>
    /// Positions and CreatedAt are strings rather than numbers or DateTime, so readers must parse
    /// them.
    /// </summary>
    public string PosX { get; set; }

    public string PosY { get; set; }

    public int RandIndex { get; set; }

    public string Origin { get; set; }

    public string CreatedBy { get; set; }

    public string CreatedAt { get; set; }
}

/*
 * SQLite row for an interactive decor in a room, linked to the room by its name string. It carries
 * a generic key type with up to seven key values, free-form metadata, and ownership and
 * timestamps, all held as strings.
 */
using SQLite;

[Table("room_interactive_decors")]
public class DbRoomInteractiveDecor
{
    [PrimaryKey, AutoIncrement, Indexed]
    public int Id { get; set; }
    public string RoomName { get; set; }
    public string IDSID { get; set; } // Unique Server ID

    public string KeyType { get; set; }
    public string KeyValue { get; set; }
    public string KeyValue2 { get; set; }
    public string KeyValue3 { get; set; }
    public string KeyValue4 { get; set; }
    public string KeyValue5 { get; set; }
    public string KeyValue6 { get; set; }
    
    public string Metadata { get; set; }
    public string OwnedBy { get; set; }
    public string LastUpdateAt { get; set; }
    public string CreatedBy { get; set; }
    public string CreatedAt { get; set; }
}

/*
 * Maps rows of room_sticky_decors via SQLite attributes: a sprite at a float position and rotation
 * in a room identified by name, with creator and a string creation time.
 */
using SQLite;

[Table("room_sticky_decors")]
public class DbRoomStickyDecoration
{
    [PrimaryKey, AutoIncrement, Indexed]
    public int Id { get; set; }

    public string RoomName { get; set; }

    public string IDSID { get; set; }

    public int SpriteId { get; set; }

    public float PosX { get; set; }

    public float PosY { get; set; }

    public float Rotation { get; set; }

    public string CreatedBy { get; set; }

    public string CreatedAt { get; set; }
}

/*
 * Maps rows of room_pet_spawnables via SQLite attributes, each tying a RoomId to a race, skin
 * config, rate percentage and a level range.
 */
using SQLite;

[Table("room_pet_spawnables")]
public class DbRoomPetSpawnable
{
    [PrimaryKey, AutoIncrement, Indexed]
    public int Id { get; set; }

    public int RoomId { get; set; }
    public string Race { get; set; }
    public float RatePercentage { get; set; }
    public string SkinConfig { get; set; }
    public int MinLevel { get; set; }
    public int MaxLevel { get; set; }
}

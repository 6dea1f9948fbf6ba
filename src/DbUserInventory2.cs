/*
 * Maps rows of user_inventories via SQLite attributes: a quantity of one item id in a container,
 * with UserId indexed for per-user lookups.
 */
using SQLite;

[Table("user_inventories")]
public class DbUserInventory2
{
    [PrimaryKey, AutoIncrement, Indexed]
    public int Id { get; set; }
    [Indexed]
    public int UserId { get; set; }
    public string ContainerId { get; set; }
    public int ItemId { get; set; }
    public int Quantity { get; set; }
}

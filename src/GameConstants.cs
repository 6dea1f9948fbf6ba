using UnityEngine;

/// <summary>
/// Central place to store game constants.
/// </summary>
internal class GameConstants
{
    /// <summary>
    /// Spelled "RESSOURCE" in upper case, so it does not equal the lower-case "resource" type
    /// string the inventory code compares against.
    /// </summary>
    public static readonly string INVENTORY_ITEM_TYPE_RESSOURCE = "RESSOURCE";
}

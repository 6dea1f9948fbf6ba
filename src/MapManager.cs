/*
 * Scene component of every map scene. It tells which tile of the world grid the loaded map is:
 * map scenes are named "Map_{TileX}_{TileY}" and named interiors "Map_{TileX}_{TileY}_{Name}", so
 * Awake reads both numbers from the name of the scene this object belongs to (for an interior,
 * the tile it stands on). A scene with any other name keeps the tile set on the component.
 * Neighbour maps, map-edge crossings and the quest arrow are computed from these numbers.
 */
using UnityEngine;

public class MapManager : MonoBehaviour
{
    public int TileX;
    public int TileY;

    private void Awake()
    {
        int tileX;
        int tileY;
        if (TryParseTile(gameObject.scene.name, out tileX, out tileY))
        {
            TileX = tileX;
            TileY = tileY;
        }
    }

    /// <summary>
    /// Reads x and y from "Map_x_y" or "Map_x_y_Name"; "Map_-3_12" gives -3 and 12. Both stay 0
    /// when false is returned.
    /// </summary>
    private static bool TryParseTile(string sceneName, out int tileX, out int tileY)
    {
        tileX = 0;
        tileY = 0;
        if (string.IsNullOrEmpty(sceneName) || !sceneName.StartsWith("Map_", System.StringComparison.Ordinal))
        {
            return false;
        }

        string[] parts = sceneName.Split('_');
        if (parts.Length < 3)
        {
            return false;
        }
        if (int.TryParse(parts[1], out int x) && int.TryParse(parts[2], out int y))
        {
            tileX = x;
            tileY = y;
            return true;
        }
        return false;
    }
}

/*
 * A door or passage out of the map. When this player's character enters its trigger, the room
 * changes to nextMapName, arriving at nextMapPosition (taken as an offset from the object named
 * nextMapSpawnMarkerName in the new map when that is set). An exit of a named interior with no
 * nextMapName leads back to the tile the interior stands on (from the interior's MapManager). The
 * quest arrow points players at the exit that leads toward their target.
 */
using UnityEngine;

public class ExitMapPrefab : MonoBehaviour
{
    public string nextMapName;
    /// <summary>Arrival position in the next map, or offset from the spawn marker when one is named.</summary>
    [SerializeField] private Vector2 nextMapPosition = Vector2.zero;
    /// <summary>Name of an object in the next map that the arrival position is relative to.</summary>
    [SerializeField] private string nextMapSpawnMarkerName;

    /// <summary>Set once the room change is asked for, until the character leaves the trigger.</summary>
    private bool isLeaving;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isLeaving || Engine.Main == null)
        {
            return;
        }
        CharacterContainer character = other.GetComponentInParent<CharacterContainer>();
        if (character == null || !character.IsMine())
        {
            return;
        }

        string destination = GetDestination();
        if (string.IsNullOrEmpty(destination))
        {
            return;
        }

        isLeaving = true;
        Engine.Main.GoToRoom(destination, nextMapPosition.x, nextMapPosition.y,
            string.IsNullOrEmpty(nextMapSpawnMarkerName) ? null : nextMapSpawnMarkerName);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        CharacterContainer character = other.GetComponentInParent<CharacterContainer>();
        if (character != null && character.IsMine())
        {
            // A refused room change (map not available) leaves the player here; the exit works
            // again once they step out and back in.
            isLeaving = false;
        }
    }

    /// <summary>nextMapName, or for a named interior the map of the tile it stands on.</summary>
    private string GetDestination()
    {
        if (!string.IsNullOrEmpty(nextMapName))
        {
            return nextMapName;
        }
        Account account = Engine.GetAccount();
        if (account == null || !new RoomNameInfoData(account.roomName).IsNamedInterior)
        {
            return null;
        }
        MapManager mapManager = FindAnyObjectByType<MapManager>();
        if (mapManager == null)
        {
            return null;
        }
        return CommonUtility.ConvertToRoomSceneName("Map", mapManager.TileX, mapManager.TileY);
    }
}

/*
 * Base for map objects that have a server id: SetEssentialsInfos stores the id,
 * MyCharacterInteracts sends it with the account's room and player name, and isMyCharacterNearBy
 * checks the local character's distance.
 */
using UnityEngine;

public class RoomServerPrefab : MonoBehaviour
{
    string GOSID;
    SkRoomServerPrefabTypeId ItemMapTypeId;

    public void SetEssentialsInfos(string id, SkRoomServerPrefabTypeId ItemMapTypeId) {

        this.GOSID = id;
        this.ItemMapTypeId = ItemMapTypeId;
    }

    public string GetGOSID() {

        return GOSID;
    }

    public void MyCharacterInteracts()
    {
        // GOSID stays null until SetEssentialsInfos has been called.
        Engine.Main.SendClass(new CTSRoomServerPrefabPlayerInteract() { GOSID = GOSID, roomName = Engine.GetAccount().roomName, playername = Engine.GetAccount().playername });
    }

    public bool isMyCharacterNearBy(float distance = 0.5f)
    {
        // Returns false when CharacterContainer.Mine is unset.
        if (CharacterContainer.Mine && CharacterContainer.Mine.IsNear(transform.position, distance))
        {
            return true;
        }
        
        return false;   
    }
}

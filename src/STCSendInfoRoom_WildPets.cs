using System;

/// <summary>
/// A wild pet in a room (mirrors the server's DbRoomPet). The client also builds one locally for
/// each owned team pet.
/// </summary>
[Serializable]
public class STCSendInfoRoom_WildPets
{
    /// <summary>Server DB id of the wild pet; owned pets use a negative id derived from their uuid.</summary>
    public int IdDb;
    /// <summary>Null or empty means the receiver's current room.</summary>
    public string RoomName;
    public string Race;
    public string SkinSettings;
    public int EyeStyle;
    public float EyeHue;
    public int XP;
    public float HP;
    public float CurrentHP;
    public int Seed;
    /// <summary>
    /// Not carried by JsonUtility (a System type), so it stays default on the client.
    /// </summary>
    public DateTime CreatedAt;
    public float InitialX;
    public float InitialY;
    /// <summary>0 to 100.</summary>
    public float FriendlyPercentage;
    /// <summary>0 to 100.</summary>
    public float FullPercentage;
    public GdbCharacterInventoryItem[] FavFoodItems;
    public GdbCharacterInventoryItem[] UsualFoodItems;
}

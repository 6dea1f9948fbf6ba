/// <summary>
/// Types of channel messages. Not type of room.
/// </summary>
public enum EnumCanalMessageType
{
    ///NOTE: Be careful to not change the order you put at the begining. Not change value of older enums. When you add new enums, add them at bottom of this enum list.

    ROOM = 0,           //room canal for users. send messages in all rooms of the game
    ROOM_FAR_AWAY = 1,  //no chat bubble. room canal for users. send message in other room (not in current room as ROOM canal)
    INFO_GAME = 2,      // canal for game helper. Send info only to px. no one will read this message. Be careful, each app use this canal
    /// <summary>
    /// Every member's number is written out, so moving lines keeps INFO_ROOM at 3 and the rest
    /// unchanged; only editing a value renumbers it.
    /// </summary>
    INFO_ROOM = 3,
    PRIVATE_MESSAGE = 4,    // chat message from ROOM canal, but target is set and only sender and receiver can see the message
    GLOBAL = 5,          // global canal for users. Send message to all players of the game, whatever the room.
    SYSTEM = 6,
    STAFF = 7,
    CLAN = 8,
    ERROR = 9,
    /// <summary>
    /// Values run from 0 to 10 with no gaps, so a received number casts straight to a member; 11 or
    /// above casts to a value with no name until a member is added.
    /// </summary>
    DEBUG = 10
    ///NOTE: Be careful to not change the order you put at the begining. Not change value of older enums. When you add new enums, add them at bottom of this enum list.
}

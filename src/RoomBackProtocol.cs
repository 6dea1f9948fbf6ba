/*
 * Serializable messages for what happens inside a room: joining and leaving, position and
 * animation updates, chat and typing, postures, skins, thrown balls, effects, chests, XP and
 * levels, inventory use, resource harvesting, sticky decorations and pet feeding. Many CTS classes
 * have an STC counterpart that adds the acting player's name, and often the room name, to the
 * payload. CTSCharacterPlaceStickyDecoration is the only class with behavior: it builds an id
 * string from its own fields. Players are named by strings, spawned resources are matched by
 * predictablePrefabId, and decorations by idsid.
 */
using System;

[Serializable]
public class CTSAddBotRoom
{
    public string Playername;
}

[Serializable]
public class CTSRemoveBotRoom
{
    public string Playername;
}

[Serializable]
public class CTSApplyEffect
{
    public string Username;
    public CharacterEffect characterEffect;
}

/// <summary>
/// Pairs an ApplyEffectType with one float and one string value field. Every effect type therefore
/// has both slots available in the same class.
/// </summary>
[Serializable]
public class CharacterEffect
{
    public ApplyEffectType EffectType;
    public float floatValue;
    public string stringValue;
}

[Serializable]
public class CTSBuyAndPlaceCraftableItem
{
    public SPosition Position;
    public string Type;
}

[Serializable]
public class CTSOpenChest
{
    /// <summary>
    /// To and Data are untyped strings. This class does not define what Data contains.
    /// </summary>
    public string To;
    public string Data;
}

[Serializable]
public class CTSSendPrivateMessage
{
    public string To;
    public string Message;
}

[Serializable]
public class CTSSendRoomMessage
{
    public string Message;
}

[Serializable]
public class CTSSetPosture
{
    public string PostureId;
}

[Serializable]
public class CTSSendSkinConfigUpdate
{
    public string Playername;
    public SkSkinConfig SkinConfig;
}

[Serializable]
public class CTSThrowBall
{
    public string BallType;
    /// <summary>
    /// Damage is a string, not a number, here and in STCThrowBall.
    /// </summary>
    public string Damage;
    public float X;
    public float Y;
    public bool IsRightDirection;
    /// <summary>
    /// These are named DirectionY and DirectionX here but DirX and DirY in STCThrowBall. Copying
    /// between the two classes must map these fields by hand, because the names differ.
    /// </summary>
    public float DirectionY;
    public float DirectionX;
}

[Serializable]
public class CTSUpdatePosition
{
    public string Username;
    public float X;
    public float Y;
    /// <summary>
    /// AnimName holds an int, not a name string. STCUpdatePosition uses the same int field.
    /// </summary>
    public int AnimName;
    public bool Ground;
    public float vSpeed;
    public float Speed;
    public bool isRight;
}

[Serializable]
public class CTSWritingRoomMessage
{
    public string From;
    public string RoomName;
    public string Message;
    public bool IsMobile;
    public bool IsWriting;
}

[Serializable]
public class STCApplyEffect
{
    public string RoomName;
    public string From;
    public string To;
    public CharacterEffect characterEffect;
}

[Serializable]
public class STCBuyAndPlaceCraftableItem
{
    public string Playername;
    public string Type;
    public SPosition Position;
    /// <summary>
    /// The reply adds the buyer's name and a PriceTechtron int to the position and the craftable
    /// Type string sent in the request.
    /// </summary>
    public int PriceTechtron;
}

[Serializable]
public class STCJoinRoom
{
    public string Username;
    public string ClientLanguage;
    public string SpokenLanguage;
    public string CountryCode;
    public float X;
    public float Y;
    public int Money;
    public int Role;
    public int Gender;
    public int Level;
    public string PostureId;
    public bool IsSleeping;
    public bool IsSitting;
    public bool IsRight;
    /// <summary>
    /// CurrentEmoji is a bool flag here, not an emoji index.
    /// </summary>
    public bool CurrentEmoji;
    public EnumPremiumType PremiumType;
    public string ColorEventTeam;
    public string RoomName;
    /// <summary>
    /// Each entry reuses the full STCApplyEffect message, so it also carries its own RoomName, From
    /// and To beside the effect.
    /// </summary>
    public STCApplyEffect[] Effects;
    public SkSkinConfig SkinConfig;
}

[Serializable]
public class CTSSyncSpokenLanguage
{
    public string SpokenLanguage;
}

[Serializable]
public class STCSpokenLanguage
{
    public string Username;
    public string SpokenLanguage;
}

[Serializable]
public class STCLeaveRoom
{
    public string Username;
}

[Serializable]
public class CTSEndSession
{
}

[Serializable]
public class STCSessionResumed
{
    /// <summary>
    /// SameRoom travels with the Room name, the X and Y position and the HP and Energy values in a
    /// single message.
    /// </summary>
    public bool SameRoom;
    public string Room;
    public float X;
    public float Y;
    public float HP;
    public float Energy;
}

[Serializable]
public class STCLevelUp
{
    public string Playername;
    public int Level;
    public int XP;
    public int NextLevelXP;
    public int PreviousLevelXP;
}

[Serializable]
public class STCOpenChest
{
    public string Username;
    public SkChestGain[] Gains;
}

[Serializable]
public class STCSetPosture
{
    public string Playername;
    public string PostureId;
}

[Serializable]
public class STCThrowBall
{
    public string Username;
    public string BallType;
    public string Damage;
    public float X;
    public float Y;
    public bool IsRightDirection;
    public float DirX;
    public float DirY;
}

[Serializable]
public class STCUpdatePosition
{
    public string Username;
    public float X;
    public float Y;
    public int AnimName;
    public bool Ground;
    public float vSpeed;
    public float Speed;
    public bool isRight;
}

[Serializable]
public class CTSSendSequencePositions
{
    public string Username;
    /// <summary>
    /// Sends several SequencePosition entries for one user in a single message, where
    /// CTSUpdatePosition sends only one position.
    /// </summary>
    public SequencePosition[] Sequence;
}

[Serializable]
public class STCAddXP
{
    public string From;
    public string To;
    public int XPTotal;
    public int XPAdded;
}

[Serializable]
public class STCSendPlayerSmiley
{
    public string From;
    public string To;
    public int IndexSmiley;
}

[Serializable]
public class STCSendPlayerHP
{
    public float HP;
}

[Serializable]
public class STCSendSkinConfigUpdate
{
    public string Playername;
    public SkSkinConfig SkinConfig;
}

[Serializable]
public class CTSManualRemoveInventoryItem
{
    public GdbCharacterInventoryItem GdbCharacterInventoryItem;
}

[Serializable]
public class CTSManualUseInventoryItem
{
    /// <summary>
    /// The usage details travel as a JSON string. Their shape is set by the code that builds and
    /// parses it, not by this class.
    /// </summary>
    public string jsonInventoryItemUsageMetadata;
    public GdbCharacterInventoryItem inventoryItemUsed;
}

[Serializable]
public class STCManualUseInventoryItem
{
    public string playername;
    public string roomName;
    public string jsonInventoryItemUsageMetadata;
    public GdbCharacterInventoryItem inventoryItemUsed;
}

[Serializable]
public class CTSCharacterEnterWater
{
    public string username;
}

[Serializable]
public class STCCharacterWonItem
{
    public string playername;
    public string roomName;
    public GdbCharacterInventoryItem inventoryItemWon;
    /// <summary>
    /// Three separate bools let each of these frontend flags be set on or off independently for a
    /// single win.
    /// </summary>
    public bool isFrontendAnimationDisplayed;
    public bool isFrontendHasFoundMessageDisplayed;
    public bool isFrontendHasWonMessageDisplayed;
}

[Serializable]
public class CTSCharacterPickUpResource
{
    public string username;
    /// <summary>
    /// The same predictablePrefabId field appears in the start, cancel and pick-up messages for a
    /// resource, in both directions.
    /// </summary>
    public string predictablePrefabId;
    public int resourceSpriteId;
}

[Serializable]
public class CTSCharacterCancelHarvestingResource
{
    public string username;
    public string predictablePrefabId;
}

[Serializable]
public class STCCharacterCancelHarvestingResource
{
    public string username;
    public string roomName;
    public string predictablePrefabId;
}

[Serializable]
public class CTSCharacterStartHarvestingResource
{
    public string username;
    public string predictablePrefabId;
    public int resourceSpriteId;
    public int toolSpriteId;
}

[Serializable]
public class STCCharacterStartHarvestingResource
{
    public string username;
    public string roomName;
    public string predictablePrefabId;
    public int toolSpriteId;
}

[Serializable]
public class STCCharacterPickUpResource
{
    public string username;
    public string roomName;
    public string predictablePrefabId;
    /// <summary>
    /// The respawn time is a double, and the nested characterWonItem holds the item won together
    /// with its own display flags.
    /// </summary>
    public double nextRespawnServerTimestamp;
    public STCCharacterWonItem characterWonItem;
}

[Serializable]
public class CTSCharacterPlaceStickyDecoration
{
    public string username;
    public string roomName;
    public int spriteId;
    public float x;
    public float y;
    public float rotation;

    /// <summary>
    /// Joins username, spriteId, x, y and rotation with underscores. For example, username p1,
    /// spriteId 7, x 1.5, y 2 and rotation 0 give p1_7_1.5_2_0. The same data always gives the same
    /// string, so two placements by one user with equal sprite, position and rotation get the same
    /// id. string.Format uses the current culture for the floats, so the decimal separator can
    /// differ between machines. A null username becomes an empty segment, and a null data throws
    /// NullReferenceException.
    /// </summary>
    public static string GeneratePredictableUuidFromData(CTSCharacterPlaceStickyDecoration data)
    {
        return string.Format("{0}_{1}_{2}_{3}_{4}", data.username, data.spriteId, data.x, data.y, data.rotation);
    }
}

[Serializable]
public class STCCharacterPlaceStickyDecoration
{
    public string username;
    public string roomName;
    public int spriteId;
    public float x;
    public float y;
    public float rotation;
    public string createdAt;
}

[Serializable]
public class STCCharacterRemoveStickyDecoration
{
    public string roomName;
    public string idsid;
}

[Serializable]
public class STCSendInfoRoom_StickyDecoration
{
    public string idsid;
    public int spriteId;
    public float x;
    public float y;
    public float rotation;
    public string createdAt;
    public string createdBy;
}

[Serializable]
public class CTSFeedPet
{
    /// <summary>
    /// Names both petId and ownedPetUuid. STCFeedPet echoes both and adds xp, the friendly and full
    /// percentages, and the favourite food items.
    /// </summary>
    public string petId;
    public string ownedPetUuid;
    public GdbCharacterInventoryItem foodGiven;
}

[Serializable]
public class STCFeedPet
{
    public string petId;
    public string ownedPetUuid;
    public string username;
    public string roomName;
    public int xp;
    public float friendlyPercentage;
    public float fullPercentage;
    public GdbCharacterInventoryItem[] favFoodItems;
    public GdbCharacterInventoryItem foodGiven;
}

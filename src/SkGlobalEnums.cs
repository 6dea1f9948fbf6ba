/*
 * GIFT_RAIN is implicitly 0, while GIFT_FROM_SKY is set explicitly to 1.
 */
using Newtonsoft.Json;
using System;

[Serializable] public enum SkSpecialCommand {
    GIFT_RAIN
}

[Serializable] public enum SkRoomServerPrefabTypeId {
    GIFT_FROM_SKY = 1
}

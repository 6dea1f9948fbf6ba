// Stand-in for the game's server: what touching the map's zones asks of it (job F4), and the
// teleport and effect packets those flows send.
// - Water: CTSCharacterEnterWater fills every empty bucket of the player (BUCKET_EMPTY ->
//   BUCKET_FULL_WATER), as the client does on its side; no answer.
// - Paint bucket (and the colour, size, opacity items): CTSApplyEffect on oneself, or on anyone for
//   staff (MODO and up, as ChatCommandSettings asks), goes to the target's room as STCApplyEffect and
//   is kept for those who meet the player later (STCJoinRoom.Effects); SET_RESET clears them. The
//   client sends a bucket's colour on every physics step it stands in it: an effect the player
//   already wears is not sent again.
// - Jail: /jail is a staff CTSTeleportMapCommand that sends the player to where the staff member
//   stands (inside a jail); the jailed player may send its own CTSTeleportMapCommand
//   (CanvasInterface.FreeSomeone, the release button) once JailSeconds have passed, and is answered
//   STCTeleportMapCommand like a staff teleport. Any other teleport by a non-staff player is refused.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class ServerSession
    {
        /// <summary>Effects the player wears (STCApplyEffect as sent), since the last SET_RESET.</summary>
        public readonly List<STCApplyEffect> AppliedEffects = new List<STCApplyEffect>();
        /// <summary>When a staff member jailed the player; null when not jailed.</summary>
        public DateTime? JailedAt;
    }

    public partial class GameServerState
    {
        /// <summary>The jail countdown the client shows before its release button (PanelSpecialMapInfo.IEDisplayJail).</summary>
        public const int JailSeconds = 300;

        void On(ServerSession s, CTSCharacterEnterWater p)
        {
            if (s.IsGuest) return;
            List<GdbCharacterInventoryItem> items = s.Account.ItemsInventory;
            int empty = CommonUtilityInventory.GetTotalItemQuantity(items, "resource", (int)EnumRessourcesSpriteId.BUCKET_EMPTY);
            if (empty <= 0) return;
            TakeItems(s, (int)EnumRessourcesSpriteId.BUCKET_EMPTY, empty);
            GrantItems(s, new[]
            {
                new SkChestGain { Type = "resource", Value = ((int)EnumRessourcesSpriteId.BUCKET_FULL_WATER).ToString(), Quantity = empty, Metadata = "" },
            });
            Log(s.Username + " filled " + empty + " bucket(s) with water in " + s.Room);
        }

        void On(ServerSession s, CTSApplyEffect p)
        {
            if (s.IsGuest || p.characterEffect == null) return;
            ServerSession target = string.IsNullOrEmpty(p.Username) ? s : FindOpenSession(p.Username);
            if (target == null || target.Room == null) return;
            if (target != s && s.Role < EnumUserRole.MODO)
            {
                Log(s + ": effect on " + p.Username + " refused: not staff");
                return;
            }

            CharacterEffect effect = p.characterEffect;
            if (effect.EffectType == ApplyEffectType.SET_RESET)
                target.AppliedEffects.Clear();
            else
            {
                STCApplyEffect current = target.AppliedEffects.LastOrDefault(e => e.characterEffect.EffectType == effect.EffectType);
                if (current != null && current.characterEffect.floatValue == effect.floatValue && (current.characterEffect.stringValue ?? "") == (effect.stringValue ?? ""))
                    return;
            }
            var applied = new STCApplyEffect { RoomName = target.Room, From = s.Username, To = target.Username, characterEffect = effect };
            if (effect.EffectType != ApplyEffectType.SET_RESET) target.AppliedEffects.Add(applied);
            SendToRoom(target.Room, applied);
        }
    }
}

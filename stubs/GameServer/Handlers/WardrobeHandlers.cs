// Stand-in for the game's server: the wardrobe (job G5). A new character owns the level-1 clothes
// of the game's chest table (CommonSettings.getChestClothes), each rolled with its affixes as the
// game's server does (ClothAffixCatalog.CreateRolledItem). CTSSendSkinConfigUpdate is kept only
// for what the wardrobe owns (ClothAffixRuntime.SanitizeSkinConfigAgainstWardrobe) and shown to
// the room; the sender already wears it, and hears back only when something was taken off.
using System;

namespace GameServer
{
    public partial class GameServerState
    {
        /// <summary>The chest table's first level of every cloth type, in the wardrobe.</summary>
        public static void GiveStartingWardrobe(ServerAccount a)
        {
            a.Wardrobe.EnsureLists();
            foreach (EnumClothType type in Enum.GetValues(typeof(EnumClothType)))
            {
                var levels = CommonSettings.getChestClothes(type);
                string dbType = SvWardrobe.EnumClothTypeToDb(type);
                if (levels.Count == 0 || dbType == null) continue;
                foreach (int clothId in levels[0])
                    a.Wardrobe.AddInstanceFrontendOnly(type, ClothAffixCatalog.CreateRolledItem(dbType, clothId));
            }
        }

        void On(ServerSession s, CTSSendSkinConfigUpdate p)
        {
            ServerAccount a = s.Account;
            if (a == null || p.SkinConfig == null || a.IsGuest) return;
            bool changed = ClothAffixRuntime.SanitizeSkinConfigAgainstWardrobe(p.SkinConfig, a.Wardrobe);
            a.SkinConfig = p.SkinConfig;
            var update = new STCSendSkinConfigUpdate { Playername = a.Username, SkinConfig = a.SkinConfig };
            if (s.Room != null) SendToRoom(s.Room, update, changed ? null : s);
            else if (changed) s.Send(update);
            Log(a.Username + " changed clothes" + (changed ? " (not owned taken off)" : ""));
        }
    }
}

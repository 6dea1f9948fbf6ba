// Stand-in for the game's server: a player's account, kept in memory only.
// ServerAccount is partial: a job group may add the per-account state it needs in its own file
// (skills, guild, marketplace listings, ...).
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class ServerAccount
    {
        /// <summary>Account number (SkUser.DbId); 0 for a guest.</summary>
        public int DbId;
        public string Username;
        public string Password = "";
        public string Mail = "";
        public int Gender;
        public EnumUserRole Role = EnumUserRole.USER;
        /// <summary>A guest lives only as long as its session and is never in the account list.</summary>
        public bool IsGuest;

        public int Money;
        public int XP;
        public float HP;
        public float Energy;
        public bool IsPVPMode;
        public string TeamColor = "";
        public EnumPremiumType PremiumType = EnumPremiumType.NONE;
        public string CountryCode = "";
        public SkSkinConfig SkinConfig;
        public SkWardrobe Wardrobe;

        /// <summary>Where the next login starts (the last room joined and the last position reported).</summary>
        public string LastRoom;
        public float LastX;
        public float LastY;

        public List<SkInventoryStack> Inventory = new List<SkInventoryStack>();
        public List<GdbCharacterInventoryItem> ItemsInventory = new List<GdbCharacterInventoryItem>();
        public List<GdbCharacterPet> OwnedPets = new List<GdbCharacterPet>();
        public List<GdbCharacterQuest> QuestsProgress = new List<GdbCharacterQuest>();

        /// <summary>Level from XP by the game's own curve.</summary>
        public int Level => GameFormula.GetLevelFromXP(XP);
        public int PreviousLevelXP => GameFormula.GetXPForLevel(Level);
        public int NextLevelXP => GameFormula.GetXPForNextLevel(Level);
        public float MaxHP => GameFormula.GetPlayerMaxHP(0f);

        /// <summary>The SkUser of STCSendLoginInfo.</summary>
        public SkUser ToSkUser(int dbId)
        {
            return new SkUser
            {
                DbId = dbId,
                Username = Username,
                LastRoom = LastRoom,
                LastX = LastX,
                LastY = LastY,
                Money = Money,
                Techtron = 0,
                Role = Role,
                Gender = Gender,
                TeamColor = TeamColor,
                XP = XP,
                HP = HP,
                Energy = Energy,
                IsPVPMode = IsPVPMode,
                SkinConfig = SkinConfig,
                Wardrobe = Wardrobe,
                PremiumType = PremiumType,
                CountryCode = CountryCode,
                Level = Level,
                NextLevelXP = NextLevelXP,
                PreviousLevelXP = PreviousLevelXP,
            };
        }
    }
}

// Wild pets — éditez ce fichier : couleurs par race, loot par race, fallback, spawns.

using System.Collections.Generic;

public static class WildPetSettings
{
    /// <summary>
    /// This is called by the static field of WildPetColorCatalog, so the palettes are read when
    /// that class is first used.
    /// </summary>
    public static Dictionary<EnumPetRace, List<WildPetColorCatalog.ColorEntry>> BuildColors()
    {
        Dictionary<EnumPetRace, List<WildPetColorCatalog.ColorEntry>> dict = new Dictionary<EnumPetRace, List<WildPetColorCatalog.ColorEntry>>();

        // Copies the array into a new list. If the same race is set twice, only the last call
        // counts.
        void Set(EnumPetRace race, WildPetColorCatalog.ColorEntry[] entries)
        {
            dict[race] = new List<WildPetColorCatalog.ColorEntry>(entries);
        }

        // FindByColors matches these palette strings ignoring case, so a changed string no longer
        // matches values passed in with the old text. The weights 50, 30, 15 and 5 add up to 100,
        // so with the default roll the last palette comes up 5 times in 100.
        Set(EnumPetRace.Ratonon, new WildPetColorCatalog.ColorEntry[]
        {
            new WildPetColorCatalog.ColorEntry("FFE55AFF,FFD800FF,FCD603FF,FF6400FF,FFA300FF", 50,
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.YELLOW_FUR, 1, 0.40)),
            new WildPetColorCatalog.ColorEntry("A87100FF,FF6D00FF,FC7D03FF,FF1200FF,FFA300FF", 30,
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.ORANGE_FUR, 1, 0.40)),
            new WildPetColorCatalog.ColorEntry("7B59FFFF,A000FFFF,2603FCFF,0096FFFF,B800FFFF", 15,
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.PURPLE_FUR, 1, 0.40)),
            new WildPetColorCatalog.ColorEntry("FF596CFF,970016FF,FC033EFF,8B0002FF,7500FFFF", 5,
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.RED_FUR, 1, 0.55),
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.RED_FEATHER, 1, 0.35)),
        });

        // Poko's weights are 70 and 30 of 100. The pink palette adds PINK_FEATHER, which the race
        // loot also lists, and the merged list keeps both.
        Set(EnumPetRace.Poko, new WildPetColorCatalog.ColorEntry[]
        {
            new WildPetColorCatalog.ColorEntry("FF8AC8FF,FF4FA3FF,FFD0E8FF,E85A9AFF,FFB6D9FF", 70,
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.PINK_FEATHER, 1, 0.45)),
            new WildPetColorCatalog.ColorEntry("7DFFB0FF,2ECC71FF,C8FFE0FF,1A9B5CFF,A8F5C8FF", 30,
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.GREEN_FEATHER, 1, 0.45)),
        });

        Set(EnumPetRace.Blop, new WildPetColorCatalog.ColorEntry[]
        {
            new WildPetColorCatalog.ColorEntry("6EC8FFFF,2A9DF4FF,B8E8FFFF,1E6FBFFF,8FD4FFFF", 70,
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.BLUE_FUR, 1, 0.45)),
            new WildPetColorCatalog.ColorEntry("C29BFFFF,8B5CFFFF,E8D6FFFF,5A2DBFFF,B89AFFFF", 30,
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.PURPLE_FUR, 1, 0.45)),
        });

        return dict;
    }

    /// <summary>
    /// This is read by the static field of WildPetEyeCatalog. Hues are fractions of a turn: 180f /
    /// 360f gives 0.5, and the constructor wraps any value outside 0 to 1.
    /// </summary>
    public static Dictionary<EnumPetRace, List<WildPetEyeCatalog.EyeEntry>> BuildEyes()
    {
        Dictionary<EnumPetRace, List<WildPetEyeCatalog.EyeEntry>> dict = new Dictionary<EnumPetRace, List<WildPetEyeCatalog.EyeEntry>>();

        void Set(EnumPetRace race, WildPetEyeCatalog.EyeEntry[] entries)
        {
            dict[race] = new List<WildPetEyeCatalog.EyeEntry>(entries);
        }

        // The style 1 entries carry 15 + 10 = 25 of the 100 total weight.
        Set(EnumPetRace.Ratonon, new WildPetEyeCatalog.EyeEntry[]
        {
            new WildPetEyeCatalog.EyeEntry(0, 0.11f, 40),
            new WildPetEyeCatalog.EyeEntry(0, 0.56f, 35),
            new WildPetEyeCatalog.EyeEntry(1, 0.33f, 15),
            new WildPetEyeCatalog.EyeEntry(1, 0.83f, 10),
        });

        Set(EnumPetRace.Poko, new WildPetEyeCatalog.EyeEntry[]
        {
            new WildPetEyeCatalog.EyeEntry(0, 0.89f, 50),
            new WildPetEyeCatalog.EyeEntry(0, 180f / 360f, 30),
            new WildPetEyeCatalog.EyeEntry(1, 0.14f, 20),
        });

        Set(EnumPetRace.Blop, new WildPetEyeCatalog.EyeEntry[]
        {
            new WildPetEyeCatalog.EyeEntry(0, 0.58f, 50),
            new WildPetEyeCatalog.EyeEntry(0, 0.78f, 30),
            new WildPetEyeCatalog.EyeEntry(1, 90f / 360f, 20),
        });

        return dict;
    }

    /// <summary>
    /// These are resource rewards with quantities but no rarity override argument, so the override
    /// stays 0.
    /// </summary>
    public static List<RewardSetting> BuildLootFallback()
    {
        return new List<RewardSetting>
        {
            WildPetLootCatalog.Item(EnumRessourcesSpriteId.MONSTAGO_LEAF, 3),
            WildPetLootCatalog.Item(EnumRessourcesSpriteId.STONE, 1),
            WildPetLootCatalog.Item(EnumRessourcesSpriteId.RED_MUSHROOM, 2),
            WildPetLootCatalog.Item(EnumRessourcesSpriteId.YOUNG_ORANGE_FLOWER, 2),
            WildPetLootCatalog.Item(EnumRessourcesSpriteId.SEED_ECALYPTUS, 1),
        };
    }

    /// <summary>
    /// This is read by the static field of WildPetLootCatalog. A race missing here gets an empty
    /// list there. Palette rewards are added on top, so Blop's first palette puts BLUE_FUR twice in
    /// its merged list.
    /// </summary>
    public static Dictionary<EnumPetRace, List<RewardSetting>> BuildLootByRace()
    {
        return new Dictionary<EnumPetRace, List<RewardSetting>>
        {
            [EnumPetRace.Ratonon] = new List<RewardSetting>
            {
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.BROWN_FUR, 2, 0.50),
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.MEAT, 1, 0.28),
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.CLAW, 1, 0.14),
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.ANIMAL_TOOTH, 1, 0.08),
            },
            [EnumPetRace.Poko] = new List<RewardSetting>
            {
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.PINK_FEATHER, 2, 0.50),
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.YELLOW_FEATHER, 1, 0.30),
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.CLAW, 1, 0.20),
            },
            [EnumPetRace.Blop] = new List<RewardSetting>
            {
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.BLUE_FUR, 2, 0.45),
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.PURPLE_FUR, 1, 0.25),
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.PORK, 1, 0.18),
                WildPetLootCatalog.Item(EnumRessourcesSpriteId.HOLLOW_BONE, 1, 0.12),
            },
        };
    }

    /// <summary>
    /// Each SetCurrentMap call is followed by the spawns listed for that map, and the comments name
    /// each map by its coordinates. Every spawn here uses rate 100 and levels 1 to 5.
    /// </summary>
    public static List<WildPetSpawnSetting> BuildSpawns()
    {
        List<WildPetSpawnSetting> spawns = new List<WildPetSpawnSetting>();

        // Map (0,0) lists all three races. Only this call passes 5 as the third argument; the
        // others pass null.
        WildPetSpawnCatalog.SetCurrentMap(0, 0, 5);
        spawns.Add(WildPetSpawnSetting.Create(EnumPetRace.Ratonon).SetRate(100).SetLevels(1, 5));
        spawns.Add(WildPetSpawnSetting.Create(EnumPetRace.Poko).SetRate(100).SetLevels(1, 5));
        spawns.Add(WildPetSpawnSetting.Create(EnumPetRace.Blop).SetRate(100).SetLevels(1, 5));

        // Gauche (-1,0) : ratonon seulement
        WildPetSpawnCatalog.SetCurrentMap(-1, 0, null);
        spawns.Add(WildPetSpawnSetting.Create(EnumPetRace.Ratonon).SetRate(100).SetLevels(1, 5));

        // Droite (+1,0) : ratonon + loot bonus poil orange
        WildPetSpawnCatalog.SetCurrentMap(1, 0, null);
        // Adds ORANGE_FUR at 0.35 through the spawn itself, separately from the ORANGE_FUR at 0.40
        // that comes with the orange Ratonon palette.
        spawns.Add(WildPetSpawnSetting.Create(EnumPetRace.Ratonon)
            .SetRate(100)
            .SetLevels(1, 5)
            .SetAdditionalRewards(WildPetLootCatalog.Item(EnumRessourcesSpriteId.ORANGE_FUR, 1, 0.35)));

        return spawns;
    }
}

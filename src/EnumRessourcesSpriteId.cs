/// <summary>
/// Resource sprite ids with explicit but gapped values, so each member keeps its number wherever
/// its line sits. NONE lies far outside the range used by the others.
/// </summary>
public enum EnumRessourcesSpriteId
{
    /// <summary>
    /// At -9999, NONE is the only negative value, so it cannot collide with any real sprite id.
    /// </summary>
    NONE = -9999,
    SEED_ECALYPTUS = 0,
    MONSTAGO_LEAF = 1,
    RED_MUSHROOM = 2,
    STONE = 3,
    YOUNG_ORANGE_FLOWER = 4,
    /// <summary>
    /// The values jump from 4 to 9; casting 5 to 8 gives a value with no member name.
    /// </summary>
    WHITE_FLOWER = 9,
    DIRT_PILE = 10,
    GREEN_LEAF = 11,
    FLOWER_STEM = 12,

    TOMATO = 13,
    SEED_TOMATO = 14,

    WOOD = 15,
    SEED_TREE_WOOD = 16,

    TELEPORT_POTION = 33,
    SAND = 39,

    BUCKET_EMPTY = 42,
    BUCKET_FULL_WATER = 43,

    /// <summary>
    /// The axe and pickaxe pairs step by three per tier (44, 47, 50, 53), so 46, 49, 52 and 55 have
    /// no member.
    /// </summary>
    WOODEN_AXE = 44,
    WOODEN_PICKAXE = 45,

    IRON_AXE = 47,
    IRON_PICKAXE = 48,

    GOLD_AXE = 50,
    GOLD_PICKAXE = 51,

    DIAMOND_AXE = 53,
    DIAMOND_PICKAXE = 54,

    IRON_ROCK = 56,
    GOLD_ROCK = 57,
    EMERALD_ROCK = 58,
    ORANGE_ROCK = 59,
    DIAMOND_ROCK = 60,

    ORANGE_GEMS = 61,
    GREEN_GEM = 62,
    PURPLE_CRYSTAL = 63,

    GREEN_ORE_PILE = 66,
    JADE_ORE = 70,

    IRON_INGOT = 76,
    GOLD_INGOT = 77,
    DIAMOND_INGOT = 89,

    WATER = 163,
    MILK = 164,

    EGG = 166,

    GARLIC = 174,
    OLIVES = 175,
    MEAT = 177,
    PORK = 178,
    CARROT = 179,
    CUCUMBER = 180,
    LETTUCE = 181,
    ONION = 182,
    VANILLA = 183,
    HONEY = 184,

    WHEAT = 189,
    RYE = 190,
    CORN = 191,
    OLIVE = 192,
    SUGAR_CANE = 193,
    ROCK_SALT = 194,

    /// <summary>
    /// The seed ids run without gaps from 195 to 206, and SUNFLOWER follows at 207.
    /// </summary>
    SEED_TREE_OLIVE = 195,
    SEED_TREE_GARLIC = 196,
    SEED_TREE_CAROTTE = 197,
    SEED_TREE_SUGAR_CANE = 198,
    SEED_TREE_CORN = 199,
    SEED_TREE_RYE = 200,
    SEED_TREE_WHEAT = 201,
    SEED_TREE_VANILLA = 202,
    SEED_TREE_LETTUCE = 203,
    SEED_TREE_CUCUMBER = 204,
    SEED_TREE_ONION = 205,
    SEED_TREE_SUNFLOWER = 206,

    SUNFLOWER = 207,

    /// <summary>
    /// Feathers (208–218) and furs (219–229) list the same eleven colours in the same order, so a
    /// fur is its feather plus 11; BLUE is 209, then 220.
    /// </summary>
    RED_FEATHER = 208,
    BLUE_FEATHER = 209,
    GREEN_FEATHER = 210,
    YELLOW_FEATHER = 211,
    ORANGE_FEATHER = 212,
    PURPLE_FEATHER = 213,
    PINK_FEATHER = 214,
    BROWN_FEATHER = 215,
    BLACK_FEATHER = 216,
    WHITE_FEATHER = 217,
    GRAY_FEATHER = 218,

    RED_FUR = 219,
    BLUE_FUR = 220,
    GREEN_FUR = 221,
    YELLOW_FUR = 222,
    ORANGE_FUR = 223,
    PURPLE_FUR = 224,
    PINK_FUR = 225,
    BROWN_FUR = 226,
    BLACK_FUR = 227,
    WHITE_FUR = 228,
    GRAY_FUR = 229,

    CLAW = 230,
    ANIMAL_BONE = 231,
    HOLLOW_BONE = 232,
    RIB_BONE = 233,
    ANIMAL_TOOTH = 234,

    /// <summary>
    /// Fertilizers take 235–239 and padlocks 240–244, five consecutive values per tier group.
    /// </summary>
    SIMPLE_FERTILIZER = 235,
    DOUBLE_FERTILIZER = 236,
    TRIPLE_FERTILIZER = 237,
    MAGIC_FERTILIZER = 238,
    DIVINE_FERTILIZER = 239,

    WOODEN_PADLOCK = 240,
    IRON_PADLOCK = 241,
    GOLD_PADLOCK = 242,
    DIAMOND_PADLOCK = 243,
    ETERNAL_PADLOCK = 244,

}

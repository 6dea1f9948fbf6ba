/*
 * Outfit slots with explicit values 0 to 12; UNKNOW at 0 is the default for an unset field.
 */
#region Enum

public enum EnumClothType
{
    UNKNOW = 0,
    RIGHT_SHOE = 1,
    LEFT_SHOE = 2,
    RIGHT_GLOVE = 3,
    LEFT_GLOVE = 4,
    PANTS = 5,
    TSHIRT = 6,
    HAIRCUP = 7,
    GLASSES = 8,
    SKIN_COLOR = 9,
    TATTOO_FACE = 10,
    CAPE = 11,
    HAT = 12

}
#endregion

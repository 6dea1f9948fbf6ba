/// <summary>
/// Weather modes 0 to 6 with explicit values; _MAX is 7, equal to the count of real modes.
/// </summary>
public enum EnumAtmosphereMode
{
    SUNNY = 0,
    CLOUDY_LOW = 1,
    CLOUDY_MEDIUM = 2,
    CLOUDY_HIGH = 3,
    HARDCLOUDY = 4,
    SMOKING = 5,
    LIGHTING = 6,

    _MAX = 7
}

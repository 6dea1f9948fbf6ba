/// <summary>
/// Effect operations numbered by declaration order, SET_COLOR 0 through SET_RESET 5; inserting one
/// shifts later numbers.
/// </summary>
public enum ApplyEffectType
{
    SET_COLOR,
    SET_MAGIC_INSECT,
    SET_SIZE,
    SET_FLIP_VERTICAL,
    SET_OPACITY,
    SET_RESET
}

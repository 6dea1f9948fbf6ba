/// <summary>
/// Gender codes with explicit values; UNKNOW at 0 is what an unset field holds.
/// </summary>
public enum EnumUserGender
{
    UNKNOW = 0,
    BOY = 1,
    GIRL = 2,
}

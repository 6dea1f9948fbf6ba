/// <summary>
/// Account roles with explicit values rising from GUEST at 0 to ADMIN at 5.
/// </summary>
public enum EnumUserRole
{
    GUEST = 0, //Reserved for login screen...
    USER =1,
    ANIMATOR = 2,
    MODO = 3,
    SUPERMODO = 4,
    ADMIN = 5
}

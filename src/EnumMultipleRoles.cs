/// <summary>
/// Définit les rôles multiples disponibles pour l'affichage des messages
/// </summary>
public enum EnumMultipleRoles
{
    /// <summary>
    /// Values follow declaration order, from ADMIN_MODO_ANIMATOR at 0 to EVERYONE_EXCEPT_GUEST at
    /// 5; inserting a member renumbers the ones after it.
    /// </summary>
    ADMIN_MODO_ANIMATOR,  // ADMIN, MODO ou ANIMATOR
    ADMIN_MODO,           // ADMIN ou MODO
    ADMIN_ANIMATOR,
    ADMIN,
    EVERYONE,
    EVERYONE_EXCEPT_GUEST
}

/// <summary>
/// Constants partagées pour le système de quêtes
/// </summary>
public static class QuestConstants
{
    /// <summary>Nombre maximum de quêtes actives simultanées</summary>
    public const int MAX_ACTIVE_QUESTS = 3;

    /// <summary>Statut en cours</summary>
    public const string STATUS_IN_PROGRESS = "IN_PROGRESS";

    /// <summary>Statut terminé</summary>
    public const string STATUS_FINISHED = "FINISHED";

    /// <summary>Durée de cooldown quotidien en secondes (6 heures = 21600 secondes)</summary>
    public const int DAILY_COOLDOWN_SECONDS = 21600;

    /// <summary>Chapter ID des quêtes quotidiennes</summary>
    public const string CHAPTER_DAILY = "daily";
}

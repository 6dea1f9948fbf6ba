/// <summary>
/// Analytics event names + param keys.
/// </summary>
public static class AnalyticsEvents
{
    // Lifecycle & auth
    public const string AppStart = "app_start";
    /// <summary>
    /// The string value, not the constant's name, is what gets reported as the event name, so
    /// changing a value changes what is recorded.
    /// </summary>
    public const string AnalyticsReady = "analytics_ready";
    public const string SocketConnected = "socket_connected";
    public const string SocketFailed = "socket_failed";
    public const string SocketDisconnected = "socket_disconnected";
    public const string SoftReconnectStart = "soft_reconnect_start";
    public const string SoftReconnectOk = "soft_reconnect_ok";
    public const string SoftReconnectFail = "soft_reconnect_fail";
    public const string ClientOutdated = "client_outdated";
    /// <summary>
    /// Five constants share the windows_update_ prefix and cover available, ready, skipped, applied
    /// and failed.
    /// </summary>
    public const string WindowsUpdateAvailable = "windows_update_available";
    public const string WindowsUpdateReady = "windows_update_ready";
    public const string WindowsUpdateSkipped = "windows_update_skipped";
    public const string WindowsUpdateApplied = "windows_update_applied";
    public const string WindowsUpdateFailed = "windows_update_failed";
    public const string LoginAttempt = "login_attempt";
    public const string LoginAuthFail = "login_auth_fail";
    public const string LoginFail = "login_fail";
    public const string LoginSuccess = "login_success";
    public const string LoginGuestClick = "login_guest_click";
    public const string LoginPromptBoot = "login_prompt_boot";
    public const string LoginPromptWall = "login_prompt_wall";
    public const string RegisterClick = "register_click";
    public const string GuestHitWall = "guest_hit_wall";
    public const string OpenWebsite = "open_website";

    // First-time milestones
    public const string FirstLogin = "first_login";
    /// <summary>
    /// These first_ event names are separate strings from the Milestone keys below, and their
    /// wording differs: first_map_enter here, ga_once_first_map there.
    /// </summary>
    public const string FirstMapEnter = "first_map_enter";
    public const string FirstThrowBall = "first_throw_ball";
    public const string FirstCombat = "first_combat";
    public const string FirstPetKill = "first_pet_kill";
    public const string FirstPetCapture = "first_pet_capture";
    /// <summary>
    /// Sits with the first-time names but has no first_ prefix, so it is a different event from
    /// FirstPetCapture.
    /// </summary>
    public const string PetCapture = "pet_capture";
    public const string FirstHarvest = "first_harvest";
    public const string FirstQuestComplete = "first_quest_complete";
    public const string FirstLevelUp = "first_level_up";
    public const string FirstPurchase = "first_purchase";
    public const string FirstCraft = "first_craft";

    // Gameplay loop
    public const string MapEnter = "map_enter";
    public const string MapMissing = "map_missing";
    public const string Teleport = "teleport";
    public const string SessionPause = "session_pause";
    public const string SessionResume = "session_resume";
    public const string SessionEnd = "session_end";
    /// <summary>
    /// Used by SessionDuration: the label "5m" gives "session_5m". The pause, resume and end events
    /// share this prefix, so the label "end" would give the same string as SessionEnd.
    /// </summary>
    public const string SessionDurationPrefix = "session_";
    public const string CombatStarted = "combat_started";
    public const string PetKilled = "pet_killed";
    public const string PlayerDeath = "player_death";
    public const string PetFeed = "pet_feed";
    public const string LevelUp = "level_up";
    /// <summary>
    /// Used by CharacterLevel: level 5 gives "character_level_5".
    /// </summary>
    public const string CharacterLevelPrefix = "character_level_";
    /// <summary>
    /// Placeholder {0} takes the profession id and {1} the level; ProfessionLevel("farming", 3)
    /// gives "profession_farming_level_3".
    /// </summary>
    public const string ProfessionLevelFormat = "profession_{0}_level_{1}";
    public const int EarlyLevelCap = 10;

    // Quests / goals / achievements
    public const string QuestProgress = "quest_progress";
    public const string QuestComplete = "quest_complete";
    public const string AchievementReady = "achievement_ready";
    public const string AchievementClaimed = "achievement_claimed";
    public const string HelpBookOpen = "help_book_open";
    public const string DiscordClick = "discord_click";

    // Push
    public const string PushPermissionPrompt = "push_permission_prompt";
    public const string PushTokenRegistered = "push_token_registered";

    // Economy
    public const string ShopBuy = "shop_buy";
    public const string ShopSell = "shop_sell";
    public const string ShopBuyFail = "shop_buy_fail";
    public const string ChestOpen = "chest_open";
    public const string HarvestComplete = "harvest_complete";
    public const string CraftAttempt = "craft_attempt";
    public const string CraftSuccess = "craft_success";
    public const string CraftFail = "craft_fail";
    public const string PlaceCraftable = "place_craftable";
    public const string PlantSeed = "plant_seed";
    public const string HarvestPlant = "harvest_plant";
    public const string TradeOffer = "trade_offer";
    public const string WorldEventStart = "world_event_start";

    /// <summary>
    /// Fixed value strings grouped under Method, next to the P.Method parameter key "method".
    /// </summary>
    public static class Method
    {
        public const string ManualJwt = "manual_jwt";
        public const string AutoJwt = "auto_jwt";
        public const string Guest = "guest";
    }

    /// <summary>
    /// Every key starts with "ga_once_", which keeps it apart from the plain event names above.
    /// </summary>
    public static class Milestone
    {
        public const string FirstLogin = "ga_once_first_login";
        public const string FirstMap = "ga_once_first_map";
        public const string FirstThrow = "ga_once_first_throw";
        public const string FirstCombat = "ga_once_first_combat";
        public const string FirstPetKill = "ga_once_first_pet_kill";
        public const string FirstPetCapture = "ga_once_first_pet_capture";
        public const string FirstHarvest = "ga_once_first_harvest";
        public const string FirstQuest = "ga_once_first_quest";
        public const string FirstLevelUp = "ga_once_first_level_up";
        public const string FirstPurchase = "ga_once_first_purchase";
        public const string FirstCraft = "ga_once_first_craft";
        /// <summary>
        /// FirstDeath and FirstPushToken have no first_ event constant; the nearest events are
        /// PlayerDeath and PushTokenRegistered.
        /// </summary>
        public const string FirstDeath = "ga_once_first_death";
        public const string FirstPushToken = "ga_once_first_push_token";
    }

    /// <summary>
    /// Parameter key strings, all lowercase snake_case like the event names.
    /// </summary>
    public static class P
    {
        public const string Map = "map";
        public const string Level = "level";
        /// <summary>
        /// Same text as Method.Guest, but this one is a key and that one is a value.
        /// </summary>
        public const string Guest = "guest";
        public const string Method = "method";
        public const string Reason = "reason";
        public const string Platform = "platform";
        public const string Version = "version";
        public const string Language = "language";
        public const string PetId = "pet_id";
        public const string HpLeft = "hp_left";
        public const string Damage = "damage";
        public const string Xp = "xp";
        public const string Quest = "quest";
        public const string Step = "step";
        public const string Item = "item";
        public const string ItemType = "item_type";
        public const string Qty = "qty";
        public const string Price = "price";
        public const string Result = "result";
        public const string Recipe = "recipe";
        public const string Achievement = "achievement";
        public const string Name = "name";
        public const string Kind = "kind";
        public const string NewPlayer = "new_player";
        public const string Minutes = "minutes";
    }

    /// <summary>
    /// Plain concatenation, so a negative level such as -1 gives "character_level_-1".
    /// </summary>
    public static string CharacterLevel(int level) => CharacterLevelPrefix + level;

    /// <summary>
    /// Arguments go straight into ProfessionLevelFormat; the profession id is inserted unchanged,
    /// so its case and spacing reach the event name as they are.
    /// </summary>
    public static string ProfessionLevel(string professionId, int level) =>
        string.Format(ProfessionLevelFormat, professionId, level);

    /// <summary>
    /// The label is appended unchanged, so an empty label gives just "session_".
    /// </summary>
    public static string SessionDuration(string label) => SessionDurationPrefix + label;
}

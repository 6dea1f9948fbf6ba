/*
 * Stores the player's GPS follow choice in PlayerPrefs and resolves it against the active tracker
 * quests to find the quest that actually drives the GPS. SetFollowQuest is the single write path:
 * it skips unchanged values, clears both target resolver caches, raises Changed and refreshes the
 * tracker panel. FormatFollowLink puts the quest key after a prefix in each link, and
 * TryHandleFollowLink reads it back to switch between following and off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which quest the minimap GPS targets. PlayerPrefs:
/// "" = auto (first valid top-level tracker quest)
/// "__off__" = GPS off (no hard location, no beam)
/// "&lt;questKey&gt;" = follow that quest (v1: top-level trackers only)
/// </summary>
public static class QuestGpsFollow
{
    public const string PrefsKey = "dranono.quest.gps.key";
    public const string OffKey = "__off__";

    public const string FOLLOW_LINK_PREFIX = "QuestFollow__";

    private const string FollowColor = "#FFB84D";
    private const string FollowingColor = "#A8E6A0";

    public static event Action Changed;

    public static string GetStoredKey()
    {
        // The trailing null check means callers always get a string, where empty means auto.
        return PlayerPrefs.GetString(PrefsKey, "") ?? "";
    }

    public static void SetFollowQuest(string questKey)
    {
        // Null and empty both become "", so they match a stored auto choice and cause no needless
        // save.
        string next = string.IsNullOrEmpty(questKey) ? "" : questKey;
        string current = GetStoredKey();
        // Returning early means repeated clicks on the same choice fire no Changed event and clear
        // no caches.
        if (current == next)
            return;
        PlayerPrefs.SetString(PrefsKey, next);
        PlayerPrefs.Save();
        // Caches are cleared before Changed fires, so a listener that asks a resolver for the
        // target sees the new choice.
        QuestGpsTargetResolver.InvalidateCache();
        QuestUiGpsTargetResolver.InvalidateCache();
        Changed?.Invoke();
        PanelQuestTracker.Instance?.Refresh();
    }

    public static void UnfollowAll()
    {
        SetFollowQuest(OffKey);
    }

    public static void ClearToAutoFirst()
    {
        SetFollowQuest("");
    }

    public static bool IsExplicitlyOff()
    {
        return GetStoredKey() == OffKey;
    }

    public static bool IsFollowing(string questKey)
    {
        if (string.IsNullOrEmpty(questKey) || IsExplicitlyOff())
            return false;
        // Comparing against the effective key means that in auto mode the first tracked quest
        // counts as followed and shows Unfollow.
        string effective = GetEffectiveFollowedQuestKey();
        return !string.IsNullOrEmpty(effective) &&
               string.Equals(effective, questKey, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Quest key currently driving the real GPS hand, or null when off or nothing valid.
    /// </summary>
    public static string GetEffectiveFollowedQuestKey()
    {
        List<DataItemQuestsProgress> quests = QuestsManager.GetActiveTrackerQuests();
        if (quests == null || quests.Count == 0)
            return null;

        string stored = GetStoredKey();
        if (stored == OffKey)
            return null;

        if (!string.IsNullOrEmpty(stored))
        {
            for (int i = 0; i < quests.Count; i++)
            {
                // Matching ignores case, but the quest's own key is returned, so callers get its
                // exact casing.
                if (string.Equals(quests[i].questKey, stored, StringComparison.OrdinalIgnoreCase))
                    return quests[i].questKey;
            }
            // Stored quest completed or no longer a tracked root — revert to Auto.
            PlayerPrefs.SetString(PrefsKey, "");
            PlayerPrefs.Save();
        }

        // Auto mode, or a stored key that no longer matches any quest, lands here, so list order
        // decides the target.
        return quests[0].questKey;
    }

    public static string FormatFollowLink(string questKey)
    {
        if (string.IsNullOrEmpty(questKey))
            return "";
        if (IsFollowing(questKey))
            return " · <link=\"" + FOLLOW_LINK_PREFIX + questKey + "\"><u><color=" + FollowingColor + ">Unfollow</color></u></link>";
        return " · <link=\"" + FOLLOW_LINK_PREFIX + questKey + "\"><u><color=" + FollowColor + ">Follow</color></u></link>";
    }

    public static bool TryHandleFollowLink(string linkId)
    {
        if (string.IsNullOrEmpty(linkId) || !linkId.StartsWith(FOLLOW_LINK_PREFIX))
            return false;
        // For the link "QuestFollow__abc" the key is "abc"; a link that is only the prefix gives
        // an empty key and is rejected.
        string questKey = linkId.Substring(FOLLOW_LINK_PREFIX.Length);
        if (string.IsNullOrEmpty(questKey))
            return false;

        // Clicking the followed quest's link turns the GPS off entirely rather than returning to
        // auto.
        if (IsFollowing(questKey))
        {
            UnfollowAll();
            CanvasInterface.Instance?.AddCanalMessage("GPS unfollowed.", EnumCanalMessageType.INFO_GAME);
        }
        else
        {
            SetFollowQuest(questKey);
            CanvasInterface.Instance?.AddCanalMessage("GPS following quest.", EnumCanalMessageType.INFO_GAME);
        }
        return true;
    }
}

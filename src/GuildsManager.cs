/*
 * Holds the client's view of its guild: the guild, the player's role, the member list and pending
 * invites. Incoming server packets update this state through ApplySync, OnInviteReceived and
 * OnError. ApplySync and Clear also copy the guild and role onto the current Account, and most
 * handlers ask the guild panel to refresh.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Client-side kit: current guild, role, pending invites. Filled by STC packets + persisted into Account.</summary>
public static class GuildsManager
{
    public static GdbGuild Guild { get; private set; }
    public static int MyRole { get; private set; }
    /// <summary>
    /// These list instances are never replaced; they are cleared and refilled, so references held
    /// elsewhere stay current.
    /// </summary>
    public static List<GdbGuildMember> Members { get; private set; } = new List<GdbGuildMember>();
    public static List<GdbGuildInvite> PendingInvites { get; private set; } = new List<GdbGuildInvite>();

    public static bool InGuild => Guild != null && !string.IsNullOrEmpty(Guild.uuid);

    public static void ApplySync(STCGuild_Sync data)
    {
        // A null sync clears all guild state, including the Account copy, which Clear does not
        // refresh on its own.
        if (data == null) { Clear(); PanelGuild.Instance?.Refresh(); return; }
        Guild = data.guild;
        MyRole = data.myRole;
        Members.Clear(); if (data.members != null) Members.AddRange(data.members);
        PendingInvites.Clear(); if (data.pendingInvites != null) PendingInvites.AddRange(data.pendingInvites);

        Account acc = Engine.GetAccount();
        if (acc != null) { acc.Guild = Guild; acc.GuildRole = MyRole; }

        PanelGuild.Instance?.Refresh();
    }

    public static void OnInviteReceived(STCGuild_InviteReceived data)
    {
        if (data?.invite == null) return;
        bool found = false;
        // Invites are keyed by guild uuid, ignoring case, so a repeat invite from the same guild
        // replaces the old entry instead of adding a second one.
        for (int i = 0; i < PendingInvites.Count; i++)
        {
            if (string.Equals(PendingInvites[i].guild_uuid, data.invite.guild_uuid, System.StringComparison.OrdinalIgnoreCase))
            { PendingInvites[i] = data.invite; found = true; break; }
        }
        if (!found) PendingInvites.Add(data.invite);

        // The tag is added in brackets only when present, for example "[ABC] ".
        string tag = string.IsNullOrEmpty(data.invite.guild_tag) ? "" : "[" + data.invite.guild_tag + "] ";
        CanvasInterface.Instance?.AddCanalMessage("Guild invite from <b>" + data.invite.invited_by + "</b>: " + tag + data.invite.guild_name + " (open Guild panel - G)", EnumCanalMessageType.INFO_GAME);
        PanelGuild.Instance?.Refresh();
    }

    public static void OnError(STCGuild_Error data)
    {
        if (data == null || string.IsNullOrEmpty(data.message)) return;
        CanvasInterface.Instance?.AddCanalMessage(data.message, EnumCanalMessageType.ERROR);
        PanelGuild.Instance?.SetStatus(data.message);
    }

    public static void Clear()
    {
        Guild = null;
        MyRole = 0;
        Members.Clear();
        PendingInvites.Clear();
        Account acc = Engine.GetAccount();
        if (acc != null) { acc.Guild = null; acc.GuildRole = 0; }
    }

    public static bool Can(string perm)
    {
        // Uses the cached role, so after Clear the check runs against role 0.
        return GuildCatalog.HasPermission(MyRole, perm);
    }

    public static void RequestSync()
    {
        // Nothing is sent while Engine.Main is null.
        Engine.Main?.SendClass(new CTSGuild_Sync());
    }
}

// Stand-in for the game's server: guilds (job W9), by the rules of the game's GuildCatalog (name and
// tag forms, roles 1 member / 2 officer / 3 leader and their permissions, member cap, invite expiry).
// Every CTSGuild_* is answered with STCGuild_Error{message} (ServerLoc guild.*) or, once done, with
// STCGuild_Sync to each online member concerned (a player out of a guild gets an empty one). An invite
// reaches its target as STCGuild_InviteReceived, and waits in the target's pending list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
    public sealed class ServerGuild
    {
        public GdbGuild Info;
        public readonly List<GdbGuildMember> Members = new List<GdbGuildMember>();
    }

    public partial class GameServerState
    {
        public readonly Dictionary<string, ServerGuild> Guilds = new Dictionary<string, ServerGuild>();
        public readonly List<GdbGuildInvite> GuildInvites = new List<GdbGuildInvite>();

        private static bool SameName(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public ServerGuild GuildOf(string playername) => Guilds.Values.FirstOrDefault(g => g.Members.Any(m => SameName(m.playername, playername)));

        private List<GdbGuildInvite> PendingInvitesOf(string playername)
        {
            GuildInvites.RemoveAll(i => DateTime.Parse(i.created_at, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).AddHours(GuildCatalog.InviteExpireHours) < DateTime.UtcNow);
            return GuildInvites.Where(i => SameName(i.playername, playername)).ToList();
        }

        public STCGuild_Sync BuildGuildSync(string playername)
        {
            ServerGuild g = GuildOf(playername);
            if (g == null) return new STCGuild_Sync { guild = null, members = new GdbGuildMember[0], pendingInvites = PendingInvitesOf(playername).ToArray(), myRole = 0 };
            g.Info.member_count = g.Members.Count;
            foreach (GdbGuildMember m in g.Members) m.is_online = FindOpenSession(m.playername) != null;
            return new STCGuild_Sync
            {
                guild = g.Info,
                members = g.Members.OrderBy(m => m.playername, StringComparer.OrdinalIgnoreCase).ToArray(),
                pendingInvites = new GdbGuildInvite[0],
                myRole = g.Members.First(m => SameName(m.playername, playername)).role,
            };
        }

        private void SyncGuild(ServerGuild g, params string[] formerMembers)
        {
            foreach (string name in g.Members.Select(m => m.playername).Concat(formerMembers))
                FindOpenSession(name)?.Send(BuildGuildSync(name));
        }

        private void GuildError(ServerSession s, string key, params object[] args) => s.Send(new STCGuild_Error { message = Loc(s, key, args) });

        /// <summary>The sender's guild and membership, or null after telling why not.</summary>
        private ServerGuild MyGuild(ServerSession s, out GdbGuildMember me, string permission = null, string noPermissionKey = null)
        {
            me = null;
            if (s.Account == null) { GuildError(s, "guild.not_logged"); return null; }
            if (s.IsGuest) { GuildError(s, "guild.guest"); return null; }
            ServerGuild g = GuildOf(s.Username);
            if (g == null) { GuildError(s, "guild.not_in"); return null; }
            me = g.Members.First(m => SameName(m.playername, s.Username));
            if (permission != null && !GuildCatalog.HasPermission(me.role, permission)) { GuildError(s, noPermissionKey); return null; }
            return g;
        }

        /// <summary>The named member of the guild, other than the sender, or null after telling why not.</summary>
        private GdbGuildMember OtherMember(ServerSession s, ServerGuild g, string target, string selfKey)
        {
            if (string.IsNullOrWhiteSpace(target)) { GuildError(s, "guild.player_required"); return null; }
            if (SameName(target, s.Username)) { GuildError(s, selfKey); return null; }
            GdbGuildMember m = g.Members.FirstOrDefault(x => SameName(x.playername, target.Trim()));
            if (m == null) GuildError(s, "guild.not_member");
            return m;
        }

        void On(ServerSession s, CTSGuild_Sync p)
        {
            if (s.Account == null) GuildError(s, "guild.not_logged");
            else if (s.IsGuest) GuildError(s, "guild.guest");
            else s.Send(BuildGuildSync(s.Username));
        }

        void On(ServerSession s, CTSGuild_Create p)
        {
            if (s.Account == null) { GuildError(s, "guild.not_logged"); return; }
            if (s.IsGuest) { GuildError(s, "guild.guest"); return; }
            if (GuildOf(s.Username) != null) { GuildError(s, "guild.already_in"); return; }
            if (!GuildCatalog.TryNormalizeName(p.name, out string name, out string error) || !GuildCatalog.TryNormalizeTag(p.tag, out string tag, out error))
            {
                s.Send(new STCGuild_Error { message = error });
                return;
            }
            if (Guilds.Values.Any(g => SameName(g.Info.tag, tag))) { GuildError(s, "guild.tag_taken"); return; }
            if (Guilds.Values.Any(g => SameName(g.Info.name, name))) { GuildError(s, "guild.name_taken"); return; }
            var guild = new ServerGuild { Info = new GdbGuild { uuid = Guid.NewGuid().ToString(), name = name, tag = tag, motd = "", leader_playername = s.Username, created_at = Now() } };
            guild.Members.Add(new GdbGuildMember { guild_uuid = guild.Info.uuid, playername = s.Username, role = GuildCatalog.RoleLeader, joined_at = Now() });
            Guilds[guild.Info.uuid] = guild;
            GuildInvites.RemoveAll(i => SameName(i.playername, s.Username));
            SyncGuild(guild);
            Log(s.Username + " created the guild [" + tag + "] " + name);
        }

        void On(ServerSession s, CTSGuild_Invite p)
        {
            ServerGuild g = MyGuild(s, out _, GuildCatalog.PermInvite, "guild.no_invite_perm");
            if (g == null) return;
            string target = p.targetPlayername?.Trim();
            if (string.IsNullOrEmpty(target)) { GuildError(s, "guild.player_required"); return; }
            if (SameName(target, s.Username)) { GuildError(s, "guild.invite_self"); return; }
            ServerAccount account = FindAccount(target);
            if (account == null) { GuildError(s, "guild.player_not_found"); return; }
            if (GuildOf(account.Username) != null) { GuildError(s, "guild.player_already"); return; }
            if (g.Members.Count >= GuildCatalog.MaxMembers) { GuildError(s, "guild.full_n", GuildCatalog.MaxMembers); return; }
            GuildInvites.RemoveAll(i => SameName(i.playername, account.Username) && i.guild_uuid == g.Info.uuid);
            var invite = new GdbGuildInvite { guild_uuid = g.Info.uuid, guild_name = g.Info.name, guild_tag = g.Info.tag, playername = account.Username, invited_by = s.Username, created_at = Now() };
            GuildInvites.Add(invite);
            FindOpenSession(account.Username)?.Send(new STCGuild_InviteReceived { invite = invite });
            Log(s.Username + " invited " + account.Username + " to [" + g.Info.tag + "]");
        }

        void On(ServerSession s, CTSGuild_RespondInvite p)
        {
            if (s.Account == null || s.IsGuest) { GuildError(s, s.Account == null ? "guild.not_logged" : "guild.guest"); return; }
            GdbGuildInvite invite = PendingInvitesOf(s.Username).FirstOrDefault(i => SameName(i.guild_uuid, p.guildUuid));
            if (invite == null) { GuildError(s, "guild.invite_expired"); return; }
            GuildInvites.Remove(invite);
            if (!p.accept)
            {
                s.Send(BuildGuildSync(s.Username));
                return;
            }
            if (!Guilds.TryGetValue(invite.guild_uuid, out ServerGuild g)) { GuildError(s, "guild.gone"); return; }
            if (GuildOf(s.Username) != null) { GuildError(s, "guild.already_in"); return; }
            if (g.Members.Count >= GuildCatalog.MaxMembers) { GuildError(s, "guild.full_n", GuildCatalog.MaxMembers); return; }
            g.Members.Add(new GdbGuildMember { guild_uuid = g.Info.uuid, playername = s.Username, role = GuildCatalog.RoleMember, joined_at = Now() });
            GuildInvites.RemoveAll(i => SameName(i.playername, s.Username));
            SyncGuild(g);
            Log(s.Username + " joined [" + g.Info.tag + "]");
        }

        void On(ServerSession s, CTSGuild_Leave p)
        {
            ServerGuild g = MyGuild(s, out GdbGuildMember me);
            if (g == null) return;
            if (me.role >= GuildCatalog.RoleLeader) { GuildError(s, "guild.leader_leave"); return; }
            g.Members.Remove(me);
            SyncGuild(g, s.Username);
        }

        void On(ServerSession s, CTSGuild_Kick p)
        {
            ServerGuild g = MyGuild(s, out GdbGuildMember me, GuildCatalog.PermKick, "guild.no_kick_perm");
            GdbGuildMember target = g == null ? null : OtherMember(s, g, p.targetPlayername, "guild.kick_self");
            if (target == null) return;
            if (!GuildCatalog.CanKick(me.role, target.role)) { GuildError(s, "guild.cannot_kick"); return; }
            g.Members.Remove(target);
            ServerSession kicked = FindOpenSession(target.playername);
            if (kicked != null) GuildError(kicked, "guild.kicked");
            SyncGuild(g, target.playername);
        }

        void On(ServerSession s, CTSGuild_SetRole p)
        {
            ServerGuild g = MyGuild(s, out _, GuildCatalog.PermSetRole, "guild.no_role_perm");
            if (g == null) return;
            if (!GuildCatalog.IsAssignableRole(p.role)) { GuildError(s, "guild.invalid_role"); return; }
            GdbGuildMember target = OtherMember(s, g, p.targetPlayername, "guild.cannot_change_own_role");
            if (target == null) return;
            if (target.role >= GuildCatalog.RoleLeader) { GuildError(s, "guild.cannot_change_leader_role"); return; }
            target.role = p.role;
            SyncGuild(g);
        }

        void On(ServerSession s, CTSGuild_SetMotd p)
        {
            ServerGuild g = MyGuild(s, out _, GuildCatalog.PermSetMotd, "guild.no_motd_perm");
            if (g == null) return;
            g.Info.motd = GuildCatalog.NormalizeMotd(p.motd);
            SyncGuild(g);
        }

        void On(ServerSession s, CTSGuild_TransferLeader p)
        {
            ServerGuild g = MyGuild(s, out GdbGuildMember me, GuildCatalog.PermTransferLeader, "guild.only_leader_transfer");
            GdbGuildMember target = g == null ? null : OtherMember(s, g, p.targetPlayername, "guild.already_leader");
            if (target == null) return;
            target.role = GuildCatalog.RoleLeader;
            me.role = GuildCatalog.RoleOfficer;
            g.Info.leader_playername = target.playername;
            SyncGuild(g);
        }

        void On(ServerSession s, CTSGuild_Disband p)
        {
            ServerGuild g = MyGuild(s, out _, GuildCatalog.PermDisband, "guild.only_leader_disband");
            if (g == null) return;
            Guilds.Remove(g.Info.uuid);
            GuildInvites.RemoveAll(i => i.guild_uuid == g.Info.uuid);
            string[] former = g.Members.Select(m => m.playername).ToArray();
            g.Members.Clear();
            SyncGuild(g, former);
            Log(s.Username + " disbanded [" + g.Info.tag + "]");
        }
    }
}

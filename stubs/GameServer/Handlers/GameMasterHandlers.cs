// Stand-in for the game's server: the game masters' commands (job W8), with the roles of the
// client's chat tiers: teams, events and their points and bots from ANIMATOR up (effects are in
// WorldZoneHandlers, the gift rain in GainHandlers). Refused requests are logged and answered with
// nothing. Bots stand in a room until removed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        public const EnumUserRole MinimumEventRole = EnumUserRole.ANIMATOR;

        /// <summary>Bots standing in each room, as the room's players see them join.</summary>
        public readonly Dictionary<string, List<STCJoinRoom>> Bots = new Dictionary<string, List<STCJoinRoom>>();

        public string EventName = "";
        /// <summary>Points of each team colour in the current event.</summary>
        public readonly Dictionary<string, int> EventPoints = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>True (and logged) when the player's role is below the one the request needs.</summary>
        private bool Refuse(ServerSession s, EnumUserRole minimum, string what)
        {
            if (s.Role >= minimum) return false;
            Log(s + " may not " + what + " (role " + s.Role + "): refused");
            return true;
        }

        private static List<T> ListOf<T>(Dictionary<string, List<T>> byRoom, string room)
        {
            if (!byRoom.TryGetValue(room, out List<T> list)) byRoom[room] = list = new List<T>();
            return list;
        }

        // ---------------- teams and events ----------------

        void On(ServerSession s, CTSSetPlayerTeam p)
        {
            if (Refuse(s, MinimumEventRole, "set a team")) return;
            ServerAccount target = FindOpenSession(p.To)?.Account ?? FindAccount(p.To);
            if (target == null)
            {
                s.Send(new STCSendSystemMessage { Message = Loc(s, "chat.not_online", p.To) });
                return;
            }
            target.TeamColor = p.ColorTeam ?? "";
            var team = new STCSetPlayerTeam { From = s.Username, To = target.Username, ColorTeam = target.TeamColor };
            string room = FindOpenSession(target.Username)?.Room;
            SendToRoom(room, team);
        }

        void On(ServerSession s, CTSStartEvent p)
        {
            if (Refuse(s, MinimumEventRole, "start an event")) return;
            EventName = p.Name ?? "";
            EventPoints.Clear();
            SendToAll(new STCStartEvent { From = s.Username, Name = EventName, MapName = s.Room ?? "", DurationMinutes = p.DurationMinutes });
        }

        void On(ServerSession s, CTSEndEvent p)
        {
            if (Refuse(s, MinimumEventRole, "end an event")) return;
            SendToAll(new STCEndEvent { From = s.Username, Name = EventName });
        }

        void On(ServerSession s, CTSAddPointsEvent p)
        {
            if (Refuse(s, MinimumEventRole, "add event points") || string.IsNullOrEmpty(p.ToTeamColor)) return;
            EventPoints.TryGetValue(p.ToTeamColor, out int total);
            EventPoints[p.ToTeamColor] = total += p.AddedPoints;
            SendToAll(new STCAddPointsEvent { From = s.Username, TeamColor = p.ToTeamColor, AddedPoints = p.AddedPoints, TotalPoints = total });
        }

        /// <summary>DataScore: one "team+captain+points+member$member" entry a team, joined by "&amp;".</summary>
        void On(ServerSession s, CTSScoreEvent p)
        {
            if (Refuse(s, MinimumEventRole, "show the event's scores")) return;
            var members = Accounts.Values.Concat(OnlineSessions.Select(x => x.Account)).Where(a => a != null && !string.IsNullOrEmpty(a.TeamColor))
                .Distinct().GroupBy(a => a.TeamColor, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Select(a => a.Username).ToList(), StringComparer.OrdinalIgnoreCase);
            var teams = members.Keys.Union(EventPoints.Keys, StringComparer.OrdinalIgnoreCase).ToList();
            if (teams.Count == 0)
            {
                Log(s + " asked for the scores: no team yet");
                return;
            }
            string score = string.Join("&", teams.Select(t =>
            {
                List<string> names = members.TryGetValue(t, out List<string> m) ? m : new List<string>();
                EventPoints.TryGetValue(t, out int points);
                return t + "+" + (names.FirstOrDefault() ?? "-") + "+" + points + "+" + string.Join("$", names);
            }));
            SendToAll(new STCScoreEvent { Name = EventName, DataScore = score });
        }

        // ---------------- bots ----------------

        void On(ServerSession s, CTSAddBotRoom p)
        {
            if (Refuse(s, MinimumEventRole, "add a bot") || s.Room == null || string.IsNullOrWhiteSpace(p.Playername)) return;
            List<STCJoinRoom> bots = ListOf(Bots, s.Room);
            bots.RemoveAll(b => b.Username == p.Playername);
            var bot = new STCJoinRoom
            {
                Username = p.Playername, X = s.X, Y = s.Y, IsRight = s.IsRight, Level = 1, Role = (int)EnumUserRole.USER,
                ClientLanguage = "en", SpokenLanguage = "en", CountryCode = "", PostureId = "", ColorEventTeam = "", RoomName = s.Room,
                Effects = new STCApplyEffect[0], SkinConfig = NewSkinConfig(),
            };
            bots.Add(bot);
            SendToRoom(s.Room, bot);
        }

        void On(ServerSession s, CTSRemoveBotRoom p)
        {
            if (Refuse(s, MinimumEventRole, "remove a bot") || s.Room == null) return;
            if (ListOf(Bots, s.Room).RemoveAll(b => b.Username == p.Playername) > 0)
                SendToRoom(s.Room, new STCLeaveRoom { Username = p.Playername });
        }

        // ---------------- what a joiner meets ----------------

        [ServerHook(ServerHook.AfterJoinRoom)]
        void SendRoomBots(ServerSession s, string previousRoom)
        {
            foreach (STCJoinRoom bot in ListOf(Bots, s.Room)) s.Send(bot);
        }
    }
}

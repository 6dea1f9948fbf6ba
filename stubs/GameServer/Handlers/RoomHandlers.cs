// Stand-in for the game's server: rooms, positions and room chat (what the account jobs need to
// show that joining works; W1/W3 build on it).
// CTSJoinRoom: the old room gets STCLeaveRoom; the joiner gets STCSendInfoRoom (arrays empty, never
// null; [ServerHook(FillRoomInfo)] methods fill them) and one STCJoinRoom per other occupant; the
// others get STCJoinRoom for the joiner. The joiner never gets its own STCJoinRoom.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        void On(ServerSession s, CTSJoinRoom p)
        {
            if (string.IsNullOrEmpty(p.Room) || s.Account == null) return;
            JoinRoom(s, p.Room, p.InitialX, p.InitialY);
        }

        public void JoinRoom(ServerSession s, string room, float x, float y)
        {
            string previous = s.Room;
            if (previous != null && previous != room) LeaveRoom(s);

            s.Room = room;
            s.X = x;
            s.Y = y;
            s.PostureId = "";
            s.IsSleeping = false;
            s.IsSitting = false;
            if (!s.IsGuest)
            {
                s.Account.LastRoom = room;
                s.Account.LastX = x;
                s.Account.LastY = y;
            }

            var info = new STCSendInfoRoom
            {
                RoomName = room,
                Pets = new STCSendInfoRoom_WildPets[0],
                ServerPrefabs = new STCRoomServerPrefabCreate[0],
                isPublicChestAvailable = false,
                InteractiveDecors = new STCDecors_PlantSeedOnInteractiveDecor[0],
                StickyDecorations = new STCSendInfoRoom_StickyDecoration[0],
                ResourceRespawns = new STCSendInfoRoom_ResourceRespawn[0],
            };
            RunHooks(ServerHook.FillRoomInfo, s, info);
            s.Send(info);

            List<ServerSession> others = SessionsInRoom(room).Where(o => o != s && o.Account != null).ToList();
            foreach (ServerSession o in others) s.Send(BuildJoinRoom(o));
            STCJoinRoom joiner = BuildJoinRoom(s);
            foreach (ServerSession o in others) o.Send(joiner);

            Log(s.Username + " joined " + room + (others.Count == 0 ? "" : " with " + string.Join(", ", others.Select(o => o.Username))));
            RunHooks(ServerHook.AfterJoinRoom, s, previous);
        }

        /// <summary>How others see this player when they meet it in a room.</summary>
        public STCJoinRoom BuildJoinRoom(ServerSession o)
        {
            ServerAccount a = o.Account;
            return new STCJoinRoom
            {
                Username = a.Username,
                ClientLanguage = o.ClientLanguage,
                SpokenLanguage = o.SpokenLanguage,
                CountryCode = a.CountryCode,
                X = o.X,
                Y = o.Y,
                Money = a.Money,
                Role = (int)a.Role,
                Gender = a.Gender,
                Level = a.Level,
                PostureId = o.PostureId,
                IsSleeping = o.IsSleeping,
                IsSitting = o.IsSitting,
                IsRight = o.IsRight,
                PremiumType = a.PremiumType,
                ColorEventTeam = a.TeamColor,
                RoomName = o.Room,
                Effects = o.AppliedEffects.ToArray(),
                SkinConfig = a.SkinConfig,
            };
        }

        private void SetPosition(ServerSession s, float x, float y, bool isRight)
        {
            s.X = x;
            s.Y = y;
            s.IsRight = isRight;
            if (!s.IsGuest && s.Room != null)
            {
                s.Account.LastX = x;
                s.Account.LastY = y;
            }
        }

        void On(ServerSession s, CTSUpdatePosition p)
        {
            if (s.Room == null || s.Account == null) return;
            SetPosition(s, p.X, p.Y, p.isRight);
            SendToRoom(s.Room, new STCUpdatePosition
            {
                Username = s.Username,
                X = p.X,
                Y = p.Y,
                AnimName = p.AnimName,
                Ground = p.Ground,
                vSpeed = p.vSpeed,
                Speed = p.Speed,
                isRight = p.isRight,
            }, s);
        }

        void On(ServerSession s, CTSSendSequencePositions p)
        {
            if (s.Room == null || s.Account == null || p.Sequence == null || p.Sequence.Length == 0) return;
            SequencePosition last = p.Sequence[p.Sequence.Length - 1];
            if (last != null)
            {
                SetPosition(s, last.X, last.Y, last.isRight);
                s.IsSleeping = last.isSleeping;
                s.IsSitting = last.isSitting;
            }
            SendToRoom(s.Room, new STCSendSequencePositions { Username = s.Username, Sequence = p.Sequence }, s);
        }

        void On(ServerSession s, CTSSendRoomMessage p)
        {
            if (s.Room == null || s.Account == null || string.IsNullOrEmpty(p.Message)) return;
            // The client shows its own line from this echo, so the sender gets it too.
            SendToRoom(s.Room, new STCSendRoomMessage { Username = s.Username, Message = p.Message });
        }
    }
}

// Stand-in for the game's server: the kick (job A9).
// CTSKickCommand{To, Message} from a staff member: the roles the client's chat table lets send
// /kick (CanvasInterface: ANIMATOR, MODO, SUPERMODO, ADMIN). The target gets STCKickCommand, leaves
// its room and its socket closes. From anyone else it is refused and logged; nothing is sent.

namespace GameServer
{
    public partial class GameServerState
    {
        public const EnumUserRole MinimumKickRole = EnumUserRole.ANIMATOR;

        void On(ServerSession s, CTSKickCommand p)
        {
            if (s.Role < MinimumKickRole)
            {
                Log(s + " may not kick (role " + s.Role + "): refused");
                return;
            }
            ServerSession target = FindOpenSession(p.To);
            if (target == null)
            {
                ServerSession waiting = Sessions.Find(x => !x.Removed && x.IsWaitingForResume
                    && string.Equals(x.Username, p.To, System.StringComparison.OrdinalIgnoreCase));
                if (waiting != null)
                {
                    RemoveSession(waiting, "kicked by " + s.Username + " while away");
                    return;
                }
                s.Send(new STCSendSystemMessage { Message = Loc(s, "chat.not_online", p.To) });
                return;
            }
            Kick(target, s.Username, p.Message);
        }
    }
}

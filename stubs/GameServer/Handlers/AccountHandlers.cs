// Stand-in for the game's server: accounts and logins (jobs A1, A3, A4, A5, A8).
// CTSRegister makes an account and logs it in; CTSLoginCredentials checks name (or mail) and
// password; CTSLoginFromJWT checks the token. Success is a full STCSendLoginInfo with a fresh JWT;
// failure is STCLoginFail with ServerLoc's message in the client's language. A token login of an
// account whose socket dropped within the soft-reconnect window resumes it: STCSessionResumed,
// then the STCSendLoginInfo the client skips, and the player stays in its room.
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace GameServer
{
    public partial class GameServerState
    {
        /// <summary>
        /// The spawn tile: the quest catalogue calls Map_0_1 "the map north of spawn" and sends new
        /// players east to Map_1_0 and back, and the NPCs of the onboarding stand there.
        /// </summary>
        public const string StartRoom = "Map_0_0";
        public const float StartX = 0f;
        /// <summary>The height the NPCs of the spawn tile stand at (Data/npcs.json).</summary>
        public const float StartY = -3f;
        /// <summary>Money of a new character (enough for the first NPC-shop quests).</summary>
        public const int StartMoney = 100;

        public readonly JwtTokens Tokens = new JwtTokens();

        /// <summary>The next special game event (STCSendLoginInfo.NextGameEventSettings): next Saturday 18:00 UTC, an hour.</summary>
        public RaNextGameEventSettings NextGameEvent = DefaultNextGameEvent(DateTime.UtcNow);

        private int m_NextDbId;

        public static RaNextGameEventSettings DefaultNextGameEvent(DateTime nowUtc)
        {
            DateTime start = nowUtc.Date.AddHours(18);
            while (start.DayOfWeek != DayOfWeek.Saturday || start <= nowUtc) start = start.AddDays(1);
            return new RaNextGameEventSettings
            {
                startDateTimeStringISO8601 = CommonUtility.ConvertDateTimeToISO8601String(DateTime.SpecifyKind(start, DateTimeKind.Utc)),
                title_en = "Community gathering",
                title_fr = "Rassemblement de la communaute",
                durationSeconds = 3600,
            };
        }

        // ---------------- accounts ----------------

        /// <summary>A new account in the starting state, or null when the name is taken.</summary>
        public ServerAccount CreateAccount(string username, string password, string mail, int gender)
        {
            if (string.IsNullOrWhiteSpace(username) || FindAccount(username) != null) return null;
            var account = new ServerAccount
            {
                Username = username.Trim(),
                Password = password ?? "",
                Mail = mail ?? "",
                Gender = gender,
                Role = EnumUserRole.USER,
                DbId = ++m_NextDbId,
            };
            ApplyStartingState(account);
            GiveStartingKit(account);
            ApplyConfiguredRole(account);
            Accounts[account.Username] = account;
            return account;
        }

        public static void ApplyStartingState(ServerAccount a)
        {
            a.Money = StartMoney;
            a.XP = 0;
            a.HP = a.MaxHP;
            a.Energy = CommonSettings.DEFAULT_MAX_ENERGY;
            a.LastRoom = StartRoom;
            a.LastX = StartX;
            a.LastY = StartY;
            a.SkinConfig = NewSkinConfig();
            a.Wardrobe = new SkWardrobe();
            GiveStartingWardrobe(a);
        }

        /// <summary>Nothing worn (-1 in every slot) and the first skin colour, as SkSkinConfig.Parse's default.</summary>
        public static SkSkinConfig NewSkinConfig()
        {
            return new SkSkinConfig
            {
                hatId = -1, haircupId = -1, glassesId = -1, capeId = -1, tshirtId = -1,
                leftGloveId = -1, rightGloveId = -1, pantId = -1, leftShoeId = -1, rightShoeId = -1, tattooId = -1,
                skinColor = CommonSettings.SKIN_COLORS_ENABLED_LIST[0],
            };
        }

        private static readonly Regex s_RegisteredSuffix = new Regex(@"^(.+)_\d+$");

        /// <summary>
        /// The role --admin/--role gives this name, if any. A name PanelIntro registered
        /// ("Bob_1234": the typed name and the session id) also matches "Bob".
        /// </summary>
        public bool TryGetConfiguredRole(string username, out EnumUserRole role)
        {
            role = EnumUserRole.USER;
            if (string.IsNullOrEmpty(username)) return false;
            if (Options.Roles.TryGetValue(username, out role)) return true;
            Match m = s_RegisteredSuffix.Match(username);
            return m.Success && Options.Roles.TryGetValue(m.Groups[1].Value, out role);
        }

        public void ApplyConfiguredRole(ServerAccount a)
        {
            if (TryGetConfiguredRole(a.Username, out EnumUserRole role)) a.Role = role;
        }

        private ServerAccount NewGuest(ServerSession s)
        {
            string prefix = Loc(s, "guest.prefix").Replace(" ", "");
            var guest = new ServerAccount
            {
                Username = prefix + s.SID,
                IsGuest = true,
                Role = EnumUserRole.GUEST,
            };
            ApplyStartingState(guest);
            return guest;
        }

        public STCSendLoginInfo BuildLoginInfo(ServerSession s, ServerAccount a, string jwt)
        {
            return new STCSendLoginInfo
            {
                User = a.ToSkUser(a.DbId),
                Jwt = jwt ?? "",
                Inventory = a.Inventory.ToArray(),
                ItemsInventory = a.ItemsInventory,
                OwnedPets = a.OwnedPets,
                QuestsProgress = a.QuestsProgress,
                NextGameEventSettings = NextGameEvent,
            };
        }

        // ---------------- packets ----------------

        void On(ServerSession s, CTSRegister p)
        {
            string name = (p.Username ?? "").Trim();
            // PanelIntro sends the typed name, "_" and the session id.
            string suffix = "_" + s.SID;
            string typed = name.EndsWith(suffix, StringComparison.Ordinal) ? name.Substring(0, name.Length - suffix.Length) : name;
            if (typed.Trim('_', ' ').Length == 0 || name.Length > 40 || name.Any(c => char.IsWhiteSpace(c) || c == '|'))
            {
                LoginFail(s, "login.check_info", "register refused: bad name '" + name + "'");
                return;
            }
            ServerAccount account = CreateAccount(name, p.Password, p.Mail, p.Gender);
            if (account == null)
            {
                LoginFail(s, "login.try_again", "register refused: '" + name + "' is taken");
                return;
            }
            Log("account " + account.Username + " registered (role " + account.Role + ")");
            LoginAs(s, account, "registered");
        }

        void On(ServerSession s, CTSLoginCredentials p)
        {
            string login = (p.Login ?? "").Trim();
            ServerAccount account = FindAccount(login)
                ?? Accounts.Values.FirstOrDefault(a => !string.IsNullOrEmpty(a.Mail) && string.Equals(a.Mail, login, StringComparison.OrdinalIgnoreCase));
            // An account made without a password (PanelIntro) logs in by its token only.
            if (account == null || string.IsNullOrEmpty(account.Password) || account.Password != (p.Password ?? ""))
            {
                LoginFail(s, "login.wrong", "login refused for '" + login + "'");
                return;
            }
            LoginAs(s, account, "password");
        }

        void On(ServerSession s, CTSLoginFromJWT p)
        {
            if (!Tokens.TryValidate(p.Jwt, out string name, out string reason))
            {
                RefuseToken(s, "token refused (" + reason + ")");
                return;
            }
            ServerAccount account = FindAccount(name);
            if (account == null)
            {
                RefuseToken(s, "token refused (no account " + name + ")");
                return;
            }
            ServerSession waiting = FindSessionWaitingForResume(account);
            if (waiting != null && waiting != s)
            {
                Resume(s, waiting);
                return;
            }
            LoginAs(s, account, "token");
        }

        /// <summary>
        /// A refused token: STCLoginFail (the client clears its token), then, for a session still a
        /// guest, its guest STCSendLoginInfo again: the client skipped the first one to try the
        /// token and waits for a login info to show the guest session.
        /// </summary>
        private void RefuseToken(ServerSession s, string why)
        {
            LoginFail(s, "login.check_info", why);
            if (s.Account != null && s.IsGuest) s.Send(BuildLoginInfo(s, s.Account, ""));
        }

        private void LoginFail(ServerSession s, string key, string why)
        {
            s.Send(new STCLoginFail { Message = Loc(s, key) });
            Log(s + ": " + why);
        }

        /// <summary>
        /// Logs the session in as the account: a guest character it had leaves its room, another
        /// session of the same account is closed (kicked with kick.elsewhere if open), then the full
        /// STCSendLoginInfo with a new token goes out (the client then joins its LastRoom).
        /// </summary>
        public void LoginAs(ServerSession s, ServerAccount account, string how)
        {
            ApplyConfiguredRole(account);
            LeaveRoom(s);
            foreach (ServerSession other in Sessions.Where(x => x != s && x.Account == account && !x.Removed).ToList())
            {
                if (other.IsWaitingForResume || other.SocketClosed)
                    RemoveSession(other, "replaced by a new login");
                else
                    Kick(other, "Server", Loc(other, "kick.elsewhere"));
            }
            s.Account = account;
            account.PetsCombat.ResetFavorSession();
            s.Send(BuildLoginInfo(s, account, Tokens.Issue(account.Username)));
            Log(s + " logged in (" + how + ", role " + account.Role + ", " + account.LastRoom + ")");
            RunHooks(ServerHook.AfterLogin, s, false);
        }

        /// <summary>
        /// The account's dropped session comes back on a new socket: the new session takes its place
        /// in the room (the others saw nothing), STCSessionResumed tells the client to keep its world,
        /// and the STCSendLoginInfo that follows is the one the client skips after a resume.
        /// </summary>
        private void Resume(ServerSession s, ServerSession waiting)
        {
            ServerAccount account = waiting.Account;
            ApplyConfiguredRole(account);
            LeaveRoom(s);
            s.Account = account;
            s.Room = waiting.Room;
            s.X = waiting.X;
            s.Y = waiting.Y;
            s.IsRight = waiting.IsRight;
            s.PostureId = waiting.PostureId;
            s.IsSleeping = waiting.IsSleeping;
            s.IsSitting = waiting.IsSitting;
            waiting.Removed = true;
            waiting.IsWaitingForResume = false;
            Sessions.Remove(waiting);

            s.Send(new STCSessionResumed
            {
                SameRoom = true,
                Room = s.Room,
                X = s.X,
                Y = s.Y,
                HP = account.HP,
                Energy = account.Energy,
            });
            s.Send(BuildLoginInfo(s, account, Tokens.Issue(account.Username)));
            double away = (DateTime.UtcNow - waiting.DroppedAt).TotalSeconds;
            Log(s + " resumed after " + away.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " s in " + s.Room);
            RunHooks(ServerHook.AfterLogin, s, true);
        }
    }
}

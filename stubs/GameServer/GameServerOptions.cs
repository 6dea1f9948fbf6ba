// Stand-in for the game's server: its start options.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameServer
{
    public sealed class GameServerOptions
    {
        public const string Usage =
            "usage: GameServer [--port 9875] [--admin NAME]... [--role NAME=ROLE]... [--account NAME:PASSWORD]...\n" +
            "                  [--min-version 1.1013] [--soft-reconnect SECONDS] [--verbose] [--commands]\n" +
            "  ROLE is GUEST, USER, ANIMATOR, MODO, SUPERMODO, ADMIN or its number; a NAME also matches the\n" +
            "  names PanelIntro registers (NAME_<session id>).";

        /// <summary>Port on 127.0.0.1; 0 takes a free one (tests).</summary>
        public int Port = CommonSettings.SOCKET_SERVER_PORT;

        /// <summary>STCSendSecurityKey.MinimumRequiredClientVersion.</summary>
        public float MinimumClientVersion = CommonSettings.SERVER_MINIMUM_CLIENT_REQUIRED_VERSION;

        /// <summary>Role given to an account name whenever it registers or logs in.</summary>
        public readonly Dictionary<string, EnumUserRole> Roles = new Dictionary<string, EnumUserRole>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Accounts made at start, name → password.</summary>
        public readonly List<KeyValuePair<string, string>> Accounts = new List<KeyValuePair<string, string>>();

        /// <summary>How long a logged-in player whose socket dropped stays in its room, waiting to resume.</summary>
        public double SoftReconnectSeconds = CommonSettings.SOFT_RECONNECT_GRACE_SECONDS;

        /// <summary>Print every frame received and sent (type names only).</summary>
        public bool Verbose;

        /// <summary>Read operator commands from standard input (console start only).</summary>
        public bool ReadCommands;

        /// <summary>Where session events are written; null prints nothing.</summary>
        public Action<string> Log = line => Console.WriteLine(line);

        public GameServerOptions WithRole(string name, EnumUserRole role) { Roles[name] = role; return this; }
        public GameServerOptions WithAccount(string name, string password) { Accounts.Add(new KeyValuePair<string, string>(name, password)); return this; }

        public static GameServerOptions Parse(string[] args)
        {
            var o = new GameServerOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string Next()
                {
                    if (i + 1 >= args.Length) throw new ArgumentException(a + " needs a value");
                    return args[++i];
                }
                switch (a)
                {
                    case "--port":
                        if (!int.TryParse(Next(), NumberStyles.None, CultureInfo.InvariantCulture, out o.Port)) throw new ArgumentException("--port needs a number");
                        break;
                    case "--admin":
                        o.Roles[Next()] = EnumUserRole.ADMIN;
                        break;
                    case "--role":
                    {
                        string v = Next();
                        int eq = v.LastIndexOf('=');
                        if (eq <= 0 || !TryParseRole(v.Substring(eq + 1), out EnumUserRole role)) throw new ArgumentException("--role needs NAME=ROLE");
                        o.Roles[v.Substring(0, eq)] = role;
                        break;
                    }
                    case "--account":
                    {
                        string v = Next();
                        int colon = v.IndexOf(':');
                        if (colon <= 0) throw new ArgumentException("--account needs NAME:PASSWORD");
                        o.Accounts.Add(new KeyValuePair<string, string>(v.Substring(0, colon), v.Substring(colon + 1)));
                        break;
                    }
                    case "--min-version":
                        if (!float.TryParse(Next(), NumberStyles.Float, CultureInfo.InvariantCulture, out o.MinimumClientVersion)) throw new ArgumentException("--min-version needs a number");
                        break;
                    case "--soft-reconnect":
                        if (!double.TryParse(Next(), NumberStyles.Float, CultureInfo.InvariantCulture, out o.SoftReconnectSeconds)) throw new ArgumentException("--soft-reconnect needs seconds");
                        break;
                    case "--verbose":
                        o.Verbose = true;
                        break;
                    case "--commands":
                        o.ReadCommands = true;
                        break;
                    default:
                        throw new ArgumentException("unknown option " + a);
                }
            }
            return o;
        }

        public static bool TryParseRole(string text, out EnumUserRole role)
        {
            role = EnumUserRole.USER;
            if (string.IsNullOrWhiteSpace(text)) return false;
            if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int n))
            {
                if (!Enum.IsDefined(typeof(EnumUserRole), n)) return false;
                role = (EnumUserRole)n;
                return true;
            }
            return Enum.TryParse(text.Trim(), true, out role) && Enum.IsDefined(typeof(EnumUserRole), role);
        }
    }
}

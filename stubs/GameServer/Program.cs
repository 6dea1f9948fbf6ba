// Stand-in for the game's server: the console start.
//   dotnet run --project stubs/GameServer -- [--port 9875] [--admin NAME]... [--role NAME=MODO]...
//       [--account NAME:PASSWORD]... [--min-version 1.2] [--soft-reconnect 20] [--verbose] [--commands]
// It listens on 127.0.0.1 only and runs until Ctrl+C (or "quit" with --commands).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            GameServerOptions options;
            try
            {
                options = GameServerOptions.Parse(args);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(GameServerOptions.Usage);
                return 2;
            }

            GameServerHost host;
            try
            {
                host = GameServerHost.Start(options.Port, options);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer could not start on port " + options.Port + ": " + e.Message);
                return 1;
            }

            var stop = new ManualResetEventSlim();
            // Ctrl+C, kill (SIGTERM) and a closed terminal stop the server the same way.
            using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
            using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
            using var onHup = PosixSignalRegistration.Create(PosixSignal.SIGHUP, c => { c.Cancel = true; stop.Set(); });

            if (options.ReadCommands)
            {
                var reader = new Thread(() =>
                {
                    string line;
                    while ((line = Console.In.ReadLine()) != null)
                    {
                        if (!ServerConsole.Run(host, line)) break;
                    }
                    stop.Set();
                }) { IsBackground = true };
                reader.Start();
            }

            stop.Wait();
            host.Stop();
            return 0;
        }
    }

    /// <summary>
    /// The operator's typed commands (with --commands): who, drop NAME (cuts the socket as a network
    /// loss would, so the soft reconnect can be seen), kick NAME [reason], xp NAME AMOUNT (grants XP
    /// as a kill would, so a level-up can be seen), quit.
    /// </summary>
    public static class ServerConsole
    {
        public static bool Run(GameServerHost host, string line)
        {
            string[] parts = (line ?? "").Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "who":
                    foreach (string row in host.Query(s => s.DescribeSessions())) host.Log(row);
                    return true;
                case "drop":
                    if (parts.Length < 2) { host.Log("usage: drop NAME"); return true; }
                    host.Log(host.DropSocket(parts[1]) ? "dropped the socket of " + parts[1] : "no open session named " + parts[1]);
                    return true;
                case "kick":
                    if (parts.Length < 2) { host.Log("usage: kick NAME [reason]"); return true; }
                    string reason = parts.Length > 2 ? parts[2] : "";
                    host.Log(host.Query(s => s.KickByServer(parts[1], reason)) ? "kicked " + parts[1] : "no open session named " + parts[1]);
                    return true;
                case "xp":
                    if (parts.Length < 3 || !int.TryParse(parts[2], out int xp)) { host.Log("usage: xp NAME AMOUNT"); return true; }
                    host.Log(host.Query(s => s.GrantXP(s.FindOpenSession(parts[1]), xp, "Server")) > 0 ? "gave " + parts[1] + " " + xp + " XP" : "no open player session named " + parts[1]);
                    return true;
                default:
                    host.Log("commands: who | drop NAME | kick NAME [reason] | xp NAME AMOUNT | quit");
                    return true;
            }
        }
    }
}

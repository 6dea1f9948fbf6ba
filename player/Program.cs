/*
 * The start: does the Unity player's part for this game and nothing more. It points the game's
 * server addresses at this machine, registers the scene table, boots the first scene and runs
 * paced frames, printing the log; each line typed on standard input is one of the player's
 * commands (click, call, type, key, wait, show, quit).
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string host = "127.0.0.1", data = null;
            int port = 9875;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--host": host = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    default: Console.Error.WriteLine("usage: [--host 127.0.0.1] [--port 9875] [--data DIR]"); return 2;
                }
            }
            Start(host, port, data);

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.Add("quit");
            }) { IsBackground = true };
            reader.Start();

            var commands = new Commands(Console.Out);
            while (!UnityPlayer.QuitRequested)
            {
                UnityPlayer.RunUntil(() => lines.Count > 0, 0.25f);
                while (!UnityPlayer.QuitRequested && lines.TryTake(out var cmd)) commands.Run(cmd);
            }
            return 0;
        }

        /// <summary>Points the game at the server, registers the scenes and loads the first one.</summary>
        public static void Start(string host, int port, string dataFolder)
        {
            CommonSettings.EXTERNAL_ADRESS = host;
            CommonSettings.EXTERNAL_ADRESS_2 = host;
            CommonSettings.SOCKET_SERVER_PORT = port;
            if (dataFolder != null) Application.persistentDataPath = dataFolder;
            SceneTable.Register();
            UnityPlayer.Boot();
        }
    }
}

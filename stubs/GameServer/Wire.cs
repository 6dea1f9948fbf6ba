// Stand-in for the game's server: the wire format of the game's socket.
// Client → server: a binary frame holding Base64 of UTF-8 "counter|||TypeName|||json" (Engine.SendClass).
// Server → client: the UTF-8 text "TypeName|||json" (Engine.handleSocketStringMessage), the JSON
// written with the Unity stand-in's JsonUtility so Unity's rules apply on both sides.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace GameServer
{
    public sealed class ClientFrame
    {
        public long Counter;
        public string TypeName;
        public string Json;
        /// <summary>The game's class named by TypeName, or null when the game has none.</summary>
        public Type Type;
        /// <summary>The parsed packet, or null when the type is unknown or the JSON does not parse.</summary>
        public object Packet;
    }

    public static class Wire
    {
        public const string Separator = "|||";

        /// <summary>The game's assembly: every CTS and STC class lives there, in the global namespace.</summary>
        public static readonly Assembly GameAssembly = typeof(CTSJoinRoom).Assembly;

        private static readonly ConcurrentDictionary<string, Type> s_Types = new ConcurrentDictionary<string, Type>(StringComparer.Ordinal);

        /// <summary>The game's class of that name (searched in the game's assembly), or null.</summary>
        public static Type ResolveGameType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return s_Types.GetOrAdd(name, n =>
            {
                Type t = GameAssembly.GetType(n, false);
                if (t != null) return t;
                foreach (Type c in GameAssembly.GetTypes())
                    if (c.Name == n && !c.IsNested) return c;
                return null;
            });
        }

        /// <summary>Reads one client frame; Base64 as the client sends it, or the plain text.</summary>
        public static ClientFrame Decode(byte[] raw)
        {
            if (raw == null || raw.Length == 0) return null;
            string text = Encoding.UTF8.GetString(raw).Trim();
            string plain;
            try
            {
                plain = Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch (FormatException)
            {
                plain = text;
            }

            string[] parts = plain.Split(new[] { Separator }, 3, StringSplitOptions.None);
            if (parts.Length < 3) return null;
            var frame = new ClientFrame { TypeName = parts[1], Json = parts[2] };
            long.TryParse(parts[0], out frame.Counter);
            frame.Type = ResolveGameType(frame.TypeName);
            if (frame.Type != null)
            {
                try { frame.Packet = JsonUtility.FromJson(frame.Json, frame.Type); }
                catch (Exception) { frame.Packet = null; }
            }
            return frame;
        }

        /// <summary>"TypeName|||json" of a game STC object.</summary>
        public static string Encode(object packet)
        {
            return packet.GetType().Name + Separator + JsonUtility.ToJson(packet);
        }

        /// <summary>What the client sends for a packet (for tests that speak to the server directly).</summary>
        public static byte[] EncodeClientFrame(long counter, object packet)
        {
            string plain = counter + Separator + packet.GetType().Name + Separator + JsonUtility.ToJson(packet);
            return Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(plain)));
        }

        /// <summary>Reads "TypeName|||json" as the client does (for tests).</summary>
        public static object DecodeServerFrame(string text)
        {
            string[] parts = text.Split(new[] { Separator }, 2, StringSplitOptions.None);
            if (parts.Length < 2) return null;
            Type t = ResolveGameType(parts[0]);
            return t == null ? null : JsonUtility.FromJson(parts[1], t);
        }
    }
}

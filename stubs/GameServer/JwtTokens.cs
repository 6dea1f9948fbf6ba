// Stand-in for the game's server: the login tokens it issues (JWT, HS256) and checks. The key is
// made at start, so tokens last as long as the server (and the accounts, which are in memory too).
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class JwtTokens
    {
        private readonly byte[] m_Key;

        public JwtTokens(byte[] key = null)
        {
            m_Key = key ?? RandomNumberGenerator.GetBytes(32);
        }

        public TimeSpan Lifetime = TimeSpan.FromDays(30);

        public string Issue(string username, DateTimeOffset? now = null)
        {
            DateTimeOffset t = now ?? DateTimeOffset.UtcNow;
            string header = Base64Url(Encoding.UTF8.GetBytes(new JObject { ["alg"] = "HS256", ["typ"] = "JWT" }.ToString(Newtonsoft.Json.Formatting.None)));
            string payload = Base64Url(Encoding.UTF8.GetBytes(new JObject
            {
                ["sub"] = username,
                ["iat"] = t.ToUnixTimeSeconds(),
                ["exp"] = t.Add(Lifetime).ToUnixTimeSeconds(),
            }.ToString(Newtonsoft.Json.Formatting.None)));
            return header + "." + payload + "." + Sign(header + "." + payload);
        }

        /// <summary>Checks the signature and the expiry; gives the account name, or why the token is refused.</summary>
        public bool TryValidate(string token, out string username, out string reason, DateTimeOffset? now = null)
        {
            username = null;
            reason = null;
            if (string.IsNullOrEmpty(token)) { reason = "empty token"; return false; }
            string[] parts = token.Split('.');
            if (parts.Length != 3) { reason = "not a JWT"; return false; }

            byte[] expected = Encoding.ASCII.GetBytes(Sign(parts[0] + "." + parts[1]));
            if (!CryptographicOperations.FixedTimeEquals(expected, Encoding.ASCII.GetBytes(parts[2]))) { reason = "bad signature"; return false; }

            try
            {
                JObject header = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[0])));
                if ((string)header["alg"] != "HS256") { reason = "bad algorithm"; return false; }
                JObject payload = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
                long exp = (long?)payload["exp"] ?? 0;
                if ((now ?? DateTimeOffset.UtcNow).ToUnixTimeSeconds() >= exp) { reason = "expired"; return false; }
                username = (string)payload["sub"];
                if (string.IsNullOrEmpty(username)) { reason = "no subject"; return false; }
                return true;
            }
            catch (Exception)
            {
                reason = "unreadable";
                return false;
            }
        }

        private string Sign(string data)
        {
            using (var hmac = new HMACSHA256(m_Key)) return Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(data)));
        }

        private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static byte[] FromBase64Url(string s)
        {
            string b = s.Replace('-', '+').Replace('_', '/');
            switch (b.Length % 4) { case 2: b += "=="; break; case 3: b += "="; break; }
            return Convert.FromBase64String(b);
        }
    }
}

// Stand-in server's storage: JSON documents and files kept in the data folder, plus the live sessions.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    public sealed class Store
    {
        readonly object gate = new object();

        public Store(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
        }

        public string Folder { get; }

        /// <summary>Session tokens handed out by the logins, with the user each one belongs to.</summary>
        public ConcurrentDictionary<string, string> Sessions { get; } = new ConcurrentDictionary<string, string>();

        public string PathOf(string relative)
        {
            string full = Path.GetFullPath(Path.Combine(Folder, relative.TrimStart('/', '\\')));
            if (!full.StartsWith(Folder, StringComparison.Ordinal)) throw new UnauthorizedAccessException(relative);
            return full;
        }

        /// <summary>Reads a JSON document of the data folder, or null when it is absent.</summary>
        public JsonNode Read(string relative)
        {
            lock (gate)
            {
                string path = PathOf(relative);
                return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
            }
        }

        public void Write(string relative, JsonNode value)
        {
            lock (gate)
            {
                string path = PathOf(relative);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, value.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        /// <summary>The user that the request's "Authorization: Bearer token" belongs to, or null.</summary>
        public string UserOf(HttpRequest request)
        {
            string auth = request.Headers.Authorization.ToString();
            string token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : request.Query["token"].ToString();
            return token.Length > 0 && Sessions.TryGetValue(token, out string user) ? user : null;
        }

        public string NewSession(string user)
        {
            string token = Guid.NewGuid().ToString("N");
            Sessions[token] = user;
            return token;
        }
    }
}

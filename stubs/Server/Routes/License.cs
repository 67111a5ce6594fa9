// Stand-in for the backend's licence routes (license/api/v1/*) and the web page the app pings: the logins of the
// users in users.json, refused (403) for a wrong password or an expired licence; each product's version data from
// version.json, its installer (win_link, a file of the data folder) as a FileStore link; the company logo
// (logos/<company>.png) and log uploads (logs/<client>/, for the companies of users.json) through FileStore links.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer.Routes
{
    public static class License
    {
        public static void Map(WebApplication app, Store store)
        {
            const string api = "/license/api/v1/";
            JsonNode UserBy(string field, string value) =>
                (store.Read("users.json") as JsonArray)?.FirstOrDefault(u => value != "" && (string)u[field] == value);
            JsonNode UserOf(IFormCollection form) =>
                store.Sessions.TryGetValue(form["token"].ToString(), out string name) ? UserBy("user", name) : null;

            app.MapGet("/", () => Results.Text("stand-in server"));

            app.MapPost(api + "get-version", async (HttpRequest request) =>
            {
                if (!(store.Read("version.json")?[(await request.ReadFormAsync())["product"].ToString()] is JsonNode version)) return Refuse(404, "Unknown product");
                if ((string)version["win_link"] is string installer && installer != "") version["win_link"] = FileStore.SignedUrl(request, installer);
                return Reply(version);
            });

            app.MapPost(api + "new-login", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                JsonNode user = UserBy("user", form["username"]);
                return user == null || (string)user["password"] != form["password"] ? Refuse(403, "Wrong credentials") : Login(user, store);
            });
            app.MapPost(api + "{kind:regex(^(loginnew|auto-login)$)}", async (HttpRequest request) =>
                UserBy("key", (await request.ReadFormAsync())["key"]) is JsonNode user ? Login(user, store) : Refuse(403, "Wrong credentials"));

            app.MapPost(api + "logout", async (HttpRequest request) =>
            {
                if (!(UserBy("key", (await request.ReadFormAsync())["key"]) is JsonNode user)) return Refuse(404, "Unknown key");
                foreach (var session in store.Sessions.Where(s => s.Value == (string)user["user"])) store.Sessions.TryRemove(session.Key, out _);
                return Reply(new JsonObject { ["success"] = true });
            });

            app.MapPost(api + "company-logo", async (HttpRequest request) =>
            {
                if (!(UserOf(await request.ReadFormAsync()) is JsonNode user)) return Refuse(403, "Invalid token");
                string logo = $"logos/{user["company"]}.png";
                if (!File.Exists(store.PathOf(logo))) return Refuse(404, "No logo");
                long created = new DateTimeOffset(File.GetLastWriteTimeUtc(store.PathOf(logo))).ToUnixTimeSeconds();
                return Reply(new JsonObject { ["url"] = FileStore.SignedUrl(request, logo), ["creation_date"] = created.ToString() });
            });

            app.MapPost(api + "logfile-upload", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                string client = (string)UserOf(form)?["company"] ?? form["client"].ToString();
                string file = Path.GetFileName(form["files"].ToString());
                if (UserBy("company", client) == null || file == "") return Refuse(403, "Unknown client");
                var upload = new JsonObject { ["response"] = FileStore.SignedUrl(request, $"logs/{client}/{file}"), ["header_key"] = "x-amz-meta-type", ["header_value"] = form["type"].ToString() };
                return Reply(new JsonObject { ["result"] = new JsonArray(upload) });
            });
        }

        /// <summary>The login answer: the licence (its expiry as Unix seconds, the user's rights) and a new session of one hour.</summary>
        static IResult Login(JsonNode user, Store store)
        {
            long expiry = DateTimeOffset.Parse((string)user["expiry"]).ToUnixTimeSeconds();
            if (expiry < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return Refuse(403, "Licence expired");
            var appkey = new JsonObject
            {
                ["expiry_date"] = expiry.ToString(), ["client_name"] = (string)user["company"], ["name"] = (string)user["user"],
                ["max_models"] = (int)user["max_models"], ["key"] = (string)user["key"], ["key_access"] = (string)user["key_access"],
            };
            if (user["decrypt_key"] != null) appkey["decrypt_key"] = (string)user["decrypt_key"];
            foreach (string right in new[] { "procedure_editing", "editing2d", "ai_assistant", "supervisor", "checklist" })
                if (user[right] != null) appkey[right] = (bool)user[right];
            return Reply(new JsonObject
            {
                ["appkey"] = appkey,
                ["session"] = new JsonObject
                {
                    ["expiryDate"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds().ToString(), ["client_id"] = (int)user["client_id"],
                    ["token"] = store.NewSession((string)user["user"]),
                },
            });
        }

        static IResult Reply(JsonNode body) => Results.Text(body.ToJsonString(), "application/json");

        static IResult Refuse(int status, string error) =>
            Results.Text(new JsonObject { ["success"] = false, ["error"] = error }.ToJsonString(), "application/json", null, status);
    }
}

// Stand-in for the services backend (login/*, resources/*): users from users.json in the data folder, sessions by
// bearer token, and each company's product files under files/<company>/<product>/, handed out through FileStore links.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer.Routes
{
    public static class Services
    {
        public static void Map(WebApplication app, Store store)
        {
            // The "company/product" each user last logged in for, where its downloads are looked up.
            var products = new ConcurrentDictionary<string, string>();
            string FileOf(string product, HttpRequest r) =>
                string.Join("/", new[] { "files", product, r.Query["foldername"].ToString(), r.Query["filename"].ToString() }.Where(s => s != ""));

            app.MapPost("/login/login", async (HttpRequest request) =>
            {
                JsonNode body = await JsonNode.ParseAsync(request.Body);
                string name = (string)body["user"];
                JsonNode user = (store.Read("users.json") as JsonArray)?.FirstOrDefault(u => (string)u["user"] == name);
                if (user == null) return Reply("No user found");
                if ((string)user["password"] != (string)body["password"]) return Reply("Wrong credential");
                products[name] = $"{body["company"]}/{body["productID"]}";
                return Reply(null, new JsonObject
                {
                    ["role"] = new JsonObject { ["grants"] = user["grants"]?.DeepClone() ?? new JsonArray(), ["role"] = (string)user["role"] },
                    ["user"] = new JsonObject { ["user"] = name },
                    ["token"] = store.NewSession(name),
                });
            });

            app.MapPut("/login/postUserActivity", (HttpRequest request) =>
            {
                if (!(store.UserOf(request) is string user)) return Results.Unauthorized();
                store.Write($"activity/{user}.json", new JsonObject { ["user"] = user, ["lastActivity"] = DateTime.UtcNow.ToString("o") });
                return Reply(null);
            });

            app.MapGet("/resources/getResourcesIndex", (HttpRequest request) =>
            {
                if (store.UserOf(request) == null) return Results.Unauthorized();
                string root = store.PathOf($"files/{request.Query["company"]}/{request.Query["productID"]}");
                var product = new JsonArray();
                if (Directory.Exists(root))
                    foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                    {
                        string name = Path.GetRelativePath(root, file).Replace('\\', '/');
                        product.Add(new JsonObject { ["lastchange"] = File.GetLastWriteTimeUtc(file).ToString("o"), ["filename"] = name.Contains('/') ? name : "/" + name });
                    }
                return Reply(null, new JsonObject { ["resources"] = new JsonObject { ["product"] = product, ["role"] = new JsonArray(), ["user"] = new JsonArray(), ["resSpec"] = new JsonArray() } });
            });

            // Downloads: a signed link to the file (downloadFile) or its bytes inline (downloadFiles).
            app.MapGet("/resources/{action:regex(^downloadFiles?$)}", (string action, HttpRequest request) =>
            {
                if (!(store.UserOf(request) is string user)) return Results.Unauthorized();
                string path = FileOf(products.GetValueOrDefault(user, ""), request);
                if (!File.Exists(store.PathOf(path))) return Reply("File not found");
                return action == "downloadFile"
                    ? Reply(null, new JsonObject { ["downloadURL"] = FileStore.SignedUrl(request, path) })
                    : Reply(null, new JsonArray(File.ReadAllBytes(store.PathOf(path)).Select(b => (JsonNode)b).ToArray()));
            });

            // Uploads: a signed link to PUT the file to (GET), or the bytes themselves (POST, which names no file).
            app.MapGet("/resources/uploadFile", (HttpRequest request) =>
            {
                if (store.UserOf(request) == null) return Results.Unauthorized();
                string path = FileOf($"{request.Query["company"]}/{request.Query["productID"]}", request);
                return Reply(null, new JsonObject { ["uploadURL"] = FileStore.SignedUrl(request, path) });
            });
            app.MapPost("/resources/uploadFile", async (HttpRequest request) =>
            {
                if (!(store.UserOf(request) is string user)) return Results.Unauthorized();
                string file = store.PathOf($"files/{products.GetValueOrDefault(user, "")}/uploads/{Guid.NewGuid():N}.bin");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (FileStream stream = File.Create(file)) await request.Body.CopyToAsync(stream);
                return Reply(null);
            });
        }

        /// <summary>The services' reply envelope: status "ok" with the result, or an error status with its message.</summary>
        internal static IResult Reply(string error, JsonNode result = null)
        {
            var reply = new JsonObject { ["status"] = error == null ? "ok" : "error", ["message"] = error ?? "" };
            if (result != null) reply["result"] = result;
            return Results.Text(reply.ToJsonString(), "application/json");
        }
    }
}

// Stand-in for the content backend (license/api/v1 listing, signed-link, upload and delete routes) and the analytics
// backend (analytics/api/kpi/*): folders of the data folder listed as S3 ListObjectsV2 XML behind FileStore links.
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer.Routes
{
    public static class Content
    {
        const string Api = "/license/api/v1/";

        /// <summary>Each listing route with its signed-link route and the data folder both serve.</summary>
        static readonly (string list, string download, string folder)[] folders =
        {
            ("scene-list", "fetch", "scenes"), ("assetbundle-list", "assetbundle-download", "assetbundles"),
            ("file-list", "file-download", "shared"), ("custom-mat-list", "custom-mat-download", "materials/custom"),
            ("get-sharedmat-list", "sharedmat-download", "materials/shared"),
        };

        public static void Map(WebApplication app, Store store)
        {
            foreach (var (list, download, folder) in folders)
            {
                app.MapPost(Api + list, (HttpRequest r) => Authorized(r, store, f => List(r, store, f, folder)));
                app.MapPost(Api + download, (HttpRequest r) => Authorized(r, store, f => Link(r, store, FileOf(f, folder))));
            }

            // Uploads: a link to PUT the file to; scene files answer it under "result"."scene".
            app.MapPost(Api + "file-upload", (HttpRequest r) => Authorized(r, store, f => Link(r, store, FileOf(f, "shared"))));
            app.MapPost(Api + "upload-model-thumb", (HttpRequest r) => Authorized(r, store, f => Link(r, store, FileOf(f, "assetbundles"))));
            app.MapPost(Api + "scene-upload", (HttpRequest r) => Authorized(r, store, f => Results.Json(new JsonObject
            {
                ["result"] = new JsonObject { ["scene"] = FileStore.SignedUrl(r, $"scenes/{f["scene"]}/{f["name"]}") },
            })));

            // Deletes answer 2xx once the file is gone (or was never there).
            app.MapPost(Api + "scene-delete", (HttpRequest r) => Authorized(r, store, f => Delete(store, $"scenes/{f["scene"]}/{f["name"]}")));
            app.MapPost(Api + "file-delete", (HttpRequest r) => Authorized(r, store, f => Delete(store, FileOf(f, "shared"))));
            app.MapPost(Api + "delete-file-from-assetbundle", (HttpRequest r) => Authorized(r, store, f => Delete(store, FileOf(f, "assetbundles"))));

            // The procedures database: scene ids (given on saving a scene, or to a scene folder when first asked), and
            // the procedures and datasheets kept in procedures.json / datasheets.json, filtered as asked.
            app.MapPost(Api + "save-scene-db", (HttpRequest r) => Authorized(r, store, f => SceneId(store, f["scene"], true)));
            app.MapPost(Api + "get-scene-from-name", (HttpRequest r) => Authorized(r, store, f => SceneId(store, f["sceneName"], Directory.Exists(store.PathOf($"scenes/{f["sceneName"]}")))));
            app.MapPost(Api + "get-procedures", (HttpRequest r) => Authorized(r, store, f => Found("procedures", Kept(store, "procedures.json").Where(p =>
                (f["scene_id"].ToString() == "" || p["sceneId"]?.ToString() == f["scene_id"]) && (f["with_checklist"] != "1" || (bool?)p["data"]?["hasChecklist"] == true)))));
            app.MapPost(Api + "get-datasheets-by-procedure", (HttpRequest r) => Authorized(r, store, f => Found("datasheets", Kept(store, "datasheets.json").Where(d =>
                (f["procedureId"].ToString() == "" || d["procedure_id"]?.ToString() == f["procedureId"]) &&
                (f["completed"] == "1" || (string)d["status"] != "completed") && (f["aborted"] == "1" || (string)d["status"] != "aborted")))));

            // Analytics events are kept, one JSON object per call, in analytics.json.
            app.MapPost("/analytics/api/kpi/{api}", (string api, HttpRequest r) => Authorized(r, store, f =>
            {
                var events = store.Read("analytics.json") as JsonArray ?? new JsonArray();
                var item = new JsonObject { ["api"] = api };
                foreach (var field in f.Where(p => p.Key != "token")) item[field.Key] = field.Value.ToString();
                events.Add(item);
                store.Write("analytics.json", events);
                return Results.Json(new JsonObject { ["success"] = true, ["session_id"] = f["session_id"].ToString() });
            }));
        }

        /// <summary>Runs the answer with the posted form when its token is a live session, else answers 401.</summary>
        internal static async Task<IResult> Authorized(HttpRequest request, Store store, Func<IFormCollection, IResult> answer)
        {
            IFormCollection form = await request.ReadFormAsync();
            return store.Sessions.ContainsKey(form["token"].ToString())
                ? answer(form) : Results.Json(new JsonObject { ["success"] = false, ["error"] = "Invalid token" }, statusCode: 401);
        }

        static JsonNode[] Kept(Store store, string document) => (store.Read(document) as JsonArray ?? new JsonArray()).ToArray();

        static IResult Found(string name, System.Collections.Generic.IEnumerable<JsonNode> items) =>
            Results.Json(new JsonObject { ["success"] = true, [name] = new JsonArray(items.Select(i => i.DeepClone()).ToArray()) });

        /// <summary>The scene's id, given it when it has none and may have one.</summary>
        static IResult SceneId(Store store, string scene, bool create)
        {
            lock (folders)
            {
                var ids = store.Read("scene-ids.json") as JsonObject ?? new JsonObject();
                if (ids[scene] == null && create)
                {
                    ids[scene] = ids.Count + 1;
                    store.Write("scene-ids.json", ids);
                }
                return ids[scene] == null ? Results.Json(new JsonObject { ["success"] = false, ["error"] = "scene not found" })
                    : Results.Json(new JsonObject { ["success"] = true, ["sceneId"] = (int)ids[scene] });
            }
        }

        /// <summary>The file a form names in a folder: its "path", else [mainpath/subpath/] and its file name field.</summary>
        static string FileOf(IFormCollection f, string folder)
        {
            string name = new[] { "path", "file_name", "filename", "files", "name" }.Select(k => f[k].ToString()).FirstOrDefault(v => v != "") ?? "";
            if (f["path"].ToString() == "") name = string.Join("/", new[] { f["mainpath"].ToString(), f["subpath"].ToString(), name }.Where(s => s != ""));
            return $"{Positioned(f, folder)}/{name}";
        }

        /// <summary>Shared files named by a main path (checklists, translations) live apart from the flat shared files.</summary>
        static string Positioned(IFormCollection f, string folder) => folder == "shared" && f["mainpath"].ToString() != "" ? "folders" : folder;

        static IResult Link(HttpRequest request, Store store, string path)
        {
            var reply = new JsonObject { ["url"] = FileStore.SignedUrl(request, path) };
            if (File.Exists(store.PathOf(path))) reply["creation_date"] = new DateTimeOffset(File.GetLastWriteTimeUtc(store.PathOf(path))).ToUnixTimeSeconds().ToString();
            return Results.Json(reply);
        }

        static IResult Delete(Store store, string path)
        {
            File.Delete(store.PathOf(path));
            return Results.Json(new JsonObject { ["success"] = true });
        }

        /// <summary>A signed link to one page of the folder's listing (under [mainpath/[subpath]] when given), written as
        /// ListObjectsV2 XML into the data folder; keys are relative to the folder, and those of files named by a main path
        /// hold the user's company after it, as the bucket keeps each customer's files.</summary>
        static IResult List(HttpRequest request, Store store, IFormCollection f, string folder)
        {
            string root = store.PathOf(folder = Positioned(f, folder));
            string prefix = string.Join("/", new[] { f["mainpath"].ToString(), f["subpath"].ToString() }.Where(s => s != ""));
            string dir = Path.Combine(root, prefix);
            var files = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal).ToList()
                : new System.Collections.Generic.List<string>();
            int start = int.TryParse(f["NextContinuationToken"], out int s) ? s : 0, max = int.TryParse(f["MaxKeys"], out int m) ? m : 1000;
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ListBucketResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\">");
            string company = (string)(store.Read("users.json") as JsonArray)?.FirstOrDefault(u => (string)u["user"] == store.Sessions[f["token"].ToString()])?["company"];
            foreach (string file in files.Skip(start).Take(max))
            {
                string key = Path.GetRelativePath(root, file).Replace('\\', '/');
                if (folder == "folders") key = key.Insert(key.IndexOf('/') + 1, company + "/");
                xml.Append($"<Contents><Key>{SecurityElement.Escape(Uri.EscapeDataString(key).Replace("%2F", "/"))}</Key>")
                   .Append($"<LastModified>{File.GetLastWriteTimeUtc(file):yyyy-MM-ddTHH:mm:ss.fffZ}</LastModified><Size>{new FileInfo(file).Length}</Size></Contents>");
            }
            if (start + max < files.Count) xml.Append($"<NextContinuationToken>{start + max}</NextContinuationToken>");
            string listing = string.Join("/", new[] { "listings", folder, prefix, $"{start}.xml" }.Where(x => x != ""));
            lock (folders)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(store.PathOf(listing)));
                File.WriteAllText(store.PathOf(listing), xml.Append("</ListBucketResult>").ToString());
            }
            return Results.Json(new JsonObject { ["url"] = FileStore.SignedUrl(request, listing) });
        }
    }
}

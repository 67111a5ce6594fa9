// Stand-in for the backend's procedures database (license/api/v1): procedures created or updated in procedures.json
// (which get-procedures in Content.cs lists), a scene's folder deleted with its procedures and translations, the
// status of a datasheet changed in datasheets.json, and feedback on a procedure kept in feedback.json.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer.Routes
{
    public static class Procedures
    {
        const string Api = "/license/api/v1/";

        public static void Map(WebApplication app, Store store)
        {
            // A procedure without an id gets the next free one; the stored data carry it as their databaseId.
            app.MapPost(Api + "create-or-update-procedure", (HttpRequest r) => Content.Authorized(r, store, f => Change(store, "procedures.json", procedures =>
            {
                int id = int.TryParse(f["procedureId"], out int given) ? given : procedures.Select(p => (int)p["id"]).DefaultIfEmpty(0).Max() + 1;
                JsonNode data = JsonNode.Parse(f["data"].ToString());
                data["databaseId"] = id;
                procedures.Remove(procedures.FirstOrDefault(p => (int)p["id"] == id));
                procedures.Add(new JsonObject { ["id"] = id, ["sceneId"] = int.Parse(f["sceneId"]), ["data"] = data });
                return new JsonObject { ["success"] = true, ["procedureId"] = id };
            })));

            app.MapPost(Api + "scene-directory-delete", (HttpRequest r) => Content.Authorized(r, store, f =>
            {
                string scene = f["scene"];
                foreach (string folder in new[] { $"scenes/{scene}", f["delete_translations"] == "1" ? $"folders/translations/{scene}" : null }.Where(d => d != null))
                    if (Directory.Exists(store.PathOf(folder))) Directory.Delete(store.PathOf(folder), true);
                return Change(store, "procedures.json", procedures =>
                {
                    if (f["delete_db"] == "1")
                        foreach (JsonNode p in procedures.Where(p => (string)p["data"]?["sceneName"] == scene).ToList()) procedures.Remove(p);
                    return new JsonObject { ["success"] = true };
                });
            }));

            // The new status, with the request that asked for it added to the datasheet's metadata.
            app.MapPost(Api + "change-procedure-status", (HttpRequest r) => Content.Authorized(r, store, f => Change(store, "datasheets.json", sheets =>
            {
                if (sheets.FirstOrDefault(d => (string)d["uid"] == f["uid"]) is not JsonObject sheet) return new JsonObject { ["success"] = false, ["error"] = "datasheet not found" };
                sheet["status"] = f["status"].ToString();
                JsonObject metadata = sheet["metadata"] as JsonObject ?? new JsonObject();
                JsonArray requests = metadata["request"] as JsonArray ?? new JsonArray();
                requests.Add(new JsonObject
                {
                    ["request_time"] = long.Parse(f["requestTime"]), ["status"] = f["status"].ToString(), ["value_validate"] = f["valueValidate"].ToString(),
                    ["aborted_reason"] = f["abortedReason"].ToString(), ["request_key_name"] = store.Sessions[f["token"].ToString()],
                });
                metadata["request"] = requests;
                sheet["metadata"] = metadata;
                return new JsonObject { ["success"] = true, ["metadata"] = metadata.DeepClone() };
            })));

            app.MapPost(Api + "add-procedure-feedback", (HttpRequest r) => Content.Authorized(r, store, f => Change(store, "feedback.json", feedback =>
            {
                var item = new JsonObject { ["user"] = store.Sessions[f["token"].ToString()] };
                foreach (string field in new[] { "procedure_id", "timestamp", "text", "step" }) item[field] = f[field].ToString();
                feedback.Add(item);
                return new JsonObject { ["success"] = true };
            })));
        }

        /// <summary>Changes a document of the data folder under a lock and answers the reply the change gives.</summary>
        internal static IResult Change(Store store, string document, System.Func<JsonArray, JsonObject> change)
        {
            lock (store)
            {
                JsonArray items = store.Read(document) as JsonArray ?? new JsonArray();
                JsonObject reply = change(items);
                store.Write(document, items);
                return Results.Json(reply);
            }
        }
    }
}

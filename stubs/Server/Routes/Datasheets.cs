// Stand-in for the backend's datasheets routes (license/api/v1): a datasheet sent to data-sheet kept in datasheets.json
// by its uid (which get-datasheets-by-procedure lists and change-procedure-status changes), and supervisor-list: the
// users of the caller's company marked "supervisor" in users.json.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer.Routes
{
    public static class Datasheets
    {
        const string Api = "/license/api/v1/";

        public static void Map(WebApplication app, Store store)
        {
            // A new uid is created at the time it is first sent; a known one keeps its creation date and takes the rest.
            app.MapPost(Api + "data-sheet", (HttpRequest r) => Content.Authorized(r, store, f => Procedures.Change(store, "datasheets.json", sheets =>
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var sheet = sheets.FirstOrDefault(d => (string)d["uid"] == f["uid"]) as JsonObject;
                if (sheet == null) sheets.Add(sheet = new JsonObject { ["uid"] = f["uid"].ToString(), ["creation_date"] = now });
                sheet["path"] = f["path"].ToString();
                sheet["version"] = f["version"].ToString();
                sheet["status"] = f["status"].ToString();
                sheet["procedure_id"] = int.Parse(f["procedure_id"]);
                if (f["data"].ToString() != "") sheet["data"] = JsonNode.Parse(f["data"].ToString());
                if (f["metadata"].ToString() != "") sheet["metadata"] = JsonNode.Parse(f["metadata"].ToString());
                sheet["last_updated_date"] = now;
                return new JsonObject { ["success"] = true };
            })));

            app.MapPost(Api + "supervisor-list", (HttpRequest r) => Content.Authorized(r, store, f =>
            {
                var users = (store.Read("users.json") as JsonArray ?? new JsonArray()).ToArray();
                string company = (string)users.FirstOrDefault(u => (string)u["user"] == store.Sessions[f["token"].ToString()])?["company"];
                var supervisors = users.Where(u => (string)u["company"] == company && (bool?)u["supervisor"] == true)
                    .Select(u => (JsonNode)new JsonObject { ["name"] = (string)u["user"], ["username"] = (string)u["user"], ["supervisor"] = true });
                return Results.Json(new JsonObject { ["success"] = true, ["supervisor"] = new JsonArray(supervisors.ToArray()) });
            }));
        }
    }
}

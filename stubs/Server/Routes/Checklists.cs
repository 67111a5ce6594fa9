// Stand-in for the photo-check service of the checklists (check_step): the posted photo of a step (form step_id,
// image_step) is decoded; it passes ("OK") when it is an image that is not black, as a camera's first frame can be.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using StbImageSharp;

namespace StandInServer.Routes
{
    public static class Checklists
    {
        public static void Map(WebApplication app, Store store)
        {
            app.MapPost("/check_step", async (HttpRequest r) =>
            {
                var clock = Stopwatch.StartNew();
                IFormCollection form = await r.ReadFormAsync();
                string status = null;
                if (form.Files["image_step"] is IFormFile file)
                {
                    using var bytes = new MemoryStream();
                    await file.CopyToAsync(bytes);
                    try
                    {
                        ImageResult image = ImageResult.FromMemory(bytes.ToArray(), ColorComponents.RedGreenBlue);
                        status = image.Data.Any(b => b > 25) ? "OK" : "KO";
                    }
                    catch (Exception) { }
                }
                return Results.Json(new JsonObject
                {
                    ["success"] = status != null,
                    ["result"] = new JsonObject
                    {
                        ["execution_time"] = clock.Elapsed.TotalSeconds.ToString("0.000"), ["version"] = "1",
                        ["step_id"] = form["step_id"].ToString(), ["step_status"] = status ?? "KO"
                    }
                });
            });
        }
    }
}

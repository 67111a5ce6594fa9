// Stand-in for the Google Cloud Translation API (v2 translate, v3 translateText): English texts are translated word by
// word with the word lists of Translate.json beside this file; words a list lacks are kept as they are.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer.Routes
{
    public static class Translate
    {
        public static void Map(WebApplication app, Store store)
        {
            JsonObject lists = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Routes", "Translate.json"))).AsObject();

            // v2: the key in the query, the text (or texts) in "q"; the answer HTML-escaped, as the API gives it.
            app.MapPost("/language/translate/v2", async (HttpRequest r) =>
            {
                if (r.Query["key"].ToString() == "") return Error(403, "The request is missing a valid API key.");
                JsonNode body = await JsonNode.ParseAsync(r.Body);
                string[] texts = body["q"] is JsonArray q ? q.Select(t => (string)t).ToArray() : new[] { (string)body["q"] };
                return Words(lists, (string)body["source"], (string)body["target"]) is JsonObject words
                    ? Results.Json(new JsonObject { ["data"] = new JsonObject { ["translations"] = Translations(texts, words, true) } })
                    : Error(400, "Invalid Value");
            });

            // v3: the project in the path, the texts in "contents".
            app.MapPost("/v3/projects/{project}:translateText", async (HttpRequest r) =>
            {
                JsonNode body = await JsonNode.ParseAsync(r.Body);
                return Words(lists, (string)body["sourceLanguageCode"], (string)body["targetLanguageCode"]) is JsonObject words
                    ? Results.Json(new JsonObject { ["translations"] = Translations(body["contents"].AsArray().Select(t => (string)t), words, false) })
                    : Error(400, "Invalid Value");
            });
        }

        /// <summary>The word list from English (or an unnamed source) to the target; none for other pairs.</summary>
        static JsonObject Words(JsonObject lists, string source, string target) =>
            string.IsNullOrEmpty(source) || source == "en" ? (target == "en" ? new JsonObject() : lists[target ?? ""] as JsonObject) : null;

        static JsonArray Translations(System.Collections.Generic.IEnumerable<string> texts, JsonObject words, bool html) =>
            new JsonArray(texts.Select(t => (JsonNode)new JsonObject { ["translatedText"] = Translated(t, words, html) }).ToArray());

        /// <summary>Each known word replaced, keeping a capital first letter.</summary>
        static string Translated(string text, JsonObject words, bool html)
        {
            string result = Regex.Replace(text ?? "", @"\p{L}+", m => words[m.Value.ToLowerInvariant()] is JsonNode w
                ? (char.IsUpper(m.Value[0]) ? char.ToUpperInvariant(((string)w)[0]) + ((string)w)[1..] : (string)w) : m.Value);
            return html ? WebUtility.HtmlEncode(result) : result;
        }

        static IResult Error(int code, string message) =>
            Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, statusCode: code);
    }
}

// Stand-in for the chatbot API: bots, intents and messages come from Chatbot.json beside this file; a question is
// matched to the intent that shares most words with it; each answer gets a silent MP3 as long as its text and
// lip-sync timestamps read from its letters; conversations are kept in the data folder (chatbot/<bot>/<user>.json).
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer.Routes
{
    public static class Chatbot
    {
        const double LetterSeconds = 0.08;
        const string Visemes = "aa ee ii oo uu yi ju wu pp bp mp ff vf tt dt nt lt ss zs kk gk ck qk xk hk rr";

        public static void Map(WebApplication app, Store store)
        {
            JsonObject bots = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Routes", "Chatbot.json"))).AsObject();

            app.MapGet("/api/bot/{botId}", (string botId) =>
            {
                if (bots[botId] is not JsonObject bot) return Fail();
                var info = new JsonObject { ["botId"] = botId, ["options"] = Options(bot, bot["options"]) };
                foreach (string key in new[] { "name", "lang", "gender", "voiceId", "welcomeMessage", "welcomeBackMessage" }) info[key] = bot[key]?.DeepClone();
                return Ok(info);
            });

            app.MapGet("/api/bot/{botId}/tts", (string botId, string type) =>
                bots[botId]?[type] is JsonValue text
                    ? Results.Json(Speak(text.GetValue<string>(), new JsonObject { ["success"] = true, ["input"] = text.DeepClone() }, "output", store))
                    : Fail());

            app.MapGet("/api/conversate_item/list", (string bot_id, string user_id, int offset, int step) =>
                bots[bot_id] == null ? Fail() : Ok(new JsonArray(History(store, bot_id, user_id).Reverse().Skip(offset).Take(step).Select(i => i.DeepClone()).ToArray())));

            app.MapPost("/api/conversate_item/send_message", async (HttpRequest request) =>
            {
                JsonNode ask = await JsonNode.ParseAsync(request.Body);
                string botId = (string)ask["botId"], userId = (string)ask["userId"], text = (string)ask["question_text"] ?? "";
                if (bots[botId] is not JsonObject bot) return Fail();
                JsonObject intent = (string)ask["optionType"] == "NextQuestion" ? Intent(bot, (string)ask["questionId"]) : Match(bot, text);
                string html = (string)intent?["answer"] ?? (string)bot["notUnderstood"];
                if (intent != null && text.Length == 0) text = (string)intent["question"];

                string conversationId = (string)ask["conversationId"] ?? Guid.NewGuid().ToString("N");
                JsonArray history = History(store, botId, userId);
                string itemId = (history.Count + 1).ToString();
                string questionId = intent?["id"]?.ToString();
                history.Add(new JsonObject
                {
                    ["conversationItemId"] = itemId, ["conversationId"] = conversationId, ["botId"] = botId, ["questionId"] = questionId,
                    ["date"] = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Europe/Rome").ToString("yyyy-MM-dd HH:mm:ss"),
                    ["userQuestion"] = text, ["botMessageText"] = html, ["botMessageType"] = "text"
                });
                store.Write(HistoryPath(botId, userId), history);

                var answer = new JsonObject
                {
                    ["questionId"] = questionId, ["answerId"] = itemId, ["answerType"] = "text", ["conversationItemId"] = itemId,
                    ["ttsAnswerList"] = new JsonArray(Speak(html, new JsonObject { ["htmlText"] = html, ["plainText"] = Plain(html) }, "audioUrl", store)),
                    ["options"] = Options(bot, intent?["options"])
                };
                return Ok(new JsonObject
                {
                    ["conversationId"] = conversationId, ["questionId"] = questionId, ["botId"] = botId,
                    ["userQuestionText"] = text, ["answerList"] = new JsonArray(answer)
                });
            });

            app.MapGet("/audio/{file}", (string file) =>
                File.Exists(store.PathOf("chatbot/audio/" + file)) ? Results.File(store.PathOf("chatbot/audio/" + file), "audio/mpeg") : Results.NotFound());
        }

        static IResult Ok(JsonNode value) =>
            Results.Json(new JsonObject { ["message"] = "", ["responseType"] = "OK", ["serverTime"] = DateTime.UtcNow.ToString("s"), ["value"] = value });

        static IResult Fail() => Results.Json(new JsonObject { ["message"] = "Unknown bot", ["responseType"] = "KO" }, statusCode: 404);

        static string HistoryPath(string botId, string userId) => $"chatbot/{botId}/{userId}.json";

        static JsonArray History(Store store, string botId, string userId) => store.Read(HistoryPath(botId, userId))?.AsArray() ?? new JsonArray();

        static JsonObject Intent(JsonObject bot, string id) => bot["intents"].AsArray().OfType<JsonObject>().FirstOrDefault(i => i["id"].ToString() == id);

        static string[] Words(string text) => Regex.Split(text.ToLowerInvariant(), @"\W+").Where(w => w.Length > 3).ToArray();

        /// <summary>The intent whose question shares most words of four letters or more with the text; none when no word is shared.</summary>
        static JsonObject Match(JsonObject bot, string text) => bot["intents"].AsArray().OfType<JsonObject>()
            .Select(i => (intent: i, score: Words((string)i["question"]).Intersect(Words(text)).Count()))
            .Where(m => m.score > 0).OrderByDescending(m => m.score).Select(m => m.intent).FirstOrDefault();

        static JsonArray Options(JsonObject bot, JsonNode ids) => new JsonArray((ids?.AsArray() ?? new JsonArray()).Select(id => Intent(bot, id.ToString()))
            .Where(i => i != null).Select(i => (JsonNode)new JsonObject
            {
                ["optionText"] = (string)i["question"], ["optionId"] = i["id"].ToString(), ["optionType"] = "NextQuestion", ["nextQuestionType"] = "text"
            }).ToArray());

        static string Plain(string html) => System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<.*?>", ""));

        /// <summary>
        /// Speaks the html into item: the URL of a silent MP3 as long as its text under audioKey, and one lip-sync
        /// timestamp a letter ("sil" for what is no letter).
        /// </summary>
        static JsonObject Speak(string html, JsonObject item, string audioKey, Store store)
        {
            string plain = Plain(html).ToLowerInvariant();
            var timestamps = new JsonArray(plain.Select((c, i) => (JsonNode)new JsonObject
            {
                ["start"] = Math.Round(i * LetterSeconds, 3), ["end"] = Math.Round((i + 1) * LetterSeconds, 3),
                ["value"] = Visemes.Split(' ').FirstOrDefault(v => v[0] == c)?.Substring(1) ?? "sil"
            }).ToArray());

            // MPEG-1 layer III frames of 32 kbit/s at 44.1 kHz, mono: 104 bytes and 1152 samples each, all silent.
            int frames = Math.Max(2, (int)Math.Ceiling(plain.Length * LetterSeconds * 44100 / 1152));
            var mp3 = new byte[frames * 104];
            for (int f = 0; f < mp3.Length; f += 104) new byte[] { 0xFF, 0xFB, 0x10, 0xC4 }.CopyTo(mp3, f);
            string file = Guid.NewGuid().ToString("N") + ".mp3";
            Directory.CreateDirectory(store.PathOf("chatbot/audio"));
            File.WriteAllBytes(store.PathOf("chatbot/audio/" + file), mp3);

            item[audioKey] = "audio/" + file;
            item["lipSyncData"] = new JsonObject { ["model_id"] = "amazon", ["version"] = "1", ["execution_time"] = "0", ["timestamps"] = timestamps };
            return item;
        }
    }
}

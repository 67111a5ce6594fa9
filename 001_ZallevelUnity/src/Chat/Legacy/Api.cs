/*
 * Stateless HTTP layer for the chat service, built on `WebClient` and
 * `DataContractJsonSerializer`. Public methods build URLs or request bodies from the API base URL,
 * bot id and user id. They send the request, check the generic response type for "OK", then parse
 * the typed payload into `Message` lists. Most failures are logged and turned into null, false or
 * a spoken error message. The private history fetch has no try/catch, so its exceptions reach the
 * caller. Reply and welcome messages get their audio and lip-sync data through one of two `GetTTS`
 * overloads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Net;
using System.Runtime.Serialization.Json;
using UnityEngine;

namespace Zallevel.Unity.Chat.Legacy
{
    internal class Api
    {
        private const string SOURCE_TYPE = "Zallevel-Chatbot-Unity";
        public const string UserAgent = "ZallevelUnity";

        /// <summary>
        /// Returns null without a request for a null or empty URL. Network errors propagate to the
        /// caller.
        /// </summary>
        private static string GetUrl(string url)
        {
            string json = null;
            if (!string.IsNullOrEmpty(url))
            {
                using (WebClient client = new WebClient())
                {
                    ZallevelLogger.Log(LogLevel.Trace, "GET " + url);
                    client.Headers.Add(HttpRequestHeader.UserAgent, UserAgent);
                    client.Encoding = Encoding.UTF8;
                    json = client.DownloadString(url);
                    ZallevelLogger.Log(LogLevel.Trace, "Response data");
                    ZallevelLogger.Log(LogLevel.Trace, json);
                }
            }
            return json;
        }

        /// <summary>
        /// Same contract as `GetUrl`, but it sends `data` as a POST body with the given content
        /// type.
        /// </summary>
        private static string PostUrl(string url, string data, string contentType)
        {
            string json = null;
            if (!string.IsNullOrEmpty(url))
            {
                using (WebClient client = new WebClient())
                {
                    ZallevelLogger.Log(LogLevel.Trace, "POST " + url);
                    ZallevelLogger.Log(LogLevel.Trace, "Request data");
                    ZallevelLogger.Log(LogLevel.Trace, data);
                    client.Headers.Add(HttpRequestHeader.UserAgent, UserAgent);
                    client.Headers.Add(HttpRequestHeader.ContentType, contentType);
                    client.Encoding = Encoding.UTF8;
                    json = client.UploadString(url, "POST", data);
                    ZallevelLogger.Log(LogLevel.Trace, "Response data");
                    ZallevelLogger.Log(LogLevel.Trace, json);
                }
            }
            return json;
        }

        private static string ToJson(object data, Type type)
        {
            string json = null;
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(type);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                jsonSerializer.WriteObject(memoryStream, data);
                json = Encoding.UTF8.GetString(memoryStream.ToArray());
            }
            return json;
        }

        /// <summary>
        /// The JSON passes through `Json.FixJsonRawData` before parsing.
        /// </summary>
        private static object FromJson(string json, Type type)
        {
            object data = null;
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(type);
            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(Json.FixJsonRawData(json))))
            {
                data = jsonSerializer.ReadObject(memoryStream);
            }
            return data;
        }

        /// <summary>
        /// The JSON is parsed once as the generic `Response` just to read `ResponseType`. Callers
        /// parse it again as their typed response.
        /// </summary>
        private static bool ResponseOk(string json)
        {
            bool ok = false;
            if (json != null)
            {
                Response response = (Response)FromJson(json, typeof(Response));
                ok = response.ResponseType == "OK";
            }
            return ok;
        }

        /// <summary>
        /// Returns null when the response is missing or not "OK". Exceptions are not caught here.
        /// </summary>
        private static List<HistoryItem> GetChatHistory(string url)
        {
            List<HistoryItem> historyItems = null;
            string json = GetUrl(url);
            if (ResponseOk(json))
            {
                historyItems = ((HistoryResponse)FromJson(json, typeof(HistoryResponse))).Value;
            }
            return historyItems;
        }

        private static BotInfo GetBotInfo(string url)
        {
            BotInfo botInfo = null;
            try
            {
                string json = GetUrl(url);
                if (ResponseOk(json))
                {
                    botInfo = ((BotInfoResponse)FromJson(json, typeof(BotInfoResponse))).Value;
                    if (!string.IsNullOrEmpty(botInfo.PrivacyUrl))
                    {
                        // A relative privacy URL is resolved against the bot info request URL, so
                        // it gets that URL's scheme and host.
                        Uri baseurl = new Uri(url);
                        Uri privacyUrl = new Uri(baseurl, botInfo.PrivacyUrl);
                        botInfo.PrivacyUrl = privacyUrl.OriginalString;
                    }

                    // Language codes are cut to two letters, so "it-IT" becomes "it".
                    if (botInfo.Lang.Length > 2)
                        botInfo.Lang = botInfo.Lang.Substring(0, 2);
                }
            }
            catch (Exception ex)
            {
                ZallevelLogger.Log(LogLevel.Error, ex.Message);
            }
            return botInfo;
        }

        /// <summary>
        /// Returns null on any exception or on a non-"OK" response. The public overloads use that
        /// null to produce the error message.
        /// </summary>
        private static Conversate Conversate(string url, ConversateRequest request)
        {
            Conversate conversate = null;
            string requestJson = ToJson(request, typeof(ConversateRequest));
            try
            {
                string responseJson = PostUrl(url, requestJson, "application/json");
                if (ResponseOk(responseJson))
                {
                    conversate = ((ConversateResponse)FromJson(responseJson, typeof(ConversateResponse))).Value;
                }
            }
            catch (Exception ex)
            {
                ZallevelLogger.Log(LogLevel.Error, ex.Message);
            }
            return conversate;
        }

        /// <summary>
        /// Use for conversate result
        /// </summary>
        private static List<Message> GetTTS(string apiUrl, string botId, string userId, Message message)
        {
            // The message is added to the list before the request. If the request fails, it is
            // still returned, without audio or lip-sync data.
            List<Message> messages = new List<Message>();
            messages.Add(message);

            try
            {
                // `message.TTSCode` selects which text is voiced, such as "welcomeMessage",
                // "welcomeBackMessage" or "botError".
                string url = String.Format(apiUrl + "/api/bot/" + botId + "/tts?type=" + message.TTSCode + "&tts=MULTIPLE&lipSync=true&userId=" + userId);

                string responseJson = GetUrl(url);
                TTSResponse response = (TTSResponse)FromJson(responseJson, typeof(TTSResponse));
                response.FillBotMessage(apiUrl, ref message);
            }
            catch (Exception ex)
            {
                ZallevelLogger.Log(LogLevel.Error, ex.Message);
            }

            return messages;

        }

        /// <summary>
        /// Use for text to speach
        /// </summary>
        private static List<Message> GetTTS(string apiUrl, string botId, string userId, string language, string gender, string voiceId, string text)
        {
            // Builds a new bot message for `text` and fills it from the general text-to-speech
            // endpoint. As in the other overload, the message is returned even if the call fails.
            List<Message> messages = new List<Message>();
            Message message = new Message(botId);
            messages.Add(message);

            // Each value is URL-encoded for the form body.
            StringBuilder request = new StringBuilder();
            request.Append("botId=" + System.Web.HttpUtility.UrlEncode(botId));
            request.Append("&input=" + System.Web.HttpUtility.UrlEncode(text));
            request.Append("&language=" + System.Web.HttpUtility.UrlEncode(language));
            request.Append("&gender=" + System.Web.HttpUtility.UrlEncode(gender));
            request.Append("&voiceId=" + System.Web.HttpUtility.UrlEncode(voiceId));
            request.Append("&lipSync=" + System.Web.HttpUtility.UrlEncode("true"));

            try
            {
                string url = String.Format(apiUrl + "/api/general_tts/create?tts=MULTIPLE");

                string responseJson = PostUrl(url, request.ToString(), "application/x-www-form-urlencoded");
                CreateResponse response = (CreateResponse)FromJson(responseJson, typeof(CreateResponse));
                response.FillBotMessage(apiUrl, ref message);
            }
            catch (Exception ex)
            {
                ZallevelLogger.Log(LogLevel.Error, ex.Message);
            }
            return messages;
        }

        /// <summary>
        /// Each history item becomes two messages, bot first, then user. For example, `offset` 0
        /// with ten items returned yields twenty messages and leaves `offset` at 10. On failure,
        /// `offset` is unchanged and the list is empty.
        /// </summary>
        public static List<Message> GetChatHistory(string apiUrl, string botId, string userId, ref int offset, int count)
        {
            List<Message> messages = new List<Message>();
            string url = String.Format(apiUrl + "/api/conversate_item/list?bot_id={0}&user_id={1}&offset={2}&step={3}&sort=conversation_item_id+DESC", botId, userId, offset, count);

            List<HistoryItem> historyItems = GetChatHistory(url);
            if (historyItems != null)
            {
                foreach (HistoryItem history in historyItems)
                {
                    messages.Add(history.ToBotMessage());
                    messages.Add(history.ToUserMessage());
                }
                offset += historyItems.Count;
            }
            return messages;
        }

        public static BotInfo GetBotInfo(string apiUrl, string botId, string userId)
        {
            string url = String.Format(apiUrl + "/api/bot/{0}?user_id={1}&3d_scenario=fe", botId, userId);
            return GetBotInfo(url);
        }

        public static List<Message> GetWelcomeMessage(string apiUrl, string botId, string userId, string text)
        {
            List<Message> messages = GetTTS(apiUrl, botId, userId, Message.GetTTSMessage(botId, text, "welcomeMessage"));
            return messages;
        }

        public static List<Message> GetWelcomeBackMessage(string apiUrl, string botId, string userId, string text)
        {
            List<Message> messages = GetTTS(apiUrl, botId, userId, Message.GetTTSMessage(botId, text, "welcomeBackMessage"));
            return messages;
        }

        public static List<Message> Conversate(string apiUrl, string botId, string userId, string conversationId, string text, bool dictated)
        {
            List<Message> messages = new List<Message>();

            string url = String.Format(apiUrl + "/api/conversate_item/send_message?tts=MULTIPLE&lipSync=true");

            ConversateRequest request = new ConversateRequest();
            request.BotId = botId;
            request.UserId = userId;
            // An empty conversation id is sent as null, which starts a new conversation.
            request.ConversationId = string.IsNullOrEmpty(conversationId) ? null : conversationId;
            request.QuestionText = text;
            request.OptionType = null;
            // The input mode records whether the text was dictated or typed.
            request.InputMode = dictated ? "vocal" : "keyboard";
            request.CurrentUrl = "unity://";
            request.SourceType = SOURCE_TYPE;

            Conversate con = Conversate(url, request);
            if (con != null)
                messages = con.ToBotMessages(apiUrl);
            else
                messages = GetTTS(apiUrl, botId, userId, Message.GetErrorMessage(botId));

            return messages;
        }

        public static List<Message> Conversate(string apiUrl, string botId, string userId, string conversationId, int intentId)
        {
            List<Message> messages = new List<Message>();

            string url = String.Format(apiUrl + "/api/conversate_item/send_message?tts=MULTIPLE&lipSync=true");

            ConversateRequest request = new ConversateRequest();
            request.BotId = botId;
            request.UserId = userId;
            request.ConversationId = string.IsNullOrEmpty(conversationId) ? null : conversationId;
            // An intent request carries no text. The intent id goes in `QuestionId`, with option
            // type "NextQuestion".
            request.QuestionText = "";
            request.QuestionId = intentId.ToString();
            request.OptionType = "NextQuestion";
            request.InputMode = "clicked";
            request.CurrentUrl = "unity://";
            request.SourceType = SOURCE_TYPE;

            Conversate con = Conversate(url, request);
            if (con != null)
                messages = con.ToBotMessages(apiUrl);
            else
                messages = GetTTS(apiUrl, botId, userId, Message.GetErrorMessage(botId));

            return messages;
        }

        public static List<Message> Conversate(string apiUrl, string botId, string userId, string conversationId, Message.SuggestionData suggestion)
        {
            List<Message> messages = new List<Message>();

            string url = String.Format(apiUrl + "/api/conversate_item/send_message?tts=MULTIPLE&lipSync=true");

            ConversateRequest request = new ConversateRequest();
            request.BotId = botId;
            request.UserId = userId;
            request.ConversationId = string.IsNullOrEmpty(conversationId) ? null : conversationId;
            // A suggestion request sends the suggestion's own text, id, type, command and
            // conversation item id.
            request.QuestionText = suggestion.OptionText;
            request.QuestionId = suggestion.OptionId;
            request.OptionType = suggestion.OptionType;
            request.Command = suggestion.Command;
            request.OptionConversationItemId = suggestion.ConversationItemId;
            request.InputMode = "clicked";
            request.CurrentUrl = "unity://";
            request.SourceType = SOURCE_TYPE;

            Conversate con = Conversate(url, request);
            if (con != null)
                messages = con.ToBotMessages(apiUrl);
            else
                messages = GetTTS(apiUrl, botId, userId, Message.GetErrorMessage(botId));

            return messages;
        }

        public static List<Message> Create(string apiUrl, string botId, string userId, string language, string gender, string voiceId, string text)
        {
            return GetTTS(apiUrl, botId, userId, language, gender, voiceId, text);
        }

        public static bool AcceptPrivacyAgreement(string apiUrl, string botId, string userId)
        {
            bool ok = false;
            string url = String.Format(apiUrl + "/api/privacy/agreement/SERVICE?bot_id=" + botId + "&user_id=" + userId + "&accepted=true");

            try
            {
                // The POST body is empty, and all parameters travel in the query string.
                string responseJson = PostUrl(url, "", "application/json");
                ok = ResponseOk(responseJson);
            }
            catch (Exception ex)
            {
                ZallevelLogger.Log(LogLevel.Error, ex.Message);
            }
            return ok;
        }

        /// <summary>
        /// One shared generator serves every call in the process.
        /// </summary>
        static System.Random random = new System.Random();
        internal static string GenerateUniqueUserId()
        {

            TimeSpan t = DateTime.Now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));
            // `Next(0, 9999)` returns 0 to 9998, so `num` is in 1 to 9999.
            int num = random.Next(0, 9999) + 1;
            // The raw id joins the source type, the seconds since 1970 by local clock and `num`,
            // for example "…_1700000000_42". It is then passed through `Utility.EncryptUserId`.
            return Utility.EncryptUserId(string.Format("{0}_{1}_{2}", SOURCE_TYPE, Convert.ToInt64(t.TotalSeconds), num));
        }

    }
}

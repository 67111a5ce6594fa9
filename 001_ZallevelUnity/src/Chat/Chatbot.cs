/*
 * Wraps one user's chat session with one bot. It loads the bot's settings and recent history
 * through the static Api class, then tracks a local transcript in `messages` and the server
 * conversation id that is resent with each request. Call `Init` first: it fills `botInfo`, which
 * `GetStartMessage`, `Create`, `ReplaceSttAlias`, `GetPrivacyMessage` and `AcceptPrivacyAgreement`
 * read. `LoadHistory` pages older messages into the front of the transcript. The `Conversate`
 * overloads and `Create` append replies to the end. Progress is reported through
 * `OnStatusUpdated`, and `OnReady` fires once `Init` is done.
 */
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using Zallevel.Unity.Chat.Legacy;

namespace Zallevel.Unity.Chat
{
    public class Chatbot
    {
        /// <summary>
        /// Age limit in seconds (15 * 60 = 900). A newest history message younger than this lets
        /// the session resume that message's conversation.
        /// </summary>
        private const int ConversationTimeout = 15 * 60;

        private string apiUrl;
        private string botId;
        private string userId;
        /// <summary>
        /// Null until it is taken from recent history or from the first reply that carries one. It
        /// is passed to every `Conversate` call so the server continues the same conversation.
        /// </summary>
        private string conversationId;

        public bool UseHistory = false;
        /// <summary>
        /// Paging state for `LoadHistory`. `offset` counts the history items already read and is
        /// advanced by `Api.GetChatHistory` through `ref`. `count` is the page size that `Init`
        /// sets.
        /// </summary>
        private int offset = 0;
        private int count = 10;
        /// <summary>
        /// Set once a history request leaves `offset` unchanged. After that, `LoadHistory` makes no
        /// more requests.
        /// </summary>
        private bool endHistory = false;

        /// <summary>
        /// Transcript in chronological order. History pages are inserted at the front, and new
        /// replies are added at the end.
        /// </summary>
        private List<Message> messages = new List<Message>();
        public List<Message> Messages { get { return this.messages; } }
        public bool EndHistory { get { return this.endHistory; } }

        /// <summary>
        /// A form message found at the top of recent history. It is kept out of the transcript so
        /// that `GetStartMessage` can present it again.
        /// </summary>
        private Message lastMessage = null;

        private Zallevel.Unity.Chat.Legacy.BotInfo botInfo = null;
        public Zallevel.Unity.Chat.Legacy.BotInfo BotInfo { get { return this.botInfo; } }

        public System.Action<string> OnStatusUpdated;
        public System.Action OnReady;

        /// <summary>
        /// Runs once, before the first use of `Chatbot`. It copies the resource named empty.mp3
        /// into a temporary file.
        /// </summary>
        static Chatbot() {
            string file = Utility.GetTemporaryFile("empty.mp3");
            Utility.SaveResourceToFile("empty.mp3", file);
        }

        public Chatbot(string apiUrl, string botId, string userId, bool useHistory)
        {
            this.apiUrl = apiUrl;
            this.botId = botId;
            this.userId = userId;
            // A null or empty user id is replaced by a freshly generated one, so every instance
            // has a user id.
            if (string.IsNullOrEmpty(this.userId))
                this.userId = Zallevel.Unity.Chat.Legacy.Api.GenerateUniqueUserId();

            this.UseHistory = useHistory;
        }

        /// <summary>
        /// `Api.GetBotInfo` logs its errors and returns null, so `botInfo` can be null here. The
        /// first history page is still loaded and `OnReady` still fires.
        /// </summary>
        public List<Message> Init()
        {
            this.botInfo = Zallevel.Unity.Chat.Legacy.Api.GetBotInfo(this.apiUrl, this.botId, this.userId);

            if (this.UseHistory)
            {
                // With history on, each page holds ten history items, and each item yields a bot
                // message and a user message.
                this.count = 10;
            }
            else
            {
                // With history off, only the newest item is read. It is used just to recover a
                // recent conversation id or an open form.
                this.count = 1;
            }

            if (this.OnStatusUpdated != null) this.OnStatusUpdated("Get bot info: " + this.botId);

            // This is the first `LoadHistory` call, with `offset` still 0, so it runs even when
            // `UseHistory` is false.
            List<Message> messages = LoadHistory();

            if (this.botInfo != null)
            {
                ZallevelLogger.Log(LogLevel.Trace, "Bot Name: " + this.botInfo.Name);
                ZallevelLogger.Log(LogLevel.Trace, "Bot Lang: " + this.botInfo.Lang);
                ZallevelLogger.Log(LogLevel.Debug, "Bot History: " + messages.Count);
            }
            if (this.OnReady != null) this.OnReady();
            return messages;
        }

        /// <summary>
        /// Picks the opening messages. An empty transcript gets the welcome message. Otherwise a
        /// held-back form message is shown again, or the welcome-back message if the bot defines
        /// one. The result is appended to the transcript.
        /// </summary>
        public List<Message> GetStartMessage()
        {
            List<Message> messages = new List<Message>();
            if (this.messages.Count == 0)
            {
                // Without bot info there is no welcome text, so an empty list is returned and
                // nothing is added.
                if (this.botInfo == null)
                    return messages;
                messages = Api.GetWelcomeMessage(this.apiUrl, this.botId, this.userId, this.botInfo.WelcomeMessage);
                if (messages.Count > 0)
                {
                    // Attach suggestions to the last welcome message
                    messages[messages.Count - 1].Suggestions = this.botInfo.GetWelcomeSuggestions();
                }
                if (this.OnStatusUpdated != null) this.OnStatusUpdated("Get welcome message");
            }
            else
            {
                if (lastMessage != null && lastMessage.IsForm)
                {
                    messages = new List<Message> { lastMessage };
                    if (this.OnStatusUpdated != null) this.OnStatusUpdated("Get last form message");
                }
                else
                {
                    // The `?.` makes a null `botInfo` count as no welcome-back text. In that case
                    // an empty list is returned.
                    if (!string.IsNullOrEmpty(this.botInfo?.WelcomeBackMessage)) {
                        messages = Api.GetWelcomeBackMessage(this.apiUrl, this.botId, this.userId, this.botInfo.WelcomeBackMessage);
                        if (messages.Count > 0)
                        {
                            // Attach suggestions to the last welcome back message
                            messages[messages.Count - 1].Suggestions = this.botInfo.GetWelcomeSuggestions();
                        }
                        if (this.OnStatusUpdated != null) this.OnStatusUpdated("Get welcome back message");
                    }
                }
            }
            // Only messages returned here reach the transcript. The replayed form message enters
            // it at this point for the first time.
            this.messages.AddRange(messages);
            return messages;
        }

        /// <summary>
        /// Fetches the next history page and prepends it to the transcript. The returned page stays
        /// in server order, newest first.
        /// </summary>
        public List<Message> LoadHistory()
        {
            List<Message> messages = new List<Message>();
            // With history off, only the very first call can fetch, because `offset` is nonzero
            // once any item has been read.
            if (this.UseHistory || this.offset == 0)
            {
                if (!endHistory)
                {
                    int prevOffset = this.offset;
                    messages = Api.GetChatHistory(this.apiUrl, this.botId, this.userId, ref this.offset, this.count);
                    if (this.OnStatusUpdated != null) this.OnStatusUpdated("Get history");
                    // No items read means the history is exhausted. This also happens when the
                    // request fails, since `Api.GetChatHistory` then leaves `offset` unchanged.
                    if (prevOffset == this.offset)
                        this.endHistory = true;

                    // `messages[0]` is the bot side of the newest item, because the server sorts
                    // items by id in descending order and `Api.GetChatHistory` adds the bot
                    // message before the user message.
                    if (messages.Count > 0 && messages[0].ConversationId != null)
                    {
                        Message message = messages[0];
                        double seconds = DateTime.Now.Subtract(message.Timestamp).TotalSeconds;
                        if (seconds < ConversationTimeout)
                        {
                            this.conversationId = message.ConversationId;
                            if (this.OnStatusUpdated != null) this.OnStatusUpdated("Retrieve conversationId from last history message: " + message.ConversationId);
                            if (message.IsForm)
                            {
                                // A recent form message is removed from the page and held in
                                // `lastMessage`. It is therefore not inserted into the transcript
                                // below.
                                messages.RemoveAt(0);
                                lastMessage = message;
                            }
                        }

                        // This clear sits inside the conversation-id check, so with history off a
                        // page without a conversation id still reaches the transcript.
                        if (!this.UseHistory)
                        {
                            // Remove all history
                            messages.Clear();
                        }
                    }

                    // Inserting each item at index 0 reverses the page. For example, a page of
                    // [bot2, user2, bot1, user1] becomes [user1, bot1, user2, bot2] ahead of the
                    // messages already held.
                    foreach (Message message in messages)
                    {
                        this.messages.Insert(0, message);
                    }
                }
            }
            return messages;
        }

        /// <summary>
        /// Send conversate message
        /// </summary>
        /// <param name="text">Text for conversate</param>
        public List<Message> Conversate(string text, bool dictated)
        {
            if (this.OnStatusUpdated != null) this.OnStatusUpdated("Start conversate");
            List<Message> messages = Api.Conversate(this.apiUrl, this.botId, this.userId,
                this.conversationId, text, dictated);
            if (this.OnStatusUpdated != null) this.OnStatusUpdated("Send conversation text");
            // The first reply carrying a conversation id replaces the stored one. Later requests
            // then continue that conversation.
            if (messages.Count > 0 && messages[0].ConversationId != null)
                this.conversationId = messages[0].ConversationId;

            foreach (Message message in messages)
            {
                this.messages.Add(message);
            }

            return messages;
        }

        /// <summary>
        /// Send conversate message
        /// </summary>
        /// <param name="intentId">Intent id for conversate</param>
        public List<Message> Conversate(int intentId)
        {
            // Sends an intent id instead of text. The conversation id and transcript are handled
            // the same way as in the text overload.
            List<Message> messages = Api.Conversate(this.apiUrl, this.botId, this.userId, this.conversationId, intentId);
            if (this.OnStatusUpdated != null) this.OnStatusUpdated("Send conversation id");
            if (messages.Count > 0 && messages[0].ConversationId != null)
                this.conversationId = messages[0].ConversationId;

            foreach (Message message in messages)
            {
                this.messages.Add(message);
            }

            return messages;
        }

        /// <summary>
        /// Send conversate message from suggestion
        /// </summary>
        /// <param name="suggestion">Suggestion data</param>
        public List<Message> Conversate(Message.SuggestionData suggestion)
        {
            List<Message> messages = Api.Conversate(this.apiUrl, this.botId, this.userId, this.conversationId, suggestion);
            if (this.OnStatusUpdated != null) this.OnStatusUpdated("Send conversation suggestion");
            if (messages.Count > 0 && messages[0].ConversationId != null)
                this.conversationId = messages[0].ConversationId;

            foreach (Message message in messages)
            {
                this.messages.Add(message);
            }

            return messages;
        }

        /// <summary>
        /// Converts arbitrary text to a spoken bot message using the bot's language, gender and
        /// voice. It throws `NullReferenceException` if `Init` left `botInfo` null. The
        /// conversation id is not touched.
        /// </summary>
        public List<Message> Create(string text)
        {
            List<Message> messages = Api.Create(this.apiUrl, this.botId, this.userId,
                this.botInfo.Lang, this.botInfo.Gender, this.botInfo.VoiceId, text);
            if (this.OnStatusUpdated != null) this.OnStatusUpdated("Create message");
            foreach (Message message in messages)
            {
                this.messages.Add(message);
            }

            return messages;
        }

        /// <summary>
        /// Starts over as a new user with an empty transcript and no conversation. `offset`,
        /// `endHistory`, `lastMessage` and `botInfo` keep their values.
        /// </summary>
        public void ResetUser()
        {
            // Reset information
            this.messages.Clear();
            this.messages = new List<Message>();
            this.userId = Api.GenerateUniqueUserId();
            this.conversationId = null;
            if (this.OnStatusUpdated != null) this.OnStatusUpdated("Reset user");
            // botInfo keep previous info
        }

        public string GetPrivacyMessage(string privacyId)
        {
            return this.botInfo.GetPrivacyMessage(this.apiUrl, privacyId);
        }

        /// <summary>
        /// Replace alias text with real value
        /// </summary>
        /// <param name="text">Alias text</param>
        public string ReplaceSttAlias(string text)
        {
            // Aliases run in array order, so a later alias sees earlier replacements. The pattern
            // checks a word boundary only after the search text. For example, alias "ai"→"AI"
            // turns "ai." into "AI." but leaves "aim" unchanged.
            if (this.botInfo.Aliases.Length > 0)
            {
                foreach (Alias alias in this.botInfo.Aliases)
                {
                    // \b indicates the word boundary in regex
                    string str = Regex.Escape(alias.Search) + "\\b";
                    Regex reg = new Regex(str);
                    text = reg.Replace(text, alias.Replace);
                }
            }
            return text;
        }

        /// <summary>
        /// Accept privacy agreement
        /// </summary>
        /// <param name="privacyDisclaimeId">Privacy unique id</param>
        public bool AcceptPrivacyAgreement(int privacyDisclaimeId)
        {
            // Accepts only the disclaimer id the bot currently declares. Any other id returns
            // false without a request.
            if (this.botInfo.PrivacyDisclaimeId == privacyDisclaimeId)
            {
                return Zallevel.Unity.Chat.Legacy.Api.AcceptPrivacyAgreement(this.apiUrl, this.botId, this.userId);
            }
            return false;
        }

        public static Zallevel.Unity.Chat.Legacy.BotInfo GetBotInfo(string apiUrl, string botId)
        {
            // Fetches bot settings without a session, passing an empty user id.
            return Zallevel.Unity.Chat.Legacy.Api.GetBotInfo(apiUrl, botId, "");
        }
    }
}

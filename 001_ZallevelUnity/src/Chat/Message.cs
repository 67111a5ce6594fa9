/*
 * Client-side model of one chat message, for both history and live replies. It carries text and
 * HTML, ids for the conversation and answer, optional audio, lip-sync timestamps, suggestions and
 * a form field, with `Has*` and `IsForm` helpers for checking what is present. The nested data
 * classes hold those parts. `GetErrorMessage` and `GetTTSMessage` build bot messages that still
 * need audio from `Api`, and `DownloadAudioIfNotExist` caches a message's audio on disk.
 */
using System;
using System.Collections.Generic;
using Zallevel.Unity.Chat.Legacy;

namespace Zallevel.Unity.Chat
{
    [Serializable]
    public class Message
    {
        public string BotId;
        public string Id;
        public string ConversationId;
        public string ConversationItemId;
        public string GroupId;
        public string GroupType;
        public string QuestionId;
        public string AnswerId;
        public string AnswerType;
        public DateTime Timestamp;
        public string Html;
        public string Text;
        public string Type;
        public string MediaType;
        public string Media;
        public string Payload;
        public string RawData;
        public string Command;
        public AudioData Audio;
        public LipSyncData LipSync;
        public bool History;
        public bool MySelf;
        /// <summary>
        /// Null by default. `Chatbot.GetStartMessage` attaches the bot's welcome suggestions to the
        /// last welcome message.
        /// </summary>
        public List<SuggestionData> Suggestions = null;
        public string TTSCode;
        /// <summary>
        /// A non-null field makes the message a form, which `Chatbot` can hold back and show again
        /// on restart.
        /// </summary>
        public FormFieldData Field;
        public object Tag;

        public Message(string botId)
        {
            // Every message gets a new GUID id, independent of any server id.
            this.Id = System.Guid.NewGuid().ToString();
            this.BotId = botId;
        }

        public bool HasAudio
        {
            get
            {
                return (this.Audio != null);
            }
        }

        public bool HasLipSync
        {
            get
            {
                return (this.LipSync != null 
                    && this.LipSync.TimeStamps != null 
                    && this.LipSync.TimeStamps.Count > 0);
            }
        }

        public bool HasMedia
        {
            get
            {
                // Media counts only when both the content and its type are set.
                return (this.Media != null
                    && this.MediaType != null);
            }
        }

        public bool HasSuggestion
        {
            get
            {
                return (this.Suggestions != null && this.Suggestions.Count > 0);
            }
        }

        public bool IsForm
        {
            get
            {
                return this.Field != null;
            }
        }

        /// <summary>
        /// Returns the first suggestion whose `Number` matches, or null when there are no
        /// suggestions or no match.
        /// </summary>
        public SuggestionData GetSuggestionByNumber(int number)
        {
            if (this.Suggestions != null)
            {
                foreach (SuggestionData suggestion in this.Suggestions)
                {
                    if (suggestion.Number == number)
                    {
                        return suggestion;
                    }
                }
            }
            return null;
        }
        
        internal static Message GetErrorMessage(string botId)
        {
            DateTime datetime = Zallevel.Unity.Utility.GetLocalTime();
            Message message = new Message(botId);
            // The group id is derived from the same local time that is stored in `Timestamp`.
            message.GroupId = Zallevel.Unity.Utility.GetTimeStamp(datetime);
            message.GroupType = "";
            message.Text = "Si è verificato un errore, riprovare più tardi";
            message.Html = message.Text;
            message.MySelf = false;
            message.Timestamp = datetime;
            message.History = false;
            // `Api.GetTTS` sends this code as the `type` parameter to voice the error text.
            message.TTSCode = "botError";
            return message;
        }
        
        internal static Message GetTTSMessage(string botId, string text, string code)
        {
            DateTime datetime = Zallevel.Unity.Utility.GetLocalTime();
            Message message = new Message(botId);
            message.GroupId = Zallevel.Unity.Utility.GetTimeStamp(datetime);
            message.GroupType = "";
            // `Text` holds a plain-text version of the HTML, while `Html` keeps the original
            // markup.
            message.Text = Zallevel.Unity.Utility.HtmlToPlainText(text);
            message.Html = text;
            message.MySelf = false;
            message.Timestamp = datetime;
            message.History = false;
            message.TTSCode = code;
            return message;
        }

        /// <summary>
        /// `Audio` must be non-null before calling, so check `HasAudio` first. The cache file path
        /// comes from the audio URL's file name, and a download is attempted only when that file is
        /// absent.
        /// </summary>
        internal void DownloadAudioIfNotExist()
        {
            if (!string.IsNullOrEmpty(this.Audio.Url))
            {
                ZallevelLogger.Log(LogLevel.Information, "Check audio file: " + this.Audio.GetFile());
                if (!System.IO.File.Exists(this.Audio.GetFile()))
                {
                    ZallevelLogger.Log(LogLevel.Information, "Download audio file: " + this.Audio.Url);
                    if (!Zallevel.Unity.Chat.Legacy.AudioUtils.DownloadFile(this.Audio.Url, this.Audio.GetFile()))
                    {
                        ZallevelLogger.Log(LogLevel.Warning, "Error downloading audio file!");
                    }
                    else
                    {
                        ZallevelLogger.Log(LogLevel.Information, "Audio file downloaded");
                    }
                }
                else
                {
                    ZallevelLogger.Log(LogLevel.Information, "Audio file in cache");
                }
            }
        }

        [Serializable]
        public class AudioData
        {
            public string Url = null;

            public string GetFile()
            {
                // The cache location is the "cache" temporary folder plus the file name taken from
                // `Url`.
                return Utility.GetTemporaryFile("cache", Utility.GetFileNameFromUrl(this.Url));
            }
        }

        [Serializable]
        public class OptionData
        {
            public int Number;
            public string OptionText;
            public string OptionId;
            public string OptionType;
            public string NextQuestionType;
            public string Command;

            public OptionData() { }

            public OptionData(string optionText, string optionId, string optionType, string nextQuestionType, string command)
            {
                this.OptionText = optionText;
                this.OptionId = optionId;
                this.OptionType = optionType;
                this.NextQuestionType = nextQuestionType;
                this.Command = command;
            }
        }

        public class FieldOption
        {
            public string Id;
            public string OptionType;
            public string OptionText;
            public string OptionValue;
            public FieldOption() { }

            public FieldOption(string optionText, string optionValue, string id, string optionType)
            {
                this.Id = id;
                this.OptionType = optionType;
                this.OptionText = optionText;
                this.OptionValue = optionValue;
            }
        }

        [Serializable]
        public class FormFieldData
        {
            public string Name;
            public string Type;
            /// <summary>
            /// Selection option
            /// </summary>
            public int MaxValuesToSelect;
            public bool Scrollable;
            public bool Fullscreen;

            /// <summary>
            /// `Options` holds the field's selectable choices. `SuggestedOptions` holds a separate
            /// set, checked with `HasSuggestedOptions`. Skip and abort are single optional choices,
            /// each checked with its own `Has` property.
            /// </summary>
            public List<FieldOption> Options;
            public List<FieldOption> SuggestedOptions;
            public FieldOption SkipOption;
            public FieldOption AbortOption;

            public FormFieldData(string name, string type)
            {
                this.Name = name;
                this.Type = type;
            }

            public bool HasOptions
            {
                get
                {
                    return (this.Options != null && this.Options.Count > 0);
                }
            }

            public bool HasSuggestedOptions
            {
                get
                {
                    return (this.SuggestedOptions != null && this.SuggestedOptions.Count > 0);
                }
            }

            public bool HasSkipOption
            {
                get
                {
                    return (this.SkipOption != null);
                }
            }

            public bool HasAbortOption
            {
                get
                {
                    return (this.AbortOption != null);
                }
            }
        }

        [Serializable]
        public class LipSyncData
        {
            public string Model;
            public List<LipSyncTimeStampData> TimeStamps = null;
        }

        [Serializable]
        public class LipSyncTimeStampData
        {
            public double Start;
            /// <summary>
            /// `Stop` can grow past the original end when `AudioUtils` merges following entries
            /// into this one.
            /// </summary>
            public double Stop;
            public string Value;

            public string Viseme;
            public object Tag;

            /// <summary>
            /// Rounded to three decimals, so `Start` 0.1 and `Stop` 0.25 give 0.15.
            /// </summary>
            public double Duration { get { return Math.Round(Stop - Start, 3); } }
            public LipSyncTimeStampData() { }
            public LipSyncTimeStampData(double start, double end, string value)
            {
                this.Start = start;
                this.Stop = end;
                this.Value = value;
            }
        }

        [Serializable]
        public class SuggestionData : OptionData
        {
            /// <summary>
            /// Copied by `Api.Conversate` into the request's `OptionConversationItemId` when a
            /// suggestion is sent.
            /// </summary>
            public string ConversationItemId;

            public SuggestionData(string optionText, string optionId, string optionType, string nextQuestionType, string command)
                : base(optionText, optionId, optionType, nextQuestionType, command)
            { }
        }
    }
}

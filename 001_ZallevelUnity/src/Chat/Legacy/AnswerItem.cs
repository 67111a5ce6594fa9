/*
 * Serialization shape for one answer item in a server reply. Each field is bound to the JSON
 * member named in its `DataMember` attribute, through `DataContractJsonSerializer`. Nested members
 * hold text-to-speech entries, options and a form field. Fields missing from the JSON keep their
 * defaults, which are null or 0.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zallevel.Unity.Chat.Legacy
{
    [DataContract]
    public class AnswerItem
    {
        [DataMember(Name = "questionId")]
        public string QuestionId;
        [DataMember(Name = "answerId")]
        public string AnswerId;
        [DataMember(Name = "answerText")]
        public string AnswerText;
        [DataMember(Name = "answerType")]
        public string AnswerType;
        [DataMember(Name = "order")]
        public int Order;
        [DataMember(Name = "conversationItemId")]
        public string ConversationItemId;

        [DataMember(Name = "ttsAnswerList")]
        public List<TTSAnswerItem> TTSAnswerList;
        [DataMember(Name = "options")]
        public List<OptionItem> Options;

        [DataMember(Name = "media")]
        public string Media;
        [DataMember(Name = "mediaType")]
        public string MediaType;

        [DataMember(Name = "field")]
        public FieldItem Field;

        [DataMember(Name = "payload")]
        public string Payload;
        [DataMember(Name = "rawData")]
        public string RawData;

    }
}

/*
 * Data-contract types mirroring the Vosk result JSON, an alternatives array of text and confidence
 * entries; fromJson parses one such UTF-8 string.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Zallevel.Unity.Audio.Vosk
{
    [DataContract]
    public class VoskResult
    {
        [DataMember]
        public VoskResultAlternative[] alternatives
        {
            get => _alternatives;
            set => _alternatives = value;
        }

        /// <summary>
        /// Deserializes the whole JSON with DataContractJsonSerializer; if the alternatives key is
        /// absent, the property stays null.
        /// </summary>
        public static VoskResult fromJson(string json)
        {
            VoskResult result = null;

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(VoskResult));

            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                result = (VoskResult)serializer.ReadObject(ms);
            }

            return result;
        }

        private VoskResultAlternative[] _alternatives = null;
    }

    [DataContract]
    public class VoskResultAlternative
    {
        [DataMember]
        public string text
        {
            get => _text;
            set => _text = value;
        }

        [DataMember]
        public float confidence
        {
            get => _confidence;
            set => _confidence = value;
        }

        private string _text = string.Empty;
        private float _confidence = 0.0f;
    }
}

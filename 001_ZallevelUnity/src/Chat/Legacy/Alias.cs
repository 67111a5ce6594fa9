/*
 * Serialization shape for one speech-to-text alias: the JSON "text" value is searched for and
 * replaced by "alias".
 */
using System.Runtime.Serialization;

namespace Zallevel.Unity.Chat.Legacy
{
    [DataContract]
    public class Alias
    {
        [DataMember(Name = "text")]
        public string Search = "";
        [DataMember(Name = "alias")]
        public string Replace = "";
    }
}

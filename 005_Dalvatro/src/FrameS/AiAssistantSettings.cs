/*
 * Serializable entry giving an assistant's type, name and id.
 */
using System;

namespace FrameS
{
   [Serializable]
    public class AiAssistantSettings
    {
        public AiAssistantType type;
        public string assistantName;
        public string assistantId;
    }
}

/*
 * Assistant kinds, with a single member, Zallevel, which is also the default.
 */
using UnityEngine;

namespace FrameS
{
    public enum AiAssistantType
    {
        Zallevel
    }
}

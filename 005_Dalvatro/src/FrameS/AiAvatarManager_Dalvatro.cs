using UnityEngine;
using Dorlenia;
using Dorlenia.UI;
using Dorlenia.ProcessingThreads;
using Dorlenia.WebSocket;

namespace FrameS
{
    /// <summary>
    /// Adds nothing to AiManager.
    /// </summary>
    public class AiAvatarManager_Dalvatro : AiManager
    {
    }
}

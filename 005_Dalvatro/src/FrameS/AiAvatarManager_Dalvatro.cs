/*
 * Subclass of AiManager that declares no members of its own.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace FrameS
{
    public class AiAvatarManager_Dalvatro : AiManager
    {
    }
}

/*
 * Three playback actions, with Play as 0 and so the default.
 */
using UnityEngine;

namespace Dorlenia.DorleniaCommand
{
    public enum ActionType
    {
        Play,
        Forward,
        Backward
    }
}

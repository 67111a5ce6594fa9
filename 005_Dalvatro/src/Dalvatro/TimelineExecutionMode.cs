/*
 * Three timeline execution modes, BEST_ONLY, ALL_IN_RANGE or ALWAYS; BEST_ONLY is the default
 * value.
 */
using SimpleFileBrowser;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using EnhancedUI.EnhancedScroller;
using Dorlenia;
using Dorlenia.Lib3D;

namespace Dalvatro
{
    public enum TimelineExecutionMode
    {
        BEST_ONLY,
        ALL_IN_RANGE,
        ALWAYS
    }
}

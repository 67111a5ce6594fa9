/*
 * Serializable collection of AssistantData entries, with a version number that defaults to 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dorlenia;

namespace FrameS
{
    [Serializable]
    public class AllAssistantData
    {
        public int version = 1;
        public List<AssistantData> assistants = new List<AssistantData>();
    }
 }

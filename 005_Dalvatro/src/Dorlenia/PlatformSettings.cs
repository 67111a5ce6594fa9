/*
 * Settings holding the Meta Store target app ID for Meta Quest builds.
 */
using System;
using UnityEngine;

namespace Dorlenia
{
    [Serializable]
    public class PlatformSettings : GenericSettings<PlatformSettings>
    {
        [Header("Meta Quest")]
        [Tooltip("")]
        public string MetaStore_TargetAppID;
    }
}

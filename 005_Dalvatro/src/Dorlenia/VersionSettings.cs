/*
 * Settings holding the app version and build text, which GetVersionDescription joins into a
 * two-line label.
 */
using System;
using UnityEngine;

namespace Dorlenia
{
    [Serializable]
    public class VersionSettings : GenericSettings<VersionSettings>
    {
        public string appVersion = "";
        [Tooltip("Last build date, automatically populated during build"), DisableInInspector] public string build = "";

        /// <summary>
        /// Empty fields still print their labels.
        /// </summary>
        public string GetVersionDescription()
        {
            return "Version " + appVersion + "\n" +
                   "Build " + build;
        }
    }
}

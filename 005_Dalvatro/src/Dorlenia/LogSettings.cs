/*
 * Settings asset, loaded through GenericSettings, that switches developer and client log saving on
 * or off and sets the log folder and file names.
 */
using UnityEngine;

namespace Dorlenia
{
    public class LogSettings : GenericSettings<LogSettings>
    {
        public const int menuPosition = 1;

        [Header("Developer Log")]
        [Tooltip("Enable save of developer log")]
        public bool DeveloperLoggingEnabled = false;
        /// <summary>
        /// The ConditionalHide attributes below key off this field.
        /// </summary>
        public bool useTimestampForName = false;

        [Header("Client Log")]
        [Tooltip("Enable save of client log")]
        public bool ClientLoggingEnabled = false;

        [Tooltip("Log folder, relative to persistentDataPath")]
        public string LogFolder = "Log";
        [ConditionalHide("useTimestampForName", true)]
        public string timestampFormat = "yyyy_MM_dd_HH_mm_ss";

        [ConditionalHide("useTimestampForName",true, true)]
        public string DeveloperLogFileName = "dev_log.log";
        public string ClientLogFileName = "client_log.csv";

    }
}

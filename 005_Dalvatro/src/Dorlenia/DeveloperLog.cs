/*
 * Copies every Unity log message, from any thread, into one file per run under persistentDataPath,
 * and uses PlayerPrefs to remember the previous run's file name and whether it logged an error, so
 * the next launch can decide whether a log should be sent. Init runs before the first scene: it
 * records the main thread, creates the LifeCycleDetector, builds the folder path, calls
 * CreateNewLog and only then hooks logMessageReceivedThreaded. PlayerPrefs are written only on the
 * main thread; errors seen on other threads set delayedSetErrorInPrefs, which the next main-thread
 * LogHook or CreateNewLog writes out. fileLock serializes every file append.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

namespace Dorlenia
{
    internal static class DeveloperLog
    {
        /// <summary>
        /// True when either the local switch or LogSettings turns logging off; the setter changes
        /// only the local switch, so it cannot turn logging on against the settings.
        /// </summary>
        public static bool disableLogging
        {
            get
            {
                return _disableLogging || !LogSettings.instance.DeveloperLoggingEnabled;
            }
            set
            {
                _disableLogging = value;
            }
        }
        static bool _disableLogging = false;

        public static string logFolderPath { get; private set; } = "";

        public static string logFullPath { get; private set; } = "";

        static object fileLock = new object();
        static bool errorHappened = false;
        static object flagLock = new object();
        static bool delayedSetErrorInPrefs = false;

        /// <summary>
        /// Key/value pairs appended after every log entry by FormatInfo until ClearInfo empties
        /// them.
        /// </summary>
        static Dictionary<string, string> AddictionalInfo = new Dictionary<string, string>();
        /// <summary>
        /// Any message whose text starts with one of these prefixes is dropped by LogHook.
        /// </summary>
        static HashSet<string> ignoreTags = new HashSet<string>();

        public static readonly string[] SplitNewLineSeparator = new string[] { "\n", "\r\n" };
        private const string ERROR_HAPPENED_KEY = "LogErrorHappened";
        private const string PREVIOUS_ERROR_HAPPENED_KEY = "LogPrevErrorHappened";
        private const string CURRENT_LOG_FILENAME_KEY = "LogCurrentFilename";
        private const string PREVIOUS_LOG_FILENAME_KEY = "LogPrevFilename";
        private static Thread mainThread;
        private static LifeCycleDetector detector;

        /// <summary>
        /// true if the immediately previous execution crashed or was not terminated by the user
        /// </summary>
        public static bool urgentLogMustBeSent
        {
            // Reads detector, which only Init assigns, so this is valid only after Init has run.
            get
            {
                if (disableLogging || !PreviousLogExists())
                    return false;

                return detector.unbalanced;
            }
        }

        private static bool isMainThread
        {
            get
            {
                // mainThread is assigned in Init; reading this earlier dereferences null.
                return mainThread.ManagedThreadId == Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// true if an error occurred in the previous execution
        /// </summary>
        public static bool logMustBeSent
        {
            get
            {
                if (disableLogging || !PreviousLogExists())
                    return false;

                // Reads the previous run's flag, which CreateNewLog copied from the current-run
                // key before resetting it.
                errorHappened = PlayerPrefs.GetInt(PREVIOUS_ERROR_HAPPENED_KEY, 0) > 0;

                return errorHappened || detector.unbalanced;
            }
            // On the main thread the value goes straight to the current-run key; off the main
            // thread it is only ORed into the delayed flag, so there a false value leaves a
            // pending true in place.
            private set
            {
                errorHappened = value;
                if (isMainThread)
                {
                    PlayerPrefs.SetInt(ERROR_HAPPENED_KEY, value ? 1 : 0);
                }
                else
                {
                    lock (flagLock)
                    {
                        delayedSetErrorInPrefs |= errorHappened;
                    }
                }
            }
        }

        public static void RegisterIgnoreTag(string tag)
        {
            ignoreTags.Add(tag);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Init()
        {
            delayedSetErrorInPrefs = false;
            mainThread = Thread.CurrentThread;

            detector = new GameObject("LifeCycleDetector").AddComponent<LifeCycleDetector>();
            logFolderPath = Path.Combine(Application.persistentDataPath, LogSettings.instance.LogFolder);
            CreateNewLog();

            // Removing before adding leaves exactly one subscription even if Init runs more than
            // once.
            Application.logMessageReceivedThreaded -= LogHook;
            Application.logMessageReceivedThreaded += LogHook;
        }

        private static void LogHook(string logString, string stackTrace, LogType type)
        {
            if (disableLogging)
                return;

            //do the expensive task of setting pref value on the main thread instead of any thread, that could crash unity on some platform
            lock (flagLock)
            {
                // Flushes an error flag set by another thread; it waits until a message arrives on
                // the main thread because PlayerPrefs is written only there.
                if (delayedSetErrorInPrefs && isMainThread)
                {
                    PlayerPrefs.SetInt(ERROR_HAPPENED_KEY, 1);
                    delayedSetErrorInPrefs = false;
                }
            }

            foreach (string ignoreTag in ignoreTags)
            {
                if (logString.StartsWith(ignoreTag))
                    return;
            }

            var text = TimeUtility.FormatDateTime(DateTime.Now) + "\n";
            text += type.ToString() + ": " + logString + "\n";
            // Errors, exceptions and asserts mark the run and keep the full stack trace; other
            // types keep only the second non-empty stack line. Example: stack "A\nB\nC" appends
            // just "B".
            if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
            {
                logMustBeSent = true;
                text += stackTrace;
            }
            else
            {
                var lines = stackTrace.Split(SplitNewLineSeparator, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length > 1)
                    text += lines[1] + "\n";
            }
            text += FormatInfo();
            text += "\n";

            lock (fileLock)
            {
                File.AppendAllText(logFullPath, text);
            }
        }

        private static void WriteHeader()
        {
            if (disableLogging)
                return;

            //do not overwrite existing log files because that probably mean that this run is crashed
            long fileSize = 0;
            if (File.Exists(logFullPath))
                fileSize = new FileInfo(logFullPath).Length;
            if (fileSize > 0)
                return;

            var logHeader = "\n-------------------------------------------------\n";
            logHeader += "Version= " + VersionSettings.instance.GetVersionDescription();
            logHeader += "Platform= " + Application.platform + " debug build=" + Debug.isDebugBuild + "\n\n";

            logHeader += TimeUtility.FormatDateTime(System.DateTime.Now) + "\n";
            logHeader += "OS: " + SystemInfo.deviceType.ToString() + " - " + SystemInfo.deviceModel + " - " + SystemInfo.operatingSystem + " - " + UnityEngine.Application.systemLanguage.ToString() + "\n";
            logHeader += "CPU: " + SystemInfo.processorType + " - " + SystemInfo.processorCount + " threads - systemMemorySize:" + SystemInfo.systemMemorySize + "KB\n";
            logHeader += "GPU: " + SystemInfo.graphicsDeviceName + " - " + SystemInfo.graphicsDeviceVendor + " - " + SystemInfo.graphicsDeviceVersion + " - graphicsMemorySize:" + SystemInfo.graphicsMemorySize + "KB - maxTextureSize:" + SystemInfo.maxTextureSize + "\n";

            lock (fileLock)
            {
                File.AppendAllText(logFullPath, logHeader);
            }
        }

        /// <summary>
        /// Adds the key or overwrites its value, so a key is listed once however often it is set.
        /// </summary>
        public static void SetInfo(string key, string value)
        {
            if (!AddictionalInfo.ContainsKey(key))
                AddictionalInfo.Add(key, value);
            else
                AddictionalInfo[key] = value;
        }

        public static void ClearInfo()
        {
            AddictionalInfo.Clear();
        }

        private static string FormatInfo()
        {
            var log = "";
            foreach (var key in AddictionalInfo.Keys)
            {
                log += key + " = " + AddictionalInfo[key] + "\n";
            }
            return log;
        }

        /// <summary>
        /// Looks for the previous run's file name in the current logFolderPath; an empty or
        /// whitespace name gives false without touching the disk.
        /// </summary>
        public static bool PreviousLogExists()
        {
            var previousExecutionFilename = GetLastExecutionFilename();

            if (!string.IsNullOrWhiteSpace(previousExecutionFilename))
            {
                var fullPath = Path.Combine(logFolderPath, previousExecutionFilename);
                lock (fileLock)
                    return File.Exists(fullPath);
            }

            return false;
        }

        [Obsolete]
        public static void ClearFile()
        {
            lock (fileLock)
            {
                File.Delete(logFullPath);
            }
            CreateNewLog();
        }

        /// <summary>
        /// The order matters: the delayed error flag is written first so the copy into the
        /// previous-run keys includes errors from other threads; then the current name and flag
        /// become the previous ones, and only then are the new name and a cleared flag stored. Must
        /// run on the main thread because it writes PlayerPrefs.
        /// </summary>
        public static void CreateNewLog()
        {
            if (!isMainThread)
            {
                Debug.LogError("CreateNewLog can be called only from the main thread");
                return;
            }

            lock (flagLock)
            {
                if (delayedSetErrorInPrefs)
                    PlayerPrefs.SetInt(ERROR_HAPPENED_KEY, 1);
                delayedSetErrorInPrefs = false;
            }

            PlayerPrefs.SetString(PREVIOUS_LOG_FILENAME_KEY, PlayerPrefs.GetString(CURRENT_LOG_FILENAME_KEY, ""));
            PlayerPrefs.SetInt(PREVIOUS_ERROR_HAPPENED_KEY, PlayerPrefs.GetInt(ERROR_HAPPENED_KEY, 0));

            string filename;
            if (LogSettings.instance.useTimestampForName)
            {
                // The name comes from LogSettings.timestampFormat, so each run gets its own file
                // as long as that format changes between runs.
                filename = DateTime.Now.ToString(LogSettings.instance.timestampFormat) + ".log";
            }
            else
            {
                filename = LogSettings.instance.DeveloperLogFileName;
            }

            // This goes through the setter, which on the main thread also writes 0 to the
            // current-run key.
            logMustBeSent = false;
            errorHappened = false;
            detector.Reinit();
            PlayerPrefs.SetString(CURRENT_LOG_FILENAME_KEY, filename);
            PlayerPrefs.SetInt(ERROR_HAPPENED_KEY, 0);

            // Creates the folder when it does not exist yet, before WriteHeader appends to the
            // file.
            Directory.CreateDirectory(logFolderPath);
            logFullPath = Path.Combine(logFolderPath, filename);
            WriteHeader();
        }

        public static string GetLastExecutionFilename()
        {
            return PlayerPrefs.GetString(PREVIOUS_LOG_FILENAME_KEY, "");
        }
    }
}

// Stand-in for the Unity engine's Application: data paths are folders under one root folder, log events, quit.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = 18
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        /// <summary>The one folder that holds every data path; by default "player" under the working directory.</summary>
        public static string rootFolder => Environment.GetEnvironmentVariable("UNITY_PLAYER_ROOT") is string r && r.Length > 0
            ? Path.GetFullPath(r) : Path.Combine(Directory.GetCurrentDirectory(), "player");

        static string Folder(string name)
        {
            string path = Path.Combine(rootFolder, name);
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }

        public static string dataPath => Folder("Data");
        public static string persistentDataPath => Folder("PersistentData");
        public static string temporaryCachePath => Folder("TemporaryCache");
        public static string streamingAssetsPath => Folder("Data/StreamingAssets");
        public static string consoleLogPath => Path.Combine(rootFolder, "Player.log");

        /// <summary>
        /// Always a Windows player here, whatever the host system; Unity reports the platform it
        /// runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string productName { get; set; } = "Player";
        public static string companyName { get; set; } = "";
        public static string identifier => "com." + companyName + "." + productName;
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2021.3.0f1";
        public static string absoluteURL => "";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The last URL passed to OpenURL; nothing is opened.</summary>
        public static string lastOpenedURL { get; private set; }
        public static bool quitRequested { get; internal set; }

        public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("OpenURL " + url); }

        public static void Quit() => Quit(0);

        /// <summary>
        /// exitCode is ignored and the process keeps running; Unity exits the player with that code
        /// once no wantsToQuit handler returns false.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            quitRequested = true;
            Debug.Log("Application.Quit");
        }

        public static bool HasUserAuthorization(UserAuthorization mode) => true;
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { var op = new AsyncOperation(); op.Complete(); return op; }

        internal static void RaiseQuitting() => quitting?.Invoke();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            if (EngineLoop.IsMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}

// Stand-in for the Unity engine's PlayerPrefs: kept in one JSON file under Application's root folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefsException : System.Exception { public PlayerPrefsException(string error) : base(error) { } }

    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static string loadedFrom;
        static JObject values;

        static string FilePath => Path.Combine(Application.rootFolder, "PlayerPrefs.json");

        static JObject Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                    loadedFrom = path;
                }
                return values;
            }
        }

        /// <summary>
        /// Every change is written to disk at once, unlike Unity, which writes on Save or at quit.
        /// </summary>
        static void Set(string key, JToken value) { lock (gate) { Values[key] = value; Save(); } }

        static T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                if (!Values.TryGetValue(key, out JToken token)) return defaultValue;
                try { return token.ToObject<T>(); } catch (System.Exception) { return defaultValue; }
            }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) { Values.Remove(key); Save(); } }
        public static void DeleteAll() { lock (gate) { Values.RemoveAll(); Save(); } }

        public static void Save()
        {
            lock (gate)
            {
                Directory.CreateDirectory(Application.rootFolder);
                File.WriteAllText(FilePath, Values.ToString(Formatting.Indented));
            }
        }
    }
}

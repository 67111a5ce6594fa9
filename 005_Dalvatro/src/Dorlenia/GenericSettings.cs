/*
 * Provides a lazily loaded, cached settings object per subclass type. The first read of instance
 * loads Settings/<TypeName> from Resources, falls back to a fresh default instance if none is
 * found, and calls Init on it before returning.
 */
using System.IO;
using UnityEngine;

namespace Dorlenia
{
    /// <summary>
    /// Generic settings asset, loaded from Resources/Settings or created with default values if missing.
    /// </summary>
    public class GenericSettings<T>:InitableObject where T: InitableObject
    {
        private const string resourcesPath = "Assets/Resources";
        private const string configFileFolder = "Settings";

        static private string configFilePath
        {
            get
            {
                return Path.Combine(resourcesPath, configFileFolder);
            }
        }
        private const string configFileExtension = ".asset";

        /// <summary>
        /// Editor asset path, e.g. Assets/Resources/Settings/LogSettings.asset for LogSettings;
        /// runtimeConfigFile is the same place relative to Resources and without extension, as
        /// Resources.Load expects.
        /// </summary>
        static private string configFile
        {
            get
            {
                string className = typeof(T).Name;
                return Path.Combine( configFilePath, className) + configFileExtension;
            }
        }

        static private string runtimeConfigFile
        {
            get
            {
                string className = typeof(T).Name;
                return Path.Combine(configFileFolder, className);
            }
        }

        public override void Init() {

        }



        static T _instance;

        public static T instance
        {
            get
            {
                if (_instance != null) return _instance;

                return GetSettings();
            }
        }

        static private T GetSettings()
        {
            //далее подгружается конфиг для определения дальнейшего поведения
            _instance = Resources.Load<T>(runtimeConfigFile);

            if (_instance == null)
            {
                // This fallback lives only in memory with its field-initializer defaults; nothing
                // here saves it as an asset.
                _instance = ScriptableObject.CreateInstance<T>();
            }

            _instance.Init();

            if (_instance == null)
            {
                Debug.LogError("Settings not found");
            }

            return _instance;
        }
    }

    /// <summary>
    /// Settings base whose Init runs whenever GetSettings loads or creates an instance.
    /// </summary>
    public abstract class InitableObject : ScriptableObject
    {
        public abstract void Init();
    }
}
